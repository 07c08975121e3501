/*
 * Draws a menu background image with a version string, and drives a short lifecycle from focus
 * changes. The first time the view gains focus it requests a save, and Update pushes a save
 * dialog. When focus comes back after that, the view takes two more Update calls to close itself,
 * pushing a trial promotion first when GuideEx reports trial mode. Drawing does not depend on that
 * state and can be turned off through IsVisible.
 */
using Libs.UI.Stack.Dialogs;
using Libs.Util.Xna;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Libs.UI.Stack.View
{
    /// <summary>
    /// 메뉴 배경화면을 출력함.
    /// </summary>
    public class MenuBackgroundImage : ViewBase
    {
        //
        // members
        //
        private enum State
        {
            /// <summary>
            /// Showing waits for the first focus; BeginSave and BeginClose are one-tick requests
            /// read by Update; Save means the save dialog has been pushed; Closing delays the close
            /// by one more Update; Closed ignores focus.
            /// </summary>
            Showing,
            BeginSave,
            Save,
            BeginClose,
            Closing,
            Closed,
        }

        //
        // opiton
        //
        private bool                m_bVisible = true;


        //
        // members
        //
        private ViewBaseServices    m_baseServices;
        private Texture2D           m_texBackground;
        private State               m_state;
        private string              m_strPromoPic;
        private string              m_strModelVersion;
        private bool                m_bScale;


        /// <summary>Constructor</summary>
        /// <param name="baseServices"></param>
        public MenuBackgroundImage(
            ViewBaseServices    baseServices,
            string              strImageFile,
            string              strVersion,
            string              strPromoPic,
            bool                bScale
        )
        {
            m_baseServices      = baseServices;
            m_texBackground     = m_baseServices.ContentMgr.Load<Texture2D>(strImageFile);
            m_state             = State.Showing;
            m_strModelVersion   = strVersion;
            m_strPromoPic       = strPromoPic;
            m_bScale            = bScale;
        }


        /// <summary>이벤트 핸들러</summary>
        /// <param name="viewEvent"></param>
        /// <param name="b"></param>
        public override void OnEvent(ViewEvent viewEvent, bool b)
        {
            // 포커스 이벤트가 발생하면...
            switch (viewEvent)
            {
            case ViewEvent.Focus:
                // foucus gained
                if (true == b)
                {
                    // Only Showing and Save react to a focus gain; focus loss, and gains in any
                    // other state, go straight to the base handler.
                    if (State.Showing == m_state || State.Save == m_state)
                    {
                        if (State.Save == m_state)
                        {
                            m_state = State.BeginClose;
                        }
                        else 
                        {
                            // The first focus gain starts a save; the next one, arriving while
                            // Save is set, starts closing instead.
                            m_state = State.BeginSave;
                        }
                    }
                }
                break;
            }

            // 기본 동작
            base.OnEvent(viewEvent, b);
        }

        /// <summary>Update</summary>
        /// <param name="viewMgr"></param>
        public override void Update(IViewMgr viewMgr)
        {
            switch (m_state)
            {
            case State.BeginSave:
                // The state moves on before the push, so a later Focus event sees Save and does
                // not request another save.
                m_state = State.Save;
                viewMgr.Push(new SaveAllDialog(m_baseServices));
                break;
            case State.BeginClose:
                // Closing waits one more Update, so the close happens on the second Update after
                // focus returned.
                m_state = State.Closing;
                break;
            case State.Closing:
                // 체험판을 플레이 중이라면..
                m_state = State.Closed;
                // Closed is set first, so later focus events change nothing; the promo is pushed
                // before this view closes itself.
                if (GuideEx.IsTrialMode)
                {
                    viewMgr.Push(new MenuTrialPromo(m_baseServices, m_strPromoPic));
                }
                viewMgr.Close(this);
                break;
            }

            // 기본 동작
            base.Update(viewMgr);
        }


        /// <summary>visible</summary>
        public bool IsVisible
        {
            get { return m_bVisible; }
            set { m_bVisible = value; }
        }


        /// <summary>Draw</summary>
        public override void Draw()
        {
            if (m_bVisible)
            {
                GraphicsDevice device   = m_baseServices.Device;
                SpriteBatch sb          = m_baseServices.SpriteBatch;
                Viewport vp             = device.Viewport;

                // 확대율 계산                
                float fScale    = (float)vp.Height / m_texBackground.Height;
                // The texture is scaled to the viewport height and its scaled width overhangs
                // equally on both sides. A 1280x720 texture on a 640x480 viewport gives fScale
                // 0.667, fWidth about 853 and nWideDescY 107, so the rectangle is (-107, 0, 853,
                // 480).
                float fWidth    = (float)(m_texBackground.Width) * fScale;
                int nWideDescY  = (int)System.Math.Round((fWidth - vp.Width) / 2.0f);

                // 초기화 및 출력
                Color c = new Color(1.0f, 1.0f, 1.0f, 0.1f);
                // With m_bScale set, the texture is stretched over the whole viewport, ignoring
                // its aspect ratio and the values above.
                Rectangle scrnRect = m_bScale
                                    ? new Rectangle(0, 0, vp.Width, vp.Height)
                                    : new Rectangle(-nWideDescY, 0, (int)System.Math.Round(fWidth), vp.Height);
                // The version string sits at a fixed y of 630, inset 115 pixels on viewports 1280
                // wide or more and 200 otherwise, drawn in white at alpha 0.1.
                int nMargin = (vp.Width >= 1280) ? 115 : 200;
                sb.Begin(SpriteBlendMode.AlphaBlend);
                sb.Draw(
                    m_texBackground,
                    scrnRect,
                    Color.White
                );
                sb.DrawString(
                    m_baseServices.UITexMgr.FontSmall,
                    m_strModelVersion,
                    new Vector2(nMargin, 630),
                    c
                    );
                sb.End();
            }

            // 기본 동작
            base.Draw();
        }
    }
}
