/*
 * Supplies the begin and end steps of the XNA asynchronous invited-session join to the join flow
 * in NetCmdJoinSessionBase.
 */
using System;
using Microsoft.Xna.Framework.Net;


namespace Libs.Services.Net.Util.Commands
{
	public class NetCmdJoinInvitedSession : NetCmdJoinSessionBase
	{
		public NetCmdJoinInvitedSession() { }

		//--- [Impl NetCmdJoinSessionBase] ---
		protected override IAsyncResult BeginJoin(AsyncCallback asyncCallback)
		{
			// Asks for one local gamer in the joined session; no state object is passed to the
			// callback.
			IAsyncResult result = NetworkSession.BeginJoinInvited(1, asyncCallback, null);
			return result;
		}


		//--- [Impl NetCmdJoinSessionBase] ---
		protected override NetworkSession EndJoin(IAsyncResult result)
		{
			NetworkSession netSession = NetworkSession.EndJoinInvited(result);
			return netSession;
		}


	} // public class NetCmdJoinInvitedSession
}
