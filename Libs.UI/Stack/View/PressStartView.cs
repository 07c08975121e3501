/*
 * Shows a pulsing "press start" prompt and waits for the player. The first Update turns player
 * control off and lets the view take buttons. Pressing A or Start stops the title music, plays a
 * select sound, turns control back on at once and closes the view, while X pushes a credits view
 * when credit strings were supplied. Every sound call is made only when both audio services exist.
 */
using Libs.Services.Audio;
using Libs.UI.Properties;
using Libs.Util.Xna;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BeltaRo.Input;
using BeltaRo.Transition;

namespace Libs.UI.Stack.View
{
    /// <summary>
    /// 프레스 스타트를 표시하는 뷰
    /// </summary>
    public class PressStartView : ViewBaseEx
    {
        //
        // members
        //
        private enum State
        {
            Init,
            Waiting,
            Closed,
        }


        //
        // members
        //
        private State               m_state;
        /// <summary>
        /// Alpha multiplier for the prompt, animated toward a target that Update flips between 0.4
        /// and 1.0.
        /// </summary>
        private TransitionValue     m_alpha         = new TransitionValue(120);
        private bool                m_bDrawString   = true;
        /// <summary>
        /// Both credit strings must be non-null for X to open the credits; the short constructor
        /// leaves them null.
        /// </summary>
        private string              m_creditsText;
        private string              m_creditsTitle;
        private AudioMgr            m_audioMgr;
        private ISoundManager       m_soundMgr;
        /// <summary>
        /// Guards every audio call; false when either service is missing, and always false with the
        /// short constructor, which never assigns the managers.
        /// </summary>
        private bool                m_bSoundReady;
        private int                 m_musicId;
        private bool                m_b43Support    = true;


        /// <summary>Constructor</summary>
        /// <param name="baseServices"></param>
        public PressStartView(ViewBaseServices baseServices) : base(baseServices)
        {
            // Short form: prompt drawn, no music, no credits; Update still switches control off
            // and back as in the full form.
            m_state = State.Init;
        }


        /// <summary>Constructor</summary>
        /// <param name="baseServices"></param>
        /// <param name="drawString"></param>
        public PressStartView(
            ViewBaseServices    baseServices,
            bool                drawString,
            string              creditsText,
            string              creditsTitle,
            bool                b43Support,
            int                 musicId
        )
            : base(baseServices)
        {
            // 멤버 초기화
            m_state         = State.Init;
            m_bDrawString   = drawString;
            m_creditsText   = creditsText;
            m_creditsTitle  = creditsTitle;
            m_b43Support    = b43Support;
            m_audioMgr      = baseServices.AudioMgr;
            m_soundMgr      = baseServices.SoundMgr;
            m_musicId       = musicId;
            m_bSoundReady   = (null != m_audioMgr) && (null != m_soundMgr);

            // 사운드 시작
            if (m_bSoundReady)
            {
                // Music starts at construction, before the view is first updated.
                m_audioMgr.Play(m_musicId);
            }
        }


        /// <summary>Render mode</summary>
        public override ViewRenderMode RenderMode
        {
            get { return ViewRenderMode.Transparent; }
        }


