/*
 * Loads the game's music and sound effects into an AudioMgr built from the player profile manager,
 * and returns the ids that AudioMgr assigned to them. Callers look up clips through the properties
 * or through GetMenuSound and play them through the AudioMgr property.
 */
using Libs.Services.Audio;
using Libs.Services.Storage.Profile.DB;
using Libs.UI.Stack;
using PictureCollection.Client.Profile.DB;

namespace PictureCollection.EngineBridge
{
    public class GameSoundMgr : ISoundManager
    {
        AudioMgr m_audioMgr;

        int m_music1Id;
        int m_music2Id;
        int m_music3Id;

        int m_moveSoundId;
        int m_selectSoundId;
        int m_outSoundId;
        int m_snapSoundId;
        int m_fireworkBoomId;
        int m_slideSoundId;
        
        public GameSoundMgr(IPlayerProfileMgr playerProfileMgr)
        {
            m_audioMgr = new AudioMgr(playerProfileMgr);

            // The three music tracks load with the second argument set to true, and the six
            // effects load with false.
            m_music1Id = m_audioMgr.Load("bgmusic", true);
            m_music2Id = m_audioMgr.Load("GameMusic", true);
            m_music3Id = m_audioMgr.Load("bgmusicLoop", true);

            m_moveSoundId = m_audioMgr.Load("MenuMove", false);
            m_selectSoundId = m_audioMgr.Load("MenuIn", false);
            m_outSoundId = m_audioMgr.Load("MenuOut", false);
            m_snapSoundId = m_audioMgr.Load("Snap", false);
            m_fireworkBoomId = m_audioMgr.Load("FireworkBoom", false);
            m_slideSoundId = m_audioMgr.Load("Slide", false);
        }

        public int MusicMenuId
        {
            get { return m_music1Id; }
        }
        public int MusicGameId
        {
            get { return m_music2Id; }
        }
        public int MusicLoopId
        {
            get { return m_music3Id; }
        }
        public int SnapSoundId
        {
            get { return m_snapSoundId; }
        }
        public int FireworkBoomId
        {
            get { return m_fireworkBoomId; }
        }
        public int SlideSoundId
        {
            get { return m_slideSoundId; }
        }
        public AudioMgr AudioMgr
        {
            get { return m_audioMgr; }
        }

        /// <summary>
        /// Maps a menu event to its loaded clip id.
        /// </summary>
        public int GetMenuSound(MenuSound sound)
        {
            switch (sound)
            {
                case MenuSound.Select:
                    return m_selectSoundId;
                case MenuSound.Move:
                    return m_moveSoundId;
                case MenuSound.Out:
                    return m_outSoundId;
            }

            // Any MenuSound value not listed above falls back to the Out sound.
            return m_outSoundId;
        }
    }
}
