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
        public void PadButtonAndKeyReachTheTopViewAsTheNamesTheGameReactsTo()
        {
            RecordingView view = new RecordingView();
            SdlInputGame.Run(Script);

            IEnumerable Script(SdlInputGame game)
            {
                // as EngineGame makes it, with the game's menu config
                ViewBaseServices services = new ViewBaseServices(
                    new EngineCoreServices(game.Services, game.GraphicsDevice, VirtualScreenType.WideScreen, true),
                    null, null, null, null, new GameMenuConfig());
                ViewMgr viewMgr = new ViewMgr(services);
                viewMgr.SecurePush(view);
                int pad = game.Plug();
                while (!view.Focused)
                {
                    viewMgr.Update();
                    yield return null;
                }
                game.Press(pad, SdlInputGame.PadButton.B, true);
                yield return VirtualGamepadTests.Frames(2, () => viewMgr.Update());
                game.Press(pad, SdlInputGame.PadButton.B, false);
                yield return VirtualGamepadTests.Frames(2, () => viewMgr.Update());
                game.Key(SdlInputGame.KeyDown, true);
                yield return VirtualGamepadTests.Frames(2, () => viewMgr.Update());
                game.Key(SdlInputGame.KeyDown, false);
                yield return VirtualGamepadTests.Frames(2, () => viewMgr.Update());
            }

            // B: Cancel, the cursor key: Down in the slideshow, MenuDown in the menus
            Assert.Equal(new[]
            {
                (VirtualButtons.Cancel, true), (VirtualButtons.Cancel, false),
                (VirtualButtons.MenuDown, true), (VirtualButtons.Down, true),
                (VirtualButtons.MenuDown, false), (VirtualButtons.Down, false),
            }, view.Buttons);
        }
    }
}
