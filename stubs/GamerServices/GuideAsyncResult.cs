// Stand-in helper for Microsoft.Xna.Framework.GamerServices: an IAsyncResult that is completed
// when it is made (the stand-ins answer at once).
using System;
using System.Threading;

namespace Microsoft.Xna.Framework.GamerServices
{
    internal sealed class GuideAsyncResult : IAsyncResult
    {
        readonly object m_state;
        readonly object m_result;
        ManualResetEvent m_waitHandle;

        public GuideAsyncResult(object state, object result)
        {
            m_state = state;
            m_result = result;
        }

        public object Result { get { return m_result; } }
        public object AsyncState { get { return m_state; } }
        public WaitHandle AsyncWaitHandle { get { return m_waitHandle ?? (m_waitHandle = new ManualResetEvent(true)); } }
        public bool CompletedSynchronously { get { return true; } }
        public bool IsCompleted { get { return true; } }
    }
}
