/*
 * Full-screen credits screen that draws a background image, a looping scroll of credits text, a
 * logo overlay and, on request, a serial-number panel. Update advances the two text panels and
 * restarts the scroll once it passes the end. Draw layers the background, both text panels, the
 * logo and the serial string in that order. Buttons choose which panel is visible by swapping
 * their colors between opaque white and transparent, and the serial string is built on the first Y
 * press.
 */
using Libs.UI.Stack.Render;
using Libs.Util.SerialNumber;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using BeltaRo.Input;
using Libs.Util.Xna;

namespace Libs.UI.Stack.View
{
    public class CreditsView : ViewBase
    {
        private GraphicsDevice m_device;
        private SpriteBatch m_spriteBatch;
        private SpriteFont m_font, m_SerialFont;
        private TextWrapRect m_textWrapRect;
        private TextWrapRect m_textWrapRectSerial;
        
        private Texture2D m_texture, m_logoTexture;
        private Rectangle m_ImagePos;
        
        private Vector2 m_scrSize;
        private Vector2 m_SerialPos;
        private Vector2 m_SerialPosS;
        private int m_initPos;
        
        /// <summary>
        /// The zero alpha of m_transColor hides a panel without removing it; swapping in
        /// m_whiteColor shows it again.
        /// </summary>
        private Vector4 m_whiteColor = new Vector4(1f, 1f, 1f, 1f);
        private Vector4 m_blackColor = new Vector4(0f, 0f, 0f, 1f);
        private Vector4 m_transColor = new Vector4(1f, 1f, 1f, 0f);

        /// <summary>
        /// Colors of the big serial string and its black drop shadow. After construction, only
        /// their alpha changes.
        /// </summary>
        private Color m_serialColor;
        private Color m_serialSColor;

        private SerialNumber m_serialNumber;
        private string m_titleName;
        /// <summary>
        /// Stays null until InitSerial runs; while it is null, Update and Draw skip the serial
        /// string.
        /// </summary>
        private string m_serialNumberStr;

        private ViewBaseServices m_baseServices;

        public CreditsView(ViewBaseServices baseServices, 
            Texture2D texture, 
            Texture2D logoTexture,
            string text, 
            string titleName, 
            string serialNumberText)
        {
            m_baseServices = baseServices;
            
            m_device = m_baseServices.Device;

            m_scrSize = new Vector2(m_baseServices.Device.Viewport.Width, m_baseServices.Device.Viewport.Height);

            m_font = baseServices.UITexMgr.FontSmall;

            m_texture = texture;
            m_textWrapRect = new TextWrapRect(m_device, baseServices.SpriteBatch, null, m_font, 60);
            m_spriteBatch = m_baseServices.SpriteBatch;

            m_logoTexture = logoTexture;

            m_serialColor = new Color(m_whiteColor);
            m_serialSColor = new Color(m_blackColor);

            m_ImagePos = new Rectangle(
                0, 0,
                (int)m_scrSize.X, (int)m_scrSize.Y
            );

            // Only the Y value of 400 stays fixed. InitSerial recomputes X to center the string
            // and places the shadow 2 pixels right and 2 down.
            m_SerialPos = new Vector2(350, 400);
            m_SerialPosS = new Vector2(350, 400);

            // The scroll starts at minus 80% of the screen height, e.g. -576 for a 720-pixel
            // screen. Update resets textPos to this value once it exceeds textHeight, so the
            // credits loop.
            m_initPos = (int)-(m_scrSize.Y * 0.8f);
            
            m_textWrapRect.Color = m_whiteColor;
            // The credits area has 8% side margins and runs from 20% of the height to the bottom,
            // e.g. 1280x720 gives (102, 144, 1075, 576).
            m_textWrapRect.Rect = new Rectangle(
                (int)(m_scrSize.X * 0.08f), (int)(m_scrSize.Y * 0.20f),
                (int)(m_scrSize.X * 0.84f), (int)(m_scrSize.Y * 0.80f)
            );
            m_textWrapRect.ShadowEffect = true;
            m_textWrapRect.CreditsEffect = true;
            m_textWrapRect.Alignment = TextWrapRect.TextAlignment.Center;
            m_textWrapRect.textPos = m_initPos;
            m_textWrapRect.textSpeed = 1.0f;
            m_textWrapRect.Text = text;

            m_textWrapRectSerial = new TextWrapRect(m_device, baseServices.SpriteBatch, null, m_font, 60);
            m_textWrapRectSerial.Color = m_transColor;
            // The serial panel uses the same side margins but starts lower, at 35% of the height.
            // It begins hidden because its color is m_transColor.
            m_textWrapRectSerial.Rect = new Rectangle(
                (int)(m_scrSize.X * 0.08f), (int)(m_scrSize.Y * 0.35f),
                (int)(m_scrSize.X * 0.84f), (int)(m_scrSize.Y * 0.65f)
            );
            m_textWrapRectSerial.ShadowEffect = true;
            m_textWrapRectSerial.CreditsEffect = true;
            m_textWrapRectSerial.Alignment = TextWrapRect.TextAlignment.Center;
            m_textWrapRectSerial.textPos = (int)0;
            m_textWrapRectSerial.textSpeed = 0;
            m_textWrapRectSerial.Text = serialNumberText;

            m_titleName = titleName;
        }

