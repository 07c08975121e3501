/*
 * Holds a game's players and the game state it reports, and shadows both through Serialize and
 * Deserialize in the same order. Each player slot points at a connection record: SwapSeats
 * exchanges those pointers, and the two IndexOfPlayer overloads find a slot by connection ID or by
 * record reference. State and StateChangeId are read from the wrapped game state rather than
 * stored here.
 */
namespace Libs.Services.Net.Concepts.Shared
{
    using Libs.Services.Net.Concepts.Facade;
    using Libs.Services.Net.Shadow;
    using Libs.Util.Container;

    public class GenericGame : IGenericGame, IGenericGameState, IShadowable
    {
        private IGenericGameState m_gameState;
        private DynamicArrayEx<IGenericPlayer> m_playerArray;
        private ShadowTag m_shadowTag;

        /// <summary>
        /// Shadow constructor: the game state and player array stay null until Deserialize fills
        /// them, so State and StateChangeId need that to run first.
        /// </summary>
        public GenericGame(ShadowConstructorOnly v)
        {
        }

        public GenericGame(IGenericGameState gameState, int maxPlayers)
        {
            this.m_gameState = gameState;
            this.m_playerArray = new DynamicArrayEx<IGenericPlayer>(maxPlayers, 0x80);
        }

        /// <summary>
        /// The player seated on from receives to, and the player seated on to receives from. If
        /// only one record is seated, that player takes the other record and the first record ends
        /// up unseated; if neither is seated, nothing changes. Every player must be a GenericPlayer
        /// or the cast throws.
        /// </summary>
        public void SwapSeats(IConnectionRecord from, IConnectionRecord to)
        {
            int index = this.IndexOfPlayer(from);
            int num2 = this.IndexOfPlayer(to);
            if (index >= 0)
            {
                ((GenericPlayer) this.m_playerArray[index]).SYS_SetConnectionRecord(to);
            }
            if (num2 >= 0)
            {
                ((GenericPlayer) this.m_playerArray[num2]).SYS_SetConnectionRecord(from);
            }
        }

        public int IndexOfPlayer(byte connId)
        {
            if (this.m_playerArray != null)
            {
                for (int i = 0; i < this.m_playerArray.Count; i++)
                {
                    IConnectionRecord conn = this.m_playerArray[i].Conn;
                    if ((conn != null) && (conn.ConnId == connId))
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Compares by reference, so a null rec matches the first player with no connection.
        /// </summary>
        public int IndexOfPlayer(IConnectionRecord rec)
        {
            if (this.m_playerArray != null)
            {
                for (int i = 0; i < this.m_playerArray.Count; i++)
                {
                    if (this.m_playerArray[i].Conn == rec)
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        public virtual void Serialize(IShadowWriter writer, bool bIsClassFieldScan)
        {
            writer.Write((IShadowable) this.m_playerArray);
            writer.Write((IShadowable) this.m_gameState);
        }

        /// <summary>
        /// Must read in the order Serialize writes: player array, then game state.
        /// </summary>
        public virtual void Deserialize(IShadowReader reader)
        {
            reader.Read<DynamicArrayEx<IGenericPlayer>>(out this.m_playerArray);
            reader.Read<IGenericGameState>(out this.m_gameState);
        }

        public virtual void DeserializationComplete()
        {
        }

        public IDynamicArray<IGenericPlayer> PlayerArrayEx
        {
            get
            {
                return this.m_playerArray;
            }
        }

        public IConstArray<IGenericPlayer> PlayerArray
        {
            get
            {
                return this.m_playerArray;
            }
        }

        public int StateChangeId
        {
            get
            {
                return this.m_gameState.StateChangeId;
            }
        }

        public GameState State
        {
            get
            {
                return this.m_gameState.State;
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
