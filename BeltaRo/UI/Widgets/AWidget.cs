/*
 * Base for UI widgets. Position, size and colour are kept as transition values that advance one
 * step per Update, while the base colour and scale change immediately. Most geometric and colour
 * properties come in pairs: one reads and writes the transition's Value, the Actual form its
 * ActualValue. Position is stored in screen space; the non-ScreenSpace forms convert through
 * MathHelperEx using the device viewport's size at each access. Subclasses supply Draw, may extend
 * Update and TransitionSteps, and receive events through SendEvent and OnEvent.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using BeltaRo.Input;
using BeltaRo.Math2;
using BeltaRo.Transition;

namespace BeltaRo.UI.Widgets {
	public abstract class AWidget {
		/// <summary>
		/// Provides the graphics device whose viewport the coordinate conversions use, and the
		/// DefaultTransitionSteps count.
		/// </summary>
		private WindowBaseServices m_baseServices;

		private TransitionVector2 m_position;
		private TransitionVector2 m_dimensions;
		private TransitionVector4 m_color;
		private int m_transitionSteps;
		private Vector4 m_baseColor;
		private Vector2 m_scale;

		public event DOnWidgetEvent OnEvent;

		protected AWidget( WindowBaseServices baseServices ) {
			m_baseServices = baseServices;

			// TransitionSteps is virtual, so a subclass override runs here during base
			// construction. C# field initializers of the subclass have already run by then, but
			// its constructor body has not.
			TransitionSteps = baseServices.DefaultTransitionSteps;

			ActualColor = Vector4.One;
			m_baseColor = Vector4.One;
		}

		public virtual int TransitionSteps {
			get {
				return m_transitionSteps;
			}
			set {
				// Negative counts become 0, and the same count is passed to all three transitions.
				m_transitionSteps = Math.Max( value, 0 );

				m_position.SetTransitionSteps( m_transitionSteps );
				m_dimensions.SetTransitionSteps( m_transitionSteps );
				m_color.SetTransitionSteps( m_transitionSteps );
			}
		}

		protected WindowBaseServices BaseServices {
			get {
				return m_baseServices;
			}
		}

		/// <summary>
		/// Raises OnEvent with this widget as the sender; with no subscribers, nothing happens.
		/// </summary>
		public void SendEvent( WidgetEvent widgetEvent ) {
			if( OnEvent != null ) {
				OnEvent( this, widgetEvent );
			}
		}

		public Vector4 BaseColor {
			get {
				return m_baseColor;
			}
			set {
				m_baseColor = value;
			}
		}

		/// <summary>
		/// The alpha channel of BaseColor, changed without a transition; WidgetColor multiplies it
		/// in.
		/// </summary>
		public float BaseAlpha {
			get {
				return m_baseColor.W;
			}
			set {
				m_baseColor.W = value;
			}
		}

		public Vector2 Scale {
			get {
				return m_scale;
			}
			set {
				m_scale = value;
			}
		}

		public Vector4 Color {
			get {
				return m_color.Value;
			}
			set {
				m_color.Value = value;
			}
		}

		public Vector4 ActualColor {
			get {
				return m_color.ActualValue;
			}
			set {
				m_color.ActualValue = value;
			}
		}

		public Point ScreenSpacePosition {
			get {
				Vector2 pos = m_position.Value;
				// Math.Round uses banker's rounding by default, so 2.5 becomes 2 and 3.5 becomes
				// 4.
				return new Point( (int)Math.Round( pos.X ), (int)Math.Round( pos.Y ) );
			}
			set {
				m_position.Value = new Vector2( value.X, value.Y );
			}
		}

		public Point ActualScreenSpacePosition {
			get {
				Vector2 pos = m_position.ActualValue;
				return new Point( (int)Math.Round( pos.X ), (int)Math.Round( pos.Y ) );
			}
			set {
				m_position.ActualValue = new Vector2( value.X, value.Y );
			}
		}

		public Point Position {
			get {
				var viewport =  m_baseServices.Device.Viewport;
				var pos = m_position.Value;
				// Converts the stored screen-space position using the viewport size read now, so
				// the result follows viewport resizes.
				MathHelperEx.FromScreenSpace( viewport.Width, viewport.Height, ref pos, out pos );
				return new Point( (int)Math.Round( pos.X ), (int)Math.Round( pos.Y ) );
			}
			set {
				var viewport =  m_baseServices.Device.Viewport;
				var pos = new Vector2( value.X, value.Y );
				MathHelperEx.ToScreenSpace( viewport.Width, viewport.Height, ref pos, out pos );
				m_position.Value = pos;
			}
		}
		public Point ActualScreen {
			get {
				var viewport =  m_baseServices.Device.Viewport;
				var pos = m_position.ActualValue;
				MathHelperEx.FromScreenSpace( viewport.Width, viewport.Height, ref pos, out pos );
				return new Point( (int)Math.Round( pos.X ), (int)Math.Round( pos.Y ) );
			}
			set {
				var viewport =  m_baseServices.Device.Viewport;
				var pos = new Vector2( value.X, value.Y );
				MathHelperEx.ToScreenSpace( viewport.Width, viewport.Height, ref pos, out pos );
				m_position.ActualValue = pos;
			}
		}

		public int Width {
			get {
				return (int)Math.Round( m_dimensions.Value.X );
			}
			set {
				// Only the width changes; the height is taken from ActualValue rather than Value,
				// and negative widths become 0.
				m_dimensions.Value = new Vector2( Math.Max( 0, value ), m_dimensions.ActualValue.Y );
			}
		}

		public int ActualWidth {
			get {
				return (int)Math.Round( m_dimensions.ActualValue.X );
			}
			set {
				m_dimensions.ActualValue = new Vector2( Math.Max( 0, value ), m_dimensions.ActualValue.Y );
			}
		}

		public int Height {
			get {
				return (int)Math.Round( m_dimensions.Value.Y );
			}
			set {
				m_dimensions.Value = new Vector2( m_dimensions.ActualValue.X, Math.Max( 0, value ) );
			}
		}

		public int ActualHeight {
			get {
				return (int)Math.Round( m_dimensions.ActualValue.Y );
			}
			set {
				m_dimensions.ActualValue = new Vector2( m_dimensions.ActualValue.X, Math.Max( 0, value ) );
			}
		}

		public Point Dimensions {
			get {
				Vector2 dims = m_dimensions.Value;
				return new Point( (int)Math.Round( dims.X ), (int)Math.Round( dims.Y ) );
			}
			set {
				// Both axes are clamped at 0; for example, (-5, 20) becomes (0, 20).
				m_dimensions.Value = new Vector2( Math.Max( 0, value.X ), Math.Max( 0, value.Y ) );
			}
		}

		public Rectangle ScreenSpaceRect {
			get {
				return new Rectangle(
					(int)Math.Round( m_position.Value.X ),
					(int)Math.Round( m_position.Value.Y ),
					(int)Math.Round( m_dimensions.Value.X ),
					(int)Math.Round( m_dimensions.Value.Y ) );
			}
			set {
				m_position.Value = new Vector2( value.X, value.Y );
				m_dimensions.Value = new Vector2( Math.Max( 0, value.Width ), Math.Max( 0, value.Height ) );
			}
		}

		public Rectangle ActualScreenSpaceRect {
			get {
				return new Rectangle(
					(int)Math.Round( m_position.ActualValue.X ),
					(int)Math.Round( m_position.ActualValue.Y ),
					(int)Math.Round( m_dimensions.ActualValue.X ),
					(int)Math.Round( m_dimensions.ActualValue.Y ) );
			}
			set {
				m_position.ActualValue = new Vector2( value.X, value.Y );
				m_dimensions.ActualValue = new Vector2( Math.Max( 0, value.Width ), Math.Max( 0, value.Height ) );
			}
		}

		public Rectangle Rect {
			get {
				var viewport =  m_baseServices.Device.Viewport;
				var pos = m_position.Value;
				MathHelperEx.FromScreenSpace( viewport.Width, viewport.Height, ref pos, out pos );
				return new Rectangle(
					(int)Math.Round( pos.X ),
					(int)Math.Round( pos.Y ),
					(int)Math.Round( m_dimensions.Value.X ),
					(int)Math.Round( m_dimensions.Value.Y ) );
			}
			set {
				var viewport =  m_baseServices.Device.Viewport;
				var pos = new Vector2( value.X, value.Y );
				MathHelperEx.ToScreenSpace( viewport.Width, viewport.Height, ref pos, out pos );
				m_position.Value = pos;
				// Only the position is converted; width and height are stored as given.
				m_dimensions.Value = new Vector2( value.Width, value.Height );
			}
		}

		public Rectangle ActualRect {
			get {
				var viewport =  m_baseServices.Device.Viewport;
				var pos = m_position.ActualValue;
				MathHelperEx.FromScreenSpace( viewport.Width, viewport.Height, ref pos, out pos );
				return new Rectangle(
					(int)Math.Round( pos.X ),
					(int)Math.Round( pos.Y ),
					(int)Math.Round( m_dimensions.ActualValue.X ),
					(int)Math.Round( m_dimensions.ActualValue.Y ) );
			}
			set {
				var viewport =  m_baseServices.Device.Viewport;
				var pos = new Vector2( value.X, value.Y );
				MathHelperEx.ToScreenSpace( viewport.Width, viewport.Height, ref pos, out pos );
				m_position.ActualValue = pos;
				m_dimensions.ActualValue = new Vector2( value.Width, value.Height );
			}
		}

		public abstract void Draw();

		/// <summary>
		/// Advances position, size and colour by one transition step each. A subclass override that
		/// skips this call leaves these transitions where they are.
		/// </summary>
		public virtual void Update() {
			m_position.Update();
			m_dimensions.Update();
			m_color.Update();
		}

		/// <summary>
		/// Component-wise product of BaseColor and the current Color; for example, base (1,1,1,0.5)
		/// times colour (1,0,0,1) gives (1,0,0,0.5).
		/// </summary>
		public Vector4 WidgetColor {
			get {
				Vector4 rv = m_color.Value;
				Vector4.Multiply( ref m_baseColor, ref rv, out rv );
				return rv;
			}
		}
	}
}
