/*
 * Gives each of the four players a record that owns its own VirtualGamepad and InputEventManager,
 * and routes every record's button changes into one public event that also carries the PlayerIndex
 * and a caller-supplied tag. Update scans the records in order One to Four and holds the tag in a
 * field only while the scan runs, so handlers called during the scan see it and any called at
 * another time get null. Each record's gamepad is bound to one of four private handlers, which
 * differ only in the player they report. The second constructor copies key mappings from a given
 * gamepad onto player one alone.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace BeltaRo.Input
{
    /// <summary>
    /// Arguments are the player whose gamepad changed, the button, true for pressed, and the tag
    /// given to the running Update.
    /// </summary>
    public delegate void DOnButtonStatusChanged(PlayerIndex playerIndex, VirtualButtons btn, bool bPressed, object tag);
    /// <summary>
    /// ControllerMgr accepts this interface, but copies mappings only when the instance is a
    /// VirtualGamepad.
    /// </summary>
    public interface IVirtualGamepad
    {
        VirtualGamepadButtons Buttons { get; }
        VirtualGamepadDPad DPad { get; }
        VirtualGamepadThumbSticks ThumbSticks { get; }
        VirtualGamepadTriggers Triggers { get; }

        bool IsButtonDown(VirtualButtons btn);
        bool IsButtonUp(VirtualButtons btn);
    }

    // - This is for using just one single virtual gamepad instance
    public class ControllerMgr
    {
        #region Nested
        /// <summary>
        /// The gamepad is built on this record's own event manager, so each player's events are
        /// scanned separately.
        /// </summary>
        private class InputRecord
        {
            private VirtualGamepad m_gamepad;
            private InputEventManager m_eventMgr = new InputEventManager();

            /// <summary>
            /// Button repeat is switched on and the player's default mapping added before the
            /// handler is attached.
            /// </summary>
            public InputRecord(PlayerIndex playerIndex, VirtualGamepad.DOnButton OnButtonStatusChanged)
            {
                m_gamepad = new VirtualGamepad(m_eventMgr);
                m_gamepad.ButtonRepeatEnabled = true;
                m_gamepad.AddMapping(playerIndex);
                m_gamepad.OnButtonStatusChanged += OnButtonStatusChanged;                                                
            }

            public void Update()
            {
                // need to sequentially fire off events, otherwise this will break :)
                m_eventMgr.Scan();
            }

            /// <summary>
            /// Adds every key-to-button pair of the other gamepad on top of the mappings already
            /// present; a null argument does nothing.
            /// </summary>
            public void Configure(VirtualGamepad gamepad)
            {
                if (gamepad != null)
                {
                    Dictionary<Keys, List<VirtualButtons>> d = gamepad.SYS_GetKeyToButtonDict();
                    foreach (KeyValuePair<Keys, List<VirtualButtons>> pair in d)
                    {                        
                        foreach (VirtualButtons btn in pair.Value) m_gamepad.AddMapping(pair.Key, btn);
                    }
                }                
            }
        }
        #endregion

        /// <summary>
        /// Exactly four slots, indexed by player number 0 to 3; both constructors fill all four,
        /// and Update relies on none being null.
        /// </summary>
        private InputRecord[] m_input = new InputRecord[4];

        private object m_tag;
        
        //// user delegate
        public event DOnButtonStatusChanged OnButtonStatusChanged;        

        public ControllerMgr()
        {
            m_input[0] = new InputRecord(PlayerIndex.One, OnButtonStatusChanged1);
            m_input[1] = new InputRecord(PlayerIndex.Two, OnButtonStatusChanged2);
            m_input[2] = new InputRecord(PlayerIndex.Three, OnButtonStatusChanged3);
            m_input[3] = new InputRecord(PlayerIndex.Four, OnButtonStatusChanged4);
        }

        public ControllerMgr(IVirtualGamepad gamePad)
        {
            m_input[0] = new InputRecord(PlayerIndex.One, OnButtonStatusChanged1);
            m_input[1] = new InputRecord(PlayerIndex.Two, OnButtonStatusChanged2);
            m_input[2] = new InputRecord(PlayerIndex.Three, OnButtonStatusChanged3);
            m_input[3] = new InputRecord(PlayerIndex.Four, OnButtonStatusChanged4);

            // `as` yields null for other IVirtualGamepad implementations, which Configure then
            // ignores.
            m_input[0].Configure(gamePad as VirtualGamepad);
        }

        /// tag can be used to distinguish listener..e.g. m_controllerMgr.Update( (object) (int)0 );
        public void Update(object tag)
        {
            // tag can be used to identify an window instance
            m_tag = tag;
            for (int i = 0; i < m_input.Length; ++i) m_input[i].Update();
            // Resetting keeps a stale tag from reaching handlers raised outside Update.
            m_tag = null;
        }
        
        //// Private Impl.
        private void OnButtonStatusChanged1(VirtualButtons btn, bool bPressed)
        {
            //// forward event to user
            if(OnButtonStatusChanged != null) OnButtonStatusChanged(PlayerIndex.One, btn, bPressed, m_tag);
        }

        /// <summary>
        /// Same as the player one handler but reports PlayerIndex.Two; the event is checked for
        /// subscribers before raising.
        /// </summary>
        private void OnButtonStatusChanged2(VirtualButtons btn, bool bPressed)
        {
            //// forward event to user
            if (OnButtonStatusChanged != null) OnButtonStatusChanged(PlayerIndex.Two, btn, bPressed, m_tag);
        }

        private void OnButtonStatusChanged3(VirtualButtons btn, bool bPressed)
        {
            //// forward event to user
            if (OnButtonStatusChanged != null) OnButtonStatusChanged(PlayerIndex.Three, btn, bPressed, m_tag);
        }

        private void OnButtonStatusChanged4(VirtualButtons btn, bool bPressed)
        {
            //// forward event to user
            if (OnButtonStatusChanged != null) OnButtonStatusChanged(PlayerIndex.Four, btn, bPressed, m_tag);
        }
    }
}
