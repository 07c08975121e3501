/*
 * Window lifecycle states; the Status setter in WindowEffectRecord limits which transitions it
 * accepts.
 */
namespace Libs.Core.WindowManager
{
    internal enum WindowStatus
    {
        Running,
        Suspended,
        Closing,
        Closed,
        CrashClosed,
        Disposed
    }
}
