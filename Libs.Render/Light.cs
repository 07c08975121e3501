/*
 * Empty light type, returned by RenderAPI.AddLight and accepted by RemoveLight.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Libs.Render
{
    public class Light
    {
    }
}
