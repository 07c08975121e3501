/*
 * Declares one light kind, Directional, which has the value zero.
 */
namespace Libs.Render
{
    public enum LightType
    {
        Directional
    }
}
