/*
 * Hosts a WinOptionsPics2 child window on demand and mirrors its picture choice. Setting Visible
 * while hidden moves to Launch, and the next Update creates the child with the current PicId. Each
 * Update while Running copies SelectedPic and PicId back until the window manager no longer holds
 * the child, which returns the host to Hidden.
 */
using BeltaRo.Input;
using PictureCollection.EngineBridge;
using Libs.Core.WindowManager;

namespace PictureCollection.Client {
	class WinOptionsPics : EngineWindow {
		enum State{Hidden, Launch, Running}
		private GameBaseServices m_baseServices;
		private State m_state;
		private WinOptionsPics2 m_win;
		private int m_picId;
		private bool m_bSelectedPic;
		
		
		public WinOptionsPics(GameBaseServices baseServices) : base(baseServices) {
			m_baseServices		= baseServices;
			m_state				= State.Hidden;
			IsTransparent		= true;
		}
		
		public void HackOnButtonStatusChanged(VirtualButtons btn, bool bPressed) {
			// Input is forwarded only while a child window exists.
			if(m_win != null) {
				m_win.HackOnButtonStatusChanged(btn, bPressed);
			}
		}
		
		public override void Init(IWindowMgr winMgr) {
			base.Init(winMgr);
		}

		public bool SelectedPic {
			get {return m_bSelectedPic;}
		}
		
		public int PicId {
			get {return m_picId;}
			set {m_picId = value;}
		}
		
		public bool Visible {
			get {return (m_state != State.Hidden);}
			set {
				// Any assigned value, true or false, starts a launch, and only from Hidden.
				if(m_state == State.Hidden) {
					m_state = State.Launch;
				}
			}
		}

		public override void Update(IWindowMgr winMgr) {
			switch(m_state) {
				case State.Launch:
					m_win	= new WinOptionsPics2(m_baseServices, m_picId);
					winMgr.AddChild(this, m_win);
					
					m_state = State.Running;
					break;
				
				case State.Running:
					m_bSelectedPic	= m_win.SelectedPic;
					m_picId			= m_win.PicId;
					if(!winMgr.Exists(m_win)) {
						m_state	= State.Hidden;
						m_win	= null;
					}
					break;
			}
			base.Update(winMgr);
		}
	}
}
