/*
 * Requests runs of active objects at a priority with a result callback; it also cancels runs and
 * reports emptiness.
 */
using Libs.Util.Threading.ActiveObjects;

namespace Libs.Services.Net.Util
{
	public interface INetCmdArbiter
	{
		bool RequestRun(IActiveObject obj, AOPriority priority, DOnAOResult onResult);
		void Cancel(IActiveObject obj);
		bool IsEmpty { get; }
	}
}
