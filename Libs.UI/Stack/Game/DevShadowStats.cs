/*
 * Draws a developer-only overlay of network shadow statistics: a half-transparent black panel
 * centred on screen with nine label/value rows. Visibility can be turned on only in dev mode.
 * Update recomputes the panel's size and position from the current viewport, and Draw renders the
 * panel and then the rows read from the net's Stats, so the layout follows the viewport from the
 * last Update. Both methods return at once while the overlay is hidden.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using BeltaRo.Render;

using Libs.Render;

using Libs.Services.Audio;
using Libs.Services.Net;

namespace Libs.UI.Stack.Game
{
    public class DevShadowStats
    {
        #region Field declarations
        private ViewBaseServices m_baseServices;

        private IVirtualNet m_net;
        private bool m_bVisible;
        private BlackMenu m_blackMenu;
        private SpriteFont m_font;
        private int m_fontHeight;

        #endregion

        public DevShadowStats(ViewBaseServices baseServices, IVirtualNet net)
        {
            m_baseServices = baseServices;

            m_net = net;
            m_blackMenu = new BlackMenu(baseServices.Device, baseServices.UITexMgr.MenuBackground);

            m_font = m_baseServices.UITexMgr.FontSmall;
            // Line height is measured on a sample string; it is the row step and the unit for the
            // panel height.
            m_fontHeight = (int)m_font.MeasureString("Ty").Y;

        }

        /// <summary>
        /// Outside dev mode every assignment stores false, so the overlay cannot be shown.
        /// </summary>
        public bool Visible { get { return m_bVisible; } set { m_bVisible = (Util.Config.IsDevMode) ? value : false; } }


        #region Update and Draw
        public void Update()
        {
            if (m_bVisible == false)
            {
                return;
            }
            Viewport viewport = m_baseServices.Device.Viewport;

            int screenCenterX = viewport.Width / 2;
            int screenCenterY = viewport.Height / 2;

            int menuWidth = 200;
            // Nine rows plus 20 pixels of padding; a 16-pixel font gives 16*9+20 = 164 pixels.
            int menuHeight = m_fontHeight * 9 + 20;
            // Subtracting half the panel size centres it; a 1280x720 viewport and a 164-pixel
            // panel give a top-left corner of (540, 278).
            m_blackMenu.Position = new Vector3(screenCenterX - (menuWidth / 2), screenCenterY - (menuHeight / 2), 0);
            m_blackMenu.Width = menuWidth;
            m_blackMenu.Height = menuHeight;
            m_blackMenu.Alpha = .5f;

        }

        public void Draw()
        {
            if (m_bVisible == false)
            {
                return;
            }

            m_blackMenu.Draw();

            // Stats are read fresh every Draw, so the values follow the net without caching.
            VirtualNetStats stats = m_net.Stats;

            SpriteBatch sb = m_baseServices.SpriteBatch;

            int buttonWidth = 10;
            int buttonY = 10;

            // Rows start 10 pixels below the panel top and move down one font height each.
            Rectangle rect = m_blackMenu.ScreenSpaceRect;
            rect.Y += buttonY;
            rect.Height = m_fontHeight;
            TextHelper.Draw2BtnStrings(sb, m_font, rect, 0, null, "Classes:", null, stats.ShadowClassCount.ToString(), Color.White, buttonWidth, 0);
            rect.Y += m_fontHeight;
            TextHelper.Draw2BtnStrings(sb, m_font, rect, 0, null, "Objects:", null, stats.ShadowObjectCount.ToString(), Color.White, buttonWidth, 0);
            rect.Y += m_fontHeight;
            TextHelper.Draw2BtnStrings(sb, m_font, rect, 0, null, "MemClasses:", null, stats.ShadowClassMemUsed.ToString(), Color.White, buttonWidth, 0);
            rect.Y += m_fontHeight;
            TextHelper.Draw2BtnStrings(sb, m_font, rect, 0, null, "MemObj:", null, stats.ShadowObjectMemUsed.ToString(), Color.White, buttonWidth, 0);
            rect.Y += m_fontHeight;
            TextHelper.Draw2BtnStrings(sb, m_font, rect, 0, null, "Packet #:", null, stats.ShadowPacketNumber.ToString(), Color.White, buttonWidth, 0);
            rect.Y += m_fontHeight;
            TextHelper.Draw2BtnStrings(sb, m_font, rect, 0, null, "# created:", null, stats.ShadowObjectLastPacketCreated.ToString(), Color.White, buttonWidth, 0);
            rect.Y += m_fontHeight;
            TextHelper.Draw2BtnStrings(sb, m_font, rect, 0, null, "# updated:", null, stats.ShadowObjectLastPacketUpdated.ToString(), Color.White, buttonWidth, 0);
            rect.Y += m_fontHeight;
            TextHelper.Draw2BtnStrings(sb, m_font, rect, 0, null, "# deleted:", null, stats.ShadowObjectLastPacketDeleted.ToString(), Color.White, buttonWidth, 0);
            rect.Y += m_fontHeight;
            TextHelper.Draw2BtnStrings(sb, m_font, rect, 0, null, "Packet size:", null, stats.PacketSize.ToString(), Color.White, buttonWidth, 0);


        }
        #endregion
    }
}
