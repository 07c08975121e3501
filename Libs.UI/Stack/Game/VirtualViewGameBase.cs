/*
 * Hosts one or more game views over a shared IVirtualNet inside a single stack view, sending input
 * to the active game and closing itself when the session ends or a game asks to close. A live
 * session has one game; a simulation has one per local player, and Draw can tile these using
 * per-player render targets that Prepare fills and Render copies to the screen. m_state is set by
 * callbacks and close requests and is acted on only in Update while the view has focus.
 * m_activeView follows whichever game has a pending command.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using BeltaRo.Input;

using Libs.Services.Net;
using Libs.UI.Properties;
using Libs.UI.Stack.Dialogs;
using Libs.UI.Stack.View;
using System.Collections;
using Microsoft.Xna.Framework.Net;
using Libs.Services;
using Config = Libs.Util.Config;

namespace Libs.UI.Stack.Game
{
	/// <summary>
	/// 
	/// This class is used to encapsulate all virtual views...
	/// 
	/// </summary>
	public abstract class VirtualViewGameBase<T, VIEWGAME> : ViewBaseEx
		where T : ViewBaseServices
		where VIEWGAME : IViewGame
	{
		protected T m_baseServices;

		IVirtualNet m_net;
		protected List<VIEWGAME> m_games = new List<VIEWGAME>();

		RenderTarget2D[] m_renderTarget;
		bool m_bMultiView;

		enum State
		{
			Normal,
			Disconnected,
			ForceClose,
			Closed
		}
		State m_state;

		int m_activeView;
		bool m_bHasFocus;

		DevShadowStats m_devShadowStats;

		// derived class provides a concrete viewgame override
		protected abstract VIEWGAME NewViewGame(PlayerIndex playerIndex, int idx, object tag);

		// derived class says if the stats should be drawn
		protected abstract bool DevShowShadowStats { get; }

		protected abstract void DEBUG_SyncCheck();

		protected IVirtualNet Net
		{
			get { return m_net; }
		}

		public VirtualViewGameBase(T baseServices, PlayerIndex playerIndex, IVirtualNet net, int localPlayerCount, int maxPlayers, object tag)
			: base(baseServices)
		{
			m_state = State.Normal;

			m_baseServices = baseServices;
			m_net = net;

			// Render targets are only needed when several local players can be tiled; with one
			// local player the array stays null and Prepare and Render skip it.
			if (localPlayerCount > 1)
				m_renderTarget = new RenderTarget2D[localPlayerCount];

			m_devShadowStats = new DevShadowStats(baseServices, net);

			// A live session runs a single game with index -1; a simulation builds one game per
			// local player, with indexes 0 to localPlayerCount - 1, and starts in tiled
			// multi-view.
			if (net.IsSimulation == false)
			{
                m_games.Add(NewViewGame(playerIndex, -1, tag));
			}
			else
			{
				for (int i = 0; i < localPlayerCount; ++i)
                    m_games.Add(NewViewGame(playerIndex, i, tag));

				m_bMultiView = true;
			}


			// The handler only flags the state; the dialog and the close happen in a later focused
			// Update.
			net.NotificationMgr.SessionEnded += OnSessionEnded;

			IsResident = true;
		}

		~VirtualViewGameBase()
		{
			Dispose();
		}

		/// <summary>
		/// Returns early once disposed; otherwise disposes each non-null game before the base view.
		/// </summary>
		public override void Dispose()
		{
			if (IsDisposed)
				return;

			foreach (VIEWGAME viewgame in m_games)
			{
				if (viewgame != null)
					viewgame.Dispose();
			}

			base.Dispose();
		}

		/// <summary>
		/// Callback given to MenuAreYouSure: a null result requests a forced close, which Update
		/// carries out on its next focused pass; any other result changes nothing.
		/// </summary>
		public void OnCloseRecipient(object result)
		{
			if (result == null)
				m_state = State.ForceClose;
		}

		public override void OnEvent(ViewEvent viewEvent, bool b)
		{
			if (viewEvent == ViewEvent.Focus)
				m_bHasFocus = b;

			base.OnEvent(viewEvent, b);
		}

		/// <summary>
		/// Only presses open the dialog or run the debug actions, but every press and release is
		/// forwarded to the active game, with the index check as a guard.
		/// </summary>
		public override void OnButtonStatusChanged(IViewMgr viewMgr, VirtualButtons btn, bool bPressed)
		{
			if (bPressed)
			{
				switch (btn)
				{
                    case VirtualButtons.MenuCancel:
						viewMgr.Push(new MenuAreYouSure(m_baseServices, OnCloseRecipient));
						break;

					default:
						break;
				}

				if (Config.DebugEnabled)
				{
					// DEBUG: DEV buttons get funky here; it's intention
					switch (btn)
					{
                        case VirtualButtons.MenuGuide:
							if (m_games.Count > 1)
								m_bMultiView = !m_bMultiView;
							else
								m_bMultiView = false;
							break;

                        case VirtualButtons.DevForward:
							LocateNextActivePlayer();
							break;
					}
				}
			}

			if (m_activeView < m_games.Count)
				m_games[m_activeView].OnButtonStatusChanged(viewMgr, btn, bPressed);
		}

		public override void Update(IViewMgr viewMgr)
		{
			if (IsDisposed)
				return;

			if (m_bHasFocus)
			{
				switch (m_state)
				{
					case State.Disconnected:
					{
						string captionT, strT;
						captionT = Strings.TEXT_SESSIONENDEDCAPTION;
						strT = Strings.TEXT_SESSIONENDED;
						viewMgr.Push(new InfoDialog(m_baseServices, captionT, string.Empty, strT));

						viewMgr.Close(this);
						m_state = State.Closed;
						break;
					}

					case State.ForceClose:
					{
						viewMgr.Close(this);
						m_state = State.Closed;
						break;
					}
				}
			}

			// When the active game has no pending command, focus moves on to the next game that
			// has one, so input follows the player who must act.
			VIEWGAME viewgame = m_games[m_activeView];

			if (viewgame.DEBUG_HasPendingCmd == false)
				LocateNextActivePlayer();

			// Both locals read the same element, so the active game is focused exactly when it
			// still has a pending command after the search.
			VIEWGAME viewGameActive = m_games[m_activeView];
			VIEWGAME viewGameFocused = m_games[m_activeView];
			viewGameActive.SetFocus(viewGameFocused.DEBUG_HasPendingCmd);

			for (int i = 0; i < m_games.Count; ++i)
			{
				VIEWGAME viewGame = m_games[i];
				viewGame.Update(viewMgr);

				// A close request from any game becomes ForceClose, which takes effect on a later
				// focused Update.
				if (m_games[i].CloseRequested == true)
					m_state = State.ForceClose;
			}

			m_devShadowStats.Visible = DevShowShadowStats;
			m_devShadowStats.Update();
		}

		public override void ResidentUpdate(IViewMgr viewMgr)
		{
			m_net.Update();

			if (Config.DebugEnabled)
				DEBUG_SyncCheck();

			base.ResidentUpdate(viewMgr);
		}

		public override void Draw()
		{
			if (IsDisposed)
				return;

			GraphicsDevice device = m_baseServices.Device;

			// Example on a 1280x720 viewport: w = 640 and h = 360. Two games stack as full-width
			// halves at y 0 and 360; three put game 0 across the top and games 1 and 2 side by
			// side below; four fill the quadrants. Counts above four draw no game.
			if (m_bMultiView == false)
			{
				// just draw regularly, no rendertarget
				if (m_activeView < m_games.Count)
				{
                    VIEWGAME viewGame = m_games[m_activeView];
					viewGame.Draw();
				}
			}
			else
			{
				// considerably more complex!
				Viewport vp;
				int w, h;

				vp = device.Viewport;
				w = vp.Width / 2;
				h = vp.Height / 2;

				switch (m_games.Count)
				{
					case 1:
						m_games[0].Draw();
						break;

					case 2:
						Prepare();

						Render(new Rectangle(0, 0, vp.Width, h), 0);
						Render(new Rectangle(0, h, vp.Width, h), 1);

						break;

					case 3:
						Prepare();

						Render(new Rectangle(0, 0, vp.Width, h), 0);
						Render(new Rectangle(0, h, w, h), 1);
						Render(new Rectangle(w, h, w, h), 2);
						break;

					case 4:
						Prepare();

						Render(new Rectangle(0, 0, w, h), 0);
						Render(new Rectangle(w, 0, w, h), 1);
						Render(new Rectangle(0, h, w, h), 2);
						Render(new Rectangle(w, h, w, h), 3);
						break;
				}
			}


			m_devShadowStats.Draw();
		}


		/// <summary>
		/// Scans forward from the slot after the current one, wrapping to 0, for at most Count
		/// steps, and stops at the first game with a pending command. With 3 games and active 1 it
		/// checks 2, then 0, then 1; if none qualifies it ends on the starting index.
		/// </summary>
		void LocateNextActivePlayer()
		{
			// Deactivate currently focused
            VIEWGAME games = m_games[m_activeView];
            games.SetFocus(false);

			// Find next active
			int newActive = m_activeView;
			for (int i = 0; i < m_games.Count; i++)
			{
				newActive++;
				if (newActive >= m_games.Count)
					newActive = 0;

                VIEWGAME viewgames = m_games[newActive];
				if (viewgames.DEBUG_HasPendingCmd == true)
					break;
			}

			m_activeView = newActive;

			// Active newly focused
			m_games[m_activeView].SetFocus(true);
		}

		/// <summary>
		/// Each target copies the back buffer's size, format, depth format and multisample count,
		/// so Render scales a full-screen image into its tile; a target is rebuilt when disposed or
		/// when the back buffer changes.
		/// </summary>
		void Prepare()
		{
			GraphicsDevice device = m_baseServices.Device;

			#region Safety to create rendertargets when it looks like they needed..
			if ((m_games.Count > 1) && (m_renderTarget != null))
			{
				// Need to regenerate multi-view rendertargets
				int width, height;
				SurfaceFormat format;
				width = device.PresentationParameters.BackBufferWidth;
				height = device.PresentationParameters.BackBufferHeight;
				format = device.PresentationParameters.BackBufferFormat;

				int multisample;
				multisample = device.PresentationParameters.MultiSampleCount;

				for (int i = 0; i < m_games.Count; ++i)
				{
					RenderTarget2D rt = m_renderTarget[i];
					if (rt != null && (rt.IsDisposed || rt.Width != width || rt.Height != height || rt.Format != format))
					{
						rt.Dispose();
						rt = null;
					}

					if (rt == null)
						m_renderTarget[i] = new RenderTarget2D(device, width, height, 
										false, format, device.PresentationParameters.DepthStencilFormat, multisample, RenderTargetUsage.DiscardContents);
				}
			}
			#endregion

			// Go ahead and do the render into each target...
			if (m_renderTarget != null)
			{
				// Resetting target 0 to null after each game sends output back to the back buffer
				// before the next game draws and before Render reads the textures.
				for (int i = 0; i < m_games.Count; ++i)
				{
					device.SetRenderTarget(0, m_renderTarget[i]);
					m_games[i].Draw();
					device.SetRenderTarget(0, null);
				}
			}
		}

		/// <summary>
		/// The active game is tinted white and the others gray, marking who has the input; a
		/// missing array or an out-of-range index draws nothing.
		/// </summary>
		void Render(Rectangle dstRect, int idx)
		{
			if (m_renderTarget != null && idx >= 0 && idx < m_renderTarget.Length)
			{
				// Draw into the view...
				SpriteBatch sb = m_baseServices.SpriteBatch;
				sb.Begin(SpriteBlendMode.AlphaBlend);
				sb.Draw(m_renderTarget[idx].GetTexture(), dstRect,
						idx == m_activeView ? Color.White : Color.Gray  );
				sb.End();
            }
		}

		public void OnSessionEnded()
		{
			m_state = State.Disconnected;
		}
    }
}
