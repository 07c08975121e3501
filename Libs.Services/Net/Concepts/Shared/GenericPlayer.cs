/*
 * Base for a replicated player that keeps an id, a play state and an optional connection record,
 * and answers the AI, AFK, developer and invisibility queries from that record. Serialize writes
 * connection, id and state, then hands the writer to the subclass through SerializeEx; Deserialize
 * reads in the same order and then calls DeserializeEx, so the two subclass methods must agree on
 * their own field order. The connection is attached through SYS_SetConnectionRecord or by
 * deserialization.
 */
using Libs.Services.Net.Concepts.Facade;
using Libs.Services.Net.Shadow;
using Libs.Services.Net.Util;

namespace Libs.Services.Net.Concepts.Shared
{
	public abstract class GenericPlayer : IGenericPlayer, IShadowable, IGameState
	{
		// Member variables
		private IConnectionRecord m_connRec;
		private int m_id;
		private PlayerState m_playerState;
		private object m_tag;
		private ShadowTag m_shadowTag;

		// Abstract 
		protected abstract void SerializeEx(IShadowWriter writer, bool bIsClassFieldScan);
		protected abstract void DeserializeEx(IShadowReader reader);


		//
		// Construct with no values, for de-serialization
		//
		public GenericPlayer(ShadowConstructorOnly v)
		{
			// The id stays -1 until Deserialize reads the real one.
			m_id = -1;
		}

		//
		// Construct with id
		//
		public GenericPlayer(int id)
		{
			m_id = id;

			// Only this constructor applies defaults; because SetToDefaults is virtual and called
			// from the base constructor, an override runs before the derived constructor body.
			SetToDefaults();
		}

		//
		// Defaults
		//
		public virtual void SetToDefaults()
		{
			m_playerState = PlayerState.Playing;
		}

		//
		// Id
		//
		public int Id { get { return m_id; } }

		public bool IsConnId(byte connId)
		{
			return (m_connRec != null && m_connRec.ConnId == connId);
		}

		//
		// Connection object
		// - can be null for AI generated players! (always null in SP)
		//
		public IConnectionRecord Conn
		{
			get
			{
				return m_connRec;
			}
		}

		//
		// AI conditions
		//
		public bool IsAIControlled
		{
			get
			{
				// A player with no connection record counts as AI controlled, and as neither AFK
				// nor a developer in the properties below.
				return (m_connRec == null) || m_connRec.IsAIControlled;
			}
		}

		public bool IsAFK
		{
			get
			{
				return m_connRec != null && m_connRec.IsAFK;
			}
		}

		public bool IsDeveloper
		{
			get
			{
				return m_connRec != null && m_connRec.IsDeveloper;
			}
		}

		public bool IsInvisible
		{
			get
			{
				bool b = false;

				if (m_connRec != null)
				{
					return m_connRec.IsInvisible;
				}

				// Reached only with no connection record, where b is false, so the result is
				// false.
				return (b && IsDeveloper);
			}
		}

		public PlayerState PlayerState
		{
			get { return m_playerState; }
			set { m_playerState = value; }
		}

		public object Tag
		{
			get { return m_tag; }
			set { m_tag = value; }
		}

		public ShadowTag SYS_Tag
		{
			get { return m_shadowTag; }
			set { m_shadowTag = value; }
		}

		//
		// State
		//
		public void Serialize(IShadowWriter writer, bool bIsClassFieldScan)
		{
			writer.Write((IShadowable)m_connRec);
			writer.Write(m_id);
			writer.Write((int)m_playerState);

			SerializeEx(writer, bIsClassFieldScan);
		}

		public void Deserialize(IShadowReader reader)
		{
			reader.Read<IConnectionRecord>(out m_connRec);
			reader.Read(out m_id);
			int i;
			reader.Read(out i);
			m_playerState = (PlayerState)i;

			DeserializeEx(reader);
		}
		public virtual void DeserializationComplete() { }

		//
		// Connection object setup
		//
		public void SYS_SetConnectionRecord(IConnectionRecord rec)
		{
			m_connRec = rec;
		}
	}
}
