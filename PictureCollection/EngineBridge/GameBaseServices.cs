/*
 * Extends the view services with typed access to the texture manager and the sound manager. It
 * also exposes the base options of the profile belonging to InputConfig.LastControllingPlayer,
 * read at construction and again in UpdateConfig.
 */
using Libs.Core;
using Libs.Services.Storage;
using Libs.Services.Storage.Profile.DB;
using Libs.UI.Stack;
using Libs.Util;

using BeltaRo.components;

namespace PictureCollection.EngineBridge
{
    public class GameBaseServices : ViewBaseServices
    {
        IBaseOptions m_options;
        IGameTextureManager m_texMgr;
        GameSoundMgr m_soundEffects;
        IStorageMgr m_storageMgr;

        public GameBaseServices(ICoreServices coreServices, UConsole console, IStorageMgr storageMgr,
                                    GameTextureMgr texMgr, GameSoundMgr soundMgr, IMenuConfig menuConfig)
            : base(coreServices, console, storageMgr, texMgr, soundMgr, menuConfig)
        {
            m_texMgr = texMgr;
            // storageMgr must also implement IPlayerProfileMgr, or this cast throws. The options
            // belong to whichever player was last controlling at construction time.
            m_options = ((IPlayerProfileMgr)storageMgr).GetPlayerProfile(InputConfig.LastControllingPlayer).Get<IBaseOptions>();
            m_storageMgr = storageMgr;
            m_soundEffects = soundMgr;
        }

        /// <summary>
        /// Call this after InputConfig.LastControllingPlayer changes so that Options points at that
        /// player's profile. References taken earlier still point at the old object.
        /// </summary>
        public void UpdateConfig()
        {
            m_options = ((IPlayerProfileMgr)m_storageMgr).GetPlayerProfile(InputConfig.LastControllingPlayer).Get<IBaseOptions>();
        }

        public IBaseOptions Options
        {
            get { return m_options; }
        }

        public IGameTextureManager TexMgr
        {
            get { return m_texMgr; }
        }

        public GameSoundMgr SoundEffects
        {
            get { return m_soundEffects; }
        }
    }
}
