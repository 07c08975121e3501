/*
 * Turns polled keyboard, mouse and gamepad state into events. Callers register keys with AddKey,
 * buttons per player with AddButton and the mouse with AddMouse, then call Scan once per frame.
 * Scan raises OnScanBegin, then polls the keyboard, then the mouse if it was registered, then all
 * four gamepads in that order, and finally raises OnScanEnd. For each registered key or button,
 * the Changed event fires only when the state differs from the last scan, while the plain status
 * event fires on every scan. Gamepad connection changes are tracked for all four players whether
 * or not any buttons are registered.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace BeltaRo.Input {
	public class InputEventManager {
		private const float THUMBTRIGGERVALUE = 0.66f;
		/// <summary>
		/// Wheel distance that one emitted step takes off the stored reference in ScanMouse.
		/// </summary>
		private const int MOUSEWHEELSTEP = 120;

		public delegate void DInputOnKey( Microsoft.Xna.Framework.Input.Keys key, bool bPressed );
		public delegate void DInputOnButton( PlayerIndex playerIdx, Buttons btn, bool bPressed );
		public delegate void DInputOnScan();
		public delegate void DInputOnConnected( PlayerIndex playerIdx, bool bConnected );
		public delegate void DInputOnMouse( bool bRightPressed, int wheelStep );

		/// <summary>
		/// Holds the last pressed state seen for one registered key. Records start unpressed, so a
		/// key already held at its first scan raises a change to pressed.
		/// </summary>
		private class KeyRecord {
			public Microsoft.Xna.Framework.Input.Keys key;
			public bool bPressed;

			public KeyRecord( Microsoft.Xna.Framework.Input.Keys key, bool bPressed ) {
				this.key = key;
				this.bPressed = bPressed;
			}
		}

		private class GamepadRecord {
			public Buttons btn;
			public bool bPressed;

			public GamepadRecord( Buttons btn, bool bPressed ) {
				this.btn = btn;
				this.bPressed = bPressed;
			}
		}

		public event DInputOnKey OnKeyStatusChanged;
		public event DInputOnKey OnKeyStatus;
		public event DInputOnButton OnButtonStatusChanged;
		public event DInputOnButton OnButtonStatus;
		public event DInputOnScan OnScanBegin;
		public event DInputOnScan OnScanEnd;
		public event DInputOnConnected OnConnected;
		public event DInputOnMouse OnMouseStatus;

		private KeyboardState m_keyboardState;
		private GamePadState[] m_gamepadState = new GamePadState[4];

		/// <summary>
		/// Keys in the order AddKey received them; a key added twice gets two records, and its
		/// events then fire twice per scan.
		/// </summary>
		private List<KeyRecord> m_keyState = new List<KeyRecord>();
		private List<GamepadRecord> m_gamepadState1 = new List<GamepadRecord>();
		private List<GamepadRecord> m_gamepadState2 = new List<GamepadRecord>();
		private List<GamepadRecord> m_gamepadState3 = new List<GamepadRecord>();
		private List<GamepadRecord> m_gamepadState4 = new List<GamepadRecord>();

		/// <summary>
		/// Set to true in the constructor, so the first scan raises OnConnected(false) for each
		/// absent pad and raises nothing for pads already present.
		/// </summary>
		private bool[] m_bGamepadConnected = new bool[4];

		private bool m_bMouse;
		private int m_mouseWheel;
		private bool m_bMouseWheelStep;

		public InputEventManager() {
			for( int i = 0; i < m_bGamepadConnected.Length; i++ ) {
				m_bGamepadConnected[i] = true;
			}
		}

		public bool IsConnected( PlayerIndex idx ) {
			return m_bGamepadConnected[toIdx( idx )];
		}

		public void AddKey( Keys key ) {
			m_keyState.Add( new KeyRecord( key, false ) );			
		}

		/// <summary>
		/// Takes the current wheel value as the reference, so scrolling done before this call is
		/// not replayed as steps.
		/// </summary>
		public void AddMouse() {
			m_bMouse = true;
			m_mouseWheel = Mouse.GetState().ScrollWheelValue;
		}

		public void AddButton( PlayerIndex idx, Buttons btn ) {
			switch( idx ) {
			case PlayerIndex.One:
				m_gamepadState1.Add( new GamepadRecord( btn, false ) );
				break;
			case PlayerIndex.Two:
				m_gamepadState2.Add( new GamepadRecord( btn, false ) );
				break;
			case PlayerIndex.Three:
				m_gamepadState3.Add( new GamepadRecord( btn, false ) );
				break;
			case PlayerIndex.Four:
				m_gamepadState4.Add( new GamepadRecord( btn, false ) );
				break;
			}
		}

		/// <summary>
		/// Clears only that player's registered buttons; its connection is still polled and
		/// OnConnected still fires.
		/// </summary>
		public void Remove( PlayerIndex idx ) {
			switch( idx ) {
			case PlayerIndex.One:
				m_gamepadState1.Clear();
				break;
			case PlayerIndex.Two:
				m_gamepadState2.Clear();
				break;
			case PlayerIndex.Three:
				m_gamepadState3.Clear();
				break;
			case PlayerIndex.Four:
				m_gamepadState4.Clear();
				break;
			}
		}

		public void Scan() {
			if( OnScanBegin != null ) {
				OnScanBegin();
			}

			ScanKeyboard();
			if( m_bMouse ) {
				ScanMouse();
			}
			ScanGamepad( m_gamepadState1, PlayerIndex.One );
			ScanGamepad( m_gamepadState2, PlayerIndex.Two );
			ScanGamepad( m_gamepadState3, PlayerIndex.Three );
			ScanGamepad( m_gamepadState4, PlayerIndex.Four );

			if( OnScanEnd != null ) {
				OnScanEnd();
			}
		}

		/// <summary>
		/// The fresh state is stored before the loop, so KeyboardGetState reflects this scan even
		/// when no keys are registered. For each key, any change event fires before its status
		/// event.
		/// </summary>
		private void ScanKeyboard() {
			m_keyboardState = Keyboard.GetState();
			for( int i = 0; i < m_keyState.Count; ++i ) {
				bool bDown;
				KeyRecord rec = m_keyState[i];

				bDown = m_keyboardState.IsKeyDown( rec.key );
				if( bDown != rec.bPressed ) {
					if( OnKeyStatusChanged != null ) {
						OnKeyStatusChanged( rec.key, bDown );
					}
					m_keyState[i].bPressed = bDown;
				}
				if( OnKeyStatus != null ) {
					OnKeyStatus( rec.key, bDown );
				}
			}
		}

		private void ScanMouse() {
			MouseState state = Mouse.GetState();

			// one wheel step a scan and none in the next, so that each step is a press and a release
			int wheelStep = 0;
			if( !m_bMouseWheelStep ) {
				// Example: with the reference at 0 and the wheel at 360 (three notches),
				// successive scans emit +1 (reference 120), 0, +1 (240), 0, +1 (360), 0. That
				// gives three steps over six scans, then 0 until the wheel moves again.
				wheelStep = Math.Sign( state.ScrollWheelValue - m_mouseWheel );
				m_mouseWheel += wheelStep * MOUSEWHEELSTEP;
			}
			m_bMouseWheelStep = ( wheelStep != 0 );

			if( OnMouseStatus != null ) {
				OnMouseStatus( state.RightButton == ButtonState.Pressed, wheelStep );
			}
		}

		/// <summary>
		/// Returns the state that ScanGamepad last stored for that player, or a default state
		/// before any was stored.
		/// </summary>
		public GamePadState GamepadGetState( PlayerIndex playerIdx ) {
			return m_gamepadState[toIdx( playerIdx )];
		}

		public KeyboardState KeyboardGetState() {
			return m_keyboardState;
		}

		/// <summary>
		/// Maps a player to array slot 0–3; any value other than One, Two or Three lands on 3.
		/// </summary>
		private int toIdx( PlayerIndex idx ) {
			switch( idx ) {
			case PlayerIndex.One:
				return 0;
			case PlayerIndex.Two:
				return 1;
			case PlayerIndex.Three:
				return 2;
			default:
				return 3;
			}
		}

		private void ScanGamepad( List<GamepadRecord> gamepadState, PlayerIndex playerIdx ) {
			GamePadState state = GamePad.GetState( playerIdx );
			int gamepadIdx = toIdx( playerIdx );

			for( int i = 0; i < gamepadState.Count; ++i ) {
				bool bDown;
				GamepadRecord rec = gamepadState[i];

				bDown = state.IsButtonDown( rec.btn );
				// The library can report a thumbstick direction as down on its own. These checks
				// keep it pressed only when its axis is beyond ±0.66; for example, Left.X of -0.5
				// leaves LeftThumbstickLeft up.
				if( bDown == true ) {
					if( rec.btn == Buttons.LeftThumbstickLeft && state.ThumbSticks.Left.X > -0.66f ) {
						bDown = false;
					} else if( rec.btn == Buttons.LeftThumbstickRight && state.ThumbSticks.Left.X < 0.66f ) {
						bDown = false;
					} else if( rec.btn == Buttons.LeftThumbstickUp && state.ThumbSticks.Left.Y < 0.66f ) {
						bDown = false;
					} else if( rec.btn == Buttons.LeftThumbstickDown && state.ThumbSticks.Left.Y > -0.66f ) {
						bDown = false;
					} else if( rec.btn == Buttons.RightThumbstickLeft && state.ThumbSticks.Right.X > -0.66f ) {
						bDown = false;
					} else if( rec.btn == Buttons.RightThumbstickRight && state.ThumbSticks.Right.X < 0.66f ) {
						bDown = false;
					} else if( rec.btn == Buttons.RightThumbstickUp && state.ThumbSticks.Right.Y < 0.66f ) {
						bDown = false;
					} else if( rec.btn == Buttons.RightThumbstickDown && state.ThumbSticks.Right.Y > -0.66f ) {
						bDown = false;
					}
				}
				if( bDown != rec.bPressed ) {
					if( OnButtonStatusChanged != null ) {
						OnButtonStatusChanged( playerIdx, rec.btn, bDown );
					}
					gamepadState[i].bPressed = bDown;
				}
				if( OnButtonStatus != null ) {
					OnButtonStatus( playerIdx, rec.btn, bDown );
				}

				m_gamepadState[gamepadIdx] = state;
			}

			// Connection is compared after all of this player's button events, so OnConnected
			// follows them within the same scan.
			bool bConnected = state.IsConnected;

			if( m_bGamepadConnected[gamepadIdx] != bConnected ) {
				m_bGamepadConnected[gamepadIdx] = bConnected;
				if( OnConnected != null ) {
					OnConnected( playerIdx, bConnected );
				}
			}
		}

	}
}
