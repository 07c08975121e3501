namespace Libs.Services.Net.Concepts.Client
{
    #region Using Directives

    using System;
    using Libs.Services.Net.Concepts.Server;
    using Libs.Services.Net.Shadow;
    using Libs.Services.Net.Concepts.Shared;

    #endregion

    /// <summary>
    /// Class to latch over connection record.
    /// </summary>
    class ConnectionRecordShadow : ConnectionRecordBase
    {
        #region Private Attributes

        /// <summary>
        /// Channel for outgoing method calls, set once in the constructor.
        /// </summary>
        IShadowProxy m_proxy;

        #endregion

        #region Constructor

        /// <summary>
        /// Object constructor.
        /// </summary>
        /// <param name="proxy"></param>
        public ConnectionRecordShadow(IShadowProxy proxy)
            : base(ShadowConstructorOnly.DUMMY)
        {
            m_proxy = proxy;
        }

        #endregion

        #region Overriden Method

        public override void SYS_SetAFK(bool bAFK)
        {
            // Sends only when the requested value differs from the current one; the local flag is
            // left unchanged here, and true is encoded as 1, false as 0.
            if (IsAFK != bAFK)
                m_proxy.Send(
                    this,
                    (int)ConnectionRecordProxyMethodId.SendSYS_SetAFK,
                    bAFK ? 1 : 0);
        }

        public override void SYS_SetInvisible(bool bInvisible)
        {
            if (IsInvisible != bInvisible)
                m_proxy.Send(
                    this,
                    (int)ConnectionRecordProxyMethodId.SendSYS_SetInvisible,
                    bInvisible ? 1 : 0);
        }

        #endregion
    }
}
