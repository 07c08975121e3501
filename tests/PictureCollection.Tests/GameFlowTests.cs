using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using Libs.Core;
using Libs.Services.Storage;
using Libs.Services.Storage.Async;
using Libs.Services.Storage.Profile;
using Libs.UI.Stack;
using Libs.Util;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using PictureCollection.Client.Profile.DB;
using PictureCollection.Client.View.Game;
using PictureCollection.EngineBridge;
using Xunit;
using PadButton = PictureCollection.Tests.SdlInput.PadButton;

namespace PictureCollection.Tests
{
    /// <summary>
    /// The program as Program.Main starts it: a Game1 over a save folder of the test's, its frames run by SdlInput
    /// with the test's script between them. Reads the running game: the views that come on top of its view stack,
    /// the view on top and whether it has the focus.
    /// </summary>
    internal sealed class GameRun
    {
        /// <summary>
        /// Each run makes its own Game1 when the GameRun is constructed, so anything Game1 reads at
        /// start-up has to be set before the GameRun is.
        /// </summary>
        private readonly Game1 m_game = new Game1();
        private SdlInput m_input;

        public readonly List<string> Views = new List<string>();
        public bool IsRunning = true;

        /// <summary>
        /// A fresh folder under the temp path on every call, so one run's saves are loaded by
        /// another only when a test hands the same folder to both.
        /// </summary>
        public static string NewSaveDir()
        {
            return Path.Combine(Path.GetTempPath(), "pc-game-" + Guid.NewGuid().ToString("N"));
        }

        /// <summary>Runs the script on a new Game1 over the save folder (a new one if none) with one pad plugged in.</summary>
        public static GameRun Play(Func<SdlInput, GameRun, int, IEnumerable> script, string saveDir = null)
        {
            // This is set before the GameRun, and with it Game1, is made. The variable is
            // process-wide, so whichever Play or fixture set it last decides the folder.
            Environment.SetEnvironmentVariable("PICTURECOLLECTION_SAVE_DIR", saveDir ?? NewSaveDir());
            GameRun run = new GameRun();
            // The only place IsRunning turns false; scripts wait on it to see Game1 exit.
            run.m_game.Exiting += (sender, e) => run.IsRunning = false;
            try
            {
                SdlInput.Run(run.m_game, input =>
                {
                    run.m_input = input;
                    // The script's pad is the one plugged here, before its first frame.
                    return script(input, run, input.Plug());
                });
            }
            finally
            {
                // what a new process starts with
                AsyncIO.StorageDevice = null;
                // The controlling player is static like the storage device; it ends cleared, so
                // the next run starts with none.
                InputConfig.SYS_SetControllingPlayer(PlayerIndex.One);
                InputConfig.SYS_ClearControllingPlayer();
            }
            return run;
        }

        /// <summary>
        /// Reads private instance fields only, by name. A renamed or missing field gives a null
        /// FieldInfo and so a NullReferenceException at run time, not a compile error.
        /// </summary>
        private static object Field(object obj, string name)
        {
            return obj.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(obj);
        }

        /// <summary>The game Game1's EngineLoader runs (null once Game1 has exited)</summary>
        public EngineGame Game
        {
            get
            {
                object loader = Field(m_game, "m_engineLoader");
                // The loader is null once Game1 has exited, and that is what makes Game null then.
                return (loader == null) ? null : (EngineGame)Field(loader, "m_game");
            }
        }

        public GameBaseServices Services
        {
            // Reads through Game, so this throws once Game1 has exited; use it only while the run
            // goes on.
            get { return (GameBaseServices)Game.BaseServices; }
        }

        public ViewMgr ViewMgr
        {
            get { return (ViewMgr)Field(Game, "m_viewMgr"); }
        }

        /// <summary>The view on top of the game's view stack (the one the buttons reach), null when there is none.</summary>
        public IView ActiveView
        {
            get
            {
                // Checked first so the frame after the exit still reads: Until then notes a null
                // top, as the last entry of Views in the exit test shows.
                if (Game == null)
                    return null;
                int hView = (int)Field(ViewMgr, "m_hActiveView");
                // The view manager's mark for an empty stack.
                if (hView == int.MaxValue)
                    return null;
                object views = Field(ViewMgr, "m_views");
                object rec = views.GetType().GetMethod("Get").Invoke(views, new object[] { hView });
                return (IView)rec.GetType().GetField("View").GetValue(rec);
            }
        }

