/*
 * Drives a state machine on an active-object stack. First it pushes a session search. Then it
 * pushes a sync command for each found session with an open public slot, one session at a time.
 * When no candidates remain, it pushes a serve command and closes itself with success once that
 * command completes. A failed search closes it with failure instead. Each Update performs at most
 * one step. In the wait states nothing happens until the pushed command's callback moves the state
 * on.
 */
using System.Collections.Generic;
using Libs.Util.Threading.ActiveObjects;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;

namespace Libs.Services.Net.Util.P2P
{
    internal class NetCmdUpdateP2P : ActiveStackObject
    {
        /// <summary>
        /// Init-style states do work in Update. The Wait states, Closed and Disposed are ignored by
        /// Update and change only through callbacks or Dispose.
        /// </summary>
        private enum State
        {
            ScanForServersInit,
            ScanForServersWait,

            SelectServerInit,
            SelectServer,
            SyncWithServerWait,

            CreateServer,
            ServerWait,
            
            FailInit,
            CloseInit,
            Closed,

            Disposed
        }

        //------------------------------------

        private State m_state;
        private IServiceConfigP2P m_config;
        private HostNetConfig m_hostNetConfig;
        private PlayerIndex m_playerIndex;
        private AvailableNetworkSessionCollection m_availableSessions;
        /// <summary>
        /// Sessions still to try. PickSession removes them from the end.
        /// </summary>
        private List<AvailableNetworkSession> m_serverList = new List<AvailableNetworkSession>();

        //------------------------------------

        public NetCmdUpdateP2P(IServiceConfigP2P config, HostNetConfig hostNetConfig, PlayerIndex playerIndex)
        {
            m_config = config;
            m_hostNetConfig = hostNetConfig;
            m_playerIndex = playerIndex;
            m_state = State.ScanForServersInit;
        }

        /// <summary>
        /// Each call runs the step for the current state. States without a case are waiting for a
        /// callback or are finished.
        /// </summary>
        protected override void Update(IActiveObjectStack stack)
        {
            switch (m_state)
            {
                case State.ScanForServersInit:
                    {
                        DoScanForServersInit(stack);
                    } break;

                case State.SelectServerInit:
                    {
                        DoSelectServerInit();
                    } break;

                case State.SelectServer:
                    {
                        DoSelectServer(stack);
                    } break;

                case State.CreateServer:
                    {
                        DoCreateServer(stack);
                    } break;

                case State.FailInit:
                    {
                        // The state becomes Closed before the stack closes this command, so any
                        // later Update does nothing.
                        m_state = State.Closed;
                        stack.Close(this, false);
                    } break;

                case State.CloseInit:
                    {
                        m_state = State.Closed;
                        stack.Close(this, true);
                    } break;
            }
        }

        public override void Dispose()
        {
            m_state = State.Disposed;

            m_serverList.Clear();

            if (m_availableSessions != null)
            {
                m_availableSessions.Dispose();
                m_availableSessions = null;
            }

            base.Dispose();
        }

        //----------------------------------------

        private void DoScanForServersInit(IActiveObjectStack stack)
        {
            m_state = State.ScanForServersWait;

            Commands.NetSessionConfig netSessionConfig;
            Commands.NetCmdFindSession netCmdFindSession;


            // Searches for PlayerMatch sessions for this command's player, filtered by the host
            // configuration's session properties.
            netSessionConfig = new Commands.NetSessionConfig(1, m_playerIndex, NetworkSessionType.PlayerMatch, false);

            netCmdFindSession = new Commands.NetCmdFindSession(
                netSessionConfig,
                m_hostNetConfig.SessionProperties,
                null
                );

            stack.Push(netCmdFindSession,
                delegate(AOResult result)
                {
                    OnScanCompleted(result);
                }
            );
        }

        private void OnScanCompleted(AOResult result)
        {
            // The state check drops a callback that arrives after the state has moved on, for
            // example after Dispose set Disposed.
            if (m_state == State.ScanForServersWait)
            {
                // A non-OK status or a null result ends the command through FailInit. Otherwise
                // the found sessions are kept for filtering.
                if (result.Status == AOCompletionStatus.OK && result.Result != null)
                {
                    m_state = State.SelectServerInit;
                    m_availableSessions = result.Result as AvailableNetworkSessionCollection;
                }
                else
                {
                    m_state = State.FailInit;
                    m_availableSessions = null;
                }
            }
        }

        private void DoSelectServerInit()
        {
            FillServerList(m_serverList, m_availableSessions);
            m_state = State.SelectServer;
        }

        private void DoSelectServer(IActiveObjectStack stack)
        {
            AvailableNetworkSession session;

            session = PickSession(m_serverList);

            if (session != null)
            {
                // The wait state is set before pushing, so Update stays idle until
                // OnSyncWithServerResult runs.
                m_state = State.SyncWithServerWait;

                NetCmdSyncP2P netCmdSyncP2P = new NetCmdSyncP2P(
                    m_config.DataRegistry,
                    m_hostNetConfig,
                    m_playerIndex,
                    session);

                stack.Push(netCmdSyncP2P,
                    delegate(AOResult result)
                    {
                        OnSyncWithServerResult(result);
                    }
                );
            }
            else
            {
                m_state = State.CreateServer;
            }
        }

        private void OnSyncWithServerResult(AOResult result)
        {
            if (m_state == State.SyncWithServerWait)
            {
                // The state returns to SelectServer whatever the sync result was, so the next
                // candidate is tried. Example: with three open sessions, three syncs run, then
                // PickSession returns null and the command moves to CreateServer.
                m_state = State.SelectServer;
            }
        }


        private void DoCreateServer(IActiveObjectStack stack)
        {
            // Switching to ServerWait first keeps Update from pushing a second serve command.
            m_state = State.ServerWait;

            NetCmdServeP2P netCmdServeP2P = new NetCmdServeP2P(
                    m_config,
                    m_hostNetConfig,
                    m_playerIndex);


            stack.Push(netCmdServeP2P,
                delegate(AOResult result)
                {
                    OnServerCompleted(result);
                }
            );
        }

        private void OnServerCompleted(AOResult result)
        {
            if (m_state == State.ServerWait)
            {
                // Completion of the serve command closes this command with success, regardless of
                // its result.
                m_state = State.CloseInit;
            }
        }



        /// <summary>
        /// Fills given list with all data from the available sessions with an open public
        /// gamer slot.
        /// </summary>
        private void FillServerList(List<AvailableNetworkSession> list, AvailableNetworkSessionCollection availableSession)
        {
            // Clearing first keeps a repeated fill from duplicating entries.
            list.Clear();

            for (int a = 0; a < m_availableSessions.Count; a++)
            {
                AvailableNetworkSession session = m_availableSessions[a];

                // Sessions with no open public gamer slot are skipped.
                if (session.OpenPublicGamerSlots > 0)
                {
                    list.Add(session);
                }
            }
        }

        private AvailableNetworkSession PickSession(List<AvailableNetworkSession> list)
        {
            if (list.Count > 0)
            {
                int idx;
                AvailableNetworkSession result;

                // Takes the last element, so candidates are tried in reverse order of the search
                // results. Removing from the end avoids shifting the list.
                idx = list.Count - 1;

                result = list[idx];

                list.RemoveAt(idx);

                return result;
            }

            // An empty list yields null, which sends the state machine to CreateServer.
            return null;
        }
    }
}
