/*
 * Widget that draws a texture in its screen rectangle, either once and centered or repeated as
 * tiles shifted by an offset. Draw and ScaledDimensions size the texture the same way: fill the
 * screen rect, start from the window scale, let CalcScale adjust it for the scale policy, then use
 * the result. Fill policies other than Center and Tile draw no texture, and with no texture set
 * only the base widget is drawn.
 */
using System;
using Libs.Core;
using Libs.Core.WindowManager;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Libs.UI.Widgets
{
	public class Image : Widget
	{
		private Texture2D m_content;

		private ItemScalePolicy m_scalePolicy = ItemScalePolicy.Fit;
		private ItemFillPolicy m_fillPolicy;

		private Point m_tileOffset;

		public Image(IBaseServices baseServices) : base(baseServices)
		{
		}

		public ItemScalePolicy ScalePolicy
		{
			get
			{
				return m_scalePolicy;
			}
			set
			{
				m_scalePolicy = value;
			}
		}

		public ItemFillPolicy FillPolicy
		{
			get
			{
				return m_fillPolicy;
			}
			set
			{
				m_fillPolicy = value;
			}
		}

		public Point TileOffset
		{
			get
			{
				return m_tileOffset;
			}
			set
			{
				m_tileOffset = value;
			}
		}

		/// <summary>
		/// Size of the texture after scaling, rounded to whole pixels and measured with a zero
		/// window offset. It is zero when no texture is set.
		/// </summary>
		public Point ScaledDimensions
		{
			get
			{
				if(m_content == null)
				{
					return Point.Zero;
				}

				Point pt = Point.Zero;
				Rectangle rect = new Rectangle();
				FillScreenRect(ref pt, out rect);

				Vector2 scale = WindowScale;

				int w = m_content.Width;
				int h = m_content.Height;

				CalcScale(rect.Width, rect.Height, w, h, m_scalePolicy, ref scale);

				return new Point(
					(int)Math.Round(w * scale.X),
					(int)Math.Round(h * scale.Y));
			}
		}

		public Texture2D Content
		{
			get
			{
				return m_content;
			}
			set
			{
				m_content = value;
			}
		}

		public override void Update(IWindowMgr winMgr)
		{
			base.Update(winMgr);
		}

		public override void Draw(Point winOffset)
		{
			Rectangle rect = new Rectangle();

			if(m_content != null)
			{
				base.FillScreenRect(ref winOffset, out rect);

				int w = m_content.Width;
				int h = m_content.Height;
				Vector2 scale = base.WindowScale;
				CalcScale(rect.Width, rect.Height, w, h, m_scalePolicy, ref scale);

				Color col = new Color(base.WindowColor);

				switch (FillPolicy)
				{
					case ItemFillPolicy.Center:
						DrawCentered(col, scale, rect);
						break;

					case ItemFillPolicy.Tile:
						DrawTiled(col, scale, rect);
						break;
				}
			}

			base.Draw(winOffset);
		}

		private void DrawCentered(Color col, Vector2 scale, Rectangle dstRect)
		{
			int w = m_content.Width;
			int h = m_content.Height;

			// Puts the origin at the texture's center (integer halves) and places it at the rect
			// center, so scaling grows the image around the middle of the rect.
			Vector2 origin = new Vector2(w / 2, h / 2);

			Vector2 position = new Vector2(
				dstRect.X + dstRect.Width / 2,
				dstRect.Y + dstRect.Height / 2);

			SpriteBatch spriteBatch = BaseServices.SpriteBatch;

			spriteBatch.Begin(SpriteBlendMode.AlphaBlend);

			spriteBatch.Draw(
				m_content, position, null,
				col, 0.0f,
				origin, scale,
				SpriteEffects.None, 0.0f);

			spriteBatch.End();
		}

		private void DrawTiled(Color col, Vector2 scale, Rectangle dstRect)
		{
			float w = m_content.Width * scale.X;
			float h = m_content.Height * scale.Y;

			Vector2 start = new Vector2(
				dstRect.X,
				dstRect.Y);

			int iwidth = (int)Math.Round(w);
			int iheight = (int)Math.Round(h);
			// Wraps the offset by the rounded tile size, skipping the modulo for a zero-size tile.
			// C# % keeps the sign, so a negative offset stays negative.
			int offsetX = ((iwidth == 0) ? (0) : (m_tileOffset.X % iwidth));
			int offsetY = ((iheight == 0) ? (0) : (m_tileOffset.Y % iheight));

			start.X += offsetX;
			start.Y += offsetY;

			int left = 0;
			int bottom = 0;
			// A positive offset would leave a gap at the left or top edge, so the start moves back
			// one tile and one extra column or row is counted.
			if(start.X > dstRect.X)
			{
				start.X -= iwidth;
				left = 1;
			}
			if(start.Y > dstRect.Y)
			{
				start.Y -= iheight;
				bottom = 1;
			}

			SpriteBatch spriteBatch = BaseServices.SpriteBatch;

			offsetX = Math.Abs(offsetX);
			offsetY = Math.Abs(offsetY);

			// left and bottom count columns and rows. Example: rect X 0, width 100, tile 30,
			// offset 40 gives offsetX 10 and start -20, so 1 + ceil(110/30) = 5 columns at -20,
			// 10, 40, 70 and 100.
			left += (int)Math.Ceiling((dstRect.Width + offsetX) / w);
			bottom += (int)Math.Ceiling((dstRect.Height + offsetY) / h);

			spriteBatch.Begin(SpriteBlendMode.AlphaBlend);

			for(int y = 0; y < bottom; y++)
			{
				for(int x = 0; x < left; x++)
				{
					Vector2 v = new Vector2(start.X + x * w, start.Y + y * h);
					spriteBatch.Draw(
						m_content,
						v,
						null,
						col, 0.0f,
						Vector2.Zero, scale,
						SpriteEffects.None, 0.0f);
				}
			}

			spriteBatch.End();
		}
	}
}
