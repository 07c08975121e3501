/*
 * A black overlay whose alpha moves linearly from a start value to a target over a set number of
 * ticks. SetType or ForceBlack configure it. Update is called once per tick to advance the alpha,
 * and it snaps the alpha to the target when the ticks run out. Draw puts a black quad with the
 * current alpha over the screen, but only when the fullscreen flag is set. Otherwise it draws
 * nothing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Libs.Render;

namespace Libs.UI.Stack.Effects
{
    /// <summary>
    /// 画面部分等にカメラ効果・ブラックアウト効果を描画する。
    /// </summary>
    public class Fade : IEffect
    {
        private GraphicsDevice m_device;
        private BasicEffect m_effect;
        private DrawQuad m_quad;

        private float m_alpha;
        private float m_alphaAdd;
        private float m_alphaTarget;
        private int m_ticks;
        private int m_tickTarget;
        private bool m_bFullscreenFade;

        /// <summary>
        /// 効果が完了したかどうか
        /// </summary>
        public bool IsCompleted { get { return m_ticks >= m_tickTarget ? true : false; } }

        /// <summary> Fadeのアルファ値を取得する。 </summary>
        public float Alpha { get { return m_alpha; } }

        public Fade(GraphicsDevice device)
        {
            m_device = device;
            m_effect = new BasicEffect(device);
            m_quad = new DrawQuad(device);
        }

        /// <summary>
        /// フェードの種類を設定する。
        /// </summary>
        /// <param name="bFadeIn">
        /// フェードイン/アウトのどちらにするか。
        /// 真 → フェードイン（暗→明）
        /// 偽 → フェードアウト（明→暗）
        /// </param>
        /// <param name="time">
        /// フェードが完了するまでの時間を、tick単位（60フレーム/秒）で設定します。
        /// </param>
        /// <param name="bFullscreenFade">
        /// 真 → 画面全体をフェードを実行する。
        /// 偽 → 今の描画対象テクスチャ領域をフェードする。
        /// ※今は正直、表示非表示程度しかつかえない
        /// </param>
        public void SetType(bool bFadeIn, int time, bool bFullscreenFade)
        {
            m_bFullscreenFade = bFullscreenFade;
            m_ticks = 0;
            m_tickTarget = time;

            if (bFadeIn)
            {
                    m_alpha = 1.0f;
                    m_alphaTarget = 0.0f;
            }
            else
            {
                m_alpha = 0.0f;
                m_alphaTarget = 1.0f;
            }
            // This is the step per tick. For example, a fade-out over 60 ticks gives (1 - 0) / 60,
            // about 0.0167, and reaches 1.0 after 60 Updates. With a time of zero the step is
            // infinite, but IsCompleted is already true, so Update never adds it and only assigns
            // the target.
            m_alphaAdd = (m_alphaTarget - m_alpha) / time;
        }

        /// <summary>
        /// Leaves the fade finished and fully black. Both tick counts are zero, so IsCompleted is
        /// true at once and every Update keeps alpha at 1.
        /// </summary>
        public void ForceBlack()
        {
            m_bFullscreenFade = true;
            m_ticks = 0;
            m_tickTarget = 0;
            m_alpha = 1.0f;
            m_alphaTarget = 1.0f;
            m_alphaAdd = 0;
        }

        /// <summary>
        /// Effect中の時間を参照し、経過させる。
        /// </summary>
        /// <returns>
        /// 効果が適用できたか。
        /// </returns>
        public bool Update()
        {
            // Float steps may not land exactly on the target, so the completed branch assigns the
            // target. Update returns false from then on.
            if (!IsCompleted)
            {
                m_ticks++;
                m_alpha += m_alphaAdd;
            }
            else
            {
                m_alpha = m_alphaTarget;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Effect中の時間を参照し、経過の度合いに合わせエフェクトを描画する。
        /// 描画できなかった場合、何もしない。
        /// </summary>
        public void Draw()
        {
            if (m_bFullscreenFade)
            {
                // Alpha blending is turned on only around the quad draw and is switched off again
                // afterwards.
                m_device.RenderState.AlphaBlendEnable = true;
                m_device.RenderState.AlphaSourceBlend = Blend.One;
                m_device.RenderState.AlphaDestinationBlend = Blend.One;

                m_effect.DiffuseColor = Color.Black.ToVector3();
                m_effect.Alpha = m_alpha;

                m_quad.Draw(m_effect);

                m_device.RenderState.AlphaBlendEnable = false;
            }
        }
    }
}
