using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using Libs.Core;
using Libs.Services.Framework;
using Libs.Services.Storage;
using Libs.Services.Storage.Async;
using Libs.UI.Stack;
using Libs.Util;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using PictureCollection.Client.Profile.DB;
using PictureCollection.EngineBridge;
using Xunit;
using PadButton = PictureCollection.Tests.SdlInputGame.PadButton;

namespace PictureCollection.Tests
{
    /// <summary>
    /// The program as Game1 runs it, on SdlInputGame's device and virtual pads: EngineLoader with the game's
    /// factory and content, one EngineLoader Update and Draw a frame (60 a second of game time), until its
    /// Update says the game is over (where Game1 exits). Notes each view that comes on top of the game's
    /// view stack.
    /// </summary>
    internal sealed class GameRun : IExternalEngine, IDisposable
    {
        private const long FrameTicks = TimeSpan.TicksPerSecond / 60;

        private readonly SdlInputGame m_game;
        private readonly EngineLoader m_loader;
        private readonly ViewMgr m_viewMgr;
        private readonly StorageMgr m_storageMgr;
        private bool m_bFixedTimeStep;
        private int m_frames;

        public readonly List<string> Views = new List<string>();
        public bool IsRunning = true;

        public GameRun(SdlInputGame game, string saveDir)
        {
            Environment.SetEnvironmentVariable("PICTURECOLLECTION_SAVE_DIR", saveDir);
            m_game = game;
            m_loader = new EngineLoader(this, (GraphicsDeviceManager)game.Services.GetService(typeof(IGraphicsDeviceManager)), new EngineGameFactory());
            game.Content.RootDirectory = "Content";
            m_loader.LoadContent(game.Services, game.GraphicsDevice, game.Content);
        }

        /// <summary>Views pushed on a ViewMgr of the test's: a frame is the storage's Update, then the ViewMgr's Update and Draw.</summary>
        public GameRun(SdlInputGame game, ViewMgr viewMgr, StorageMgr storageMgr)
        {
            m_game = game;
            m_viewMgr = viewMgr;
            m_storageMgr = storageMgr;
        }

        public static string NewSaveDir()
        {
            return Path.Combine(Path.GetTempPath(), "pc-game-" + Guid.NewGuid().ToString("N"));
        }

        /// <summary>Runs the script on the program over a new save folder with one pad plugged in, and disposes of it after.</summary>
        public static GameRun Play(Func<SdlInputGame, GameRun, int, IEnumerable> script)
        {
            GameRun run = null;
            try
            {
                SdlInputGame.Run(Script);
            }
            finally
            {
                run?.Dispose();
            }
            return run;

            IEnumerable Script(SdlInputGame game)
            {
                run = new GameRun(game, NewSaveDir());
                int pad = game.Plug();
                yield return script(game, run, pad);
            }
        }

        private static object Field(object obj, string name)
        {
            return obj.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(obj);
        }

        public GameBaseServices Services
        {
            get { return (GameBaseServices)((EngineGame)Field(m_loader, "m_game")).BaseServices; }
        }

        private object ViewStack
        {
            get { return m_viewMgr ?? Field(Field(m_loader, "m_game"), "m_viewMgr"); }
        }

        /// <summary>The view on top of the game's view stack (the one the buttons reach), null when it is empty.</summary>
        public IView ActiveView
        {
            get
            {
                object viewMgr = ViewStack;
                int hView = (int)Field(viewMgr, "m_hActiveView");
                if (hView == int.MaxValue)
                    return null;
                object views = Field(viewMgr, "m_views");
                object rec = views.GetType().GetMethod("Get").Invoke(views, new object[] { hView });
                return (IView)rec.GetType().GetField("View").GetValue(rec);
            }
        }

        /// <summary>The view on top has faded in and has the focus: the buttons reach it.</summary>
        public bool Focused
        {
            get { return Field(ViewStack, "m_state").ToString() == "Normal"; }
        }

        public string Top
        {
            get { return Views.Count > 0 ? Views[Views.Count - 1] : null; }
        }