        /// <summary>Button status changed</summary>
        /// <param name="viewMgr"></param>
        /// <param name="btn"></param>
        /// <param name="bPressed"></param>
        public override void OnButtonStatusChanged(IViewMgr viewMgr, VirtualButtons btn, bool bPressed)
        {
            // 현재 상태에 따라...
            if (State.Waiting != m_state)
            {
                // Buttons are ignored before the first Update (Init) and after the view has
                // closed.
                return;
            }

            // 버튼이 눌렸으면...
            if (bPressed)
            {
                // A버튼이거나 스타트 버튼이면...
                if ((VirtualButtons.A == btn) || (VirtualButtons.Start == btn))
                {
                    // 사운드 중지
                    if (m_bSoundReady)
                    {
                        m_audioMgr.Stop(m_musicId, true);
                    }

                    // 지연 없이 지금 컨트롤 가능 상태로 전환함
                    // - 일단, 버튼을 누르는 도중에 애니메이션이 끝나면, 전환된 컨트롤 가능 상태에 바로 버튼이 먹을 수 있음.
                    // - 따라서, 버튼을 누르지 못하도록, 즉시 컨트롤 가능 상태로 전환함.
                    if (m_bSoundReady)
                    {
                        m_audioMgr.Play(m_soundMgr.GetMenuSound(MenuSound.Select));
                    }

                    // Control returns to the player in this same call, undoing the switch made on
                    // the first Update.
                    viewMgr.SYS_SetControllingPlayerNow(true);

                    // 이 뷰를 닫음
                    m_state = State.Closed;
                    // The state becomes Closed first, so any further button events reaching this
                    // view return early.
                    viewMgr.Close(this);
                }
            }

            // X버튼이면...
            if (bPressed && VirtualButtons.X == btn && (null != m_creditsTitle && null != m_creditsText))
            {
                // 사운드 출력
                if (m_bSoundReady)
                {
                    // This X branch is not an else of the A/Start branch, but one button cannot
                    // match both.
                    m_audioMgr.Play(m_soundMgr.GetMenuSound(MenuSound.Select));
                }

                ViewBaseServices baseSv = BaseServices;
                bool bWideScrn          = baseSv.IsWideScreen;
                Texture2D texBack, texLogo;

                // 4:3을 지원하면...
                if (m_b43Support)
                {
                    // With 4:3 support, the "43" textures are chosen on non-widescreen displays;
                    // without it, the widescreen textures are used on every display.
                    texBack = (bWideScrn)
                                ? baseSv.ContentMgr.Load<Texture2D>("Textures/Credits/CreditsBackground")
                                : baseSv.ContentMgr.Load<Texture2D>("Textures/Credits/CreditsBackground43");
                    texLogo = (bWideScrn)
                                ? baseSv.ContentMgr.Load<Texture2D>("Textures/Credits/CreditsLogo")
                                : baseSv.ContentMgr.Load<Texture2D>("Textures/Credits/CreditsLogo43");
                }
                else
                {
                    texBack = baseSv.ContentMgr.Load<Texture2D>("Textures/Credits/CreditsBackground");
                    texLogo = baseSv.ContentMgr.Load<Texture2D>("Textures/Credits/CreditsLogo");
                }

                // 크레딧 뷰 표시
                viewMgr.Push(
                    new CreditsView(
                        BaseServices,
                        texBack,
                        texLogo,
                        m_creditsText,
                        m_creditsTitle,
                        m_creditsText
                    )
                );
            }

            // 기본 동작
            base.OnButtonStatusChanged(viewMgr, btn, bPressed);
        }


        /// <summary>Update</summary>
        /// <param name="viewMgr"></param>
        public override void Update(IViewMgr viewMgr)
        {
            // Init 상태이면...
            if (State.Init == m_state)
            {
                // Runs once: player control is switched off on the first Update, and the view then
                // accepts buttons.
                viewMgr.SYS_SetControllingPlayerNow(false);
                m_state = State.Waiting;
            }

            // 투명도 값 업데이트
            if (m_alpha.IsCompleted)
            {
                // Whenever the current fade finishes, the target flips from 0.4 to 1.0, or
                // otherwise back to 0.4, so the prompt keeps pulsing; the Update below starts the
                // new leg in the same call.
                m_alpha.Value = m_alpha.IsEqual(0.4f) ? 1.0f : 0.4f;
            }
            m_alpha.Update();

            // 기본 동작
            base.Update(viewMgr);
        }


        /// <summary>draw</summary>
        public override void Draw()
        {
            // 문자열을 표시하기로 했으면...
            if (m_bDrawString)
            {
                // color
                float alpha     = ViewAlpha * m_alpha.Value;
                // The pulse is multiplied by the view's own alpha, so fading the whole view also
                // fades the prompt; the edge colour is black at the same alpha.
                Color colorBack = new Color(1.0f, 1.0f, 1.0f, alpha);
                Color colorEdge = new Color(0.0f, 0.0f, 0.0f, alpha);

                SpriteFont fontTitle    = BaseServices.UITexMgr.Font;
                string strText          = Strings.PressStart;
                Vector2 vMeasureTitle   = fontTitle.MeasureString(strText);
                SpriteBatchEx spr       = BaseServices.SpriteBatchEx;
                // The text is centred horizontally with its bottom at 80% of screen height; a
                // 1280x720 screen and a 200x40 string give vPos (540, 536).
                Vector2 vPos = new Vector2(
                    (spr.ScreenWidth - vMeasureTitle.X) / 2.0f,
                    spr.ScreenHeight * 0.8f - vMeasureTitle.Y);
                spr.Begin(SpriteBlendMode.AlphaBlend);
                // The black copy, drawn 2 pixels down and right before the white one, forms a drop
                // shadow under the text.
                spr.DrawString(
                    fontTitle,
                    strText,
                    new Vector2(vPos.X + 2.0f, vPos.Y + 2.0f),
                    colorEdge);
                spr.DrawString(
                    fontTitle,
                    strText,
                    vPos,
                    colorBack);
                spr.End();
            }

            // 기본 출력
            base.Draw();
        }
    }
}
