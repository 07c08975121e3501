/*
 * Drives timed vibration for up to four controllers. StartRumble picks motor strengths and a frame
 * count from a per-controller setting and turns the motors on. Update must be called once per
 * frame to count each timer down, and it stops the motors when a timer runs out. The setting for
 * the last controlling player follows that player's profile options through change events on the
 * options and on the input configuration.
 */
using System;
using System.Linq;
using Xna = Microsoft.Xna.Framework;
using Util = Libs.Util;
using Storage = Libs.Services.Storage;
using Profile = Libs.Services.Storage.Profile;
using Libs.Services.Storage.DB;
using Libs.Services.Storage.Profile.DB;
using Libs.Util.DebugEx;

namespace Libs.Services.Rumble
{
    /// <summary>
    /// Class that handles continuous rumbles
    /// </summary>
    public class Rumble
    {
        Profile.DB.IBaseOptions             m_baseOptions;
        Profile.DB.IPlayerProfileMgr        m_playerProfileMgr;
        /// <summary>
        /// Holds the frames of vibration left for each controller slot from 0 to 3. Zero means
        /// idle, and one means the motors stop on the next Update.
        /// </summary>
        int[]                               m_rumbleTimer = new int[4];
        /// <summary>
        /// Holds the intensity each slot uses when StartRumble gets no explicit setting. It is
        /// filled from the profile options of the last controlling player.
        /// </summary>
        Profile.DB.Datatypes.GameOptionRumbleSetting[] m_settings = new Profile.DB.Datatypes.GameOptionRumbleSetting[4];

        public Rumble(Profile.DB.IPlayerProfileMgr playerProfileMgr)
        {
            m_playerProfileMgr = playerProfileMgr;
            try
            {
                // Default it to the current controlling gamer
                if (m_playerProfileMgr != null)
                {
                    // Options come from the profile of whichever player last controlled input. If
                    // any step throws, the error is only logged and the object stays usable with
                    // per-call settings.
                    IDBTableMgr table = playerProfileMgr.GetPlayerProfile(Libs.Util.InputConfig.LastControllingPlayer);
                    m_baseOptions = table.Get<IBaseOptions>();
                }

                if (m_baseOptions != null)
                {
                    m_baseOptions.OnChanged += BaseOptions_OnChanged;
                }

                Libs.Util.InputConfig.OnChanged += InputConfig_OnChanged;               
            }
            catch (Exception ex)
            {
                Libs.Util.DebugEx.ExceptionLog.Add(Libs.Util.DebugEx.LogEntryType.Error, ex);
            }
        }

        ~Rumble()
        {
            if (m_baseOptions != null)
            {
                m_baseOptions.OnChanged -= BaseOptions_OnChanged;
            }
            Libs.Util.InputConfig.OnChanged -= InputConfig_OnChanged;
        }

        void Settings(Xna.PlayerIndex playerIdx, Profile.DB.Datatypes.GameOptionRumbleSetting setting)
        {
            int idx = ToIdx(playerIdx);
            m_settings[idx] = setting;
        }

        Profile.DB.Datatypes.GameOptionRumbleSetting Settings(Xna.PlayerIndex playerIdx)
        {
            int idx = ToIdx(playerIdx);
            return m_settings[idx];
        }

        /// <summary>
        /// Called from a thread to update the rumble count down.  This needs to be
        /// done because the rumble counter reduction is per frame.
        /// </summary>
        public void Update()
        {
            for (int i = 0; i < m_rumbleTimer.Count(); i++)
            {
                int rumbleTimer = m_rumbleTimer[i];
                // Trace for Low, which starts at 6: five Update calls take it down to 1, and the
                // sixth sets it to 0 and stops both motors.
                if (rumbleTimer == 1) // turn it off
                {
                    rumbleTimer = 0;
                    // Reset rumble vibration
                    Xna.Input.GamePad.SetVibration(ToIdx(i), 0.0f, 0.0f);
                }
                if (rumbleTimer > 1) // count it down but don't set it to zero because zero is for off
                {
                    rumbleTimer--;
                }
                m_rumbleTimer[i] = rumbleTimer;
            }
        }

        public void StartRumble(Xna.PlayerIndex playerIdx)
        {
            // LastEntry is never stored, so this overload uses the setting already held for that
            // controller.
            StartRumble(playerIdx, Profile.DB.Datatypes.GameOptionRumbleSetting.LastEntry);
        }

