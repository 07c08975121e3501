/*
 * Turns keyboard keys, the mouse and up to four XNA gamepads into one virtual gamepad whose
 * buttons, sticks and triggers are driven by configurable mappings. AddMapping registers each key
 * or button with the InputEventManager and records which virtual buttons it drives. The manager
 * then raises scan-begin, per-input status and scan-end callbacks, and presses are fed into one
 * shared VirtualGamepadState. At scan end, ScanAnalog rebuilds the stick and trigger values before
 * the state raises the button events. The Buttons, DPad, ThumbSticks and Triggers views all read
 * that same state object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using XnaButtons = Microsoft.Xna.Framework.Input.Buttons;

namespace BeltaRo.Input
{
    /// <summary>
    /// A read-only view of the digital face, shoulder, stick-click, Start and Back buttons. Each
    /// property queries the shared state when it is read, so it always reflects the latest scan.
    /// </summary>
    public class VirtualGamepadButtons
    {
        private VirtualGamepadState m_state;

        public bool A { get { return m_state.IsPressed(VirtualButtons.A); } }
        public bool B { get { return m_state.IsPressed(VirtualButtons.B); } }
        public bool Back { get { return m_state.IsPressed(VirtualButtons.Back); } }
        public bool LeftShoulder { get { return m_state.IsPressed(VirtualButtons.LeftShoulder); } }
        public bool LeftStick { get { return m_state.IsPressed(VirtualButtons.LeftStick); } }
        public bool RightShoulder { get { return m_state.IsPressed(VirtualButtons.RightShoulder); } }
        public bool RightStick { get { return m_state.IsPressed(VirtualButtons.RightStick); } }
        public bool Start { get { return m_state.IsPressed(VirtualButtons.Start); } }
        public bool X { get { return m_state.IsPressed(VirtualButtons.X); } }
        public bool Y { get { return m_state.IsPressed(VirtualButtons.Y); } }

        internal VirtualGamepadButtons(VirtualGamepadState state)
        {
            m_state = state;
        }
    }

    public class VirtualGamepad : IVirtualGamepad
    {
        /// <summary>
        /// Both events are handed to m_state.ScanEnd at the end of every scan, so it is the state
        /// that decides when each one fires.
        /// </summary>
        public delegate void DOnButton(VirtualButtons btn, bool bPressed);
        public event DOnButton OnButtonStatusChanged;
        public event DOnButton OnButtonStatus;

        /// <summary>
        /// Entry i is mapped to (VirtualButtons)i by AddMapping(PlayerIndex), so this order must
        /// match the first 24 values of VirtualButtons.
        /// </summary>
        static Buttons[] g_virtualToGamepadButtons = new Buttons[]
        {
            XnaButtons.A,
            XnaButtons.B,
            XnaButtons.Back,
            XnaButtons.DPadDown,
            XnaButtons.DPadLeft,
            XnaButtons.DPadRight,
            XnaButtons.DPadUp,
            XnaButtons.LeftShoulder,
            XnaButtons.LeftStick,
            XnaButtons.LeftThumbstickDown,
            XnaButtons.LeftThumbstickLeft,
            XnaButtons.LeftThumbstickRight,
            XnaButtons.LeftThumbstickUp,
            XnaButtons.LeftTrigger,
            XnaButtons.RightShoulder,
            XnaButtons.RightStick,
            XnaButtons.RightThumbstickDown,
            XnaButtons.RightThumbstickLeft,
            XnaButtons.RightThumbstickRight,
            XnaButtons.RightThumbstickUp,
            XnaButtons.RightTrigger,
            XnaButtons.Start,
            XnaButtons.X,
            XnaButtons.Y
        };

        private InputEventManager m_mgr;

        private VirtualGamepadButtons m_buttons;
        private VirtualGamepadDPad m_dpad;
        private VirtualGamepadThumbSticks m_thumbSticks;
        private VirtualGamepadTriggers m_triggers;

        /// <summary>
        /// One list per input, because a single key may drive several virtual buttons; keys are
        /// always reported as player One.
        /// </summary>
        private Dictionary<Keys, List<VirtualButtons>> m_keyToButton = new Dictionary<Keys, List<VirtualButtons>>();
        /// <summary>
        /// Separate tables per player, so the same physical button can map differently on each pad;
        /// getDict picks the table.
        /// </summary>
        private Dictionary<Buttons, List<VirtualButtons>> m_button1ToButton = new Dictionary<Buttons, List<VirtualButtons>>();
        private Dictionary<Buttons, List<VirtualButtons>> m_button2ToButton = new Dictionary<Buttons, List<VirtualButtons>>();
        private Dictionary<Buttons, List<VirtualButtons>> m_button3ToButton = new Dictionary<Buttons, List<VirtualButtons>>();
        private Dictionary<Buttons, List<VirtualButtons>> m_button4ToButton = new Dictionary<Buttons, List<VirtualButtons>>();

        private class AnalogInputRecord
        {
            public bool bIsGamepad;
            public PlayerIndex playerIdx;
            public Buttons btn;
            public Keys key;
            public VirtualButtons virtualBtn;

            public AnalogInputRecord(PlayerIndex playerIdx, Buttons btn, VirtualButtons virtualBtn)
            {
                bIsGamepad = true;
                this.playerIdx = playerIdx;
                this.btn = btn;
                this.virtualBtn = virtualBtn;
            }

            public AnalogInputRecord(Keys key, VirtualButtons virtualBtn)
            {
                bIsGamepad = false;
                this.key = key;
                this.virtualBtn = virtualBtn;
            }
        }

        /// <summary>
        /// Holds every mapping whose target is a stick direction or trigger, including keyboard
        /// keys and digital buttons, so ScanAnalog can read a magnitude for each one.
        /// </summary>
        private List<AnalogInputRecord> m_analogList = new List<AnalogInputRecord>();
        /// <summary>
        /// Per-scan maximum value for each virtual button, indexed by its enum value; only the
        /// stick and trigger slots are read back.
        /// </summary>
        private float[] m_analogResults = new float[(int)VirtualButtons.COUNT];
        /// <summary>
        /// The magnitude that a held key or a digital gamepad button contributes, which equals a
        /// fully deflected stick or trigger.
        /// </summary>
        private float m_digitalPressedValue = 1.0f;

        /// <summary>
        /// Once SYS_SetControllingPlayerNow has locked the gamepad, IsConnected follows only
        /// m_controllingPlayerIdx.
        /// </summary>
        private bool m_bLockedToOnePlayer;
        private PlayerIndex m_controllingPlayerIdx;

        public VirtualGamepadButtons Buttons { get { return m_buttons; } }
        public VirtualGamepadDPad DPad { get { return m_dpad; } }
        public VirtualGamepadThumbSticks ThumbSticks { get { return m_thumbSticks; } }
        public VirtualGamepadTriggers Triggers { get { return m_triggers; } }

        public bool IsButtonDown(VirtualButtons btn)
        {
            return m_state.IsPressed(btn);
        }

        public bool IsButtonUp(VirtualButtons btn)
        {
            return !m_state.IsPressed(btn);
        }

        public bool IsConnected
        {
            get
            {
                // While no player is locked, the gamepad always reports itself connected, because
                // the keyboard can still drive it.
                return !m_bLockedToOnePlayer || m_mgr.IsConnected(m_controllingPlayerIdx);
            }
        }

        public bool ButtonRepeatEnabled
        {
            get { return m_state.KeyRepeatEnabled; }
            set { m_state.KeyRepeatEnabled = value; }
        }

        public int ButtonRepeatDelay
        {
            get { return m_state.KeyRepeatDelay; }
            set { m_state.KeyRepeatDelay = value; }
        }

        /// <summary>
        /// This only has an effect while m_state.ScanEnd is raising events, for example from an
        /// OnButtonStatusChanged handler. It takes the player the state reports and unregisters the
        /// other three from the manager. Called at any other time, it returns PlayerIndex.One and
        /// changes nothing.
        /// </summary>
        public PlayerIndex SYS_SetControllingPlayerNow()
        {
            PlayerIndex setTo = PlayerIndex.One;
            if (m_bInEventProcessing)
            {
                setTo = m_state.ScanEndLastKeyEventCameFrom;

                m_controllingPlayerIdx = setTo;
                m_bLockedToOnePlayer = true;

                // If the state reports player Three, for example, players One, Two and Four are
                // removed here, and from then on IsConnected depends on pad Three alone.
                if (setTo != PlayerIndex.One)
                    m_mgr.Remove(PlayerIndex.One);
                if (setTo != PlayerIndex.Two)
                    m_mgr.Remove(PlayerIndex.Two);
                if (setTo != PlayerIndex.Three)
                    m_mgr.Remove(PlayerIndex.Three);
                if (setTo != PlayerIndex.Four)
                    m_mgr.Remove(PlayerIndex.Four);
            }
            return setTo;
        }

        public Dictionary<Keys, List<VirtualButtons>> SYS_GetKeyToButtonDict()
        {
            // This returns the live dictionary, so any edits a caller makes take effect on the
            // next key press.
            return m_keyToButton;
        }

        /// <summary>
        /// Calling this twice with the same pair adds the button twice to the key's list, so each
        /// press is reported twice; for analog targets a second record changes nothing, because
        /// ScanAnalog keeps the maximum.
        /// </summary>
        public void AddMapping(Keys key, VirtualButtons btn)
        {
            m_mgr.AddKey(key);
            addToDict(m_keyToButton, key, btn);

            switch (btn)
            {
                case VirtualButtons.LeftThumbstickUp:
                case VirtualButtons.LeftThumbstickDown:
                case VirtualButtons.LeftThumbstickLeft:
                case VirtualButtons.LeftThumbstickRight:
                case VirtualButtons.LeftTrigger:
                case VirtualButtons.RightThumbstickUp:
                case VirtualButtons.RightThumbstickDown:
                case VirtualButtons.RightThumbstickLeft:
                case VirtualButtons.RightThumbstickRight:
                case VirtualButtons.RightTrigger:
                    // A key can only give 0 or m_digitalPressedValue, so a key mapped to
                    // LeftThumbstickLeft pushes the virtual stick fully left while it is held.
                    m_analogList.Add(new AnalogInputRecord(key, btn));
                    break;
                default:
                    break;
            }
        }

        public void AddMapping(PlayerIndex playerIdx, Buttons key, VirtualButtons btn)
        {
            switch (playerIdx)
            {
                case PlayerIndex.One:
                    m_mgr.AddButton(playerIdx, key);
                    addToDict(m_button1ToButton, key, btn);
                    break;
                case PlayerIndex.Two:
                    m_mgr.AddButton(playerIdx, key);
                    addToDict(m_button2ToButton, key, btn);
                    break;
                case PlayerIndex.Three:
                    m_mgr.AddButton(playerIdx, key);
                    addToDict(m_button3ToButton, key, btn);
                    break;
                case PlayerIndex.Four:
                    m_mgr.AddButton(playerIdx, key);
                    addToDict(m_button4ToButton, key, btn);
                    break;
            }

            switch (btn)
            {
                case VirtualButtons.LeftThumbstickUp:
                case VirtualButtons.LeftThumbstickDown:
                case VirtualButtons.LeftThumbstickLeft:
                case VirtualButtons.LeftThumbstickRight:
                case VirtualButtons.LeftTrigger:
                case VirtualButtons.RightThumbstickUp:
                case VirtualButtons.RightThumbstickDown:
                case VirtualButtons.RightThumbstickLeft:
                case VirtualButtons.RightThumbstickRight:
                case VirtualButtons.RightTrigger:
                    // ScanAnalog switches on the physical button, not the virtual one. A stick
                    // direction therefore yields its deflection, while a digital button such as A,
                    // mapped to a trigger, yields m_digitalPressedValue.
                    m_analogList.Add(new AnalogInputRecord(playerIdx, key, btn));
                    break;
                default:
                    break;
            }
        }

        public void AddMapping(PlayerIndex playerIdx)
        {
            // Map every virtual button to its matching gamepad button
            for (int i = 0; i < g_virtualToGamepadButtons.Length; ++i)
            {
                // The first 24 virtual buttons come one-to-one from the table, and the menu and
                // guide buttons are added on top of them.
                AddMapping(playerIdx, g_virtualToGamepadButtons[i], (VirtualButtons)i);
            }

            // Buttons that also trigger the menu directions and the guide
            AddMapping(playerIdx, XnaButtons.DPadDown, VirtualButtons.MenuDown);
            // DPadDown and the left stick both feed MenuDown, so either one reports it; MenuLeft
            // and MenuRight come from the D-pad alone.
            AddMapping(playerIdx, XnaButtons.LeftThumbstickDown, VirtualButtons.MenuDown);
            AddMapping(playerIdx, XnaButtons.DPadUp, VirtualButtons.MenuUp);
            AddMapping(playerIdx, XnaButtons.LeftThumbstickUp, VirtualButtons.MenuUp);
            AddMapping(playerIdx, XnaButtons.DPadLeft, VirtualButtons.MenuLeft);
            AddMapping(playerIdx, XnaButtons.DPadRight, VirtualButtons.MenuRight);
            AddMapping(playerIdx, XnaButtons.BigButton, VirtualButtons.Xbox);
        }

        public void AddMouseMapping()
        {
            // the right button and each wheel step, handed on as the keys are
            m_mgr.AddMouse();
        }

        private static void addToDict<T>(Dictionary<T, List<VirtualButtons>> dict, T key, VirtualButtons btn)
        {
            // one key or button may trigger several virtual buttons
            if (!dict.ContainsKey(key))
                dict[key] = new List<VirtualButtons>();
            // The list keeps the order of the mappings, which is the order in which a single press
            // reports its virtual buttons.
            dict[key].Add(btn);
        }

        private void OnEventScanBegin()
        {
            // This opens the scan window in which ScanButtonPressed calls are collected.
            m_state.ScanBegin();
        }

        private void OnEventScanEnd()
        {
            // Analog values are computed before ScanEnd, so handlers that read ThumbSticks or
            // Triggers during the button events see this scan's values.
            ScanAnalog();
            // The flag is raised only around ScanEnd, which is what lets
            // SYS_SetControllingPlayerNow act from inside event handlers.
            m_bInEventProcessing = true;
            m_state.ScanEnd(OnButtonStatusChanged, OnButtonStatus);
            m_bInEventProcessing = false;
        }

        private void OnEventKeyStatus(Keys key, bool bPressed)
        {
            // Only presses are forwarded. The dictionary indexer throws for a key that was never
            // passed to AddMapping, so the manager must report registered keys only.
            if (bPressed)
                foreach (VirtualButtons virtualBtn in m_keyToButton[key])
                    m_state.ScanButtonPressed(PlayerIndex.One, virtualBtn);
        }

        private void OnEventButtonStatus(PlayerIndex playerIdx, Buttons btn, bool bPressed)
        {
            Dictionary<Buttons, List<VirtualButtons>> dict = getDict(playerIdx);
            // The press is tagged with the pad's own player index, which is what
            // SYS_SetControllingPlayerNow can later lock onto.
            if (bPressed)
                foreach (VirtualButtons virtualBtn in dict[btn])
                    m_state.ScanButtonPressed(playerIdx, virtualBtn);
        }

        private void OnEventMouseStatus(bool bRightPressed, int wheelStep)
        {
            if (bRightPressed)
                m_state.ScanButtonPressed(PlayerIndex.One, VirtualButtons.MouseRightButton);
            // Only the sign counts: a wheelStep of 3 still gives a single MouseWheelUp press for
            // this scan.
            if (wheelStep > 0)
                m_state.ScanButtonPressed(PlayerIndex.One, VirtualButtons.MouseWheelUp);
            else if (wheelStep < 0)
                m_state.ScanButtonPressed(PlayerIndex.One, VirtualButtons.MouseWheelDown);
        }

        private void OnConnected(PlayerIndex playerIdx, bool bConnected)
        {
        }

        private Dictionary<Buttons, List<VirtualButtons>> getDict(PlayerIndex playerIdx)
        {
            switch (playerIdx)
            {
                case PlayerIndex.One:
                    return m_button1ToButton;
                case PlayerIndex.Two:
                    return m_button2ToButton;
                case PlayerIndex.Three:
                    return m_button3ToButton;
                case PlayerIndex.Four:
                    return m_button4ToButton;
            }
            // Any index other than One to Four falls back to player four's table.
            return m_button4ToButton; // never happens
        }

        /// <summary>
        /// This is true only while m_state.ScanEnd is running inside OnEventScanEnd.
        /// </summary>
        private bool m_bInEventProcessing;
        /// <summary>
        /// Field initializers run before the constructor body, so the four views created there
        /// receive this very instance.
        /// </summary>
        private VirtualGamepadState m_state = new VirtualGamepadState();

        /// <summary>
        /// The four views wrap the same state, so they all change together after each scan.
        /// </summary>
        public VirtualGamepad(InputEventManager mgr)
        {
            m_mgr = mgr;
            m_mgr.OnScanBegin += OnEventScanBegin;
            m_mgr.OnScanEnd += OnEventScanEnd;
            m_mgr.OnKeyStatus += OnEventKeyStatus;
            m_mgr.OnButtonStatus += OnEventButtonStatus;
            m_mgr.OnConnected += OnConnected;
            m_mgr.OnMouseStatus += OnEventMouseStatus;

            m_buttons = new VirtualGamepadButtons(m_state);
            m_dpad = new VirtualGamepadDPad(m_state);
            m_thumbSticks = new VirtualGamepadThumbSticks(m_state);
            m_triggers = new VirtualGamepadTriggers(m_state);
        }

        private void ScanAnalog()
        {
            // The results must start at zero each scan because of the maximum test below; this
            // also means that negative readings are never stored.
            Array.Clear(m_analogResults, 0, m_analogResults.Length);

            GamePadState gamepadState;
            // The keyboard is read once per scan; the gamepad state is fetched for each gamepad
            // record.
            KeyboardState keyboardState = m_mgr.KeyboardGetState();
            for (int i = 0; i < m_analogList.Count; ++i)
            {
                AnalogInputRecord rec = m_analogList[i];
                float analogValue;
                if (rec.bIsGamepad)
                {
                    // get value from gamepad
                    gamepadState = m_mgr.GamepadGetState(rec.playerIdx);
                    switch (rec.btn)
                    {
                        case XnaButtons.LeftThumbstickUp:
                            analogValue = gamepadState.ThumbSticks.Left.Y;
                            break;
                        case XnaButtons.LeftThumbstickDown:
                            // Down and left use negated axes, so a stick pushed away from a
                            // direction gives a negative value, which the maximum test then drops.
                            analogValue = -gamepadState.ThumbSticks.Left.Y;
                            break;
                        case XnaButtons.LeftThumbstickLeft:
                            analogValue = -gamepadState.ThumbSticks.Left.X;
                            break;
                        case XnaButtons.LeftThumbstickRight:
                            analogValue = gamepadState.ThumbSticks.Left.X;
                            break;
                        case XnaButtons.RightThumbstickUp:
                            analogValue = gamepadState.ThumbSticks.Right.Y;
                            break;
                        case XnaButtons.RightThumbstickDown:
                            analogValue = -gamepadState.ThumbSticks.Right.Y;
                            break;
                        case XnaButtons.RightThumbstickLeft:
                            analogValue = -gamepadState.ThumbSticks.Right.X;
                            break;
                        case XnaButtons.RightThumbstickRight:
                            analogValue = gamepadState.ThumbSticks.Right.X;
                            break;
                        case XnaButtons.LeftTrigger:
                            analogValue = gamepadState.Triggers.Left;
                            break;
                        case XnaButtons.RightTrigger:
                            analogValue = gamepadState.Triggers.Right;
                            break;
                        default:
                            // Any other physical button counts as digital and gives 0 or
                            // m_digitalPressedValue.
                            analogValue = gamepadState.IsButtonDown(rec.btn) ? m_digitalPressedValue : 0;
                            break;
                    }
                    // When several inputs drive one virtual button, the strongest one wins; for
                    // instance, a pad at 0.6 and a held key at 1 give 1.
                    if (analogValue > m_analogResults[(int)rec.virtualBtn])
                        m_analogResults[(int)rec.virtualBtn] = analogValue;
                }
                else
                {
                    // get value from keyboard
                    analogValue = keyboardState.IsKeyDown(rec.key) ? m_digitalPressedValue : 0;
                    if (analogValue > m_analogResults[(int)rec.virtualBtn])
                        m_analogResults[(int)rec.virtualBtn] = analogValue;
                }
            }

            Vector2 tmpThumbLeft = new Vector2();
            // Opposite directions cancel each other. Example: with the left stick at X = -0.6,
            // LeftThumbstickLeft stores 0.6; if a key mapped to LeftThumbstickRight is also held,
            // it stores 1, so X = 1 - 0.6 = 0.4. Since each side lies in 0 to 1, each axis stays
            // between -1 and 1.
            tmpThumbLeft.X = m_analogResults[(int)VirtualButtons.LeftThumbstickRight] - m_analogResults[(int)VirtualButtons.LeftThumbstickLeft];
            tmpThumbLeft.Y = m_analogResults[(int)VirtualButtons.LeftThumbstickUp] - m_analogResults[(int)VirtualButtons.LeftThumbstickDown];
            m_state.ThumbStickLeft = tmpThumbLeft;

            Vector2 tmpThumbRight = new Vector2();
            tmpThumbRight.X = m_analogResults[(int)VirtualButtons.RightThumbstickRight] - m_analogResults[(int)VirtualButtons.RightThumbstickLeft];
            tmpThumbRight.Y = m_analogResults[(int)VirtualButtons.RightThumbstickUp] - m_analogResults[(int)VirtualButtons.RightThumbstickDown];
            m_state.ThumbStickRight = tmpThumbRight;

            // Triggers are not combined with anything, so each one takes its strongest input
            // directly.
            m_state.TriggerLeft = m_analogResults[(int)VirtualButtons.LeftTrigger];
            m_state.TriggerRight = m_analogResults[(int)VirtualButtons.RightTrigger];
        }
    }
}
