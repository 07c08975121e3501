/*
 * Blurs a render target in place with two full-quad passes that use separate horizontal and
 * vertical effects. Process ping-pongs the image: src is read into tmp horizontally, then tmp is
 * read back into src vertically. The result ends in src, and tmp is overwritten. Both passes pick
 * a named shader technique from the clamped amount.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Libs.Render.PostProcess
{
	public class FastBlur : DrawQuad
	{
		private Effect m_renderEffectHori;
		private Effect m_renderEffectVert;

		public FastBlur(GraphicsDevice device, ContentManager content) : base(device)
		{
			m_renderEffectHori = content.Load<Effect>("Effects\\Render\\PostProcess\\GaussianBlurHorizontal");
			m_renderEffectVert = content.Load<Effect>("Effects\\Render\\PostProcess\\GaussianBlurVertical");
		}

		/// <summary>
		/// Blur RenderTarget2D src with amount
		/// </summary>
		/// <param name="src"></param>
		/// <param name="tmp"></param>
		/// <param name="amount">range of 1-4</param>
		public void Process(RenderTarget2D src, RenderTarget2D tmp, int amount)
		{
			Texture2D t;
			// Out-of-range amounts are clamped. For example, 7 becomes 4 and 0 or negatives become
			// 1.
			int amo = Math.Max(1, Math.Min(amount, 4));

			t = src.GetTexture();

			// Horizontal Blur
			m_device.SetRenderTarget(0, tmp);
			BlurQuadHori(t, amo);
			// The target is unbound before tmp's texture is read back, so the next pass samples
			// the finished horizontal result.
			m_device.SetRenderTarget(0, (RenderTarget2D)null);

			t = tmp.GetTexture();

			//Vertical Blur
			m_device.SetRenderTarget(0, src);
			BlurQuadVert(t, amo);
			m_device.SetRenderTarget(0, (RenderTarget2D)null);
		}

		private void BlurQuadHori(Texture2D texture, int level)
		{
			m_device.VertexDeclaration = m_myVertexDeclaration;
			m_renderEffectHori.Parameters["inputTexture"].SetValue(texture);
			// Only the horizontal effect receives the level as a parameter as well as through the
			// technique choice.
			EffectParameter param = m_renderEffectHori.Parameters["inputGlow"];
			param.SetValue(level);

			// Level picks the technique: 1 "none", 2 "light", 3 "small", 4 "big". Process has
			// already clamped the level, so one branch always matches.
			if (level == 1)
			{
				m_renderEffectHori.CurrentTechnique = m_renderEffectHori.Techniques["none"];
			}
			else if (level == 2)
			{
				m_renderEffectHori.CurrentTechnique = m_renderEffectHori.Techniques["light"];
			}
			else if (level == 3)
			{
				m_renderEffectHori.CurrentTechnique = m_renderEffectHori.Techniques["small"];
			}
			else if (level == 4)
			{
				m_renderEffectHori.CurrentTechnique = m_renderEffectHori.Techniques["big"];
			}

			Draw(m_renderEffectHori);
		}

		private void BlurQuadVert(Texture2D texture, int level)
		{
			m_device.VertexDeclaration = m_myVertexDeclaration;
			m_renderEffectVert.Parameters["inputTexture"].SetValue(texture);
			// The aperture is two viewport pixels in 0..1 texture units. For example, a
			// 720-pixel-high viewport gives about 0.00278.
			m_renderEffectVert.Parameters["apertureSize"].SetValue(2.0f / (float)m_device.Viewport.Height);

			if (level == 1)
			{
				m_renderEffectVert.CurrentTechnique = m_renderEffectVert.Techniques["none"];
			}
			else if (level == 2)
			{
				m_renderEffectVert.CurrentTechnique = m_renderEffectVert.Techniques["light"];
			}
			else if (level == 3)
			{
				m_renderEffectVert.CurrentTechnique = m_renderEffectVert.Techniques["small"];
			}
			else if (level == 4)
			{
				m_renderEffectVert.CurrentTechnique = m_renderEffectVert.Techniques["big"];
			}

			Draw(m_renderEffectVert);
		}
	}
}
