/*
 * Exposes an ActiveObjectArbiter with capacity DEFAULT_CAPACITY (8) through INetCmdArbiter, whose
 * explicit members forward directly to the inherited RequestRun, Cancel and IsEmpty.
 */
namespace Libs.Services.Net.Util
{
    using Libs.Util.Threading.ActiveObjects;

    public class NetCmdArbiter : ActiveObjectArbiter, INetCmdArbiter
    {
        private const int DEFAULT_CAPACITY = 8;

        public NetCmdArbiter(bool bFirewallEnabled)
            : base(bFirewallEnabled, DEFAULT_CAPACITY)
        {
        }

        bool INetCmdArbiter.RequestRun(IActiveObject iao, AOPriority priority, DOnAOResult onResult)
        {
            return RequestRun(iao, priority, onResult);
        }

        void INetCmdArbiter.Cancel(IActiveObject iao)
        {
            Cancel(iao);
        }

        bool INetCmdArbiter.IsEmpty
        {
            get { return IsEmpty; }
        }
    }
}
