/*
 * Base for widgets: it makes each widget transparent by default, carries a Tag object and forwards
 * IWidget.WindowColor to the window's own colour. CalcScale turns an area, an item size and a
 * scale policy into a sprite scale that subclasses can use when drawing.
 */
using System;
using Libs.Core.WindowManager;
using Microsoft.Xna.Framework;
using BeltaRo.Render;

namespace Libs.UI.Widgets
{
	public abstract class Widget : WindowBase, IWidget, IWindow, IDisposable 
	{
		public Widget(IBaseServices baseServices) : base(baseServices)
		{
			IsTransparent = true;
		}

		#region IWidget
		
		private object m_tagObject;
		public object Tag
		{
			get { return m_tagObject; }
			set { m_tagObject = value; }
		}
		#endregion
		
		#region Rendering Stuff
		
		/// <summary>
		/// Multiplies the incoming scale by the policy's factors, so callers pass the base scale,
		/// usually (1,1), by ref. A policy not listed leaves the scale unchanged.
		/// </summary>
		protected void CalcScale(
			int areaWidth, int areaHeight,
			int itemWidth, int itemHeight,
 			ItemScalePolicy aspectRatio, ref Vector2 scale)
		{
			// A zero or negative dimension yields a zero scale instead of dividing by zero.
			if (areaWidth <= 0 || areaHeight <= 0 || itemWidth <= 0 || itemHeight <= 0) 
			{
				// Prevent Divbyzero
				scale = Vector2.Zero;
				return;
			}

			switch (aspectRatio) 
			{
				case ItemScalePolicy.FitKeepAR:
				case ItemScalePolicy.FitForce16_9:
				case ItemScalePolicy.FitForce4_3:
					int m_calcedRenderWidth = 1920;
					int m_calcedRenderHeight = 1080;
		
					// FitForce16_9 keeps the 1920x1080 reference, FitForce4_3 uses 1440x1080 and
					// FitKeepAR uses the item's own size.
					switch (aspectRatio) 
					{
						case ItemScalePolicy.FitForce4_3:
							m_calcedRenderWidth = 1440;
							break;
						case ItemScalePolicy.FitKeepAR:
							m_calcedRenderWidth = itemWidth;
							m_calcedRenderHeight = itemHeight;
							break;
					}
				
					float r1 = (float)areaWidth / (float)m_calcedRenderWidth;
					float r2 = (float)areaHeight / (float)m_calcedRenderHeight;
				
					// Picks the smaller of the two ratios so the reference rectangle fits the area
					// entirely.
					if (r1 <= r2)
					{
						float r = (float)areaWidth / (float)m_calcedRenderWidth;
						scale = new Vector2(scale.X*r, scale.Y*r);
					} else {
						float r = (float)areaHeight / (float)m_calcedRenderHeight;
						scale = new Vector2(scale.X*r, scale.Y*r);
					}
					
					// Then stretches the item to the reference shape: for area 960x540, item
					// 800x600 and FitForce16_9, the uniform factor is 0.5, X becomes 0.5 x 2.4 =
					// 1.2 and Y becomes 0.5 x 1.8 = 0.9, drawing at 960x540.
					if (itemWidth != m_calcedRenderWidth)
					{
						float r = (float)m_calcedRenderWidth / (float)itemWidth;
						scale.X *= r;
					}
					
					if (itemHeight != m_calcedRenderHeight)
					{
						float r = (float)m_calcedRenderHeight / (float)itemHeight;
						scale.Y *= r;
					}
					break;
				case ItemScalePolicy.Fit:
					// Scales each axis independently, so the item fills the area exactly and may
					// distort.
					scale = new Vector2(
						scale.X * ((float)areaWidth / (float)itemWidth),
						scale.Y * ((float)areaHeight / (float)itemHeight));
					break;
				case ItemScalePolicy.FitWidth:
					scale = new Vector2(
						scale.X * ((float)areaWidth / (float)itemWidth), 1f);
					break;
				case ItemScalePolicy.FitHeight:
					scale = new Vector2(
						1f, scale.Y * ((float)areaHeight / (float)itemHeight));
					break;
			}
		}
		#endregion

		#region IWidget Color

		Vector4 IWidget.WindowColor
		{
			get { return WindowColor;	}
			set { WindowColor = value; }
		}

		#endregion
	}
}