        /// <summary>The view on top has faded in and has the focus: the buttons reach it.</summary>
        public bool Focused
        {
            // The state is compared by its name, so if that enum member were renamed Focused would
            // never be true and Until would wait until SdlInput ends the script.
            get { return Field(ViewMgr, "m_state").ToString() == "Normal"; }
        }

        public string Top
        {
            // The last top Until noted, not read live: it is only as fresh as the last Until step.
            get { return Views.Count > 0 ? Views[Views.Count - 1] : null; }
        }

        /// <summary>Frames until the condition holds (SdlInput ends a script that runs too long); notes the view on top after each.</summary>
        public IEnumerable Until(Func<bool> condition)
        {
            // A name is added only when it differs from the last one, so Views holds each change
            // of top. A view that comes back after another is listed again; one that stays on top
            // is listed once.
            while (true)
            {
                IView view = ActiveView;
                string name = (view == null) ? null : view.GetType().Name;
                if (name != Top)
                    Views.Add(name);
                // The top is noted before this check, so the last frame's top is always in Views.
                // A condition that already holds costs no frame.
                if (condition())
                    yield break;
                yield return null;
            }
        }

        public IEnumerable Frames(int count)
        {
            // The count is checked on entry and after each frame. Frames(2) sees 2, 1, 0 and so
            // lets two frames pass; Frames(0) lets none.
            return Until(() => count-- == 0);
        }

        /// <summary>
        /// Frames until the condition holds, each given some time: for what waits on the storage's background thread.
        /// </summary>
        public IEnumerable UntilStored(Func<bool> condition)
        {
            return Until(() =>
            {
                // The sleep gives the storage thread wall time between frames; those frames still
                // count towards SdlInput's limit.
                Thread.Sleep(20);
                return condition();
            });
        }

        public IEnumerable Press(int pad, PadButton button)
        {
            // The button is held two frames and released two, so each call gives the game one down
            // and one up. Two presses of the same button in a row stay two presses.
            m_input.Press(pad, button, true);
            yield return Frames(2);
            m_input.Press(pad, button, false);
            yield return Frames(2);
        }

        /// <summary>From the title, Start: frames until the slideshow is idle on its first picture.</summary>
        public IEnumerable StartSlideshow(int pad)
        {
            // Buttons reach only the focused top view, so Start is pressed only once the title has
            // the focus.
            yield return Until(() => Top == "PressStartView" && Focused);
            yield return Press(pad, PadButton.Start);
            yield return Until(() => Top == "ImageShow");
            yield return Frames(60);
        }

        /// <summary>From the title to the slideshow, then A: the level menu on 15, right the given times, down confirms the puzzle.</summary>
        public IEnumerable StartPuzzle(int pad, int rights)
        {
            yield return StartSlideshow(pad);
            yield return Press(pad, PadButton.A);
            // The menu opens on 15: no rights is the 15 puzzle, and three are the 3 puzzle on a 2
            // x 2 board.
            for (int i = 0; i < rights; i++)
                yield return Press(pad, PadButton.DPadRight);
            yield return Press(pad, PadButton.DPadDown);
        }
    }

    public class GameFlowTests
    {
        // Back in the slideshow, Yes: MainMenuEmpty closes, the menu background saves all (nothing in the
        // trial), shows the trial promo (A closes it), the stack empties and Game1 exits.
        [Fact]
        public void ExitGoesThroughSaveAllAndTheTrialPromoToTheEndOfTheGame()
        {
            // Script is a local function. Its run parameter is the object Play builds, because the
            // outer run is assigned only when Play returns.
            GameRun run = GameRun.Play(Script);

            IEnumerable Script(SdlInput input, GameRun run, int pad)
            {
                yield return run.StartSlideshow(pad);
                yield return run.Press(pad, PadButton.Back);
                yield return run.Frames(40);
                yield return run.Press(pad, PadButton.A);
                yield return run.Until(() => run.Top == "MenuTrialPromo" && run.Focused);
                // The promo is up and Game1 has not exited: the exit waits for the promo to close.
                Assert.True(run.IsRunning);
                yield return run.Press(pad, PadButton.A);
                yield return run.Until(() => !run.IsRunning);
            }

            // The first ImageShow; the views before it, from the title, are cut off.
            int shown = run.Views.IndexOf("ImageShow");
            // MenuBackgroundImage is listed twice because it comes on top again after
            // SaveAllDialog. The closing null is the top noted once Game1 exited.
            Assert.Equal(new[] { "ImageShow", "MainMenuEmpty", "MenuBackgroundImage", "SaveAllDialog", "MenuBackgroundImage", "MenuTrialPromo", null },
                         run.Views.GetRange(shown, run.Views.Count - shown));
        }

