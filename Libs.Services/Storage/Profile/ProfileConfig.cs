/*
 * Fixed profile defaults: fallback profile name and controller count.
 */
namespace Libs.Services.Storage.Profile
{
    public class ProfileConfig
    {
        public const string defaultName = "default";
        public const int maxControllers = 4;
    }

}