        public void StartRumble(Xna.PlayerIndex playerIdx, Profile.DB.Datatypes.GameOptionRumbleSetting settings)
        {
            // Safety
            int sidx = ToIdx(playerIdx);
            if (settings < Profile.DB.Datatypes.GameOptionRumbleSetting.LastEntry)
            {
				m_settings[sidx] = settings;
            }

            int idx = ToIdx(playerIdx);           
            int rumbleTimer = m_rumbleTimer[idx];
            // A rumble that is already running is neither restarted nor extended. A new request
            // only takes effect once the timer has reached zero.
            if (rumbleTimer == 0)
            {
                float leftMotor = 0.0f, rightMotor = 0.0f;

                switch (m_settings[sidx])
                {
                    case Profile.DB.Datatypes.GameOptionRumbleSetting.Low:
                        leftMotor = 0.8f;
                        rumbleTimer = 6;
                        break;
                    case Profile.DB.Datatypes.GameOptionRumbleSetting.Medium:
                        rightMotor = 0.5f;
                        rumbleTimer = 8;
                        break;
                    case Profile.DB.Datatypes.GameOptionRumbleSetting.High:
                        rightMotor = leftMotor = 1.0f;
                        rumbleTimer = 20;
                        break;
                    // Any other setting leaves the timer at zero, so no vibration starts and the
                    // slot stays idle.
                    default:
                        break;
                }

                if (rumbleTimer > 0)
                {
                    // Enable rumble vibration
                    Xna.Input.GamePad.SetVibration(playerIdx, leftMotor, rightMotor);
                }
            }
            m_rumbleTimer[idx] = rumbleTimer;
        }
     

        public void ResetRumble()
        {
            // Stops all four pads at once, whatever time they have left.
            for (int i = 0; i < 4; i++)
            {
                m_rumbleTimer[i] = 0;
                // Reset rumble vibration
                Xna.Input.GamePad.SetVibration(ToIdx(i), 0.0f, 0.0f);
            }
        }

        void InputConfig_OnChanged()
        {
            // Nothing is done unless options were obtained earlier.
            if (m_baseOptions == null)
            {
                return;
            }

            try
            {
                // The old options are unsubscribed before the new player's are fetched, so only
                // one options object feeds this handler. The handler is then called straight away
                // to copy in the new player's rumble setting.
                m_baseOptions.OnChanged -= BaseOptions_OnChanged;
                IDBTableMgr table = m_playerProfileMgr.GetPlayerProfile(Libs.Util.InputConfig.LastControllingPlayer);
                m_baseOptions = table.Get<IBaseOptions>();

                if (m_baseOptions != null)
                {
                    m_baseOptions.OnChanged += BaseOptions_OnChanged;
                    BaseOptions_OnChanged();

                }
            }
            catch (Exception ex)
            {
                Libs.Util.DebugEx.ExceptionLog.Add(Libs.Util.DebugEx.LogEntryType.Error, ex);
            }
        }

        void BaseOptions_OnChanged()
        {
            // Only the last controlling player's slot is updated. Other controllers keep their
            // previous setting.
            Settings(Libs.Util.InputConfig.LastControllingPlayer, m_baseOptions.RumbleSettings);
        }

        int ToIdx(Xna.PlayerIndex idx)
        {
            // Maps a PlayerIndex to an array slot. Any value outside One to Three falls to slot 3,
            // which keeps indices inside the four-element arrays.
            switch ((int)idx)
            {
                case (int)Xna.PlayerIndex.One:
                    return 0;
                case (int)Xna.PlayerIndex.Two:
                    return 1;
                case (int)Xna.PlayerIndex.Three:
                    return 2;
                default:
                case (int)Xna.PlayerIndex.Four:
                    return 3;
            }
        }

        /// <summary>
        /// The inverse mapping, used by Update and ResetRumble. Values other than 0 to 2 map to
        /// Four.
        /// </summary>
        Xna.PlayerIndex ToIdx(int idx)
        {
            switch (idx)
            {
                case 0:
                    return Xna.PlayerIndex.One;
                case 1:
                    return Xna.PlayerIndex.Two;
                case 2:
                    return Xna.PlayerIndex.Three;
                default:
                case 3:
                    return Xna.PlayerIndex.Four;
            }
        }
    }
}
