using Libs.Util.Threading.ActiveObjects;
using Libs.Services.Framework;

namespace Libs.Services.Net.Util.P2P
{
    /// <summary>
    /// Active object that walks the entries from DataMgr one at a time: it fetches each locally and
    /// then sends it over connection m_connId. It closes with success once BeginGetNext has nothing
    /// left.
    /// </summary>
    internal class NetCmdSyncP2PData : ActiveStackObject
    {
        private enum State
        {
            Begin,
            GetLocalData,
            GetLocalDataWait,
            SendData,
            SendDataWait,
            ReceiveData,
            ReceiveDataWait,

            BeginComplete,
            Completed,

            BeginFail,
            Failed,

            Disposed
        }

        //--------------------------------------

        private State m_state;
        private IVirtualNet m_net;
        private byte m_connId;
        private DataMgr m_dataMgr;
        private IAsyncStatusDataGet m_dataGetter;
        private byte[] m_content;
        private int m_cbContent;

        //--------------------------------------

        public NetCmdSyncP2PData(IP2PDataRegistry p2pDataRegistry, IVirtualNet net, byte connId, bool bIsDevServer)
        {
            m_net = net;
            m_connId = connId;
            m_dataMgr = new DataMgr(p2pDataRegistry, bIsDevServer);
        }

        protected override void Update(IActiveObjectStack stack)
        {
            switch (m_state)
            {
                case State.Begin:
                    {
                        DoBegin();
                    } break;

                case State.GetLocalData:
                    {
                        DoGetLocalData();
                    } break;

                case State.GetLocalDataWait:
                    {
                        DoGetLocalDataWait();
                    } break;

                case State.SendData:
                    {
                        DoSendData();
                    } break;

                case State.SendDataWait:
                    {
                        // No completion is awaited here; the next tick moves straight on to the
                        // next entry.
                        m_state = State.GetLocalData;
                    } break;

                case State.ReceiveData:
                    {
                        DoReceiveData();
                    } break;

                case State.BeginComplete:
                    {
                        // State changes before Close, so any later Update call matches no case and
                        // does nothing.
                        m_state = State.Completed;
                        stack.Close(this, true);
                    } break;

                case State.BeginFail:
                    {
                        m_state = State.Failed;
                        stack.Close(this, false);
                    } break;
            }
        }

        public override void Dispose()
        {
            m_state = State.Disposed;

            base.Dispose();
        }

        //--------------------------------------

        private void DoBegin()
        {
            m_state = State.GetLocalData;
        }

        private void DoGetLocalData()
        {
            // A null getter means no entries remain, which is the normal way to finish.
            m_dataGetter = m_dataMgr.BeginGetNext();

            if (m_dataGetter != null)
            {
                m_state = State.GetLocalDataWait;
            }
            else
            {
                m_state = State.BeginComplete;
            }
        }

        private void DoGetLocalDataWait()
        {
            if (m_dataGetter.IsCompleted)
            {
                if (m_dataGetter.Status == AsyncStatus.Completed)
                {
                    m_content = m_dataGetter.GetContent(out m_cbContent);
                    m_state = State.SendData;
                }
                else
                {
                    // A failed fetch only skips that entry; the loop carries on with the next one
                    // rather than failing the whole sync.
                    m_state = State.GetLocalData;
                }

                // Cleared once finished, so a completed getter is never polled again.
                m_dataGetter = null;
            }
        }

        private void DoSendData()
        {
            m_state = State.SendDataWait;

            m_net.BeginSendData(m_connId, m_content, m_cbContent, TransferProfile.Idle);

            // Dropped after the send call, so no entry's buffer is held while the next one is
            // fetched.
            m_content = null;
            m_cbContent = 0;
        }

        private void DoReceiveData()
        {

        }
    }
}
