/*
 * Exposes an EngineConfig and builds a game from core services and a storage manager.
 */
using Microsoft.Xna.Framework;

using Libs.Services.Storage;

namespace Libs.Core
{
    public interface IEngineGameFactory
    {
        EngineConfig   Config { get; }
        IEngineGame    Alloc(ICoreServices coreServices, IStorageMgr storageMgr);
    }
}