        // The game's picture options lock the odd pictures in the trial and unlock them when it is bought
        [Fact]
        public void TrialLocksTheOddPicturesAndTheBuyUnlocksThem()
        {
            GameOptions options = new GameOptions();
            try
            {
                Assert.True(options.IsPicLocked(1));
                Assert.False(options.IsPicLocked(2));
                Assert.True(options.IsPicLocked(28));
                Assert.False(options.IsPicEnabled(1));
                Assert.True(options.IsPicEnabled(2));
                // Picture 1 is locked, so enabling it changes nothing. Picture 2 is not, so
                // disabling it takes.
                options.SetPicEnabled(1, true);
                options.SetPicEnabled(2, false);
                Assert.False(options.IsPicEnabled(1));
                Assert.False(options.IsPicEnabled(2));

                // bought: the locked pictures come back, the player's own choice stays
                Guide.SYS_SetTrialMode(false);
                Assert.False(options.IsPicLocked(1));
                Assert.True(options.IsPicEnabled(1));
                Assert.False(options.IsPicEnabled(2));
                options.SetPicEnabled(3, false);
                Assert.False(options.IsPicEnabled(3));
            }
            finally
            {
                // The trial flag is static and the other tests expect the trial, so it is set back
                // even when an assert fails.
                Guide.SYS_SetTrialMode(true);
            }
        }

        // B on the trial banner: Buy Now signs nobody in, so the profile may not buy; A closes that message
        [Fact]
        public void BuyNowInTheSlideshowEndsOnNotAllowedToPurchase()
        {
            GameRun run = GameRun.Play(Script);

            IEnumerable Script(SdlInput input, GameRun run, int pad)
            {
                yield return run.StartSlideshow(pad);
                yield return run.Press(pad, PadButton.B);
                yield return run.Until(() => run.Top == "DlgProfileNotAllowedToPurchase" && run.Focused);
                yield return run.Press(pad, PadButton.A);
                yield return run.Until(() => run.Top == "ImageShow");
            }

            int shown = run.Views.IndexOf("ImageShow");
            // DlgBuyGame is on top again between the message closing and the slideshow.
            Assert.Equal(new[] { "ImageShow", "DlgBuyGame", "DlgProfileSignIn", "DlgProfileNotAllowedToPurchase", "DlgBuyGame", "ImageShow" },
                         run.Views.GetRange(shown, run.Views.Count - shown));
        }

        // The pad that pressed Start pulled out: the reconnect dialog stays until it is plugged again
        [Fact]
        public void UnpluggedControllerStopsTheGameUntilItIsPluggedAgain()
        {
            string topWhileUnplugged = null;
            GameRun run = GameRun.Play(Script);

            IEnumerable Script(SdlInput input, GameRun run, int pad)
            {
                yield return run.StartSlideshow(pad);
                input.Unplug(pad);
                yield return run.Until(() => run.Top == "DlgReconnectController" && run.Focused);
                // Sixty more frames with the pad out show that the dialog stays, not just that it
                // comes up.
                yield return run.Frames(60);
                topWhileUnplugged = run.Top;
                input.Plug();
                yield return run.Until(() => run.Top == "ImageShow");
            }

            Assert.Equal("DlgReconnectController", topWhileUnplugged);
        }

