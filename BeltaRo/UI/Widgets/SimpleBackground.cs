/*
 * Widget that draws a background in three horizontal parts so border art does not distort as the
 * widget widens. A left and right slice of the texture are stretched into fixed-width borders, and
 * the middle slice is stretched across the remaining width. Update recomputes a screen rectangle
 * from the widget's centred position before the base update runs. Draw does nothing until a
 * texture is assigned.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BeltaRo.UI.Widgets;
using BeltaRo.Math2;
using Microsoft.Xna.Framework.Input;


namespace BeltaRo.UI.Widgets
{
	public class SimpleBackground : AWidget
	{
		public SimpleBackground(WindowBaseServices baseServices)
			: base(baseServices)
		{
			// The defaults go through the property setters, so they pass the same clamping as
			// later assignments.
			LeftBorderWidth = DEFAULT_BORDER_WIDTH;
			RightBorderWidth = DEFAULT_BORDER_WIDTH;
			BackgroundTextureBorderPercentage = DEFAULT_BACKGROUNDTEXTUREBORDER_PERCENTAGE;
			m_texBackground = null;

			// Get the width and height
			Viewport vp = baseServices.Device.Viewport;
			// The viewport size is read only once, here, so a later change of viewport is not seen
			// by UpdateRect.
			m_screenWidth = vp.Width;
			m_screenHeight = vp.Height;
		}

		#region Properties

		public Texture2D BackgroundTexture
		{
			get { return m_texBackground; }
			set { m_texBackground = value; }
		}

		public float BackgroundTextureBorderPercentage
		{
			get { return m_texBorderPercentage; }
			set
			{
				// Clamped to 0..1. It is the fraction of the texture width taken by each side
				// slice, so 0.25 of a 128-pixel texture gives 32-pixel side slices and a 64-pixel
				// middle.
				m_texBorderPercentage = Math.Min(Math.Max(value, 0.0f), 1.0f);
			}
		}

		public int LeftBorderWidth
		{ 
			get { return m_leftBorderWidth; }
			set { m_leftBorderWidth = Math.Max(value, 0); }
		}

		public int RightBorderWidth
		{ 
			get { return m_rightBorderWidth; }
			set { m_rightBorderWidth = Math.Max(value, 0); }
		}

		#endregion Properties

		#region AWidget

		public override void Update()
		{
			UpdateRect();
			base.Update();
		}

		public override void Draw()
		{
			if (m_texBackground == null)
			{
				return;
			}

			Rectangle rect = ScreenSpaceRect;

			int leftBorder = m_leftBorderWidth;
			int rightBorder = m_rightBorderWidth;

			int allOfBorders = (leftBorder + rightBorder);
			// Borders of 30 and 20 in a 25-pixel rectangle give ratios 0.6 and 0.4, so 15 and 10
			// pixels. The int casts truncate, so the scaled sum can fall a pixel short of the
			// width.
			if (allOfBorders > rect.Width)
			{ // the borders are too wide, scale them down proportionally
				float r1 = (float)leftBorder / (float)allOfBorders;
				float r2 = (float)rightBorder / (float)allOfBorders;
				leftBorder = (int)((float)rect.Width * r1);
				rightBorder = (int)((float)rect.Width * r2);
			}

			GraphicsDevice dev = BaseServices.Device;
			SpriteBatch sb = BaseServices.SpriteBatch;

			// The white tint leaves texture colours unchanged, and only alpha varies, at 80% of
			// BaseAlpha.
			Color texColor = new Color(1.0f, 1.0f, 1.0f, (BaseAlpha * 0.8f));

			Point leftBorderScreen = new Point(rect.X, rect.Y);
			Point rightBorderScreen = new Point((rect.X + rect.Width) - rightBorder, rect.Y);

			sb.Begin(SpriteBlendMode.AlphaBlend);
			Rectangle srcRect, destRect;
			int texWidth = m_texBackground.Width;
			int texHeight = m_texBackground.Height;
			int texWidthBorder = (int)((float)texWidth * m_texBorderPercentage);
			int texHeightBorder = texHeight;

			// left
			srcRect = new Rectangle(
				0,
				0,
				texWidthBorder,
				texHeightBorder);
			destRect = new Rectangle(
				leftBorderScreen.X,
				leftBorderScreen.Y,
				leftBorder,
				rect.Height);
			sb.Draw(m_texBackground, destRect, srcRect, texColor);

			// right
			srcRect = new Rectangle(
				(texWidth - texWidthBorder),
				0,
				texWidthBorder,
				texHeightBorder);
			destRect = new Rectangle(
				rightBorderScreen.X,
				rightBorderScreen.Y,
				rightBorder,
				rect.Height);
			sb.Draw(m_texBackground, destRect, srcRect, texColor);

			// center
			int centerWidth = rightBorderScreen.X - (leftBorderScreen.X + leftBorder);
			srcRect = new Rectangle(
				(texWidthBorder),
				0,
				(texWidth - (texWidthBorder * 2)),
				texHeightBorder);
			// The middle fills the gap between the inner edges of the two borders, so it shrinks
			// to zero width when the borders take the whole rectangle.
			destRect = new Rectangle(
				(leftBorderScreen.X + leftBorder),
				leftBorderScreen.Y,
				centerWidth,
				rect.Height);
			sb.Draw(m_texBackground, destRect, srcRect, texColor);

			sb.End();
		}
		#endregion AWidget

		#region Private

		private void UpdateRect()
		{
			Point pos = Position;
			int width = Width;
			int height = Height;
			// Position is the widget's centre. The left edge is pos.X minus half the width, and
			// the y passed on is pos.Y plus half the height; both are converted using the cached
			// screen size.
			int screenX = (int)MathHelperEx.ToScreenSpaceX(m_screenWidth, pos.X - (width / 2));
			int screenY = (int)MathHelperEx.ToScreenSpaceY(m_screenHeight, pos.Y + (height / 2));
			// Set the rectangle
			m_screenSpaceRect = new Rectangle(screenX, screenY, width, height);
		}

		#endregion Private

		#region Constants

		private const int DEFAULT_BORDER_WIDTH = 32;
		private const float DEFAULT_BACKGROUNDTEXTUREBORDER_PERCENTAGE = 0.25f;

		#endregion Constants

		#region Members

		private Rectangle m_screenSpaceRect;
		private int m_screenWidth;
		private int m_screenHeight;

		private int m_leftBorderWidth;
		private int m_rightBorderWidth;
		private float m_texBorderPercentage;

		private Texture2D m_texBackground;
		#endregion Members
	}
}
