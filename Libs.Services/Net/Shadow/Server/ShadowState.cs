/*
 * Pairs a class-manager state with an object-manager state so both are diffed or copied together.
 */
using Libs.Services.Net.Shadow.Shared;

namespace Libs.Services.Net.Shadow.Server
{
	public class ShadowState
	{
		public ShadowClassManagerState ClassState;
		public ShadowObjectManagerState ObjectState;


		//
		//
		//
		internal void StateDiff(ShadowState state, ServerCmdWriter writer)
		{
			// Class differences reach the writer before object differences.
			ClassState.StateDiff(state.ClassState, writer);
			ObjectState.StateDiff(state.ObjectState, writer);
		}

		//
		//
		//
		public void StateCopy(ShadowState state)
		{
			ClassState.StateCopy(state.ClassState);
			ObjectState.StateCopy(state.ObjectState);
		}
	}
}
