/*
 * Client-side shadow of the award manager. Each SYS_ call is forwarded through the proxy with
 * method id 1, 2 or 3 plus its argument, while ProxiedOnAwardUnlocked raises the unlock
 * notification locally.
 */
namespace Libs.Services.Net.Concepts.Client
{
    using Shadow;
    using Shared;

    public class AwardInfoMgrShadow : AwardInfoMgrBase
    {
        private IShadowProxy m_proxy;

        public AwardInfoMgrShadow(IShadowProxy proxy) : base(ShadowConstructorOnly.DUMMY)
        {
            m_proxy = proxy;
        }

        public void ProxiedOnAwardUnlocked(int awardId, byte connId)
        {
            SendOnAwardUnlocked(awardId, connId);
        }

        public override void SYS_UnlockAward(int awardId)
        {
            m_proxy.Send(this, 1, awardId);
        }

        public override void SYS_UploadAward(int awardId)
        {
            m_proxy.Send(this, 2, awardId);
        }

        public override void SYS_UploadCompleted()
        {
            m_proxy.Send(this, 3);
        }
    }
}
