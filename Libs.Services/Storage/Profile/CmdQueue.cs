using System;
using Microsoft.Xna.Framework;
using Libs.Services.Storage.DB;

namespace Libs.Services.Storage.Profile
{
    /// <summary>
    /// Class helps to execute save/load commands in correct order.
    /// You may only execute max. one save and one load command.
    /// Using more will lead to command optimization.
    /// 
    /// How it works:
    /// Command 1 add with AddCmd, it will be started directly.
    /// Command 2 add with AddCmd: a load given while a save runs is kept to be executed next.
    /// (while command 2 is set, further commands are dropped)
    /// </summary>
    internal class CmdQueue : IDisposable
    {
        /// <summary>
        /// m_command1 is the running command. m_command2 holds at most one Load queued behind a
        /// running Save.
        /// </summary>
        private ICmd m_command1;
        private ICmd m_command2;
        private PlayerIndex m_controllerId;
        private DBTableMgr m_player;


        public CmdQueue(PlayerIndex gamerIndex, DBTableMgr player)
        {
            m_command1 = null;
            m_command2 = null;
            m_controllerId = gamerIndex;
            m_player = player;
        }

        public void AddCmd(ICmd command)
        {
            if (m_command1 == null)
            {
                m_command1 = command;
                m_command1.Start(m_controllerId);    // will start immediately
            }
            // ------------------
            // Optimize
            // --> THREADING !!
            // if you cahnge the optimization strategie, You may break the multi thread solution
            // There is no lock for SAVE command
            else
            {
                // A Load during a Load retries the running one instead of queuing. Any other
                // command arriving while one runs is dropped.
                if (command is Load && m_command1 is Load)
                {
                    m_command1.Retry();
                }
                else if (m_command2 == null && command is Load && m_command1 is Save)
                {
                    m_command2 = command;   // add to be done after first command.
                }
            }
        }

        public void Update()
        {
            if (m_command1 != null && m_command1.IsDone)
            {
                // Handled before Dispose, because CommandCompleted still reads the Load's Content.
                CommandCompleted(m_command1);

                // -------------

                m_command1.Dispose();
                m_command1 = m_command2;
                m_command2 = null;

                if (m_command1 != null)
                {
                    m_command1.Start(m_controllerId);
                }
            }
        }

        public bool CmdPending
        {
            // m_command2 is set only while m_command1 is set, so checking m_command1 covers both.
            get { return m_command1 is Load || m_command1 is Save; }
        }

        public bool LoadPending
        {
            get { return m_command1 is Load || m_command2 is Load; }
        }

        public bool SavePending
        {
            get { return m_command1 is Save || m_command2 is Save; }
        }

        private void CommandCompleted(ICmd command)
        {
            if (command is Load)
            {
                Load load = (Load)command;

                byte[] content = load.Content;
                string profileName = load.ProfileName;

                // A missing file or wrong magic resets this profile to defaults instead of loading
                // it.
                if (content != null && m_player.IsCorrectHeader(content, content.Length))
                {
                    m_player.Deserialize(content, content.Length, profileName);
                }
                else
                {
                    m_player.SetToDefault(profileName);
                    m_player.Serialize(true);   // nothing to save until the defaults change
                }
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            // The queued command is disposed before the running one.
            if (m_command2 != null)
            {
                m_command2.Dispose();
                m_command2 = null;
            }
            if (m_command1 != null)
            {
                m_command1.Dispose();
                m_command1 = null;
            }
        }

        #endregion
    }
}
