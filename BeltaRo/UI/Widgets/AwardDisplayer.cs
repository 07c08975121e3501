/*
 * Shows a stack of up to ten award notices. Each line fades in and grows to AwardHeight, stays for
 * 180 Update calls, then fades and shrinks and is removed. AddAward fills the next slot, dropping
 * the oldest line when all slots are full. Update lays lines out from this widget's bottom edge
 * upward, drives each line's states, then removes finished lines. The Award objects are created
 * once and reused as slots shift.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BeltaRo.Transition;

namespace BeltaRo.UI.Widgets {
	public class AwardDisplayer : AWidget {
		private enum LineState {
			FadeUp,
			FadeDisplay,
			FadeDown,
			FadeKilled
		}

		private struct LineRecord {
			public Award Award;
			public TransitionValue Alpha;
			public TransitionValue Height;
			public LineState State;
			public Int32 Counter;
		}

		private const int DEFAULT_AWARD_WIDTH = 400;
		private const int DEFAULT_AWARD_HEIGHT = 78;
		private const int MAX_LINES = 10;

		private int m_lineCount;
		private LineRecord[] m_lines = new LineRecord[MAX_LINES];
		private Int32 m_awardWidth;
		private Int32 m_awardHeight;

		private Texture2D m_texAwardBackground;
		private Texture2D m_texAwardIcon;

		public AwardDisplayer( WindowBaseServices baseServices ) : base ( baseServices ) {
			AwardWidth = DEFAULT_AWARD_WIDTH;
			AwardHeight = DEFAULT_AWARD_HEIGHT;
			TransitionSteps = baseServices.DefaultTransitionSteps;

			for( int i = 0; i < m_lines.Length; ++i ) {
				m_lines[i].Award = new Award( baseServices );
				// Line awards get no transition steps of their own; their position, size and alpha
				// are set from the line's Alpha and Height on each Update.
				m_lines[i].Award.TransitionSteps = 0;
			}
		}

		public override int TransitionSteps {
			set {
				base.TransitionSteps = value;
				for( int i = 0; i < m_lines.Length; ++i ) {
					// Alpha fades always use 120 steps; only Height follows TransitionSteps.
					m_lines[i].Alpha.SetTransitionSteps( 120 );
					m_lines[i].Height.SetTransitionSteps( TransitionSteps );
				} 
			}
		}

		public Texture2D AwardBackgroundTexture {
			get {
				return m_texAwardBackground;
			}
			set {
				m_texAwardBackground = value;
			}
		}
		
		public Texture2D AwardIconTexture {
			get {
				return m_texAwardIcon;
			}
			set {
				m_texAwardIcon = value;
			}
		}
		
		public Int32 AwardWidth {
			get {
				return m_awardWidth;
			}
			set {
				m_awardWidth = Math.Max( value, 0 );
			}
		}
		
		public Int32 AwardHeight {
			get {
				return m_awardHeight;
			}
			set {
				m_awardHeight = Math.Max( value, 0 );
			}
		}


		public void AddAward( string strTop, string strBottom, Texture2D tex ) {
			if( m_lineCount >= MAX_LINES ) {
				RemoveLine( 0 );
			}

			m_lines[m_lineCount].Award.TextTop = strTop;
			m_lines[m_lineCount].Award.TextBottom = strBottom;
			// A null texture falls back to AwardIconTexture. The background is copied now, so
			// later texture changes affect only new awards.
			m_lines[m_lineCount].Award.IconTexture = ( tex != null ) ? tex : m_texAwardIcon;
			m_lines[m_lineCount].Award.BackgroundTexture = m_texAwardBackground;

			// ActualValue is written before Value so the fade and the growth both start from 0.
			m_lines[m_lineCount].Alpha.ActualValue = 0.0f;
			m_lines[m_lineCount].Alpha.Value = 1.0f;
			m_lines[m_lineCount].Height.ActualValue = 0.0f;
			m_lines[m_lineCount].Height.Value = m_awardHeight;
			m_lines[m_lineCount].State = LineState.FadeUp;

			m_lineCount += 1;
		}

		public override void Update() {
			if( m_lineCount > 0 ) {
				float baseAlpha = BaseAlpha;
				float totalAwardHeight = 0.0f;

				int x = ScreenSpacePosition.X + ( Width - m_awardWidth ) / 2;
				int height, baseY = ScreenSpacePosition.Y + ( Height - m_awardHeight );

				for( int i = 0; i < m_lineCount; ++i ) {
					// Placement uses heights from before this update's transition step.
					height = (Int32)m_lines[i].Height.Value;

					m_lines[i].Award.BaseAlpha = m_lines[i].Alpha.Value * baseAlpha;
					m_lines[i].Award.ScreenSpacePosition = new Point( x, baseY + ( m_awardHeight - height ) );
					m_lines[i].Award.Width = Math.Min( Width, m_awardWidth );
					m_lines[i].Award.Height = height;
					m_lines[i].Award.Update();

					m_lines[i].Alpha.Update();
					m_lines[i].Height.Update();
					totalAwardHeight += m_lines[i].Height.Value;

					switch( m_lines[i].State ) {
					case LineState.FadeUp:
						if( m_lines[i].Alpha.Value >= 0.999f ) {
							m_lines[i].Counter = 0;
							m_lines[i].State = LineState.FadeDisplay;
						}
						break;

					case LineState.FadeDisplay:
						m_lines[i].Counter += 1;

						if( m_lines[i].Counter >= 180 ) {
							m_lines[i].State = LineState.FadeDown;
							m_lines[i].Alpha.Value = 0.0f;
							m_lines[i].Height.Value = 0.0f;
						}
						break;

					case LineState.FadeDown:
						if( m_lines[i].Alpha.Value <= 0.001f ) {
							m_lines[i].State = LineState.FadeKilled;							
						}
						break;
					}
					baseY -= height;
				}

				// Killed lines are removed in a separate pass because RemoveLine shifts later
				// entries down; i advances only when nothing was removed.
				for( int i = 0; i < m_lineCount; ) {
					if( m_lines[i].State == LineState.FadeKilled ) {
						RemoveLine( i );
					} else {
						i += 1;
					}
				}
			}

			base.Update();
		}

		public override void Draw() {
			float baseAlpha = BaseAlpha;

			if( baseAlpha > 0.0001f && m_lineCount > 0 ) {
				// The newest line is drawn first, so older lines are drawn over it where they
				// overlap.
				for( int i = m_lineCount-1; i >= 0; i-- ) {
					m_lines[i].Award.Draw();
				}
			}
		}

		private void RemoveLine( int idx ) {
			Award award = m_lines[idx].Award;

			for( int i = idx; i < m_lineCount-1; ++i ) {
				m_lines[i] = m_lines[i + 1];
			}

			m_lineCount -= 1;
			// The struct copy leaves the last two slots sharing one Award. Giving the freed slot
			// the removed Award keeps a distinct Award in every slot.
			m_lines[m_lineCount].Award = award;
		}
	}
}
