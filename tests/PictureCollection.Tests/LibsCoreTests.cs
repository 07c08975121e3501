/*
 * Exercises the window manager against a real graphics device. A shared fixture runs one frame of
 * a test game, builds the engine base services and a 1x1 white texture, and reads pixels back from
 * the back buffer. RecordingWindow counts its Init and Update calls and records the offset and
 * scissor rectangle of each Draw. It can also add children during Init, close another window or
 * throw during Update, and fill its area with a colour. Each test builds windows in a WindowMgr
 * and calls Update before Draw, so that added windows get initialised, then checks the recorded
 * values, disposal and the manager's counts. xUnit's class fixture gives every test in the class
 * the same device.
 */
using System;
using System.Collections.Generic;
using Libs.Core;
using Libs.Core.WindowManager;
using Libs.Core.WindowManager.Effects;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace PictureCollection.Tests
{
    /// <summary>
    /// A real GraphicsDevice (under Xvfb) and the engine's base services on it, as EngineLoader makes them.
    /// </summary>
    public sealed class CoreDeviceFixture : IDisposable
    {
        /// <summary>
        /// Owns the game whose device and service container every test in the class shares; Dispose
        /// releases it last.
        /// </summary>
        private readonly TestDeviceGame m_game = new TestDeviceGame();

        public CoreDeviceFixture()
        {
            // Runs a frame first so the game is set up before its GraphicsDevice is handed to the
            // base services.
            m_game.RunOneFrame();
            BaseServices = new EngineBaseServices(m_game.Services, m_game.GraphicsDevice, VirtualScreenType.WideScreen, true);
            // A 1x1 white texture: drawn stretched over a rectangle with a tint, it fills that
            // rectangle in the tint colour, as Fill and the particle tests use it.
            White = new Texture2D(Device, 1, 1);
            White.SetData(new[] { Color.White });
        }

        public GraphicsDevice Device { get { return m_game.GraphicsDevice; } }
        internal EngineBaseServices BaseServices { get; private set; }
        public Texture2D White { get; private set; }

        /// <summary>
        /// Copies the whole back buffer on every call and indexes it row by row, so pixel (x, y)
        /// sits at y * width + x; if the buffer were 320 wide, (172, 120) would be index 120 * 320
        /// + 172 = 38572.
        /// </summary>
        public Color Pixel(int x, int y)
        {
            int width = Device.PresentationParameters.BackBufferWidth;
            Color[] data = new Color[width * Device.PresentationParameters.BackBufferHeight];
            Device.GetBackBufferData(data);
            return data[y * width + x];
        }

        public void Dispose()
        {
            // The texture is released before the game that owns its device.
            White.Dispose();
            m_game.Dispose();
        }
    }

    /// <summary>
    /// A window as the game writes them: children added in Init, work in Update, drawing in Draw.
    /// </summary>
    internal class RecordingWindow : WindowBase
    {
        private readonly CoreDeviceFixture m_fixture;

        public RecordingWindow(CoreDeviceFixture fixture, Rectangle rect)
            : base(fixture.BaseServices)
        {
            m_fixture = fixture;
            Rect = rect;
        }

        /// <summary>
        /// Windows to add as children when the manager calls Init; a test fills this before the
        /// window is added.
        /// </summary>
        public List<RecordingWindow> InitChildren = new List<RecordingWindow>();
        public int InitCount;
        public int UpdateCount;
        public bool CrashOnUpdate;
        /// <summary>
        /// Window to close in the next Update; it is cleared after one use so the close is asked
        /// for only once.
        /// </summary>
        public RecordingWindow CloseOnUpdate;
        /// <summary>
        /// When set, Draw fills the window's area with this colour; null draws nothing.
        /// </summary>
        public Color? Fill;
        /// <summary>
        /// One entry per Draw call, so the count also tells how often the manager drew the window.
        /// </summary>
        public List<Point> DrawOffsets = new List<Point>();
        public List<Rectangle> DrawScissors = new List<Rectangle>();

        public override void Init(IWindowMgr winMgr)
        {
            base.Init(winMgr);
            InitCount++;
            foreach (RecordingWindow child in InitChildren)
            {
                // Children are added through the manager handed to Init, so they join the tree
                // while the parent is being initialised.
                winMgr.AddChild(this, child);
            }
        }

        public override void Update(IWindowMgr winMgr)
        {
            base.Update(winMgr);
            // The throw comes before UpdateCount is raised, so a crashing update is not counted.
            if (CrashOnUpdate)
            {
                throw new InvalidOperationException("window crash");
            }
            UpdateCount++;
            if (CloseOnUpdate != null)
            {
                winMgr.Close(CloseOnUpdate);
                CloseOnUpdate = null;
            }
        }

        public override void Draw(Point winOffset)
        {
            base.Draw(winOffset);
            DrawOffsets.Add(winOffset);
            // Records the device's scissor at draw time; this is how the tests see the clipping
            // the manager applies.
            DrawScissors.Add(m_fixture.Device.ScissorRectangle);
            if (Fill.HasValue)
            {
                SpriteBatch batch = BaseServices.SpriteBatch;
                batch.Begin();
                // Drawn at winOffset rather than at Rect's position, because the manager passes
                // the on-screen offset, or 0,0 inside an effect's render target.
                batch.Draw(m_fixture.White, new Rectangle(winOffset.X, winOffset.Y, Dimensions.X, Dimensions.Y), Fill.Value);
                batch.End();
            }
        }
    }

    public class WindowMgrTests : IClassFixture<CoreDeviceFixture>
    {
        private readonly CoreDeviceFixture m_fixture;

        public WindowMgrTests(CoreDeviceFixture fixture)
        {
            m_fixture = fixture;
        }

        private RecordingWindow Window(int x, int y, int w, int h)
        {
            return new RecordingWindow(m_fixture, new Rectangle(x, y, w, h));
        }

        [Fact]
        public void WindowTreeIsInitedUpdatedDrawnInPlaceAndClosed()
        {
            WindowMgr mgr = new WindowMgr(m_fixture.BaseServices, true);
            RecordingWindow parent = Window(10, 20, 100, 80);
            RecordingWindow child = Window(90, 70, 30, 30);
            parent.InitChildren.Add(child);

            // Adding does not init: the first Update runs the parent's Init, which adds the child,
            // and from then on both update every frame, giving one Init and two Updates each.
            mgr.SecureAdd(parent);
            mgr.Update();
            mgr.Update();

            Assert.Equal(1, parent.InitCount);
            Assert.Equal(1, child.InitCount);
            Assert.Equal(2, parent.UpdateCount);
            Assert.Equal(2, child.UpdateCount);
            Assert.Equal(2, mgr.Count);

            mgr.Draw();

            Assert.Equal(new[] { new Point(10, 20) }, parent.DrawOffsets);
            // The child's offset is relative to its parent: 10 + 90 = 100 and 20 + 70 = 90. Its
            // scissor is where the child's 100..130 x 90..120 overlaps the parent's 10..110 x
            // 20..100, which is a 10x10 area at 100,90.
            Assert.Equal(new[] { new Point(100, 90) }, child.DrawOffsets);
            // the child is clipped to its parent
            Assert.Equal(new Rectangle(100, 90, 10, 10), child.DrawScissors[0]);

            parent.CloseOnUpdate = child;
            // The close is requested during the parent's Update, and the child is expected to be
            // disposed by the time Update returns.
            mgr.Update();

            Assert.True(child.IsDisposed);
            Assert.False(parent.IsDisposed);
            Assert.Equal(1, mgr.Count);

            // a window closed with a child of its own takes the child out of the manager too
            RecordingWindow grandchild = Window(0, 0, 10, 10);
            child = Window(10, 20, 50, 50);
            child.InitChildren.Add(grandchild);
            // Queued like SecureAdd: the next Update initialises the child, which adds the
            // grandchild, so the count becomes parent, child and grandchild, 3.
            mgr.SecureAddChild(parent, child);
            mgr.Update();
            Assert.Equal(3, mgr.Count);
            parent.CloseOnUpdate = child;
            mgr.Update();
            Assert.True(grandchild.IsDisposed);
            Assert.Equal(1, mgr.Count);

            // Disposing the manager disposes the windows it still holds.
            mgr.Dispose();
            Assert.True(parent.IsDisposed);
        }

        [Fact]
        public void OpaqueWindowHidesWhatItCoversTransparentOneLetsItDraw()
        {
            WindowMgr mgr = new WindowMgr(m_fixture.BaseServices, true);
            RecordingWindow below = Window(20, 20, 50, 50);
            // Added later and spanning 0..100, this window lies on top of the other one (20..70)
            // and covers it completely, so while it is opaque the covered window is not drawn.
            RecordingWindow above = Window(0, 0, 100, 100);
            mgr.SecureAdd(below);
            mgr.SecureAdd(above);
            mgr.Update();

            mgr.Draw();
            Assert.Empty(below.DrawOffsets);
            Assert.Single(above.DrawOffsets);

            // Once the covering window is transparent, the window under it is drawn too; the
            // covering one is drawn in both passes, so it holds two offsets.
            above.IsTransparent = true;
            mgr.Draw();
            Assert.Single(below.DrawOffsets);
            Assert.Equal(2, above.DrawOffsets.Count);
        }

        [Fact]
        public void CrashIsKeptInsideItsFirewallWithoutOneItTakesDownEveryWindow()
        {
            WindowMgr mgr = new WindowMgr(m_fixture.BaseServices, true);
            RecordingWindow walled = Window(0, 0, 100, 100);
            RecordingWindow crasher = Window(0, 0, 10, 10);
            RecordingWindow neighbour = Window(100, 0, 100, 100);
            walled.InitChildren.Add(crasher);
            // The true flag is what the test treats as a firewall: a crash inside a tree added
            // this way disposes that tree only.
            mgr.SecureAdd(walled, true);
            mgr.SecureAdd(neighbour, true);
            mgr.Update();

            crasher.CrashOnUpdate = true;
            // The child's throw disposes it and its walled parent and leaves the neighbour, so the
            // count is 1. The neighbour's UpdateCount reaches 3 over the three Updates, so it was
            // still updated in the frame of the crash.
            mgr.Update();

            Assert.True(crasher.IsDisposed);
            Assert.True(walled.IsDisposed);
            Assert.False(neighbour.IsDisposed);
            Assert.Equal(1, mgr.Count);
            mgr.Update();
            Assert.Equal(3, neighbour.UpdateCount);

            mgr = new WindowMgr(m_fixture.BaseServices, true);
            RecordingWindow open = Window(0, 0, 100, 100);
            crasher = Window(0, 0, 10, 10);
            neighbour = Window(100, 0, 100, 100);
            open.InitChildren.Add(crasher);
            // Without the flag, the same crash disposes every window and leaves the manager empty.
            mgr.SecureAdd(open);
            mgr.SecureAdd(neighbour);
            mgr.Update();

            crasher.CrashOnUpdate = true;
            mgr.Update();

            Assert.True(open.IsDisposed);
            Assert.True(neighbour.IsDisposed);
            Assert.True(mgr.IsEmpty);
        }

        [Fact]
        public void RotateEffectDrawsTheWindowTurnedUntilItIsRemoved()
        {
            GraphicsDevice device = m_fixture.Device;
            WindowMgr mgr = new WindowMgr(m_fixture.BaseServices, true);
            RecordingWindow win = Window(40, 40, 64, 64);
            win.Fill = Color.Red;
            mgr.SecureAdd(win);

            WindowEffectRotate rotate = new WindowEffectRotate(m_fixture.BaseServices);
            // PiOver4 is 45 degrees.
            rotate.Angle = MathHelper.PiOver4;
            mgr.SecureSetEffect(win, rotate);
            mgr.Update();

            device.Clear(Color.Black);
            mgr.Draw();

            // turned by 45 degrees: the centre stays, the corner is cut off, the diamond reaches above the top edge
            Assert.Equal(Color.Red, m_fixture.Pixel(72, 72));
            // For the 64x64 square centred at 72,72 and turned 45 degrees, a point is inside when
            // |dx| + |dy| is at most 32 * sqrt(2), about 45.3. (42,42) gives 30 + 30 = 60 and is
            // outside; (72,34) gives 38 and is inside, although it lies above the unturned top
            // edge at 40.
            Assert.Equal(Color.Black, m_fixture.Pixel(42, 42));
            Assert.Equal(Color.Red, m_fixture.Pixel(72, 34));
            // drawn through its render target, at 0,0 there
            Assert.Equal(new Point(0, 0), win.DrawOffsets[0]);

            // A null effect removes the rotation; after the next Update the window draws directly
            // at 40,40 again, so the corner is red and the point above the edge is black.
            mgr.SecureSetEffect(win, null);
            mgr.Update();
            device.Clear(Color.Black);
            mgr.Draw();

            Assert.Equal(Color.Red, m_fixture.Pixel(42, 42));
            Assert.Equal(Color.Black, m_fixture.Pixel(72, 34));
            Assert.Equal(new Point(40, 40), win.DrawOffsets[1]);
        }
    }
}
