/*
 * Wraps a TrialDlg in a transparent window and pushes the text and position values into it on
 * every Update, with the buy-now string as the default text. Button input reaches the dialog only
 * through HackOnButtonStatusChanged, which returns the dialog's own answer. CloseRequest defers
 * the close to the next Update, which then returns before updating the dialog, so it gets no
 * update on that frame.
 */
using Microsoft.Xna.Framework;
using Libs.Core.WindowManager;
using Libs.Services.Audio;
using Libs.UI.Stack;
using PictureCollection.EngineBridge;
using Libs.Util;
using PictureCollection.Properties;
using BeltaRo.Input;


namespace PictureCollection.Client.View.Game {
	internal class TrialWin : WindowBase {
		GameBaseServices m_baseServices;
		TrialDlg m_trialDlg;
		bool m_bShutdown = false;
		float m_xPos = 0.5F;
		float m_yPos = 0.45F;

		string m_string = Strings.BUY_NOW;

		public TrialWin( GameBaseServices baseServices ) : base( (IBaseServices)baseServices ) {
			m_baseServices = baseServices;
			m_trialDlg = new TrialDlg( m_baseServices, m_string );
		}

		public float XPosition {
			set { m_xPos = value;  }
		}

		public float YPosition {
			set { m_yPos = value;  }
		}

		/// <summary>
		/// Size goes straight to the dialog, while text and position reach it only on the next
		/// Update.
		/// </summary>
		public Point Size {
			set { m_trialDlg.HackSize = value;  }
		}

		public bool HackOnButtonStatusChanged( IViewMgr viewMgr,
					VirtualButtons btn, bool bPressed ) {
			return m_trialDlg.OnButtonStatusChanged( viewMgr, btn, bPressed );
		}

		public override void Init( IWindowMgr winMgr ) {
			base.Init( winMgr );
			base.IsTransparent = true;
		}

		public void CloseRequest() {
			m_bShutdown = true;
		}

		public string TrialText {
			set { m_string = value; }
		}

		public override void Update( IWindowMgr winMgr ) {

			m_trialDlg.Text = m_string;

			if ( m_bShutdown ) {
				winMgr.Close( this );
				m_bShutdown = false;
				return;
			}

			base.Update( winMgr );
			m_trialDlg.HackXPos = m_xPos;
			m_trialDlg.HackYPos = m_yPos;
			m_trialDlg.Update( false );
	
		}

		public override void Draw( Point winOffset ) {
			base.Draw( winOffset );
			m_trialDlg.Draw();
		}

	}
	
}
