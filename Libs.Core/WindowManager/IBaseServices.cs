/*
 * Extends the core services with the UI texture and font manager.
 */
namespace Libs.Core.WindowManager
{
    public interface IBaseServices : ICoreServices
    {
        ITextureManager UITexMgr { get; }
    }
}
