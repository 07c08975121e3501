/*
 * Dialog views that draw a translucent backing panel with text, and an optional spinning
 * hourglass; all of them report the Transparent render mode. ViewDialogEx shows scrollable wrapped
 * text in a menu box with an OK button prompt, and ViewDialog shows caption, content and footer
 * lines on a black bar. Both close themselves on a Confirm or Cancel press. Both advance the
 * hourglass angle in Update and draw it in Draw only while ShowBusyIcon is set. InfoDialog fills
 * in ViewDialog's texts and adds Right as a close button, and SaveAllDialog runs a save through
 * the storage manager and closes itself when the save finishes or when nothing needs saving.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Libs.Core.WindowManager;
using BeltaRo.Input;
using Libs.Util.Xna;
using BeltaRo.Render;
using Libs.Services.Framework;
using Libs.UI.Properties;

namespace Libs.UI.Stack.Dialogs
{
	/// <summary>
	/// Dialog with a word-wrapped, stick-scrollable text area inside a BlackMenu box, plus an OK
	/// prompt drawn along the box's bottom edge.
	/// </summary>
	public abstract class ViewDialogEx : ViewBaseEx
	{
		private const int SAFE_X = 16;
		private const int SAFE_Y = 10;
		private const int TEXT_BORDER = 5;
		private const float DEFAULT_ALPHA = 0.6f;

		protected ViewBaseServices m_baseServices;
		
		private float m_uiAlpha = DEFAULT_ALPHA;
		/// <summary>
		/// Static, so every ViewDialogEx instance shares one rotation angle and each busy dialog's
		/// Update advances it.
		/// </summary>
		private static float m_hourglassAngle = 0.0F;
		private bool m_bShowDefaultUI = true;
		
		private Texture2D m_texHourGlass;
		private SpriteBatch m_spriteBatch;
		private bool m_bShowBusyIcon;

		private BlackMenu m_blackMenu;
		
		protected SpriteFont m_font;
		
		private Render.TextWrapRect m_textRect;
		
		protected string Text
		{
			get { return m_textRect.Text; }
			set { m_textRect.Text = value; }
		}

		protected bool ShowDefaultUI
		{
			get { return m_bShowDefaultUI; }
			set { m_bShowDefaultUI = value; }
		}

		protected bool ShowBusyIcon
		{
			get { return m_bShowBusyIcon; }
			set { m_bShowBusyIcon = value; }
		}

		protected SpriteFont Font
		{
			get { return m_font; }
			set { m_font = value; }
		}

		protected float UIAlpha
		{
			get { return m_uiAlpha; }
			set { m_uiAlpha = value; }
		}
		

		/// <summary>
		/// Sizes the box and the text area once, from the viewport at construction time, so a later
		/// viewport change does not resize them.
		/// </summary>
		public ViewDialogEx(ViewBaseServices baseServices) : base(baseServices)
		{
			m_baseServices = baseServices;
			m_font = baseServices.UITexMgr.FontSmall;
			m_spriteBatch = baseServices.SpriteBatch;
			
			m_texHourGlass = baseServices.ContentMgr.Load<Texture2D>("Textures/UI/Menu/Hourglass");
			m_blackMenu = new BlackMenu(baseServices.Device, baseServices.UITexMgr.MenuBackground);

			Viewport viewport = baseServices.Device.Viewport;
			// The box width is the viewport width minus four tenths of it: at 1280x720 the border
			// is 128, the width 768 and the height 720/4 = 180.
			int menuBorderX = (int)(viewport.Width * 0.1f);
			m_blackMenu.Width = viewport.Width - menuBorderX * 4;
			m_blackMenu.Height = viewport.Height / 4;
			m_blackMenu.Position = new Vector3(0, 0, 0);
			
			m_textRect = new Render.TextWrapRect(
					baseServices.Device,
					baseServices.SpriteBatch,
					baseServices.UITexMgr.MenuArrow,
					m_font, 1);			

			Vector2 vStringSize = m_font.MeasureString(Strings.TEXT_OK);
			int fontHeight = (int)vStringSize.Y;

			Rectangle textWinSize = m_blackMenu.ScreenSpaceRect;
			// Insets the text area by SAFE_X and SAFE_Y on each side and also removes one OK-text
			// height, which leaves the bottom row free for the button prompt drawn in Draw.
			textWinSize.X += SAFE_X; textWinSize.Width -= 32;
			textWinSize.Y += SAFE_Y; textWinSize.Height -= (20+fontHeight);
			m_textRect.Rect = textWinSize;
		}
		
		#region View Methods

		/// <summary>
		/// Ignores input while the system guide is shown and on button release, so a dialog closes
		/// once per press.
		/// </summary>
		public override void OnButtonStatusChanged(IViewMgr viewMgr, VirtualButtons btn, bool bPressed)
		{
			if (GuideEx.IsVisible) return;
			if (!bPressed) return;

			switch (btn)
			{
				case VirtualButtons.Confirm:
				case VirtualButtons.Cancel:
					viewMgr.Close(this);
					break;
			}
		}
		
		/// <summary>
		/// Scrolls the text while an up or down input is held, then pushes the colour and the view
		/// fade into the text area before updating it.
		/// </summary>
		public override void Update(IViewMgr viewMgr)
		{
			if (m_bShowBusyIcon)
			{
				UpdateHourglass();
			}
			
			IVirtualGamepad gamePad = viewMgr.GamePad;
			if(gamePad.IsButtonDown(VirtualButtons.Up) || gamePad.IsButtonDown( VirtualButtons.MoveCameraUp) || gamePad.IsButtonDown(VirtualButtons.RotateCameraUp))
			{
				// Takes the stronger upward deflection of either stick, raised to at least 0.8
				// when RotateCameraUp is held; left stick Y 0.5 moves textPos by -5. With both
				// sticks neutral and only Up held, the value stays 0 and nothing scrolls.
				float fThumbY = MathHelper.Max(gamePad.ThumbSticks.Left.Y, gamePad.ThumbSticks.Right.Y);
				fThumbY = MathHelper.Max(fThumbY, gamePad.IsButtonDown(VirtualButtons.RotateCameraUp) ? 0.8f : 0.0f);
				m_textRect.textPos -= 10 * fThumbY;
			}
			if(gamePad.IsButtonDown(VirtualButtons.Down) || gamePad.IsButtonDown(VirtualButtons.MoveCameraDown) || gamePad.IsButtonDown(VirtualButtons.RotateCameraDown))
			{
				// Mirrors the upward case with Min: RotateCameraDown alone gives -0.8, so textPos
				// grows by 8 each update.
				float fThumbY = MathHelper.Min(gamePad.ThumbSticks.Left.Y, gamePad.ThumbSticks.Right.Y);
				fThumbY = MathHelper.Min(fThumbY, gamePad.IsButtonDown(VirtualButtons.RotateCameraDown) ? -0.8f : 0.0f);
				m_textRect.textPos -= 10 * fThumbY;
			}

			m_textRect.Color = new Vector4(1,1,1,1);
			// Makes the text fade in step with the whole view.
			m_textRect.Alpha = this.ViewAlpha;
			m_textRect.Update();

			base.Update(viewMgr);
		}
		
		/// <summary>
		/// The panel alpha is UIAlpha times ViewAlpha, so at the defaults 0.6 and 1 the panel is
		/// 60% opaque and it fades out with the view.
		/// </summary>
		public override void Draw()
		{
			if (m_bShowDefaultUI)
			{
				m_blackMenu.Alpha = UIAlpha * ViewAlpha;
				m_blackMenu.Draw();
			
				m_textRect.Draw();

				Color stringColor = new Color(1, 1, 1, ViewAlpha);
			
				Vector2 vStringSize = m_font.MeasureString(Strings.TEXT_OK);
				int fontHeight = (int)vStringSize.Y;

				Rectangle btnRect = m_blackMenu.ScreenSpaceRect;
				// Places the prompt row SAFE_Y above the box bottom, one OK-text height tall,
				// inside the strip the constructor kept free of text.
				btnRect.Y = btnRect.Bottom-fontHeight-SAFE_Y;	btnRect.Height = fontHeight;
				TextHelper.DrawCenteredBtnAndText(
					m_baseServices.SpriteBatch, m_font, btnRect,
					this.m_baseServices.UITexMgr.ControllerButton(ButtonTexture.A),
					fontHeight, Strings.TEXT_OK,
					stringColor,
					0);
			}
			
			if (m_bShowBusyIcon)
			{
				this.DrawHourglass();
			}
			base.Draw();
		}

		public override ViewRenderMode RenderMode
		{
			get { return ViewRenderMode.Transparent; }
		}

		#endregion
		#region Animation
		
		private void UpdateHourglass()
		{
			// Adds one degree per update, so the speed follows the update rate; the float is never
			// wrapped and simply keeps growing.
			m_hourglassAngle += MathHelper.ToRadians(1f);
		}

		private void DrawHourglass()
		{
			// Get the window size
			GraphicsDevice device = this.m_baseServices.Device;
			Viewport viewport = device.Viewport;

			// Calcute Center Point
			int texWidth = m_texHourGlass.Width;
			int texHeight = m_texHourGlass.Height;
			int texWidthHalf = texWidth / 2;
			int texHeightHalf = texHeight / 2;

			Vector2 posHourGlass = Vector2.Zero;
			posHourGlass.X = viewport.Width / 2;
			posHourGlass.Y = viewport.Height / 2;

			Color stringColor = new Color(1,1,1,ViewAlpha);
			
			// Render the animation
			m_spriteBatch.Begin(SpriteBlendMode.AlphaBlend);
			// Draws at the viewport centre and rotates about the texture's own centre (half width,
			// half height), at 0.4 scale, using the view alpha.
			m_spriteBatch.Draw(m_texHourGlass, posHourGlass, null, stringColor, m_hourglassAngle, new Vector2(texWidthHalf, texHeightHalf), 0.4f, SpriteEffects.None, 0.0f);
			m_spriteBatch.End();

		}
		#endregion
	}
	
	/// <summary>
	/// Dialog showing three separately centred strings (caption, content, footer) on a BlackBar
	/// that is one seventh of the viewport height.
	/// </summary>
	public abstract class ViewDialog : ViewBaseEx
	{
		private const int TEXT_BORDER = 5;
		private const float DEFAULT_ALPHA = 0.6f;

		protected ViewBaseServices m_baseServices;
		
		private float m_uiAlpha = DEFAULT_ALPHA;
		protected SpriteFont m_font;
		private static float m_hourglassAngle = 0.0F;
		private bool m_bShowDefaultUI = true;
		
		private Texture2D m_texHourGlass;
		private SpriteBatch m_spriteBatch;
		private bool m_bShowBusyIcon;
		
		private BlackBar m_blackBar;
		
		private string m_strCaption = string.Empty;
		private string m_strContent = string.Empty;
		private string m_strFooter = string.Empty;
		
		protected string Caption
		{
			get { return m_strCaption; }
			set { m_strCaption = value; }
		}

		protected string Content
		{
			get { return m_strContent; }
			set { m_strContent = value; }
		}

		protected string Footer
		{
			get { return m_strFooter; }
			set { m_strFooter = value; }
		}

		protected bool ShowDefaultUI
		{
			get { return m_bShowDefaultUI; }
			set { m_bShowDefaultUI = value; }
		}

		protected bool ShowBusyIcon
		{
			get { return m_bShowBusyIcon; }
			set { m_bShowBusyIcon = value; }
		}

		protected SpriteFont Font
		{
			get { return m_font; }
			set { m_font = value; }
		}

		protected float UIAlpha
		{
			get { return m_uiAlpha; }
			set { m_uiAlpha = value; }
		}
		
		public ViewDialog(ViewBaseServices baseServices) : base(baseServices)
		{
			// 초기화 작업을 여기서 하면된다.
			m_baseServices = baseServices;
			m_font = baseServices.UITexMgr.FontSmall;
			m_spriteBatch = baseServices.SpriteBatch;
			
			m_texHourGlass = baseServices.ContentMgr.Load<Texture2D>("Textures/UI/Menu/Hourglass");
			m_blackBar = new BlackBar(baseServices.Device);
			// Only the height is set here; the bar's width and position come from BlackBar itself.
			m_blackBar.Height = m_baseServices.Device.Viewport.Height / 7;

		}
		
		#region View Methods

		public override void OnButtonStatusChanged(IViewMgr viewMgr, VirtualButtons btn, bool bPressed)
		{
			if (GuideEx.IsVisible) return;
			if (!bPressed) return;

			switch (btn)
			{
				case VirtualButtons.Confirm:
				case VirtualButtons.Cancel:
					viewMgr.Close(this);
					break;
			}
		}
		
		public override void Update(IViewMgr viewMgr)
		{
			if (m_bShowBusyIcon)
			{
				UpdateHourglass();
			}

			base.Update(viewMgr);
		}
		
		/// <summary>
		/// Caption is drawn TEXT_BORDER below the bar top and the footer TEXT_BORDER above the bar
		/// bottom; the content is centred in the whole bar rectangle, so long content can overlap
		/// the other two lines.
		/// </summary>
		public override void Draw()
		{
			if (m_bShowDefaultUI)
			{
				m_blackBar.Alpha = UIAlpha * ViewAlpha;
				m_blackBar.Draw();
			
				Rectangle winRect = m_blackBar.ScreenSpaceRect;
				Color stringColor = new Color(1, 1, 1, ViewAlpha);
				
				Vector2 vStringSize = m_font.MeasureString(m_strFooter);
				Int32 intCaptionY = (Int32)(winRect.Y + TEXT_BORDER);
				// The footer's own measured height sets its line: with a 20-pixel footer on a bar
				// ending at 400, the line starts at 400 - 5 - 20 = 375.
				Int32 intFooterY =  (Int32)(winRect.Bottom - TEXT_BORDER - vStringSize.Y);
				
				// 캡션
				TextHelper.DrawCenteredText(m_spriteBatch, m_font, intCaptionY, winRect.Width, m_strCaption, stringColor,0);
				
				// 컨텐츠
				TextHelper.DrawCenteredText(m_spriteBatch, m_font, winRect, m_strContent, stringColor,0);

				// 풋터
				TextHelper.DrawCenteredText(m_spriteBatch, m_font, intFooterY, winRect.Width, m_strFooter, stringColor,0);

			}
			
			if (m_bShowBusyIcon)
			{
				this.DrawHourglass();
			}
			
			base.Draw();
		}

		public override ViewRenderMode RenderMode
		{
			get { return ViewRenderMode.Transparent; }
		}

		#endregion
		
		#region Animation Asset
		
		private void UpdateHourglass()
		{
			m_hourglassAngle += MathHelper.ToRadians(1f);
		}

		private void DrawHourglass()
		{
			// Get the window size
			GraphicsDevice device = this.m_baseServices.Device;
			Viewport viewport = device.Viewport;

			// Calcute Center Point
			int texWidth = m_texHourGlass.Width;
			int texHeight = m_texHourGlass.Height;
			int texWidthHalf = texWidth / 2;
			int texHeightHalf = texHeight / 2;

			Vector2 posHourGlass = Vector2.Zero;
			posHourGlass.X = viewport.Width / 2;
			posHourGlass.Y = viewport.Height / 2;

			Color stringColor = new Color(1,1,1,ViewAlpha);
			
			// Render the animation
			m_spriteBatch.Begin(SpriteBlendMode.AlphaBlend);
			m_spriteBatch.Draw(m_texHourGlass, posHourGlass, null, stringColor, m_hourglassAngle, new Vector2(texWidthHalf, texHeightHalf), 0.4f, SpriteEffects.None, 0.0f);
			m_spriteBatch.End();

		}
		#endregion
	}
	
	/// <summary>
	/// ViewDialog that takes its three strings at construction and can also be dismissed with
	/// Right.
	/// </summary>
	public class InfoDialog : ViewDialog
	{
		private bool m_bIsClosed;
		
		public InfoDialog(ViewBaseServices baseServices, string strCaption, string strContent, string strFooter)
			: base(baseServices)
		{
			Caption = strCaption;
			Content = strContent;
			Footer = strFooter;
		}
		public override void OnButtonStatusChanged(IViewMgr viewMgr, VirtualButtons btn, bool bPressed)
		{
			// After Right has closed this dialog, every later button event is ignored.
			if (m_bIsClosed) return;
			switch (btn)
			{
				case VirtualButtons.Right:
					if (bPressed)
					{
						viewMgr.Close(this);
						m_bIsClosed = true;
					}
					break;
			}
			// Still runs after Right, but the base only reacts to Confirm and Cancel, so Right
			// does not trigger a second Close here.
			base.OnButtonStatusChanged(viewMgr, btn, bPressed);
		}
		
		public override void Update(IViewMgr viewMgr)
		{
			base.Update(viewMgr);
		}
		
		public override void Draw()
		{
			base.Draw();
		}
	}
	
	/// <summary>
	/// Runs a full save when it gains focus and then closes itself, showing "saving" texts and the
	/// hourglass meanwhile.
	/// </summary>
	public class SaveAllDialog : InfoDialog
	{
		/// <summary>
		/// Init leads to WaitReady on the first update; gaining focus in Init or WaitReady moves to
		/// SaveNow, which starts the save and enters Waiting; Waiting leads to Closed once the save
		/// is done.
		/// </summary>
		private enum State {
			Init, WaitReady, SaveNow, Waiting, Closed,
		}
		private State m_dialogState;
		private IAsyncStatus m_status;
		
		public SaveAllDialog(ViewBaseServices baseServices)
			: base(baseServices, string.Empty, string.Empty, string.Empty)
		{
			// In trial mode the texts stay empty and the busy icon stays off, matching the Update
			// path that closes at once and a Draw that renders nothing.
			if (!GuideEx.IsTrialMode)
			{
				UIAlpha = 0.9f;
				Caption = Strings.TEXT_SAVING;
				Content = string.Empty;
				Footer = Strings.TEXT_PLEASE_DO_NOT_TURNOFF_YOUR_XBOX;
				ShowBusyIcon = true;
			}
		}

		/// <summary>
		/// Empty override: no button, Confirm and Cancel included, can dismiss the dialog while it
		/// is saving.
		/// </summary>
		public override void OnButtonStatusChanged(IViewMgr viewMgr, VirtualButtons btn, bool bPressed)
		{
		}
		
		/// <summary>
		/// Focus gain is the trigger for saving. If focus arrives while still Init, the trial and
		/// dirty check in Update is skipped and the save starts directly.
		/// </summary>
		public override void OnEvent(ViewEvent viewEvent, bool b)
		{
			if (viewEvent == ViewEvent.Focus)
			{
				if (b)
				{
					if (m_dialogState == State.WaitReady
					    || m_dialogState == State.Init)
					{
						m_dialogState = State.SaveNow;
					}
				}
			}
			base.OnEvent(viewEvent, b);
		}

		public override void Update(IViewMgr viewMgr)
		{
			// Runs first so the hourglass keeps turning even on the update that closes the dialog.
			base.Update(viewMgr);
			if (m_dialogState == State.Init)
			{
				// With nothing to save, or in trial mode, the dialog closes on its first update
				// without ever calling BeginSaveAll.
				if (GuideEx.IsTrialMode
				    || !m_baseServices.StorageMgr.IsAnythingDirty())
				{
					m_dialogState = State.Closed;
					viewMgr.Close(this);
					return;
				}
			}
			if (m_dialogState == State.Init)
			{
				m_dialogState = State.WaitReady;
			}
			// BeginSaveAll is called once, because the state moves straight on to Waiting.
			if (m_dialogState == State.SaveNow)
			{
				m_status = m_baseServices.StorageMgr.BeginSaveAll();
				m_dialogState = State.Waiting;
			}
			if (m_dialogState == State.Waiting)
			{
				// A null status is treated as an already finished save, so the dialog still
				// closes.
				if (m_status == null || m_status.IsCompleted)
				{
					viewMgr.Close(this);
					m_dialogState = State.Closed;
				}
			}
		}
		
		/// <summary>
		/// Skips all drawing in trial mode, so the dialog stays invisible for the single update it
		/// lives.
		/// </summary>
		public override void Draw()
		{
			if (!GuideEx.IsTrialMode)
			{
				base.Draw();
			}
		}
	}
}
