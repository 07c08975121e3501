using System;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Libs.Render.PostProcess
{
    /// <summary>
    /// Class for drawing a wave
    /// </summary>
    public class WaveEffect : DrawQuad
    {
        public WaveEffect(GraphicsDevice device, ContentManager content) : base(device)
        {
            m_renderEffectWave = content.Load<Effect>(@"Effects\Render\PostProcess\Wave");
        }

        public void Process(RenderTarget2D src, RenderTarget2D dest, int amount, float radius)
        {
            var tex = src.GetTexture();
            m_device.SetRenderTarget(0, dest);    // activate the dest render target

            WaveQuad(tex, amount, radius);        // use the source texture to draw a wave in the deste render target
            
            // restore back framebuffer; 
            m_device.SetRenderTarget(0, null);
        }

        public void Update()
        {
            m_timer += 0.1f;
        }

        private void WaveQuad(Texture2D texture, int amount, float radius)
        {
            // Restart timer num of cycles = radius, to avoid numeric overflow
            if (radius <= 0.0)
                m_timer = 0f;

            // Normalize radius
            radius = Math.Max(0.1f, Math.Min(10f, radius));

            // limit the cycles of the sine to avoid float overflowS
            if (m_timer >= (float)(2.0 * Math.PI) / radius)
            {
                m_timer = 0f;
            }

            m_device.VertexDeclaration = m_myVertexDeclaration;

            EffectParameter timer = m_renderEffectWave.Parameters["timer"];
            EffectParameter amount2 = m_renderEffectWave.Parameters["amount"];
            EffectParameter radius2 = m_renderEffectWave.Parameters["radius"];
            EffectParameter inputTexture = m_renderEffectWave.Parameters["inputTexture"];

            timer.SetValue(m_timer);
            amount2.SetValue(amount);
            radius2.SetValue(radius);
            inputTexture.SetValue(texture);
            

            Draw(m_renderEffectWave);
        }

        private float m_timer;
        private readonly Effect m_renderEffectWave;
    }
}
