/*
 * Sends a real Down key through SdlInput to a ViewMgr built the way the game builds it, and
 * records what the top view receives. The script waits for the view to gain focus, holds the key
 * for two frames, releases it for two more, and calls viewMgr.Update each frame. The test expects
 * each press and each release to arrive as MenuDown followed by Down.
 */
using System.Collections;
using System.Collections.Generic;
using BeltaRo.Input;
using Libs.Core;
using Libs.UI.Stack;
using Microsoft.Xna.Framework;
using PictureCollection.EngineBridge;
using Xunit;

namespace PictureCollection.Tests
{
    public class ViewMgrInputTests
    {
        /// <summary>A view that records the buttons it gets and whether it has the focus.</summary>
        private sealed class RecordingView : IView
        {
            /// <summary>
            /// The list keeps the order in which buttons arrive, which the final assertion compares
            /// exactly.
            /// </summary>
            public readonly List<(VirtualButtons, bool)> Buttons = new List<(VirtualButtons, bool)>();
            public bool Focused;

            public bool IsDisposed { get { return false; } }
            public PlayerIndex? ControllerLock { get { return null; } }

            public void OnEvent(ViewEvent viewEvent, bool b)
            {
                if (viewEvent == ViewEvent.Focus)
                    Focused = b;
            }

            public void OnButtonStatusChanged(IViewMgr viewMgr, VirtualButtons btn, bool bPressed)
            {
                Buttons.Add((btn, bPressed));
            }

            public void OnClose(IViewMgr viewMgr) { }
            public void Update(IViewMgr viewMgr) { }
            public void Draw() { }
            public void Dispose() { }
        }

        [Fact]
        public void KeyReachesTheTopViewAsTheNamesTheGameReactsTo()
        {
            RecordingView view = new RecordingView();
            // The local function Script is declared below this call; SdlInput.Run drives it and
            // advances it once for each value it yields.
            SdlInput.Run(Script);

            IEnumerable Script(SdlInput input, Game game)
            {
                // as EngineGame makes it, with the game's menu config
                ViewBaseServices services = new ViewBaseServices(
                    new EngineCoreServices(game.Services, game.GraphicsDevice, VirtualScreenType.WideScreen, true),
                    null, null, null, null, new GameMenuConfig());
                ViewMgr viewMgr = new ViewMgr(services);
                viewMgr.SecurePush(view);
                // The key is only sent once the push has taken effect and the view has received
                // its Focus event.
                while (!view.Focused)
                {
                    viewMgr.Update();
                    yield return null;
                }
                input.Key(SdlInput.KeyDown, true);
                // Two updated frames with the key down let the press be seen before it is
                // released.
                yield return VirtualGamepadTests.Frames(2, () => viewMgr.Update());
                input.Key(SdlInput.KeyDown, false);
                yield return VirtualGamepadTests.Frames(2, () => viewMgr.Update());
            }

            // the cursor key: Down in the slideshow, MenuDown in the menus
            Assert.Equal(new[]
            {
                (VirtualButtons.MenuDown, true), (VirtualButtons.Down, true),
                (VirtualButtons.MenuDown, false), (VirtualButtons.Down, false),
            }, view.Buttons);
        }
    }
}
