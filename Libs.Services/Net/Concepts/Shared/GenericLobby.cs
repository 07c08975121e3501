/*
 * Shared lobby state: a connection array sized for players plus spectators, the current GameState
 * with a change counter, the dev-server flag, the award manager, the synchronized leaderboard and
 * the game. Subclasses change state only through SetState, which bumps the counter, and supply the
 * award manager, leaderboard and game through the protected setters. Serialize and Deserialize
 * carry these in one fixed order; MaxPlayers and Tag are not part of that stream.
 */
namespace Libs.Services.Net.Concepts.Shared
{
    using Libs.Services.Net.Concepts.Facade;
    using Libs.Services.Net.Shadow;
    using Libs.Util.Container;
    using System;

    public abstract class GenericLobby<T> : IGenericLobby<T>, IGenericLobbyBase, IGenericGameState, IGenericConnectionMgr, IShadowable where T: class,IGenericGame
    {
        private DynamicArrayEx<IConnectionRecord> m_connections;
        private ChangeIdValue m_stateChangeId;
        private GameState m_gameState;
        private IAwardInfoMgr m_awardInfoMgr;
        private ISyncLeaderboard m_syncLeaderboard;
        private int m_maxPlayers;
        private T m_game;
        private bool m_bIsDevServer;
        private object m_tag;
        private ShadowTag m_shadowTag;

        /// <summary>
        /// Shadow constructor: fields stay unset until Deserialize, and MaxPlayers stays 0 because
        /// it is never read back.
        /// </summary>
        public GenericLobby(ShadowConstructorOnly v)
        {
        }

        /// <summary>
        /// Negative counts are clamped to zero before sizing, so maxPlayers 4 and maxSpectators -1
        /// give a capacity of 4.
        /// </summary>
        public GenericLobby(int maxPlayers, int maxSpectators, int classIdConnectionRecord)
        {
            maxPlayers = Math.Max(0, maxPlayers);
            maxSpectators = Math.Max(0, maxSpectators);
            int capacity = maxPlayers + maxSpectators;
            this.m_maxPlayers = maxPlayers;
            this.m_connections = new DynamicArrayEx<IConnectionRecord>(capacity, classIdConnectionRecord);
        }

        /// <summary>
        /// Linear search by ConnId; returns null when no record matches or the array has not been
        /// set.
        /// </summary>
        public IConnectionRecord GetConnection(byte connId)
        {
            if (this.m_connections != null)
            {
                for (int i = 0; i < this.m_connections.Count; i++)
                {
                    if (this.m_connections[i].ConnId == connId)
                    {
                        return this.m_connections[i];
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// StateChangeId moves only on an actual transition, so setting the current state again
        /// leaves it unchanged. The counter is copied out, changed and stored back into the field.
        /// </summary>
        protected void SetState(GameState state)
        {
            if (state != this.m_gameState)
            {
                this.m_gameState = state;
                ChangeIdValue value2 = this.m_stateChangeId;
                value2.Change();
                this.m_stateChangeId = value2;
            }
        }

        public abstract void SelectSeat(byte fromConnId, int toPlayerIdx);
        public abstract void KickPlayer(byte kickPlayerConnId);
        /// <summary>
        /// This field order is the stream order and must match Deserialize exactly; the counter and
        /// the enum are written as ints.
        /// </summary>
        public virtual void Serialize(IShadowWriter writer, bool bIsClassFieldScan)
        {
            writer.Write((IShadowable) this.m_connections);
            writer.Write((int) this.m_stateChangeId);
            writer.Write((int) this.m_gameState);
            writer.Write(this.m_bIsDevServer);
            writer.Write((IShadowable) this.m_awardInfoMgr);
            writer.Write((IShadowable) this.m_syncLeaderboard);
            writer.Write((IShadowable) this.m_game);
        }

        /// <summary>
        /// num2 receives the change counter and num the state, matching the order Serialize writes
        /// them; both are applied only after every read has finished.
        /// </summary>
        public virtual void Deserialize(IShadowReader reader)
        {
            int num;
            int num2;
            reader.Read<DynamicArrayEx<IConnectionRecord>>(out this.m_connections);
            reader.Read(out num2);
            reader.Read(out num);
            reader.Read(out this.m_bIsDevServer);
            reader.Read<IAwardInfoMgr>(out this.m_awardInfoMgr);
            reader.Read<ISyncLeaderboard>(out this.m_syncLeaderboard);
            reader.Read<T>(out this.m_game);
            this.m_gameState = (GameState) num;
            this.m_stateChangeId.SYS_SetId(num2);
        }

        public virtual void DeserializationComplete()
        {
        }

        /// <summary>
        /// Writable view for subclasses, which fill the array; outside code gets only the read-only
        /// Connections.
        /// </summary>
        protected IDynamicArray<IConnectionRecord> ConnectionsEx
        {
            get
            {
                return this.m_connections;
            }
        }

        /// <summary>
        /// These setters let the subclass supply the objects that Serialize writes out.
        /// </summary>
        protected IAwardInfoMgr AwardInfoMgrEx
        {
            set
            {
                this.m_awardInfoMgr = value;
            }
        }

        protected ISyncLeaderboard SyncLeaderboardEx
        {
            set
            {
                this.m_syncLeaderboard = value;
            }
        }

        /// <summary>
        /// Only a setter is exposed; the public Game property reads the same field.
        /// </summary>
        protected virtual T GameEx
        {
            set
            {
                this.m_game = value;
            }
        }

        public int MaxPlayers
        {
            get
            {
                return this.m_maxPlayers;
            }
        }

        public IConstArray<IConnectionRecord> Connections
        {
            get
            {
                return this.m_connections;
            }
        }

        public int StateChangeId
        {
            get
            {
                return (int) this.m_stateChangeId;
            }
        }

        public GameState State
        {
            get
            {
                return this.m_gameState;
            }
        }

        public IAwardInfoMgr AwardInfoMgr
        {
            get
            {
                return this.m_awardInfoMgr;
            }
        }

        public ISyncLeaderboard SyncLeaderboard
        {
            get
            {
                return this.m_syncLeaderboard;
            }
        }

        public T Game
        {
            get
            {
                return this.m_game;
            }
        }

        public bool IsDevServer
        {
            get
            {
                return this.m_bIsDevServer;
            }
            set
            {
                this.m_bIsDevServer = value;
            }
        }

        public object Tag
        {
            get
            {
                return this.m_tag;
            }
            set
            {
                this.m_tag = value;
            }
        }

        public ShadowTag SYS_Tag
        {
            get
            {
                return this.m_shadowTag;
            }
            set
            {
                this.m_shadowTag = value;
            }
        }
    }
}
