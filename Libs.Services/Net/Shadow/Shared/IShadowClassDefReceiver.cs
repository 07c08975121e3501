namespace Libs.Services.Net.Shadow.Shared
{
	/// <summary>
	/// Implementations can add each definition as it arrives; by the time the call returns, that
	/// definition is safe to add. The whole sequence ends before the starting call returns.
	/// </summary>
	public interface IShadowClassDefReceiver
	{
		// this functor has no return code but is linked with a certain generic network mechanism that
		// is shutdown on abortion. users of the API will thus usually always get a call for *each* element
		// (and yes there might be none) in an ordered fashion. furthermore the order corresponds to the
		// correct order of class definitions so that every class definition can be safely added when this
		// method returns. this entire stuff however guarantees that all calls have finished BEFORE the
		// function that started the whole thing returns or before any callback that this function has
		// called returns. therefore 'void' can be used.
		void DefineClass(int classId, int contentClassId, int offset);
	}
}
