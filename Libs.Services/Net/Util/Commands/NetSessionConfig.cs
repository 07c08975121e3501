/*
 * Holds the settings for a network session: the gamer limit, the controlling player index, the
 * session type, whether this side hosts, private gamer slots and a response time limit. Both
 * constructors assign every backing field first, which a struct constructor must do before it
 * calls property setters, and then pass the values through the setters so their clamping applies.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;

namespace Libs.Services.Net.Util.Commands
{
    public struct NetSessionConfig
    {
        private int m_maximumGamers;
        private PlayerIndex m_playerIdx;
        private NetworkSessionType m_type;
        private bool m_bIsServer;
        private int m_privateGamerSlots;
        private int m_responseTimeLimit;

        public NetSessionConfig(int maximumGamers, PlayerIndex playerIdx, NetworkSessionType type, bool bIsServer)
        {
            // So we get C# default values.
            m_maximumGamers = maximumGamers;
            m_playerIdx = PlayerIndex.One;
            m_type = NetworkSessionType.Local;
            m_bIsServer = false;
            m_privateGamerSlots = 0;
            m_responseTimeLimit = 0;

            // The field already holds maximumGamers, so this setter returns min(max(1, n), n): 8
            // stays 8.
            MaximumGamers = maximumGamers;
            PlayerIdx = playerIdx;
            Type = type;
            IsServer = bIsServer;
            // PrivateGamerSlots is set after MaximumGamers because its clamp reads the gamer
            // limit.
            PrivateGamerSlots = 0;
            ResponseTimeLimit = 0;
        }

        public NetSessionConfig(int maximumGamers, PlayerIndex playerIdx, NetworkSessionType netSessionType, int privateGamerSlots, int responseTimeLimit)
        {
            // So we get C# default values.
            m_maximumGamers = maximumGamers;
            m_playerIdx = PlayerIndex.One;
            m_type = NetworkSessionType.Local;
            m_bIsServer = false;
            m_privateGamerSlots = 0;
            m_responseTimeLimit = 0;

            MaximumGamers = maximumGamers;
            PlayerIdx = playerIdx;
            Type = netSessionType;
            // This constructor always configures the hosting side.
            IsServer = true;
            PrivateGamerSlots = privateGamerSlots;
            ResponseTimeLimit = responseTimeLimit;
        }

        public PlayerIndex PlayerIdx
        {
            get { return m_playerIdx; }
            set { m_playerIdx = value; }
        }
        public NetworkSessionType Type
        {
            get { return m_type; }
            set { m_type = value; }
        }
        public bool IsServer
        {
            get { return m_bIsServer; }
            set { m_bIsServer = value; }
        }
        public int MaximumGamers
        {
            get { return m_maximumGamers; }
            // The setter can only lower the limit, because max(1, value) is capped by the current
            // value; with a limit of 8, setting 4 gives 4, setting 12 keeps 8 and setting 0 gives
            // 1.
            set { m_maximumGamers = Math.Min(Math.Max(1, value), m_maximumGamers); }
        }
        public int PrivateGamerSlots
        {
            get { return m_privateGamerSlots; }
            // Clamped to the range 0 to MaximumGamers; with 8 gamers, 10 becomes 8 and -1 becomes
            // 0.
            set { m_privateGamerSlots = Math.Min(Math.Max(0, value), m_maximumGamers); }
        }
        public int ResponseTimeLimit
        {
            get { return m_responseTimeLimit; }
            set { m_responseTimeLimit = value; }
        }
    }
}
