/*
 * Polling state machine driven by Update: it looks for a signed-in Live account that may join
 * online sessions, runs NetCmdUpdateP2P for it at low priority through the arbiter, then sleeps
 * for the configured time before checking again. With no such account, or a refused request, it
 * goes straight to sleep. Update has no case for UpdateP2PWait, so the machine idles there until
 * OnP2PUpdateComplete moves it on.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

using Libs.Util.Threading.ActiveObjects;


namespace Libs.Services.Net.Util.P2P
{
	public class P2PMgr
	{
		private enum State
		{
			CheckForGoldAccount,
			UpdateP2P,
			UpdateP2PWait,
			SleepInit,
			Sleep,
		}

		private INetCmdArbiter m_netCmdArbiter;
		private HostNetConfig m_hostNetConfig;
		private State m_state;
		private DateTime m_sleepStartTime;
		private PlayerIndex m_validGamerPlayerIndex;
		private IServiceConfigP2P m_config;


		public P2PMgr(INetCmdArbiter netCmdArbiter, HostNetConfig hostNetConfig, ServiceConfigP2P p2pConfig)
		{
			m_netCmdArbiter = netCmdArbiter;
			m_hostNetConfig = hostNetConfig;
			m_config = p2pConfig;
			m_state = State.CheckForGoldAccount;
		}

		public void Update()
		{
			switch (m_state)
			{
				case State.CheckForGoldAccount:
				DoCheckForGoldAccount();
				break;

				case State.UpdateP2P:
				DoUpdateP2P();
				break;

				case State.SleepInit:
				DoSleepInit();
				break;

				case State.Sleep:
				DoSleep();
				break;
			}
		}

		private void DoCheckForGoldAccount()
		{
			SignedInGamer validGamer = LocateGoldAccount();
			if (null != validGamer)
			{
				m_validGamerPlayerIndex = validGamer.PlayerIndex;
				m_state = State.UpdateP2P;
			}
			else
			{
				m_state = State.SleepInit;
			}
		}

		private void DoUpdateP2P()
		{
			// Set before RequestRun so that OnP2PUpdateComplete, which acts only in UpdateP2PWait,
			// finds the wait state whenever it runs.
			m_state = State.UpdateP2PWait;
			NetCmdUpdateP2P p2pCmd = new NetCmdUpdateP2P(m_config, m_hostNetConfig, m_validGamerPlayerIndex);
			if (! m_netCmdArbiter.RequestRun(p2pCmd, AOPriority.Low, OnP2PUpdateComplete))
			{
				m_state = State.SleepInit;
			}
		}

		private void DoSleepInit()
		{
			m_state = State.Sleep;
			m_sleepStartTime = DateTime.UtcNow;
		}

		private void DoSleep()
		{
			// SleepTime is in seconds; with SleepTime 30 and a sleep starting at t=0, the first
			// Update at or after t=30 ends it.
			if ((DateTime.UtcNow - m_sleepStartTime).TotalSeconds >= m_config.SleepTime)
			{
				m_state = State.CheckForGoldAccount;
			}
		}


		private SignedInGamer LocateGoldAccount()
		{
			// Players One to Four are checked in order, so the lowest qualifying player index
			// wins.
			SignedInGamer gold = Gamer.SignedInGamers[PlayerIndex.One];
			if (IsValidGoldAccount(gold))
				return gold;

			gold = Gamer.SignedInGamers[PlayerIndex.Two];
			if (IsValidGoldAccount(gold))
				return gold;

			gold = Gamer.SignedInGamers[PlayerIndex.Three];
			if (IsValidGoldAccount(gold))
				return gold;

			gold = Gamer.SignedInGamers[PlayerIndex.Four];
			if (IsValidGoldAccount(gold))
				return gold;

			return null;
		}

		private Boolean IsValidGoldAccount(SignedInGamer gamer)
		{
			if (gamer == null)
				return false;
			if (! gamer.IsSignedInToLive)
				return false;
			if (! gamer.Privileges.AllowOnlineSessions)
				return false;
			return true;
		}

		private void OnP2PUpdateComplete(AOResult result)
		{
			// Checking this is important! See DoUpdateP2P().
			if (m_state == State.UpdateP2PWait)
			{
				// Success and failure both lead to the same sleep before the next account check.
				m_state = State.SleepInit;
			}
		}

	} // class P2PMgr
}
