/*
 * Rumble strength levels; LastEntry equals the count of real settings, four.
 */
namespace Libs.Services.Storage.Profile.DB
{
    public class Datatypes
    {
        public enum GameOptionRumbleSetting
        {
            Off = 0,
            Low,
            Medium,
            High,
            LastEntry
        }
    }
}
