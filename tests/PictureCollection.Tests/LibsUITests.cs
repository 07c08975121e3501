/*
 * Drives the view stack and the save-all dialog frame by frame, through a shared
 * GameServicesFixture. ProbeView records the focus, close and dispose events the ViewMgr gives it
 * and counts its updates and draws; tests make it push or close from its own Update.
 * ViewStackTests run ViewMgr.Update until an observed condition holds, then check event order,
 * stack size and which views get updated and drawn. SaveAllDialogTests interleave StorageMgr and
 * ViewMgr frames, with background services running for the save. They check that the dirtied
 * profile is written and read back by a fresh StorageMgr, or left dirty when trial mode stays on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Libs.Core;
using Libs.Services.Framework;
using Libs.Services.Highscore;
using Libs.Services.Storage;
using Libs.Services.Storage.Async;
using Libs.Services.Storage.Profile.DB;
using Libs.UI.Stack;
using Libs.UI.Stack.Dialogs;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;
using PictureCollection.EngineBridge;
using Xunit;

namespace PictureCollection.Tests
{
    /// <summary>
    /// A view that notes what the ViewMgr does to it, and pushes or closes when told to (from its own Update, as views do)
    /// </summary>
    internal class ProbeView : ViewBaseEx
    {
        /// <summary>
        /// Set once at construction, so each test picks how the ViewMgr treats the view, for
        /// example whether views below it show through.
        /// </summary>
        private readonly ViewRenderMode m_renderMode;

        /// <summary>
        /// The order of focus, unfocus, close and dispose entries, which tests compare as whole
        /// arrays, so any extra entry breaks their expectations.
        /// </summary>
        public readonly List<string> Events = new List<string>();
        public int Updates;
        public int Draws;
        public IView PushOnUpdate;
        public bool CloseOnUpdate;

        public ProbeView(ViewBaseServices baseServices, ViewRenderMode renderMode) : base(baseServices)
        {
            m_renderMode = renderMode;
        }

        public override ViewRenderMode RenderMode
        {
            get { return m_renderMode; }
        }

        public override void OnEvent(ViewEvent viewEvent, bool b)
        {
            // Only focus changes are recorded, and the flag picks "focus" or "unfocus"; the base
            // handler still runs for every event.
            if (viewEvent == ViewEvent.Focus)
                Events.Add(b ? "focus" : "unfocus");
            base.OnEvent(viewEvent, b);
        }

        protected override void DoOnClose(IViewMgr viewMgr)
        {
            Events.Add("close");
        }

        public override void Update(IViewMgr viewMgr)
        {
            Updates++;
            if (PushOnUpdate != null)
            {
                viewMgr.Push(PushOnUpdate);
                // Cleared after the push so the view is pushed once; later updates, such as during
                // this view's fade-out, do not push it again.
                PushOnUpdate = null;
            }
            if (CloseOnUpdate)
            {
                // Cleared before Close so that updates during the fade-out do not close the view a
                // second time.
                CloseOnUpdate = false;
                viewMgr.Close(this);
            }
            base.Update(viewMgr);
        }

        public override void Draw()
        {
            Draws++;
        }

        public override void Dispose()
        {
            Events.Add("dispose");
            base.Dispose();
        }
    }

    public class ViewStackTests : IClassFixture<GameServicesFixture>
    {
        private readonly GameServicesFixture m_fixture;

        public ViewStackTests(GameServicesFixture fixture)
        {
            m_fixture = fixture;
        }

        // frames (ViewMgr.Update) until the condition holds
        private static int RunUntil(ViewMgr viewMgr, Func<bool> condition, int maxFrames)
        {
            // Counting from 1 makes the returned value the number of Update calls made; focus
            // arriving on frame steps + 1 returns steps + 1.
            for (int frame = 1; frame <= maxFrames; frame++)
            {
                viewMgr.Update();
                if (condition())
                    return frame;
            }
            // Fails the test instead of looping on, so a stack that never settles shows up as an
            // error.
            throw new Exception("condition not met in " + maxFrames + " frames");
        }

        [Fact]
        public void PushedViewFadesInAndTakesFocusClosedViewFadesOutAndTheViewBelowGetsItBack()
        {
            ViewBaseServices services = m_fixture.Services;
            // The frame count of one fade; every frame limit and timing check below is a multiple
            // of it.
            int steps = services.Config.MenuTransitionSteps;
            ViewMgr viewMgr = new ViewMgr(services);

            ProbeView bottom = new ProbeView(services, ViewRenderMode.Solid);
            viewMgr.SecurePush(bottom);
            int frames = RunUntil(viewMgr, () => bottom.Events.Count > 0, 4 * steps);
            // Focus needs more than one fade's worth of frames because it comes only after the
            // fade-in completes.
            Assert.True(frames > steps, "focus only after the fade-in");
            Assert.Equal(new[] { "focus" }, bottom.Events);
            Assert.Equal(1.0f, bottom.ViewAlpha);

            // a transparent view pushed from the top view's update: the top view fades out, the new one fades in
            ProbeView top = new ProbeView(services, ViewRenderMode.Transparent);
            bottom.PushOnUpdate = top;
            frames = RunUntil(viewMgr, () => top.Events.Count > 0, 8 * steps);
            // Two fades pass before the new view has focus: the bottom view's fade-out, then the
            // top view's fade-in, hence more than 2 * steps.
            Assert.True(frames > 2 * steps, "fade-out and fade-in");
            Assert.Equal(new[] { "focus", "unfocus" }, bottom.Events);
            Assert.Equal(new[] { "focus" }, top.Events);
            Assert.Equal(2, viewMgr.Count);

            // the view below shows through the transparent one: both are drawn
            bottom.Draws = top.Draws = 0;
            viewMgr.Draw();
            Assert.Equal(1, bottom.Draws);
            Assert.Equal(1, top.Draws);

            // the top view closes itself: it is told, fades out and is disposed; the view below has the focus again
            top.CloseOnUpdate = true;
            // The third entry of the bottom view is the focus it regains once the closed view is
            // gone.
            RunUntil(viewMgr, () => bottom.Events.Count == 3, 8 * steps);
            Assert.Equal(new[] { "focus", "close", "unfocus", "dispose" }, top.Events);
            Assert.Equal(new[] { "focus", "unfocus", "focus" }, bottom.Events);
            Assert.Equal(1, viewMgr.Count);

            // the last view closed leaves the stack empty (EngineGame then ends the game)
            bottom.CloseOnUpdate = true;
            RunUntil(viewMgr, () => viewMgr.Count == 0, 8 * steps);
            Assert.Equal(new[] { "focus", "unfocus", "focus", "close", "unfocus", "dispose" }, bottom.Events);
        }

        // The title screen: MenuBackgroundImage (solid), MainMenuEmpty (TransparentSingleton) and PressStartView
        // (transparent) pushed by MainMenuEmpty: the background shows under Press Start, the covered menu is suspended.
        [Fact]
        public void TransparentViewShowsTheSolidViewUnderTheSuspendedSingletonBetween()
        {
            ViewBaseServices services = m_fixture.Services;
            ViewMgr viewMgr = new ViewMgr(services);

            ProbeView background = new ProbeView(services, ViewRenderMode.Solid);
            ProbeView menu = new ProbeView(services, ViewRenderMode.TransparentSingleton);
            ProbeView pressStart = new ProbeView(services, ViewRenderMode.Transparent);
            menu.PushOnUpdate = pressStart;
            viewMgr.SecurePush(background);
            viewMgr.SecurePush(menu);
            RunUntil(viewMgr, () => pressStart.Events.Count > 0, 8 * services.Config.MenuTransitionSteps);

            // Zeroed so that one Update and one Draw give exact counts; the middle 0 shows the
            // covered singleton is neither updated nor drawn.
            background.Updates = menu.Updates = pressStart.Updates = 0;
            background.Draws = menu.Draws = pressStart.Draws = 0;
            viewMgr.Update();
            viewMgr.Draw();
            Assert.Equal(new[] { 1, 0, 1 }, new[] { background.Updates, menu.Updates, pressStart.Updates });
            Assert.Equal(new[] { 1, 0, 1 }, new[] { background.Draws, menu.Draws, pressStart.Draws });
        }
    }

    public class SaveAllDialogTests : IClassFixture<GameServicesFixture>
    {
        private readonly GameServicesFixture m_fixture;

        public SaveAllDialogTests(GameServicesFixture fixture)
        {
            m_fixture = fixture;
        }

        // ViewMgr and storage frames, as EngineLoader and EngineGame run them
        private static void Frames(ViewMgr viewMgr, StorageMgr storageMgr, int count)
        {
            for (int i = 0; i < count; i++)
            {
                // Storage runs before the views in each frame; the short sleep lets the background
                // save thread make progress between frames.
                storageMgr.Update();
                viewMgr.Update();
                Thread.Sleep(5);
            }
        }

        private static IBaseOptions MakeProfileDirty(StorageMgr storageMgr)
        {
            IBaseOptions options = storageMgr.GetPlayerProfile(PlayerIndex.One).Get<IBaseOptions>();
            // Bumping the volume marks the shared profile dirty; the trial test undoes its bump so
            // the fixture's value returns to what it was.
            options.MusicVolume = options.MusicVolume + 1;
            Assert.True(storageMgr.IsAnythingDirty());
            return options;
        }

        [Fact]
        public void SaveAllDialogWaitsForThePendingSaveAndClosesWhenItCompletes()
        {
            StorageMgr storageMgr = m_fixture.StorageMgr;
            BackgroundServiceRegistry registry = new BackgroundServiceRegistry();
            registry.Add(new GenericBackgroundServiceFactory<AsyncIOBackgroundService>(ServiceId.AsyncIO));
            registry.Add(new GenericBackgroundServiceFactory<HighscoreBackgroundService>(ServiceId.Highscore, null));
            // The background services the save runs on are started here and shut down in the
            // finally block, so later tests do not inherit running threads.
            BackgroundServiceThread.ThreadInit(registry, 3);
            // Trial mode is turned off so the dialog saves; the finally block turns it back on for
            // other tests.
            Guide.SYS_SetTrialMode(false);
            try
            {
                // the device WinStorage hands on; its profiles load first
                StorageDevice device = Guide.EndShowStorageDeviceSelector(Guide.BeginShowStorageDeviceSelector(null, null));
                storageMgr.TEMP_SetDevice(device);
                // Pumping loads the device's profiles first, so the edit below lands on loaded
                // data.
                ServicesRig.Pump(storageMgr);
                IBaseOptions options = MakeProfileDirty(storageMgr);

                ViewMgr viewMgr = new ViewMgr(m_fixture.Services);
                ProbeView menuBackground = new ProbeView(m_fixture.Services, ViewRenderMode.Solid);
                menuBackground.PushOnUpdate = new SaveAllDialog(m_fixture.Services);
                viewMgr.SecurePush(menuBackground);

                // the dialog begins the save once it has the focus, and stays open while the save is pending
                for (int i = 0; i < 200 && storageMgr.IsAnythingDirty(); i++)
                {
                    viewMgr.Update();
                    Thread.Sleep(5);
                }
                Assert.False(storageMgr.IsAnythingDirty());
                for (int i = 0; i < 10; i++)
                    viewMgr.Update();
                // Ten more frames with the save still pending leave both the background and the
                // dialog on the stack.
                Assert.Equal(2, viewMgr.Count);

                // storage frames run the save to its end: the dialog closes, the menu background has the focus
                for (int i = 0; i < 400 && viewMgr.Count == 2; i++)
                    Frames(viewMgr, storageMgr, 1);
                Assert.Equal(1, viewMgr.Count);
                // Frames enough for the menu background's fade-in, after which it has its focus
                // back.
                Frames(viewMgr, storageMgr, 4 * m_fixture.Services.Config.MenuTransitionSteps);
                Assert.Equal(new[] { "focus" }, menuBackground.Events);
                Assert.False(storageMgr.IsPending(StorageState.None));
                Assert.True(File.Exists(Path.Combine(m_fixture.SaveDir, "15Puzzle", "default.sav")));

                // all four pads share default.sav while nobody is signed in: pad One's change is what the next start reads
                StorageMgr fresh = new StorageMgr("15Puzzle", new ProfileTableRegistry());
                fresh.TEMP_SetDevice(device);
                ServicesRig.Pump(fresh);
                Assert.Equal(options.MusicVolume, fresh.GetPlayerProfile(PlayerIndex.One).Get<IBaseOptions>().MusicVolume);
                fresh.Dispose();
            }
            finally
            {
                Guide.SYS_SetTrialMode(true);
                BackgroundServiceThread.ThreadShutdown();
            }
        }

        [Fact]
        public void SaveAllDialogInTheTrialClosesWithoutSaving()
        {
            StorageMgr storageMgr = m_fixture.StorageMgr;
            IBaseOptions options = MakeProfileDirty(storageMgr);

            ViewMgr viewMgr = new ViewMgr(m_fixture.Services);
            viewMgr.SecurePush(new SaveAllDialog(m_fixture.Services));
            // Eight fades' worth of frames gives the dialog time to open and close with trial mode
            // left on.
            Frames(viewMgr, storageMgr, 8 * m_fixture.Services.Config.MenuTransitionSteps);

            // The dialog closed itself and nothing lies below it, so the stack is empty.
            Assert.Equal(0, viewMgr.Count);
            // Still dirty, because nothing was saved.
            Assert.True(storageMgr.IsAnythingDirty());
            // Restores the volume in the shared fixture profile, which other tests in the class
            // also use.
            options.MusicVolume = options.MusicVolume - 1;
        }
    }
}
