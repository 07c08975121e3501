#if !WINDOWS
using Libs.Services.Framework;
using Libs.Services.Highscore;


namespace Libs.Services.Net.Util.P2P.Managers
{
    internal class AsyncHighscoreGet : IAsyncStatusDataGet
    {
        private IAsyncStatusGetTable m_result;
        private object m_tag;

        public AsyncHighscoreGet(int tableId)
        {
            m_result = Highscore.Highscore.BeginGetTable(tableId);
        }

        #region IAsyncStatusDataGet Members

        public byte[] GetContent(out int cbContent)
        {
            return m_result.GetContent(out cbContent);
        }

        #endregion

        #region IAsyncStatus Members

        public bool IsCompleted
        {
            get { return m_result.IsCompleted; }
        }

        public Libs.Services.Framework.AsyncStatus Status
        {
            get { return m_result.Status; }
        }

        public object Tag
        {
            get { return m_tag; }
            set { m_tag = value; }
        }

        #endregion
    }
}
#endif