        public override void Update(IViewMgr viewMgr)
        {
            m_textWrapRect.Update();

            if (m_serialNumberStr != null)
            {
                m_textWrapRectSerial.Update();
                
                // Copies the serial panel's color alpha (0..1 scaled to 0..255) onto the serial
                // string, so both appear and vanish together when Y or X swaps the colors.
                m_serialColor.A = (byte)(m_textWrapRectSerial.Color.W * 255);
                m_serialSColor.A = (byte)(m_textWrapRectSerial.Color.W * 255);
            }

            if (m_textWrapRect.textPos > m_textWrapRect.textHeight) m_textWrapRect.textPos = m_initPos;
        }

        public override void Draw()
        {
            m_spriteBatch.Begin(SpriteBlendMode.AlphaBlend);
            m_spriteBatch.Draw(m_texture, m_ImagePos, Color.White);
            m_spriteBatch.End();

            m_textWrapRect.Draw();
            m_textWrapRectSerial.Draw();

            m_spriteBatch.Begin(SpriteBlendMode.AlphaBlend);

            // The logo is stretched over the same full-viewport rectangle as the background and
            // drawn after the text, so it stays on top.
            m_spriteBatch.Draw(m_logoTexture, m_ImagePos, Color.White);

            if (m_serialNumberStr != null)
            {
                // The black shadow is drawn first at the offset position, then the white string is
                // drawn over it.
                m_spriteBatch.DrawString(
                    m_SerialFont,
                    m_serialNumberStr,
                    m_SerialPosS,
                    m_serialSColor,
                    0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0f);

                m_spriteBatch.DrawString(
                    m_SerialFont,
                    m_serialNumberStr,
                    m_SerialPos,
                    m_serialColor,
                    0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0f);
            }

            m_spriteBatch.End();
        }

        public override void OnButtonStatusChanged(IViewMgr viewMgr, VirtualButtons btn, bool bPressed)
        {
            if (bPressed)
            {
                // Cancel, Confirm and Start close the view. The switch below still runs but
                // handles none of these buttons.
                bool isDrawSerialOnly = (
                    btn == VirtualButtons.Cancel ||
                    btn == VirtualButtons.Confirm ||
                    btn == VirtualButtons.Start);

                if (isDrawSerialOnly)
                {
                    viewMgr.Close(this);
                }

                switch (btn)
                {
                    case VirtualButtons.Y:

                        if (m_serialNumberStr == null)
                        {
                            InitSerial();
                        }

                        // The serial panel is shown only outside trial mode and only when a
                        // non-empty serial was produced; otherwise the credits stay visible.
                        if (!GuideEx.IsTrialMode && m_serialNumberStr != string.Empty)
                        {
                            m_textWrapRect.Color = m_transColor;
                            m_textWrapRectSerial.Color = m_whiteColor;
                        }

                        break;

                    case VirtualButtons.X:

                        m_textWrapRect.Color = m_whiteColor;
                        m_textWrapRectSerial.Color = m_transColor;

                        break;
                }
            }
        }

        private void InitSerial()
        {
            m_SerialFont = this.m_baseServices.UITexMgr.FontBig;

            m_serialNumber = new SerialNumber(Util.InputConfig.LastControllingPlayer, m_titleName);
            m_serialNumberStr = m_serialNumber.GetSerialNumber();

            // Centers the string horizontally: on a 1280-pixel screen a 400-pixel-wide string gets
            // X = 640 - 200 = 440.
            m_SerialPos.X = m_scrSize.X / 2 - m_SerialFont.MeasureString(m_serialNumberStr).X / 2;
            m_SerialPosS = new Vector2(m_SerialPos.X + 2.0f, m_SerialPos.Y + 2.0f);
        }
    }
}