        // In a bought game the player turns the music off with Start, and in the picture chooser the wheel
        // moves down to picture 1, which the mouse's right button switches off: the slideshow passes over it. The
        // options are saved when the chooser closes, and the next start over the same save folder loads them.
        [Fact]
        public void OptionsChangedWithStartAndTheMouseAreSavedAndLoadedAtTheNextStart()
        {
            string saveDir = GameRun.NewSaveDir();
            // The subfolder is the storage's name, the same "15Puzzle" GameServicesFixture gives
            // its StorageMgr.
            string savFile = Path.Combine(saveDir, "15Puzzle", "default.sav");
            // Each starts at a value the asserts reject, so they pass only if the scripts reached
            // the lines that set them.
            bool bSavedBeforeClose = true;
            int next = -1;
            IGameOptions loaded = null;
            // In the trial picture 1 is locked and off anyway. Only in the full version does its
            // being off show the player's own switch-off was saved.
            Guide.SYS_SetTrialMode(false);
            try
            {
                // Both runs use the same folder, so the second loads what the first saved.
                GameRun.Play(Change, saveDir);
                GameRun.Play(Load, saveDir);
            }
            finally
            {
                Guide.SYS_SetTrialMode(true);
                if (Directory.Exists(saveDir))
                    Directory.Delete(saveDir, true);
            }

            IEnumerable Change(SdlInput input, GameRun run, int pad)
            {
                yield return run.StartSlideshow(pad);
                // Taken while ImageShow is on top, as ImageWinOf casts the active view to it.
                ImageWin imageWin = GameTests.ImageWinOf(run);
                yield return run.Press(pad, PadButton.Start);      // music off
                yield return run.Press(pad, PadButton.Y);          // the picture chooser
                yield return run.Frames(90);
                input.Wheel(-1);
                yield return run.Frames(2);
                input.Mouse(3, true);                              // the X server's button reaches SDL in its own time
                yield return run.Frames(5);
                input.Mouse(3, false);
                yield return run.Frames(5);
                // No file exists yet while the chooser is open: the options are written when it
                // closes, not when they change.
                bSavedBeforeClose = File.Exists(savFile);
                yield return run.Press(pad, PadButton.Back);
                yield return run.UntilStored(() => File.Exists(savFile) && imageWin.IsIdle && !imageWin.IsInExternalControl);
                yield return run.Press(pad, PadButton.DPadRight);
                // From picture 0, right lands on 2 only if picture 1 really is off.
                yield return run.Until(() => imageWin.CurrentImageId != 0 && imageWin.IsIdle);
                next = imageWin.CurrentImageId;
            }

            IEnumerable Load(SdlInput input, GameRun run, int pad)
            {
                // the profiles' loads, queued when WinStorage hands on the device, are through
                yield return run.UntilStored(() => AsyncIO.StorageDevice != null &&
                                                   !GameTests.Field<ProfileMgr>(run.Services.StorageMgr, "m_profileMgr").CmdPending);
                loaded = run.Services.StorageMgr.GetPlayerProfile(PlayerIndex.One).Get<IGameOptions>();
            }

            Assert.False(bSavedBeforeClose);
            Assert.Equal(2, next);
            // 0 is music off; the music test shows 200 as on.
            Assert.Equal(0, loaded.MusicVolume);
            Assert.False(loaded.IsPicEnabled(1));
            Assert.True(loaded.IsPicEnabled(2));
        }

        // Start in the slideshow turns the music off and on (for the AudioMgr, which has no XACT banks to
        // play) in the options of the player who pressed Start on the title; the other pad's Start does nothing
        [Fact]
        public void MusicToggleChangesTheControllingPlayersOptions()
        {
            List<int> volumes = new List<int>();
            GameRun run = GameRun.Play(Script);

            // Play plugged the first pad. The second is plugged here and presses Start on the
            // title, so it controls the game as PlayerIndex.Two.
            IEnumerable Script(SdlInput input, GameRun run, int first)
            {
                int second = input.Plug();
                yield return run.StartSlideshow(second);
                IStorageMgr storageMgr = run.Services.StorageMgr;
                // Fetched once and read after each press, so the list shows these same options
                // changing.
                IGameOptions one = storageMgr.GetPlayerProfile(PlayerIndex.One).Get<IGameOptions>();
                IGameOptions two = storageMgr.GetPlayerProfile(PlayerIndex.Two).Get<IGameOptions>();
                volumes.Add(two.MusicVolume);
                yield return run.Press(second, PadButton.Start);
                volumes.Add(two.MusicVolume);
                yield return run.Press(first, PadButton.Start);
                volumes.Add(two.MusicVolume);
                yield return run.Press(second, PadButton.Start);
                volumes.Add(two.MusicVolume);
                volumes.Add(one.MusicVolume);
            }

            // Two's volume goes 200, then 0 from its own Start, stays 0 through the other pad's
            // Start, and is back to 200. One's stays 200 throughout.
            Assert.Equal(new[] { 200, 0, 0, 200, 200 }, volumes);
        }

