using System;
using System.Linq;
using Microsoft.Xna.Framework;

namespace BeltaRo.Input
{
    /// <summary>
    /// Keeps the state of the <c>VirtualGamepad</c>.
    /// </summary>
    internal class VirtualGamepadState
    {
        #region Constants
        /// <value>Default initial repeat delay, see <see cref="KeyRepeatEnabled"/>.</value>
        const int DEFAULT_INITIAL_REPEAT_DELAY = 25;
        /// <value>Default repeat delay, see <see cref="KeyRepeatEnabled"/>.</value>
        const int DEFAULT_REPEAT_DELAY = 10;
        #endregion

        #region Public members
        /// <summary>
        /// Set by VirtualGamepad.ScanAnalog every scan, before ScanEnd fires the button events.
        /// </summary>
        public Vector2 ThumbStickLeft;
        public Vector2 ThumbStickRight;

        public float TriggerLeft;
        public float TriggerRight;
        #endregion

        #region Private members
        /// <value>Represents pressed keys on a per-scan basis.</value>
        private PressRecord[] m_buttonStatusNew;
        /// <value>Represents pressed keys on a per-scan basis.</value>
        private PressRecord[] m_buttonStatusOld;
        /// <value>Which player that last triggered the button scan event.</value>
        private PlayerIndex m_scanEndLastKeyEventCameFrom;
        /// <value>Enabled repeatable key events.</value>
        private bool m_bKeyRepeatEnabled;
        /// <value>Number of received scans.</value>
        private int m_scanStamp;
        /// <value>Contains mapping of last scan when a key was triggered, array contains one position per <see cref="VirtualButtons"/>.</value>
        private RepeatRecord[] m_scanstamps = new RepeatRecord[(int)VirtualButtons.COUNT];
        /// <value>Contains mapping of triggered keys, array contains one position per <see cref="VirtualButtons"/>.</value>
        private PressRecord[] m_buttonStatus1 = new PressRecord[(int)VirtualButtons.COUNT];
        /// <value>Contains mapping of triggered keys, array contains one position per <see cref="VirtualButtons"/>.</value>
        private PressRecord[] m_buttonStatus2 = new PressRecord[(int)VirtualButtons.COUNT];
        /// <value>Initial repeat delay, see <see cref="KeyRepeatEnabled"/>.</value>
        private int m_keyInitialRepeatDelay = DEFAULT_INITIAL_REPEAT_DELAY;
        /// <value>Repeat delay, see <see cref="KeyRepeatEnabled"/>.</value>
        private int m_keyRepeatDelay = DEFAULT_REPEAT_DELAY;
        #endregion

        #region Constructors
        /// <summary>
        /// Constructs object.
        /// </summary>
        public VirtualGamepadState()
        {
            // The two arrays swap roles on each ScanBegin, so the previous scan is kept without
            // copying or allocating.
            m_buttonStatusNew = m_buttonStatus1;
            m_buttonStatusOld = m_buttonStatus2;
        }
        #endregion

        /// <summary>
        /// Gets or sets whether key repeated events are enabled, see <see cref="KeyRepeatDelay"/> for information on
        /// how fast the keys are repeated.
        /// </summary>
        /// <seealso cref="KeyRepeatDelay"/>
        public bool KeyRepeatEnabled
        {
            get { return m_bKeyRepeatEnabled; }
            set { m_bKeyRepeatEnabled = value; }
        }

        /// <summary>
        /// Gets or sets how fast repeated events are fired, can be freely set at any time since it's only
        /// used during scan and calculation.
        /// 
        /// There are two different repeat delays available: first and repeat delay, where the first is 
        /// featured for the first event and the later is repeat delay between repeated events. Events are always
        /// triggered on scan, i.e., if the scanning is running at 10fps and the repeat delay is 0, events would
        /// be fired at 10fps rate.
        /// 
        /// Also note that the delays are a counter which is increased on every scan - do not use it to measure time
        /// precisely.
        /// </summary>
        public int KeyRepeatDelay
        {
            // Sets only the delay between repeats; the first repeat always waits
            // m_keyInitialRepeatDelay scans.
            get { return m_keyRepeatDelay; }
            set { m_keyRepeatDelay = value; }
        }

        public bool IsPressed(VirtualButtons btn)
        {
            return m_buttonStatusNew[(int)btn].bPressed;
        }

