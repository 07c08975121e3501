using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Libs.UI.Stack.Effects
{
    public interface IEffect
    {
        bool IsCompleted { get;}
        /// <summary>
        /// Sets fade direction, duration and whether the fade covers the fullscreen.
        /// </summary>
        void SetType(bool bFadeIn, int time, bool bFullscreenFade);
        bool Update();
    }
}
