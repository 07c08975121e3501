/*
 * Shadow system versions: Version1 is 1, and Current follows it as 2.
 */
namespace Libs.Services.Net.Shadow
{
    public enum ShadowSystemVersion
    {
        Version1 = 1,
        Current
    }
}
