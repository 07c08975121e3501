/*
 * Draws a resizable panel as a nine-slice. Fixed 16-pixel corners and edges are cut from the
 * texture's outer 12.5% strips, and the texture's middle is stretched over the remaining area.
 * Setting Width, Height or Position recomputes the cached screen rectangle through MathHelperEx,
 * using the viewport size captured in the constructor. Draw reads that rectangle and opens and
 * closes its own SpriteBatch on each call.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BeltaRo.Math2;

namespace BeltaRo.Render
{
	public class BlackMenu
	{
		/// <summary>
		/// On-screen thickness of every corner and edge, in pixels, whatever the texture's size.
		/// </summary>
		const int TEX_BORDER_SIZE   = 16;
		/// <summary>
		/// Fraction of the texture's width and height cut out as border; a 128-pixel texture gives
		/// 16-pixel strips, which map 1:1 onto TEX_BORDER_SIZE.
		/// </summary>
		const float TEX_BORDER_PERCENTAGE = 0.125f;

		GraphicsDevice	m_device;
		SpriteBatch 	m_spriteBatch;

		Texture2D		m_texMenu;

		float m_alpha						= 0f;
		/// <summary>
		/// Stays empty until Width, Height or Position is set, because only those setters call
		/// UpdateRect.
		/// </summary>
		Rectangle m_screenSpaceRect			= new Rectangle();
		Vector3	m_position					= Vector3.Zero;
		int m_width							= 0;
		int m_height						= 0;

		// internal
		int m_screenWidth					= 0;
		int m_screenHeight					= 0;

		#region Accessors
		public float Alpha 
		{
			get { return m_alpha; }
			set { m_alpha = value; }
		}

		public int Width
		{
			get { return m_width; }
			// The minimum of 32 is two border thicknesses, so edge and centre sizes never go
			// negative; at width 32 the centre is 0 wide.
			set { m_width = (value >= 32) ? value : 32; UpdateRect(); }
		}

		public int Height
		{
			get { return m_height; }
			set { m_height = (value >= 32) ? value : 32; UpdateRect(); }
		}

		public Vector3 Position
		{
			get { return m_position; }
			// UpdateRect treats this as the panel's centre, not its corner.
			set { m_position = value; UpdateRect(); }
		}

		public Rectangle ScreenSpaceRect
		{
			get { return m_screenSpaceRect; }
		}

		#endregion


		public BlackMenu(GraphicsDevice device, Texture2D texMenu)
		{
			m_device = device;
			m_texMenu = texMenu;
			m_spriteBatch = new SpriteBatch(device);

			// The viewport size is read once here, and every later UpdateRect converts against
			// these stored values.
			Viewport viewport = m_device.Viewport;
			m_screenWidth = viewport.Width;
			m_screenHeight = viewport.Height;
		}

		public void Draw()
		{
			// if it's 0, we don't need to do anything.
			if (Alpha < 0.0001f)
				return;

			// White tint keeps the texture's own colours and only scales opacity under the
			// AlphaBlend mode used below.
			Color color = new Color(1f, 1f, 1f, Alpha);
			Rectangle screenRect = this.ScreenSpaceRect;
			Point pointTopLeft = new Point(screenRect.X, screenRect.Y);
			// The right and bottom corners are inset by one border size; with X 100 and width 200,
			// the top-right corner starts at 284.
			Point pointTopRight = new Point(screenRect.X + screenRect.Width - TEX_BORDER_SIZE, screenRect.Y);
			Point pointBottomLeft = new Point(screenRect.X, screenRect.Y + screenRect.Height - TEX_BORDER_SIZE);
			Point pointBottomRight = new Point(screenRect.X + screenRect.Width - TEX_BORDER_SIZE, screenRect.Y + screenRect.Height - TEX_BORDER_SIZE);

			m_spriteBatch.Begin(SpriteBlendMode.AlphaBlend);

			//***** draw the borders *****
			
			// begin with the corners
			Rectangle rectSrc, rectDest;
			int borderTexWidth			= m_texMenu.Width;
			int borderTexHeight			= m_texMenu.Height;
			// The int cast truncates, so textures whose size isn't a multiple of 8 lose a fraction
			// of a pixel from each strip.
			int borderSizeX				= (int)(borderTexWidth * TEX_BORDER_PERCENTAGE);
			int borderSizeY				= (int)(borderTexHeight * TEX_BORDER_PERCENTAGE);

			// top left corner
			rectSrc						= new Rectangle(0, 0, borderSizeX, borderSizeY);
			rectDest					= new Rectangle(pointTopLeft.X, pointTopLeft.Y, TEX_BORDER_SIZE, TEX_BORDER_SIZE);
			m_spriteBatch.Draw(m_texMenu, rectDest, rectSrc, color);

			// top right corner
			rectSrc						= new Rectangle(borderTexWidth - borderSizeX, 0, borderSizeX, borderSizeY);
			rectDest					= new Rectangle(pointTopRight.X, pointTopRight.Y, TEX_BORDER_SIZE, TEX_BORDER_SIZE);
			m_spriteBatch.Draw(m_texMenu, rectDest, rectSrc, color);

			// bottom left corner
			rectSrc						= new Rectangle(0, borderTexHeight - borderSizeY, borderSizeX, borderSizeY);
			rectDest					= new Rectangle(pointBottomLeft.X, pointBottomLeft.Y, TEX_BORDER_SIZE, TEX_BORDER_SIZE);
			m_spriteBatch.Draw(m_texMenu, rectDest, rectSrc, color);

			// bottom right corner
			rectSrc						= new Rectangle(borderTexWidth - borderSizeX, borderTexHeight - borderSizeY, borderSizeX, borderSizeY);
			rectDest					= new Rectangle(pointBottomRight.X, pointBottomRight.Y, TEX_BORDER_SIZE, TEX_BORDER_SIZE);
			m_spriteBatch.Draw(m_texMenu, rectDest, rectSrc, color);

			// next do the sides
			// left edge
			int destHeight				= pointBottomLeft.Y - (pointTopLeft.Y + TEX_BORDER_SIZE);
			rectSrc						= new Rectangle(0, borderSizeY, borderSizeX, borderTexHeight - (borderSizeY * 2));
			rectDest					= new Rectangle(pointTopLeft.X, pointTopLeft.Y + TEX_BORDER_SIZE, TEX_BORDER_SIZE, destHeight);
			m_spriteBatch.Draw(m_texMenu, rectDest, rectSrc, color);

			// right edge
			destHeight					= pointBottomRight.Y - (pointTopRight.Y + TEX_BORDER_SIZE);
			rectSrc						= new Rectangle(borderTexWidth - borderSizeX, borderSizeY, borderSizeX, borderTexHeight - (borderSizeY * 2));
			rectDest					= new Rectangle(pointTopRight.X, pointTopRight.Y + TEX_BORDER_SIZE, TEX_BORDER_SIZE, destHeight);
			m_spriteBatch.Draw(m_texMenu, rectDest, rectSrc, color);

			// top edge
			int destWidth				= pointTopRight.X - (pointTopLeft.X + TEX_BORDER_SIZE);
			rectSrc						= new Rectangle(borderSizeX, 0, borderTexWidth - (borderSizeX * 2), borderSizeX);
			rectDest					= new Rectangle(pointTopLeft.X + TEX_BORDER_SIZE, pointTopLeft.Y, destWidth, TEX_BORDER_SIZE);
			m_spriteBatch.Draw(m_texMenu, rectDest, rectSrc, color);

			// bottom edge
			destWidth					= pointBottomRight.X - (pointBottomLeft.X + TEX_BORDER_SIZE);
			rectSrc						= new Rectangle(borderSizeX, borderTexHeight - borderSizeY, borderTexWidth - (borderSizeX * 2), borderSizeX);
			rectDest					= new Rectangle(pointBottomLeft.X + TEX_BORDER_SIZE, pointBottomLeft.Y, destWidth, TEX_BORDER_SIZE);
			m_spriteBatch.Draw(m_texMenu, rectDest, rectSrc, color);

			// finally, fill the center
			destWidth					= pointBottomRight.X - (pointBottomLeft.X + TEX_BORDER_SIZE);
			destHeight					= pointBottomRight.Y - (pointTopRight.Y + TEX_BORDER_SIZE);
			rectSrc						= new Rectangle(borderSizeX, borderSizeY, borderTexWidth - (borderSizeX * 2), borderTexHeight - (borderSizeY * 2));
			rectDest					= new Rectangle(pointTopLeft.X + TEX_BORDER_SIZE, pointTopLeft.Y + TEX_BORDER_SIZE, destWidth, destHeight);
			m_spriteBatch.Draw(m_texMenu, rectDest, rectSrc, color);

			m_spriteBatch.End();
		}

		void UpdateRect()
		{
			// Half the width is taken from X and half the height added to Y to turn the centre
			// into a corner; the integer halves drop a pixel on odd sizes.
			int x				= (int)MathHelperEx.ToScreenSpaceX(m_screenWidth, m_position.X - (m_width / 2));
			int y				= (int)MathHelperEx.ToScreenSpaceY(m_screenHeight, m_position.Y + (m_height / 2));
			m_screenSpaceRect	= new Rectangle(x, y, m_width, m_height);
		}
	}
}
