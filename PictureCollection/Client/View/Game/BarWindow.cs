/*
 * Shows a logo bar along the top edge and a help bar along the bottom edge. They slide in while
 * the window is active and slide out after the activation timer runs out. Each Update retargets
 * both transitions from the active flag through SetPosition, advances them and checks the timer.
 * Draw turns the transition values into vertical offsets.
 */
using System;
using Libs.Core;
using Libs.Core.WindowManager;
using Libs.Util.Xna;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PictureCollection.EngineBridge;
using BeltaRo.Transition;

namespace PictureCollection.Client.View.Game
{
    // ----------------------------------------------------------------------------------------------------------------
    // Window showing the logo and help bars
    public class BarWindow : WindowBase
    {
        private SpriteBatchEx m_spriteBatchEx;
        private Texture2D m_logoTexture;
        private Texture2D m_helpTexture;
        private bool m_bDoClose;
        private TransitionValue m_helpY = new TransitionValue(15, TransitionType.easeIn);
        private TransitionValue m_logoY = new TransitionValue(15, TransitionType.easeIn);
        private bool m_bIsActive = true;
        /// <summary>
        /// Time of the latest activation, set in the constructor and whenever Active is set true.
        /// </summary>
        private DateTime m_Activtime;

        public BarWindow(GameBaseServices baseServices)
            : base(baseServices)
        {
            m_spriteBatchEx = ((ICoreServices)BaseServices).SpriteBatchEx;
            m_logoTexture = baseServices.TexMgr.BarLogo;
            m_helpTexture = baseServices.TexMgr.BarHelp;
            m_helpY.ActualValue = 0;
            m_logoY.ActualValue = 0;
            SetPosition();
            m_Activtime = DateTime.Now;
            IsTransparent = true;
        }

        public bool Active
        {
            get
            {
                return m_bIsActive;
            }
            set
            {
                m_bIsActive = value;
                if (value)
                {
                    m_Activtime = DateTime.Now;
                }
            }
        }

        /// <summary>
        /// Looks only at the logo transition and reports true once its value has fallen to 0.
        /// </summary>
        public bool Hidden
        {
            get
            {
                return m_logoY.Value <= 0;
            }
        }
        public void CloseRequest()
        {
            m_bDoClose = true;
        }

        public override void Update(IWindowMgr winMgr)
        {
            base.Update(winMgr);
            if (m_bDoClose)
            {
                winMgr.Close(this);
                m_bDoClose = false;
            }
            SetPosition();
            m_helpY.Update();
            m_logoY.Update();
            if (m_bIsActive)
            {
                var timepast = DateTime.Now - m_Activtime;
                // Reads the Seconds component of the elapsed TimeSpan, so the bars deactivate when
                // that component reaches 8.
                if (timepast.Seconds > 7)
                {
                    m_bIsActive = false;
                }
            }
        }

        public override void Draw(Point winOffset)
        {
            base.Draw(winOffset);
            m_spriteBatchEx.Begin(SpriteBlendMode.AlphaBlend);
            // A logo value of 0 puts the bar just above the top edge, and 1 puts its top at the
            // offset. A help value of 1.85 with a 100-pixel texture puts its top at offset + 1080
            // - 185 = offset + 895.
            var logoY = winOffset.Y - m_logoTexture.Height + (int)(m_logoY.Value * m_logoTexture.Height);
            var helpY = winOffset.Y + 1080 - (int)(m_helpY.Value * m_helpTexture.Height);
            var logorect = new Rectangle(winOffset.X, logoY, m_logoTexture.Width, m_logoTexture.Height);
            var helprect = new Rectangle(winOffset.X, helpY, m_helpTexture.Width, m_helpTexture.Height);
            m_spriteBatchEx.Draw(m_logoTexture, logorect, Color.White);
            m_spriteBatchEx.Draw(m_helpTexture, helprect, Color.White);
            m_spriteBatchEx.End();
        }

        private void SetPosition()
        {
            m_logoY.Value = m_bIsActive ? 1 : 0;
            // Called every Update, so changing m_bIsActive retargets both bars on the next frame.
            m_helpY.Value = m_bIsActive ? 1.85f : 0;
        }
    }
}
