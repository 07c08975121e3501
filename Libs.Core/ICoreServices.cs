/*
 * Declares the services shared across engine parts: the service provider, graphics device, content
 * manager and two sprite batches. It also declares screen geometry, namely a wide-screen flag, a
 * Normal or WideScreen virtual screen type, a resolution scale, the screen rectangle and the
 * virtual screen dimensions.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using Libs.Util.Xna;

namespace Libs.Core
{
    public enum VirtualScreenType
    {
        Normal,
        WideScreen
    }

    public interface ICoreServices
    {
        IServiceProvider            Services { get; }
        GraphicsDevice              Device { get; }
        ContentManager              ContentMgr { get; }
        SpriteBatch                 SpriteBatch { get; }
        SpriteBatchEx               SpriteBatchEx { get; }

        bool                        IsWideScreen { get; }
        VirtualScreenType           VirtualScreenType { get; }
        Vector2                     ResolutionScale { get; }
        Rectangle                   Screen { get; }
        Point                       VirtualScreenDim { get; }
    }
}
