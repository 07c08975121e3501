/*
 * Holds the per-profile options: which of 28 pictures are enabled, a picture delay, and trial-mode
 * locking of pictures. GameOptionsTable1 holds the raw values and applies the trial rules.
 * GameOptions wraps it for the profile database and calls SendOnChanged only when a setter changes
 * a stored value. It serializes the table as a version 1 record: a picture count, one bool per
 * picture, then the delay.
 */
using Libs.Util.Xna;
using Libs.Services.Storage.DB;
using Libs.Services.Storage.Profile.DB;
using Libs.Services.Storage.Profile;



namespace PictureCollection.Client.Profile.DB
{
    /// <summary>
    /// The fields are public because GameOptions reads and writes them directly during
    /// serialization.
    /// </summary>
    class GameOptionsTable1
    {
        private const int NUM_PICTURES=28;
        
        public int m_pictureDelay;

        /// <summary>
        /// This is the trial state seen at the last IsPicEnabled call. That method compares it with
        /// GuideEx.IsTrialMode to detect a switch and rewrites m_pictures once per switch.
        /// </summary>
        public bool m_bIsTrialMode;

        public bool[] m_pictures = new bool[NUM_PICTURES];
        /// <summary>
        /// This is the number of picture flags read from storage. ReadVersion1 overwrites it with
        /// the stored count.
        /// </summary>
        public int m_pictureCount = NUM_PICTURES;

        public GameOptionsTable1()
        {
            // set to defaults
            for (int i = 0; i < m_pictures.Length; ++i)
            {
                m_pictures[i] = true;
            }

            m_bIsTrialMode = false;
        }

        /// <summary>
        /// This is the trial unlock table: even ids are available in trial and odd ids are locked.
        /// Its 14 pairs give 28 entries, matching NUM_PICTURES.
        /// </summary>
        private static readonly bool[] m_trialPics = new bool[]
        {
            true,false,
            true,false,
            true,false,
            true,false,
            true,false,
            true,false,
            true,false,
            true,false,
            true,false,
            true,false,
            true,false,
            true,false,
            true,false,
            true,false,
        };

        /// <summary>
        /// Outside trial mode nothing is locked. In trial mode an out-of-range id counts as locked,
        /// and otherwise an id is locked when its table entry is false. For example, id 3 is locked
        /// and id 4 is not.
        /// </summary>
        public bool IsPicLocked(int picId)
        {
            if(!GuideEx.IsTrialMode)
            {
                return false;
            }
            else
            {
                if (picId <0 || picId >= m_trialPics.Length)
                {
                    return true;
                }
                else
                {
                    return m_trialPics[picId] == false;
                }
            }
        }

        public bool IsPicEnabled(int picId)
        {
            // Before answering, this brings m_pictures in line with the current trial state.
            // Entering trial clears every odd picture. Leaving trial sets every odd picture to
            // true even if the user had disabled it. For example, picture 1 goes from true to
            // false on entering trial and returns to true after purchase.
            if(GuideEx.IsTrialMode && !m_bIsTrialMode)
            {
                // game entered trial mode - disable pictures that are locked
                for(int i=0;i<m_pictures.Length;++i)
                {
                    m_pictures[i] = m_trialPics[i] && m_pictures[i];
                }

                m_bIsTrialMode = true;

            }
            else if(!GuideEx.IsTrialMode && m_bIsTrialMode)
            {
                // user purchased the game - enable pictures that
                // were locked
                for (int i = 0; i < m_pictures.Length; ++i)
                {
                    m_pictures[i] = !m_trialPics[i] || m_pictures[i];
                }

                m_bIsTrialMode = false;
            }


            // Out-of-range ids are clamped rather than rejected: -5 reads picture 0 and 40 reads
            // picture 27.
            picId = System.Math.Min(
                        System.Math.Max(picId, 0), 
                            m_pictures.Length - 1);

            return m_pictures[picId];
        }