        private void Frame()
        {
            if (!IsRunning)
                return;
            m_frames++;
            GameTime time = new GameTime(TimeSpan.FromTicks(m_frames * FrameTicks), TimeSpan.FromTicks(FrameTicks));
            if (m_viewMgr != null)
            {
                m_storageMgr.Update();
                m_viewMgr.Update();
                m_viewMgr.Draw();
            }
            else
            {
                IsRunning = m_loader.Update(time);
                if (IsRunning)
                    m_loader.Draw(time);
            }
            IView view = ActiveView;
            string name = (view == null) ? null : view.GetType().Name;
            if (name != Top)
                Views.Add(name);
        }

        public IEnumerable Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                Frame();
                yield return null;
            }
        }

        /// <summary>Frames until the condition holds (SdlInputGame ends a script that runs too long).</summary>
        public IEnumerable Until(Func<bool> condition)
        {
            while (!condition())
            {
                Frame();
                yield return null;
            }
        }

        /// <summary>
        /// Frames until the condition holds, each given some time: for what waits on the storage's background thread.
        /// </summary>
        public IEnumerable UntilStored(Func<bool> condition)
        {
            while (!condition())
            {
                Frame();
                Thread.Sleep(20);
                yield return null;
            }
        }

        public IEnumerable Press(int pad, PadButton button)
        {
            m_game.Press(pad, button, true);
            foreach (object step in Frames(2))
                yield return step;
            m_game.Press(pad, button, false);
            foreach (object step in Frames(2))
                yield return step;
        }

        /// <summary>From the title, Start: frames until the slideshow is idle on its first picture.</summary>
        public IEnumerable StartSlideshow(int pad)
        {
            foreach (object step in Until(() => Top == "PressStartView" && Focused))
                yield return step;
            foreach (object step in Press(pad, PadButton.Start))
                yield return step;
            foreach (object step in Until(() => Top == "ImageShow"))
                yield return step;
            foreach (object step in Frames(60))
                yield return step;
        }

        /// <summary>From the title to the slideshow, then A: the level menu on 15, right the given times, down confirms the puzzle.</summary>
        public IEnumerable StartPuzzle(int pad, int rights)
        {
            yield return StartSlideshow(pad);
            yield return Press(pad, PadButton.A);
            for (int i = 0; i < rights; i++)
                yield return Press(pad, PadButton.DPadRight);
            yield return Press(pad, PadButton.DPadDown);
        }

        public void Dispose()
        {
            if (m_loader != null)
                m_loader.Dispose();
            else
                m_storageMgr.Dispose();
            AsyncIO.StorageDevice = null;
            InputConfig.SYS_SetControllingPlayer(PlayerIndex.One);
            InputConfig.SYS_ClearControllingPlayer();
        }

        #region IExternalEngine (Game1 hands on its Game's; the fixed time step is kept here, so frames don't wait)
        public TimeSpan InactiveSleepTime { get { return m_game.InactiveSleepTime; } set { m_game.InactiveSleepTime = value; } }
        public bool IsActive { get { return m_game.IsActive; } }
        public bool IsFixedTimeStep { get { return m_bFixedTimeStep; } set { m_bFixedTimeStep = value; } }
        public bool IsMouseVisible { get { return m_game.IsMouseVisible; } set { m_game.IsMouseVisible = value; } }
        GameServiceContainer IExternalEngine.Services { get { return m_game.Services; } }
        public TimeSpan TargetElapsedTime { get { return m_game.TargetElapsedTime; } set { m_game.TargetElapsedTime = value; } }
        public void ResetElapsedTime() { m_game.ResetElapsedTime(); }
        public void SuppressDraw() { m_game.SuppressDraw(); }
        #endregion
    }

    public class GameFlowTests
    {
        // J10: Back in the slideshow, Yes: MainMenuEmpty closes, the menu background saves all (nothing in the
        // trial), shows the trial promo (A closes it), the stack empties and the game is over.
        [Fact]
        public void ExitGoesThroughSaveAllAndTheTrialPromoToTheEndOfTheGame()
        {
            GameRun run = GameRun.Play(Script);

            IEnumerable Script(SdlInputGame game, GameRun run, int pad)
            {
                yield return run.StartSlideshow(pad);
                yield return run.Press(pad, PadButton.Back);
                yield return run.Frames(40);
                yield return run.Press(pad, PadButton.A);
                yield return run.Until(() => run.Top == "MenuTrialPromo" && run.Focused);
                Assert.True(run.IsRunning);
                yield return run.Press(pad, PadButton.A);
                yield return run.Until(() => !run.IsRunning);
            }

            int shown = run.Views.IndexOf("ImageShow");
            Assert.Equal(new[] { "ImageShow", "MainMenuEmpty", "MenuBackgroundImage", "SaveAllDialog", "MenuBackgroundImage", "MenuTrialPromo", null },
                         run.Views.GetRange(shown, run.Views.Count - shown));
        }

        // J11: the game's picture options lock the odd pictures in the trial and unlock them when it is bought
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
                Guide.SYS_SetTrialMode(true);
            }
        }

        // J11: B on the trial banner: Buy Now signs nobody in, so the profile may not buy; A closes that message
        [Fact]
        public void BuyNowInTheSlideshowEndsOnNotAllowedToPurchase()
        {
            GameRun run = GameRun.Play(Script);

            IEnumerable Script(SdlInputGame game, GameRun run, int pad)
            {
                yield return run.StartSlideshow(pad);
                yield return run.Press(pad, PadButton.B);
                yield return run.Until(() => run.Top == "DlgProfileNotAllowedToPurchase" && run.Focused);
                yield return run.Press(pad, PadButton.A);
                yield return run.Until(() => run.Top == "ImageShow");
            }

            int shown = run.Views.IndexOf("ImageShow");
            Assert.Equal(new[] { "ImageShow", "DlgBuyGame", "DlgProfileSignIn", "DlgProfileNotAllowedToPurchase", "DlgBuyGame", "ImageShow" },
                         run.Views.GetRange(shown, run.Views.Count - shown));
        }

        // J12: the pad that pressed Start pulled out: the reconnect dialog stays until it is plugged again
        [Fact]
        public void UnpluggedControllerStopsTheGameUntilItIsPluggedAgain()
        {
            string topWhileUnplugged = null;
            GameRun run = GameRun.Play(Script);

            IEnumerable Script(SdlInputGame game, GameRun run, int pad)
            {
                yield return run.StartSlideshow(pad);
                game.Unplug(pad);
                yield return run.Until(() => run.Top == "DlgReconnectController" && run.Focused);
                yield return run.Frames(60);
                topWhileUnplugged = run.Top;
                game.Plug();
                yield return run.Until(() => run.Top == "ImageShow");
            }

            Assert.Equal("DlgReconnectController", topWhileUnplugged);
        }

        // J13: the options are saved when the picture chooser closes (full version only), and a fresh start
        // over the same save folder loads them
        [Fact]
        public void OptionsSavedAtTheChoosersCloseAreLoadedAtTheNextStart()
        {
            string saveDir = GameRun.NewSaveDir();
            string savFile = Path.Combine(saveDir, "15Puzzle", "default.sav");
            GameRun run = null;
            bool bSavedBeforeClose = true;
            int loadedMusicVolume = -1;
            Guide.SYS_SetTrialMode(false);
            try
            {
                SdlInputGame.Run(Script);
            }
            finally
            {
                run?.Dispose();
                Guide.SYS_SetTrialMode(true);
                if (Directory.Exists(saveDir))
                    Directory.Delete(saveDir, true);
            }

            IEnumerable Script(SdlInputGame game)
            {
                run = new GameRun(game, saveDir);
                int pad = game.Plug();
                yield return run.StartSlideshow(pad);
                yield return run.Press(pad, PadButton.Start);      // music off
                yield return run.Press(pad, PadButton.Y);          // the picture chooser
                yield return run.Frames(90);
                bSavedBeforeClose = File.Exists(savFile);
                yield return run.Press(pad, PadButton.Back);
                yield return run.UntilStored(() => File.Exists(savFile));

                // the next start: its storage device, its profiles loaded from the folder
                StorageMgr fresh = new StorageMgr("15Puzzle", new ProfileTableRegistry());
                fresh.TEMP_SetDevice(Guide.EndShowStorageDeviceSelector(Guide.BeginShowStorageDeviceSelector(null, null)));
                while (fresh.IsPending(StorageState.None))
                {
                    fresh.Update();
                    Thread.Sleep(20);
                    yield return null;
                }
                fresh.Update();
                loadedMusicVolume = fresh.GetPlayerProfile(PlayerIndex.One).Get<IGameOptions>().MusicVolume;
                fresh.Dispose();
            }

            Assert.False(bSavedBeforeClose);
            Assert.Equal(0, loadedMusicVolume);
        }

        // J14: Start in the slideshow turns the music off and on (for the AudioMgr, which has no XACT banks to
        // play) in the options of the player who pressed Start on the title; the other pad's Start does nothing
        [Fact]
        public void MusicToggleChangesTheControllingPlayersOptions()
        {
            List<int> volumes = new List<int>();
            GameRun run = GameRun.Play(Script);

            IEnumerable Script(SdlInputGame game, GameRun run, int first)
            {
                int second = game.Plug();
                yield return run.StartSlideshow(second);
                IStorageMgr storageMgr = run.Services.StorageMgr;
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

            Assert.Equal(new[] { 200, 0, 0, 200, 200 }, volumes);
        }

        // J15: the list menus nothing opens in this version, each pushed on a ViewMgr and driven with the pad
        [Fact]
        public void ListMenusReactToTheirButtons()
        {
            GameRun run = null;
            IGameOptions options = null;
            int musicAfterToggle = -1;
            BackgroundServiceRegistry registry = new BackgroundServiceRegistry();
            registry.Add(new GenericBackgroundServiceFactory<AsyncIOBackgroundService>(ServiceId.AsyncIO));
            BackgroundServiceThread.ThreadInit(registry, 3);
            try
            {
                SdlInputGame.Run(Script);
            }
            finally
            {
                run?.Dispose();
                BackgroundServiceThread.ThreadShutdown();
            }

            IEnumerable Script(SdlInputGame game)
            {
                // the game's storage with its device (EngineLoader, WinStorage), its services as EngineGameFactory makes them
                Environment.SetEnvironmentVariable("PICTURECOLLECTION_SAVE_DIR", GameRun.NewSaveDir());
                StorageMgr storageMgr = new StorageMgr("15Puzzle", new ProfileTableRegistry());
                storageMgr.TEMP_SetDevice(Guide.EndShowStorageDeviceSelector(Guide.BeginShowStorageDeviceSelector(null, null)));
                GameBaseServices services = GameServicesFixture.NewServices(game, storageMgr);
                options = storageMgr.GetPlayerProfile(PlayerIndex.One).Get<IGameOptions>();
                ViewMgr viewMgr = new ViewMgr(services);
                run = new GameRun(game, viewMgr, storageMgr);
                int pad = game.Plug();

                // MainMenu: Options (with its LoadDialog) -> OptionsMenu: Pictures -> OptionsPicMenu
                viewMgr.SecurePush(new PictureCollection.Client.View.Menu.MainMenu(services));
                yield return run.Until(() => run.Top == "MainMenu" && run.Focused);
                yield return run.Press(pad, PadButton.DPadDown);
                yield return run.Press(pad, PadButton.A);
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

                // OptionsMenu: Music off, Back (its SaveDialog) -> MainMenu: B, "Exit game?" Yes: the stack empties
                for (int i = 0; i < 3; i++)
                    yield return run.Press(pad, PadButton.DPadDown);
                yield return run.Press(pad, PadButton.A);
                musicAfterToggle = options.MusicVolume;
                yield return run.Press(pad, PadButton.DPadDown);
                yield return run.Press(pad, PadButton.A);
                yield return run.UntilStored(() => run.Top == "MainMenu" && run.Focused);
                yield return run.Press(pad, PadButton.B);
                yield return run.Until(() => run.Top == "MenuAreYouSure" && run.Focused);
                yield return run.Press(pad, PadButton.A);
                yield return run.Until(() => viewMgr.Count == 0);

                // OptionsEffectMenu: Back closes it
                viewMgr.SecurePush(new PictureCollection.Client.OptionsEffectMenu(services));
                yield return run.Until(() => run.Top == "OptionsEffectMenu" && run.Focused);
                yield return run.Press(pad, PadButton.DPadDown);
                yield return run.Press(pad, PadButton.DPadDown);
                yield return run.Press(pad, PadButton.A);
                yield return run.Until(() => viewMgr.Count == 0);
            }

            Assert.Equal(new[] { "MainMenu", "LoadDialog", "OptionsMenu", "OptionsPicMenu", "OptionsMenu", "SaveDialog", "MainMenu",
                                 "MenuAreYouSure", "MainMenu", null, "OptionsEffectMenu", null }, run.Views);
            Assert.Equal(0, musicAfterToggle);
            Assert.False(options.IsPicEnabled(1));
            Assert.False(options.IsPicEnabled(2));
            Assert.True(options.IsPicEnabled(4));
        }
    }
}
