using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Libs.Core.WindowManager;
using Libs.Services.Framework;
using Libs.UI.Properties;
using Libs.Util;
using Libs.Util.Xna;
using BeltaRo.Input;
using BeltaRo.Render;
using BeltaRo.Transition;

namespace Libs.UI.Stack
{
	/// <summary>
	/// Trial-mode banner: a BlackMenu box with wrapped text and a "Buy now" prompt that fades in
	/// while the game runs as a trial. The owner is expected to call Update each frame to set the
	/// fade target, size and position, then Draw, which skips drawing until the fade is visible,
	/// and to route buttons through OnButtonStatusChanged.
	/// </summary>
	public class TrialDlg
	{
		public string Text {
			get { return m_textWrapTrial.Text; }
			set { m_textWrapTrial.Text = value; }
		}
		public TrialDlg(ViewBaseServices baseServices, string text)
		{
			m_baseServices = baseServices;
			m_textWrapTrial = new Render.TextWrapRect(
							baseServices.Device,
							baseServices.SpriteBatch,
							baseServices.UITexMgr.MenuArrow,
							baseServices.UITexMgr.FontSmall, 20);
			
			m_blackTrialMenu = new BlackMenu(baseServices.Device, baseServices.UITexMgr.MenuBackground);
			
			m_textWrapTrial.Text = text;
		}
		
		bool m_bInBuy;
		ViewBaseServices m_baseServices;
		
		#region Local Variables
		// Assets
		BlackMenu m_blackTrialMenu;
		Render.TextWrapRect m_textWrapTrial;
		// Window Sizes
		Point m_trialWinSize = new Point(512,112);
		// Trial Entry Animations
		TransitionValue m_blackTrialMenuAlpha = new TransitionValue(20);
		#endregion
		
		#region Public Methods
		/// <summary>
		/// Returns true only when a press of CrossAlt in trial mode pushed the buy dialog, so the
		/// caller can treat the button as consumed.
		/// </summary>
		public bool OnButtonStatusChanged(IViewMgr viewMgr, VirtualButtons btn, bool bPressed)
		{
			// Buy now btn
			if (GuideEx.IsTrialMode && btn == VirtualButtons.CrossAlt)
			{
				if (bPressed)
				{
					if (!m_bInBuy)
					{
						viewMgr.Push(new Dialogs.DlgBuyGame(m_baseServices, InputConfig.LastControllingPlayer, false));
						return true;
					}
					else
					{
						m_bInBuy = false;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Position as fractions of the viewport: 0.5 centres the box horizontally and 0.1 puts it
		/// a tenth of the way down.
		/// </summary>
		float m_hackX = 0.5f;
		float m_hackY = 0.1f;
		
		public float HackXPos
		{
			get { return m_hackX; }
			set { m_hackX = value; }
		}
		
		public float HackYPos
		{
			get { return m_hackY; }
			set { m_hackY = value; }
		}
			
		public Point HackSize
		{
			get { return m_trialWinSize; }
			// Copies the value into a new Point.
			set { m_trialWinSize = new Point(value.X, value.Y); }
		}

		public void Update(bool bForceDisable)
		{
			Viewport viewport = m_baseServices.Device.Viewport;
			
			m_blackTrialMenu.Width = m_trialWinSize.X;
			m_blackTrialMenu.Height = m_trialWinSize.Y;
			// Targets 0.9 in trial mode unless forced off, otherwise 0, so the box fades out
			// rather than vanishing.
			m_blackTrialMenuAlpha.Value = (!bForceDisable && GuideEx.IsTrialMode ?  0.9f : 0);
			m_blackTrialMenuAlpha.Update();

			// Black Box
			if (800 < viewport.Width)
			{
				float xpos = viewport.Width*m_hackX;
				// The box centre sits half its height below the HackY line: at 1280x720 with the
				// defaults, x = 640 and y = 72 + 112/2 = 128, before conversion out of screen
				// space.
				float ypos = viewport.Height*m_hackY +  m_blackTrialMenu.Height / 2;

				Vector3 winpos = new Vector3(xpos, ypos, 0);
				BeltaRo.Math2.MathHelperEx.FromScreenSpace(viewport.Width, viewport.Height, ref winpos, out winpos);
				m_blackTrialMenu.Position = winpos;
			}
			// Insets the text 16 on each side horizontally and 10 vertically from the box.
			Rectangle trianTextWinSize = m_blackTrialMenu.ScreenSpaceRect;
			trianTextWinSize.X += 16;	trianTextWinSize.Width -= 32;
			trianTextWinSize.Y += 10;	trianTextWinSize.Height -= 20;

			m_textWrapTrial.Color = new Vector4(1,1,1,1);
			m_textWrapTrial.Alpha = m_blackTrialMenuAlpha.Value;
			m_textWrapTrial.Rect = trianTextWinSize;
			m_textWrapTrial.Update();
		}

		public void Draw()
		{
			ITextureManager texMenu = m_baseServices.UITexMgr;
			GraphicsDevice device = m_baseServices.Device;
			SpriteBatch spriteBatch = m_baseServices.SpriteBatch;
			SpriteFont fontSmall = m_baseServices.UITexMgr.FontSmall;

			float alpha = m_blackTrialMenuAlpha.Value;
			// Skips all drawing while the fade is effectively invisible.
			if (0.001f <= alpha)
			{
				m_blackTrialMenu.Alpha = alpha;
				m_blackTrialMenu.Draw();
				m_textWrapTrial.Draw();

				Rectangle winRect = m_blackTrialMenu.ScreenSpaceRect;
				// The prompt row is 34 high and ends 10 above the box bottom.
				winRect.Y = winRect.Bottom - 34-10;	winRect.Height = 34;
				TextHelper.DrawCenteredBtnAndText(
					spriteBatch, fontSmall, winRect,
					texMenu.ControllerButton(ButtonTexture.B),
					32, Strings.TEXT_BuyNow,
					new Color(1, 1, 1, alpha),
					0);
			}
		}
		#endregion
	}
}
