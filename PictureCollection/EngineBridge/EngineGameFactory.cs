/*
 * Builds the game for the engine. It exposes a Config instance as the engine configuration, and
 * Alloc gathers a menu config, texture manager and sound manager into one GameBaseServices that is
 * handed to a new EngineGame.
 */
using Libs.Core;
using Libs.Services.Storage;

namespace PictureCollection.EngineBridge
{
    class EngineGameFactory : IEngineGameFactory
    {
        EngineConfig m_config = new Config();

        public EngineConfig Config
        {
            get { return m_config; }
        }

        public IEngineGame Alloc(ICoreServices coreServices, IStorageMgr storageMgr)
        {
            GameMenuConfig menuConfig = new GameMenuConfig();
            GameTextureMgr texMgr = new GameTextureMgr(coreServices);
            GameSoundMgr soundMgr = new GameSoundMgr(storageMgr);

            // The console argument is passed as null.
            GameBaseServices baseServices = new GameBaseServices(coreServices, null, storageMgr, texMgr, soundMgr, menuConfig);

            return new EngineGame(baseServices);
        }
    }
}