        /// <summary>
        /// Call this function before starting scanning - the function is responsible for 
        /// setting up so new button scanning and registration can be performed. Call
        /// this function each frame loop iteration.
        /// </summary>
        /// <seealso cref="ScanButtonPressed"/>
        public void ScanBegin()
        {
            // Clearing also resets PlayerIdx to PlayerIndex.One, the zero value, so every
            // unpressed button reports player One.
            var tmp = m_buttonStatusNew;
            m_buttonStatusNew = m_buttonStatusOld;
            m_buttonStatusOld = tmp;

            // Clear old data
            Array.Clear(m_buttonStatusNew, 0, m_buttonStatusNew.Length);
        }

        /// <summary>
        /// Register a button press to the scan.
        /// </summary>
        /// <param name="playerIndex">Player that pressed the button.</param>
        /// <param name="btn">Button data using <see cref="VirtualButtons"/>.</param>
        public void ScanButtonPressed(PlayerIndex playerIndex, VirtualButtons btn)
        {
            // When several sources press the same button in one scan, the last call sets
            // PlayerIdx. The manager reads the keyboard and mouse first, then pads One to Four, so
            // the highest-numbered pad wins.
            m_buttonStatusNew[(int)btn].bPressed = true;
            m_buttonStatusNew[(int)btn].PlayerIdx = playerIndex;
        }

        public PlayerIndex ScanEndLastKeyEventCameFrom
        {
            get { return m_scanEndLastKeyEventCameFrom; }
        }

        /// <summary>
        /// Finalizes a scan; calculates begin, end and repeated end events. Triggers requested events from arguments, 
        /// which can be set to 'null' to ignore the event.
        /// </summary>
        /// <seealso cref="ScanButtonPressed"/>
        /// <seealso cref="ScanBegin"/>
        public void ScanEnd(VirtualGamepad.DOnButton onButtonStatusChanged,
            VirtualGamepad.DOnButton onButtonStatus)
        {
            // Repeat timing is tracked only when onButtonStatusChanged is given, though
            // m_scanStamp advances either way.
            if (onButtonStatusChanged != null)
            {
                for (int a = 0; a < m_buttonStatusNew.Length; ++a)
                {
                    // A change, press or release, fires once and restarts the repeat count. With
                    // the defaults, a held button fires at scan s, then repeats at s+25, s+35,
                    // s+45 and so on.
                    if (m_buttonStatusNew[a].bPressed != m_buttonStatusOld[a].bPressed)
                    {
                        m_scanstamps[a].Scanstamp = m_scanStamp;
                        m_scanstamps[a].RepeatDelay = m_keyInitialRepeatDelay;

                        // For a release the record was cleared, so the player reads
                        // PlayerIndex.One.
                        m_scanEndLastKeyEventCameFrom = m_buttonStatusNew[a].PlayerIdx;
                        onButtonStatusChanged((VirtualButtons)a, m_buttonStatusNew[a].bPressed);

                    }
                    else if (m_buttonStatusNew[a].bPressed && m_bKeyRepeatEnabled)
                    {
                        int diff = m_scanStamp - m_scanstamps[a].Scanstamp;
                        if (diff >= m_scanstamps[a].RepeatDelay)
                        {
                            m_scanEndLastKeyEventCameFrom = m_buttonStatusNew[a].PlayerIdx;
                            onButtonStatusChanged((VirtualButtons)a, m_buttonStatusNew[a].bPressed);

                            m_scanstamps[a].Scanstamp = m_scanStamp;
                            m_scanstamps[a].RepeatDelay = m_keyRepeatDelay;
                        }
                    }
                }
            }

            if (onButtonStatus != null)
            {
                for (int a = 0; a < m_buttonStatusNew.Length; ++a)
                {
                    // Set before each call so a handler can ask which player the button came from.
                    // This fires for every virtual button every scan.
                    m_scanEndLastKeyEventCameFrom = m_buttonStatusNew[a].PlayerIdx;
                    onButtonStatus((VirtualButtons)a, m_buttonStatusNew[a].bPressed);
                }
            }

            ++m_scanStamp;

            // Handle overflows
            if (m_scanStamp >= Int32.MaxValue)
            {
                // Wrapping keeps ++ from passing Int32.MaxValue; at 60 scans a second that takes
                // about 414 days.
                m_scanStamp = 0;
            }
        }

        #region Private types
        /// <summary>
        /// Must stay a struct: the arrays are reset with Array.Clear and their entries are written
        /// in place by index.
        /// </summary>
        private struct PressRecord
        {
            public bool bPressed;
            public PlayerIndex PlayerIdx;
        }

        private struct RepeatRecord
        {
            /// <value>Scanstamp when last triggered.</value>
            public int Scanstamp;
            /// <value>Repeat delay, see <see cref="KeyRepeatDelay"/>.</value>
            public int RepeatDelay;
        }
        #endregion
    }
}
