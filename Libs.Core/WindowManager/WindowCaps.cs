namespace Libs.Core.WindowManager
{
    /// <summary>
    /// Capability bit flags to be OR-ed together, e.g. 0x01 | 0x04 = 5 means transparent and
    /// scalable.
    /// </summary>
    public class WindowCaps
    {
        public const int IS_TRANSPARENT             = 0x01; // default: non-transparent
        public const int SUPPORT_BASE_COLOR         = 0x02; // default: no base color support
        public const int SUPPORT_SCALE              = 0x04; // default: no scale support
    }
}
