/*
 * Keeps saved profile data for four local player slots, each with its own DBTableMgr built from
 * the same table registry and its own command queue through which loads and saves run. Save
 * serializes a slot and queues the bytes under the slot's database name; Load queues a reload;
 * Update must be called regularly so each queue processes its commands, and CmdPending reports
 * outstanding work. A gamer signing in or out, or a storage device change, queues reloads for the
 * affected slots, and Dispose unhooks the sign-in events and releases the queues.
 */
using System;
using Libs.Services.Storage.DB;
using Libs.Util.Xna;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.GamerServices;
using BeltaRo.Container;

namespace Libs.Services.Storage.Profile
{
	//
	//
	//
	public class ProfileMgr : IDisposable
	{
		// 
		// Private internal classes
		//

		private int m_lastDeviceHash;

		private CmdQueue[] m_cmdQueue;

		private IDBTableRegistry m_registry;

		/// <summary>
		/// One table manager per slot, indexed by the value Convert returns for a PlayerIndex.
		/// </summary>
		private DBTableMgr[] m_persistencePlayer = new DBTableMgr[4];

		private bool m_bIsDisposed;

		//
		//
		//
		public ProfileMgr(IDBTableRegistry registry)
		{
			m_registry = registry;

			for (int i = 0; i < 4; i++)
			{
				m_persistencePlayer[i] = new DBTableMgr(m_registry);
				// Every slot starts with default tables under the name "default" until a load
				// replaces them.
				m_persistencePlayer[i].SetToDefault("default");
			}

			m_cmdQueue = new CmdQueue[4];
			for (int i = 0; i < m_cmdQueue.Length; i++)
			{
				// Queue i is built with manager i, keeping queues and managers paired by index.
				m_cmdQueue[i] = new CmdQueue(i.Convert(), m_persistencePlayer[i]);
			}

			// Hook up sign in / sign out
			SignedInGamer.SignedIn += new EventHandler<SignedInEventArgs>(SignedInGamer_SignedIn);
			SignedInGamer.SignedOut += new EventHandler<SignedOutEventArgs>(SignedInGamer_SignedOut);
		}

		~ProfileMgr()
		{
			Dispose();
		}

		//
		//
		//
		public void Dispose()
		{
			if (!m_bIsDisposed)
			{
				// Removing a freshly created delegate works because delegates for the same method
				// and target compare equal.
				SignedInGamer.SignedIn -= new EventHandler<SignedInEventArgs>(SignedInGamer_SignedIn);
				SignedInGamer.SignedOut -= new EventHandler<SignedOutEventArgs>(SignedInGamer_SignedOut);

				// Release the queues
				if (m_cmdQueue != null)
				{
					for (int i = 0; i < m_cmdQueue.Length; i++)
					{
						m_cmdQueue[i].Dispose();
						m_cmdQueue[i] = null;
					}

					m_cmdQueue = null;
				}
			}

			m_bIsDisposed = true;
		}

		//
		//
		public void SetDevice(StorageDevice device)
		{
			// Find out if the device changed
			if (device != null)
			{
				int deviceHash = device.GetHashCode();

				// Devices are told apart by hash code alone; the first device triggers a reload
				// unless its hash equals the initial zero.
				if (deviceHash != m_lastDeviceHash)
				{
					m_lastDeviceHash = device.GetHashCode();

					// Reload the whole thing
					for (int i = 0; i < 4; i++)
					{
						// A device change queues a reload for all four slots.
						Load(i.Convert());
					}
				}
			}
		}

		//
		// Signed in: reload profile
		//
		public void SignedInGamer_SignedIn(object sender, SignedInEventArgs e)
		{
			try
			{
				SignedInGamer sig = e.Gamer;
				// Sign-in and sign-out both queue a reload of that gamer's slot, and a failure is
				// logged rather than thrown back into the event.
				Load(sig.PlayerIndex);
			}

			catch (Exception ex)
			{
				Libs.Util.DebugEx.ExceptionLog.Add(Libs.Util.DebugEx.LogEntryType.InterestingException, ex);
			}
		}


		//
		// Signed out: reload profile
		//
		void SignedInGamer_SignedOut(object sender, SignedOutEventArgs e)
		{
			try
			{
				SignedInGamer sig = e.Gamer;
				Load(sig.PlayerIndex);
			}
			catch (Exception ex) { Libs.Util.DebugEx.ExceptionLog.Add(Libs.Util.DebugEx.LogEntryType.InterestingException, ex); }
		}


		//
		// Save profile
		//
		public void Save(PlayerIndex playerIndex)
		{
			int idx = playerIndex.Convert();

			DBTableMgr table = m_persistencePlayer[idx];

			// Passing true records this snapshot as the saved state, so IsDirty reports false
			// until the table contents change.
			FixedSerializedArray data = table.Serialize(true);

			ICmd cmd = new Save(table.DBName, data.AsBytes, data.Length);

			CmdQueue cmdQueue = m_cmdQueue[idx];
			if (cmdQueue != null)
			{
				cmdQueue.AddCmd(cmd);
			}
		}

		//
		// Load profile
		//
		public void Load(PlayerIndex playerIndex)
		{
			int idx = playerIndex.Convert();
			ICmd cmd = new Load();

			CmdQueue queue = m_cmdQueue[idx];
			if (queue != null)
			{
				queue.AddCmd(cmd);
			}
		}


		//
		// Are there still commands left?
		//
		public bool CmdPending
		{
			get
			{
				bool b = false;
				for (int i = 0; i < 4; i++)
				{
					if (m_cmdQueue[i] != null)
					{
						// Any one queue with pending work makes the result true.
						if (m_cmdQueue[i].CmdPending) b = true;
					}
				}

				return b;
			}
		}


		//
		// Is the data in need of saving?
		//
		public bool IsDirty(PlayerIndex gamerIndex)
		{
			// Compares a fresh serialization of the slot with the last saved or loaded bytes.
			return m_persistencePlayer[gamerIndex.Convert()].IsDirty;
		}

		//
		//
		//
		public void Update()
		{
			for (int i = 0; i < m_cmdQueue.Length; i++)
			{
				if (m_cmdQueue[i] != null)
				{
					m_cmdQueue[i].Update();
				}
			}
		}

		public IDBTableMgr GetPersistencePlayer(PlayerIndex gamerIndex)
		{
			int idx = gamerIndex.Convert();
			// Returns the live manager, so changes made through it are what the next Save writes.
			return m_persistencePlayer[idx];
		}
	}
}
