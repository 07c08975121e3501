/*
 * Moves a horizontal position across the viewport width over a fixed number of update ticks: from
 * the right edge to zero when fading in, or from zero to the right edge otherwise. SetType must
 * run before Update, since it sets the start, target and per-tick step that Update applies.
 */
namespace Libs.UI.Stack.Effects {
    using Microsoft.Xna.Framework.Graphics;

    public class Scroll : IEffect {
        private Viewport m_viewport;
        private int m_ticks;
        private int m_tickTarget;
        private float m_pos;
        private float m_posTarget;
        private float m_posAdd;

        public bool IsCompleted {
            get { return m_ticks >= m_tickTarget; }
        }

        public float Pos {
            get { return m_pos; }
        }

        public Scroll( Viewport viewport ) {
            m_viewport = viewport;
        }

        public void SetType( bool bFadeIn, int time, bool bFullscreenFade ) {
            m_ticks = 0;
            m_tickTarget = time;

            if ( bFadeIn ) {
                m_pos = m_viewport.Width;
                m_posTarget = 0;
            }
            else {
                m_pos = 0;
                m_posTarget = m_viewport.Width;
            }

            // Example: a viewport 800 wide fading in over 40 ticks gives a step of -20 per tick.
            m_posAdd = ( m_posTarget - m_pos ) / time;
        }

        public bool Update() {
            if ( !this.IsCompleted ) {
                m_ticks++;
                m_pos += m_posAdd;
            }
            else {
                // Snaps to the exact target so that accumulated float steps leave no drift.
                m_pos = m_posTarget;
            }

            return !this.IsCompleted;
        }
    }
}
