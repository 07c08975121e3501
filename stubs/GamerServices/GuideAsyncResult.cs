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

        /// <summary>
        /// A result completed at once: the callback is called before it is returned.
        /// </summary>
        internal static IAsyncResult Complete(object state, object result, AsyncCallback callback)
        {
            IAsyncResult asyncResult = new GuideAsyncResult(state, result);
            if (callback != null) callback(asyncResult);
            return asyncResult;
        }

        public object Result { get { return m_result; } }
        public object AsyncState { get { return m_state; } }
        public WaitHandle AsyncWaitHandle { get { return m_waitHandle ?? (m_waitHandle = new ManualResetEvent(true)); } }
        public bool CompletedSynchronously { get { return true; } }
        public bool IsCompleted { get { return true; } }
    }
}
