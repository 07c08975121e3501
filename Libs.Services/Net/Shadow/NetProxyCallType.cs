using System;

namespace Libs.Services.Net.Shadow
{
    /// <summary>
    /// Enum with all interfering shadow proxy call types.
    /// </summary>
    public enum NetProxyCallType
    {
        /// <summary>
        /// Method is 0 and Event is 1; their order fixes these values.
        /// </summary>
        Method,
        Event
    }
}
