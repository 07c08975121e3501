/*
 * Per-gamer entry kept by the server shadow manager, pairing the gamer with a connection state and
 * a tick counter that callers read and update through TimeoutTicks.
 */
using Libs.Util.Container;
using Libs.Services.Net.Shadow.Shared;

namespace Libs.Services.Net.Shadow.Server
{
	//
	// Stores information about a gamer
	//
	//  ShadowManagerServer(1)	----------- (n) ShadowManagerServerRecord 
	//
	internal class ShadowManagerServerRecord
	{
		//~~~~~~~~~~~~~~~~~~~~~~//
		//
		// VARIABLES
		//

		// Member attrib
		public ShadowManagerServer.State State;

		// Mapped fields
		private IVirtualGamer m_gamer;
		private int m_timeoutTicks;

		//~~~~~~~~~~~~~~~~~~~~~~//
		//
		// PROPERTIES
		//
		public IVirtualGamer Gamer
		{
			get { return m_gamer; }
		}

		public int TimeoutTicks
		{
			get { return m_timeoutTicks; }
			set { m_timeoutTicks = value; }
		}

		//~~~~~~~~~~~~~~~~~~~~~~//
		//
		// METHODS
		//
		public ShadowManagerServerRecord(IVirtualGamer gamer)
		{
			// Every record starts Connected with its counter at zero.
			this.State = ShadowManagerServer.State.Connected;
			m_gamer = gamer;
			m_timeoutTicks = 0;
		}
	}
}