        public void SetPicEnabled(int picId, bool bEnabled)
        {
            
            picId = System.Math.Min(
                        System.Math.Max(picId, 0), 
                            m_pictures.Length - 1);

            // In trial mode a request to enable a locked picture stores false instead. Disabling a
            // picture is always stored as requested.
            if (GuideEx.IsTrialMode)
            {
                if(bEnabled && !m_trialPics[picId])
                {
                    // dont allow while in trial mode
                    bEnabled = false;
                }
            }

            m_pictures[picId] = bEnabled;
        }

        public int PictureDelay
        {
            get { return m_pictureDelay; }
            set { m_pictureDelay = value; }
        }

        /// <summary>
        /// Only the delay is reset here, and the picture flags keep their current values.
        /// </summary>
        public void SetToDefaults()
        {
            PictureDelay = 7;
        }

        public void Validate()
        {
            PictureDelay = m_pictureDelay;
        }
    }

    

    public class GameOptions : BaseOptions, IGameOptions
    {
        private enum Version
        {
            V1 = 1,
        }

        /// <summary>
        /// Deserialization replaces this object wholesale with a freshly read table.
        /// </summary>
        private GameOptionsTable1 m_settings = new GameOptionsTable1();

        public GameOptions()
            : base(0)
        {
           
        }

      

        protected override void OnSetToDefault()
        {
            base.OnSetToDefault();

            m_settings.SetToDefaults();

        }

        /// <summary>
        /// rVersion is assigned after the base call, so this class's version 1 is what gets
        /// reported.
        /// </summary>
        protected override void OnSerialize(IWriter writer, out int rVersion)
        {
            base.OnSerialize(writer, out rVersion);

            rVersion = 1;

            writer.Write(m_settings.m_pictures.Length);
            
            for (int i = 0; i < m_settings.m_pictureCount; ++i)
            {
                writer.Write(m_settings.m_pictures[i]);
            }

            writer.Write(m_settings.m_pictureDelay);
        }

         /// <summary>
         /// Any version other than 1 skips reading and falls back to the defaults.
         /// </summary>
         protected override void OnDeserialize(IReader reader, int version)
         {
            base.OnDeserialize(reader, version);

            switch (version)
            {
                case (int)Version.V1:
                    m_settings = ReadVersion1(reader);
                    break;

                default:
                    OnSetToDefault();
                    break;
            }
        }

         private static GameOptionsTable1 ReadVersion1(IReader reader)
         {
             GameOptionsTable1 settings = new GameOptionsTable1();
             // The picture flags are read only when the stored count fits the 28-entry array.
             // Otherwise every flag keeps its constructor default of enabled.
             reader.Read(out settings.m_pictureCount);

             if (settings.m_pictureCount <= settings.m_pictures.Length)
             {
                 for (int i = 0; i < settings.m_pictureCount; ++i)
                 {
                     reader.Read(out settings.m_pictures[i]);
                 }
             }

             reader.Read(out settings.m_pictureDelay);

             settings.Validate();

             return settings;
         }

         #region ImageOptions Members

         public bool IsPicLocked(int picId)
         {
             return m_settings.IsPicLocked(picId);
         }

         public bool IsPicEnabled(int picId)
         {
             return m_settings.IsPicEnabled(picId);
         }
         public void SetPicEnabled(int picId, bool bEnabled)
         {
             // The comparison goes through IsPicEnabled, which also applies any pending trial or
             // purchase transition before the check.
             if(IsPicEnabled(picId) != bEnabled)
             {
                m_settings.SetPicEnabled(picId, bEnabled);
                SendOnChanged();
             }
         }

         public int PictureDelay
         {
             get
             {
                 return m_settings.PictureDelay;
             }
             set
             {
                 // SendOnChanged fires only when the delay actually differs, so setting the same
                 // value twice notifies once.
                 if (m_settings.PictureDelay != value)
                 {
                     m_settings.PictureDelay = value;
                     SendOnChanged();
                 }
             }
         }

         #endregion
    }
}
