/*
 * Holds the music volume, sound-effect volume and rumble setting as a profile database table. Each
 * setter raises a change notification only when the value actually differs. Serialization always
 * writes the V2 layout: a version marker, then both volumes, then the rumble level.
 * Deserialization reads that marker itself and accepts V1, which has volumes only, and V2. Any
 * other marker calls SetToDefault.
 */
using System;
using Libs.Services.Storage.DB;


namespace Libs.Services.Storage.Profile.DB
{
    public class BaseOptions : DBTableBase, IBaseOptions
    {
        private enum Version : int
        {
            /// <summary>
            /// These values are the markers written at the start of the payload. V1 has no rumble
            /// field.
            /// </summary>
            V1 = 17,
            V2 = 18,
        }

        //-------------------------------------

        private int m_musicVolume;
        private int m_soundFxVolume;
        private Datatypes.GameOptionRumbleSetting m_rumbleSettings;

        //-------------------------------------

        public BaseOptions(int dataId)
            : base(dataId)
        {
            // Defaults are applied at construction, so a table that is never loaded still holds
            // valid values.
            OnSetToDefault();
        }

        //-------------------------------------

        public int MusicVolume
        {
            get { return m_musicVolume; }
            set
            {
                if (m_musicVolume != value)
                {
                    m_musicVolume = value;
                    SendOnChanged();
                }
            }
        }

        //-------------------------------------

        public int SoundFxVolume
        {
            get { return m_soundFxVolume; }
            set
            {
                if (m_soundFxVolume != value)
                {
                    m_soundFxVolume = value;
                    SendOnChanged();
                }
            }
        }

        //-------------------------------------

        public Datatypes.GameOptionRumbleSetting RumbleSettings
        {
            get { return m_rumbleSettings; }
            set
            {
                if (m_rumbleSettings != value)
                {
                    m_rumbleSettings = value;
                    SendOnChanged();
                }
            }
        }

        //--------------------------------------------

        protected override void OnSetToDefault()
        {
            m_musicVolume = 200;    // 2 x 100%
            m_soundFxVolume = 300;  // 3 x 100%
            m_rumbleSettings = Datatypes.GameOptionRumbleSetting.Medium;
        }

        //--------------------------------------------

        protected override void OnSerialize(IWriter writer, out int rVersion)
        {
            // The version is reported as 0 through the out parameter; the real version travels
            // inside the payload as its first int.
            rVersion = 0;

            //---------
            writer.Write((int)Version.V2);

            writer.Write(m_musicVolume);
            writer.Write(m_soundFxVolume);

            writer.Write((int)m_rumbleSettings); // rumble setting
        }

        //--------------------------------------------

        protected override void OnDeserialize(IReader reader, int version)
        {
            int temp;

            // The version argument is overwritten by the marker read from the stream, so the
            // caller's value has no effect.
            reader.Read(out version);

            switch (version)
            {
                case (int)Version.V1:
                    {
                        // V1 data leaves the rumble setting at its current value, which is Medium
                        // unless it was changed earlier.
                        reader.Read(out m_musicVolume);
                        reader.Read(out m_soundFxVolume);

                    } break;

                case (int)Version.V2:
                    {
                        reader.Read(out m_musicVolume);
                        reader.Read(out m_soundFxVolume);

                        reader.Read(out temp);

                        // The stored level is clamped to the range 0 to 3 before the enum cast.
                        // For example, 7 becomes 3 and -2 becomes 0.
                        temp = Math.Max(0, Math.Min(temp, 3));

                        m_rumbleSettings = (Datatypes.GameOptionRumbleSetting)temp;
                    } break;

                default:
                    {
                        // An unknown marker stops reading, and the table falls back to its
                        // defaults.
                        SetToDefault();

                    } break;
            }
        }
    }
}