        // The list menus nothing opens in this version, each pushed on the running game's ViewMgr over the
        // title and driven with the pad
        [Fact]
        public void ListMenusReactToTheirButtons()
        {
            IGameOptions options = null;
            int musicAfterToggle = -1;
            int shown = -1;
            GameRun run = GameRun.Play(Script);

            IEnumerable Script(SdlInput input, GameRun run, int pad)
            {
                yield return run.Until(() => run.Top == "PressStartView" && run.Focused);
                // The count past the title, so the asserted list starts at the first pushed menu.
                shown = run.Views.Count;
                options = run.Services.StorageMgr.GetPlayerProfile(PlayerIndex.One).Get<IGameOptions>();

                // MainMenu: Options (with its LoadDialog) -> OptionsMenu: Pictures -> OptionsPicMenu
                run.ViewMgr.SecurePush(new PictureCollection.Client.View.Menu.MainMenu(run.Services));
                yield return run.Until(() => run.Top == "MainMenu" && run.Focused);
                yield return run.Press(pad, PadButton.DPadDown);
                yield return run.Press(pad, PadButton.A);
                // LoadDialog waits on the storage thread before OptionsMenu gets the focus.
                yield return run.UntilStored(() => run.Top == "OptionsMenu" && run.Focused);
                yield return run.Press(pad, PadButton.A);
                yield return run.Until(() => run.Top == "OptionsPicMenu" && run.Focused);

                // OptionsPicMenu: A on picture 1 (locked in the trial), A on picture 2, B back
                yield return run.Press(pad, PadButton.DPadRight);
                yield return run.Press(pad, PadButton.A);
                yield return run.Press(pad, PadButton.DPadRight);
                yield return run.Press(pad, PadButton.A);
                yield return run.Press(pad, PadButton.B);
                yield return run.Until(() => run.Top == "OptionsMenu" && run.Focused);

                // OptionsMenu: Music off, Back (its SaveDialog) -> MainMenu: B, "Exit game?" Yes: the title again
                for (int i = 0; i < 3; i++)
                    yield return run.Press(pad, PadButton.DPadDown);
                yield return run.Press(pad, PadButton.A);
                // Read at once: the toggle is in the options before the menu closes and saves.
                musicAfterToggle = options.MusicVolume;
                yield return run.Press(pad, PadButton.DPadDown);
                yield return run.Press(pad, PadButton.A);
                yield return run.UntilStored(() => run.Top == "MainMenu" && run.Focused);
                yield return run.Press(pad, PadButton.B);
                yield return run.Until(() => run.Top == "MenuAreYouSure" && run.Focused);
                yield return run.Press(pad, PadButton.A);
                yield return run.Until(() => run.Top == "PressStartView" && run.Focused);

                // OptionsEffectMenu: Back closes it
                run.ViewMgr.SecurePush(new PictureCollection.Client.OptionsEffectMenu(run.Services));
                yield return run.Until(() => run.Top == "OptionsEffectMenu" && run.Focused);
                yield return run.Press(pad, PadButton.DPadDown);
                yield return run.Press(pad, PadButton.DPadDown);
                yield return run.Press(pad, PadButton.A);
                yield return run.Until(() => run.Top == "PressStartView" && run.Focused);
            }

            // MainMenu is listed again between MenuAreYouSure and PressStartView, as it comes on
            // top while the question closes.
            Assert.Equal(new[] { "MainMenu", "LoadDialog", "OptionsMenu", "OptionsPicMenu", "OptionsMenu", "SaveDialog", "MainMenu",
                                 "MenuAreYouSure", "MainMenu", "PressStartView", "OptionsEffectMenu", "PressStartView" },
                         run.Views.GetRange(shown, run.Views.Count - shown));
            Assert.Equal(0, musicAfterToggle);
            Assert.False(options.IsPicEnabled(1));
            Assert.False(options.IsPicEnabled(2));
            Assert.True(options.IsPicEnabled(4));
        }
    }
}
