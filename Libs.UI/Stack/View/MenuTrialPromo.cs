/*
 * Shows a full-screen promo picture and closes after a fixed number of updates, on Accept, Back or
 * Cancel, or once the buy-game dialog it opens on Alt or Start has been dismissed. m_state moves
 * from Showing to ShowingMarketplace, which waits for focus to return, then to BeginClose, and
 * Update turns BeginClose into a single Close call.
 */
using BeltaRo.Input;
using BeltaRo.UI.Widgets;

using Libs.Render;
using Libs.Util;
using Libs.UI.Stack.Dialogs;
using Microsoft.Xna.Framework.Graphics;

namespace Libs.UI.Stack.View
{
	public class MenuTrialPromo : ViewMenu2
	{
		/// <summary>
		/// 60 * 30 / 2 = 900 Update calls spent in the Showing state.
		/// </summary>
		const int SHOW_TICKS = (int)((60.0f * 30.0f) / 2.0f);
		enum State
		{
			Showing,
			ShowingMarketplace,
			BeginClose,
			Closed
		}

		DrawQuad m_drawQuad;
		BasicEffect m_effect;
		Texture2D m_texBackground;

		State m_state;
		int m_ticks;
		public MenuTrialPromo(ViewBaseServices baseServices, string strPromoPic)
			: base(baseServices, false)
		{
			m_drawQuad = new DrawQuad(baseServices.Device);

			m_effect = new BasicEffect(baseServices.Device);
			m_texBackground = baseServices.ContentMgr.Load<Texture2D>(strPromoPic);

			m_state = State.Showing;
		}

		#region ViewMenu
		public override ViewRenderMode RenderMode
        {
            get
            {
                return ViewRenderMode.Solid;
            }
        }

        public override void OnEvent(ViewEvent viewEvent, bool b)
        {
            if (viewEvent == ViewEvent.Focus)
            {
                if (b)
                {
                    // Focus coming back while the buy dialog was up means that dialog has closed,
                    // so the promo closes as well.
                    if (m_state == State.ShowingMarketplace)
                        m_state = State.BeginClose;
                }
            }
            base.OnEvent(viewEvent, b);
        }

		public override void OnButtonStatusChanged(IViewMgr viewMgr, VirtualButtons btn, bool bPressed)
		{
			if (bPressed)
			{
				// Buttons count only while Showing, and the base menu's navigation is never called
				// from here.
				if (m_state == State.Showing)
				{
					switch (btn)
					{
						case VirtualButtons.MenuAlt:
						case VirtualButtons.MenuStart:
						{
							// Guide ensures that PlayerIndex won't be 'None'
							viewMgr.Push(new DlgBuyGame(m_baseServices, InputConfig.LastControllingPlayer, false));

							m_state = State.ShowingMarketplace;
							break;
						}

						case VirtualButtons.MenuBack:
						case VirtualButtons.MenuCancel:
						case VirtualButtons.MenuAccept:
						{
							m_state = State.BeginClose;
							break;
						}

						default:
						{
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Returning false leaves every widget event to ViewMenu2's default sounds and Back
		/// handling.
		/// </summary>
		protected override bool OnWidgetEvent(IViewMgr viewMgr, object sender, WidgetEvent widgetEvent)
		{
			return false;
		}


        public override void Update(IViewMgr viewMgr)
		{
			switch (m_state)
			{
				case State.Showing:
				{
					// Ticks advance only in Showing, so time spent in the buy dialog does not
					// count toward the timeout.
					m_ticks++;
					if (m_ticks >= SHOW_TICKS)
					{
						m_ticks = 0;
						m_state = State.BeginClose;
					}
					break;
				}

				case State.BeginClose:
				{
					// Moving to Closed first means Close is called only once.
					m_state = State.Closed;
					viewMgr.Close(this);
					break;
				}
			}

			base.Update(viewMgr);
		}
		
		public override void Draw()
		{
			m_effect.TextureEnabled = true;
			m_effect.Texture = m_texBackground;
			m_drawQuad.Draw(m_effect);

			base.Draw();
		}
		#endregion
	}
}
