/*
 * Which side a command is addressed to: CLIENT is 0, SERVER is 1.
 */
namespace Libs.Services.Net.Shadow
{
    internal enum NetCommandTarget
    {
        CLIENT = 0,
        SERVER = 1
    }
}
