/*
 * Holds the shared graphics services: service provider, device, a content manager rooted at
 * "Content", a sprite batch and an extended sprite batch. From the device viewport it derives a
 * resolution scale against a 1080-pixel-high reference, a virtual screen rectangle and a virtual
 * size. All of these are set only in the constructor and exposed through read-only properties.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Libs.Util.Xna;

namespace Libs.Core
{
	internal class EngineCoreServices : ICoreServices
	{    
		/// <summary>
		/// Sets only the widescreen flag, so the device, services, content and sprite batches stay
		/// null and the scale, screen and dimensions stay zero.
		/// </summary>
		public EngineCoreServices(bool bIsWideScreen)
		{
			m_bIsWideScreen = bIsWideScreen;
		}

		public EngineCoreServices(IServiceProvider services, GraphicsDevice device, VirtualScreenType virtualScreenType, bool bIsWideScreen)
		{
			m_device = device;
			m_services = services;
			m_contentMgr = new ContentManager(services, "Content");
			m_spriteBatch = new SpriteBatch(device);
			m_bIsWideScreen = bIsWideScreen;
			m_virtualScreenType = virtualScreenType;

			Viewport vp = m_device.Viewport;
			// The reference width is 1920 for widescreen and 1440 otherwise; e.g. a 1280x720
			// viewport that is not widescreen gives scaleX = 1280/1440 ≈ 0.889 and scaleY =
			// 720/1080 ≈ 0.667.
			float origWidth = (m_bIsWideScreen ? 1920 : 1440);
            float scaleX = vp.Width / origWidth;
            float scaleY = vp.Height / 1080.0f;

			// In that case, outside Normal mode, the offset is ≈ -426.7, so Screen becomes X =
			// -426/2 = -213 with width 1706, and the virtual size is 1920x1080; Normal mode drops
			// the offset and uses the reference width.
			float screenWidthOffset = (m_bIsWideScreen ? 0 : -480) * scaleX;
			float screenHeightOffset = 0 * scaleY;
			if (m_virtualScreenType == VirtualScreenType.Normal) {
				screenWidthOffset = 0;
				m_virtualScreenDim = new Point((int)origWidth, 1080);
			} else {
				m_virtualScreenDim = new Point(1920, 1080);
			}

			m_resScale = new Vector2(scaleX, scaleY);
			m_virtualScreen = new Rectangle((int)screenWidthOffset / 2, (int)screenHeightOffset / 2, 
											(int)(vp.Width - screenWidthOffset), (int)(vp.Height - screenHeightOffset));
            // Created last because it reads the sprite batch, scale, screen and dimensions through
            // the properties set above.
            m_spriteBatchEx = new SpriteBatchEx(SpriteBatch, ResolutionScale, Screen, VirtualScreenDim);
		}

		public IServiceProvider Services {
			get
			{
				return m_services;
			}
		}

		public GraphicsDevice Device {
			get
			{
				return m_device;
			}
		}

		public ContentManager ContentMgr {
			get 
			{
				return m_contentMgr;
			}
		}

		public SpriteBatch SpriteBatch {
			get
			{
				return m_spriteBatch;
			}
		}

		public bool IsWideScreen {
			get 
			{
				return m_bIsWideScreen;
			}
		}

		public VirtualScreenType VirtualScreenType {
			get
			{
				return m_virtualScreenType;
			}
		}

        public SpriteBatchEx SpriteBatchEx
        {
            get
            {
                return m_spriteBatchEx;
            }
        }

		public Vector2 ResolutionScale {
			get
			{
				return m_resScale;
			}
		}

		public Rectangle Screen {
			get
			{
				return m_virtualScreen;
			}
		}

		public Point VirtualScreenDim {
			get 
			{
				return m_virtualScreenDim;
			}
		}

        private GraphicsDevice m_device;
        private ContentManager m_contentMgr;
		private IServiceProvider m_services;
		private SpriteBatch m_spriteBatch;
		private SpriteBatchEx m_spriteBatchEx;
		private bool m_bIsWideScreen;
		private Vector2 m_resScale;
		private Rectangle m_virtualScreen;
		private Point m_virtualScreenDim;
		private VirtualScreenType m_virtualScreenType;
	}
}
