/*
 * Unit tests for the BeltaRo utilities and the active-object arbiter. Transitions and splines are
 * stepped frame by frame to their end points. Stacked commands run under the arbiter, including
 * priority takeover and a crashing child. List box and grid selection moves are checked on a real
 * device through a shared fixture. The Mersenne twister is checked for its ranges and its fixed
 * default sequence, and a fixed serialized array for values written and read back.
 */
using System;
using System.Collections.Generic;
using BeltaRo.Container;
using BeltaRo.Math2;
using BeltaRo.Transition;
using BeltaRo.UI;
using BeltaRo.UI.Widgets;
using Libs.Util.Threading.ActiveObjects;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace PictureCollection.Tests
{
    public class TransitionTests
    {
        // the default (Smooth) track, as most of the game's transitions run: each step on towards the target, landing on it
        [Fact]
        public void TransitionsReachTheirTarget()
        {
            // Built with 10 steps. As the test expects, the value is still short of the target
            // after 10 updates and only lands on it, completed, at the 11th.
            TransitionValue value = new TransitionValue(10);
            TransitionVector2 vector = new TransitionVector2(10);
            value.Value = 5.0f;
            vector.Value = new Vector2(-3.0f, 7.0f);

            float last = 0.0f;
            for (int i = 0; i < 10; i++)
            {
                Assert.False(value.IsCompleted);
                value.Update();
                vector.Update();
                // The lower bound is the previous value, so each step must move towards 5 without
                // going past it.
                Assert.InRange(value.Value, last, 5.0f);
                last = value.Value;
            }
            // on its way, not there before its last step
            Assert.True(last > 0.0f && last < 5.0f);
            value.Update();
            vector.Update();

            Assert.True(value.IsCompleted && vector.IsCompleted);
            Assert.Equal(5.0f, value.Value);
            Assert.Equal(new Vector2(-3.0f, 7.0f), vector.Value);
        }
    }

    public class ActiveObjectArbiterTests
    {
        /// <summary>
        /// A command that first runs a child command to its end, then closes after its own updates
        /// with the child's result, else its own.
        /// </summary>
        private sealed class Command : ActiveObject
        {
            /// <summary>
            /// The number of counted updates after which the command closes.
            /// </summary>
            private readonly int m_updates;
            private readonly Command m_child;
            private readonly string m_result;
            /// <summary>
            /// Set once the child has been pushed, so the child is pushed only on the first update.
            /// </summary>
            private bool m_bChildPushed;
            private object m_childResult;

            public Command(int updates, Command child, string result)
            {
                m_updates = updates;
                m_child = child;
                m_result = result;
            }

            public int Updates { get; private set; }
            public AOCompletionStatus ChildStatus { get; private set; }

            public override void Update(object control)
            {
                IActiveObjectStack stack = (IActiveObjectStack)control;
                if (m_child != null && !m_bChildPushed)
                {
                    m_bChildPushed = true;
                    // The callback keeps the child's completion status and result, so the parent
                    // can close with that result later.
                    stack.SecurePush(m_child, result => { ChildStatus = result.Status; m_childResult = result.Result; });
                    // The update that pushes the child is not counted. The parent resumes counting
                    // once the child has closed.
                    return;
                }

                Updates++;
                if (m_result == null)
                {
                    // A command built with no result throws on its first counted update, which is
                    // how the crash test makes a failing command.
                    throw new InvalidOperationException();
                }
                if (Updates == m_updates)
                {
                    // Counting starts at 1, so the close happens on the m_updates-th counted
                    // update. The child's result takes precedence over the command's own, and the
                    // own result is used only when the child gave none.
                    stack.Close(this, true, m_childResult ?? m_result);
                }
            }
        }

        [Fact]
        public void ArbiterRunsAStackOfCommandsToCompletion()
        {
            ActiveObjectArbiter arbiter = new ActiveObjectArbiter(true);
            Command child = new Command(3, null, "child");
            Command parent = new Command(1, child, "parent");
            List<AOResult> results = new List<AOResult>();

            // Trace: the parent's first update pushes the child, the child closes with "child"
            // after 3 updates, then the parent counts 1 and closes with "child". The 10-frame cap
            // is enough for these steps.
            Assert.True(arbiter.RequestRun(parent, AOPriority.Normal, results.Add));
            for (int frame = 0; frame < 10 && !arbiter.IsEmpty; frame++)
            {
                arbiter.Update();
            }

            Assert.True(arbiter.IsEmpty);
            Assert.Equal(3, child.Updates);
            Assert.Equal(1, parent.Updates);
            Assert.True(child.IsDisposed && parent.IsDisposed);
            AOResult only = Assert.Single(results);
            Assert.Equal(AOCompletionStatus.OK, only.Status);
            Assert.Equal("child", only.Result);
        }

        [Fact]
        public void OnlyAMoreImportantRequestTakesOverARunningCommand()
        {
            ActiveObjectArbiter arbiter = new ActiveObjectArbiter(true);
            Command low = new Command(100, null, "low");
            Command normal = new Command(100, null, "normal");
            Command other = new Command(100, null, "other");

            Assert.True(arbiter.RequestRun(low, AOPriority.Low, null));
            arbiter.Update();
            // A Normal request takes over from the running Low one. Requests of the same (Normal)
            // or lower (Low) priority are refused while that command is pending or running.
            Assert.True(arbiter.RequestRun(normal, AOPriority.Normal, null));
            Assert.False(arbiter.RequestRun(other, AOPriority.Normal, null));
            Assert.False(arbiter.RequestRun(other, AOPriority.Low, null));
            arbiter.Update();

            // By the next update the low command has been disposed after its single update, and
            // the normal one has run once in its place.
            Assert.True(low.IsDisposed);
            Assert.Equal(1, low.Updates);
            Assert.Equal(1, normal.Updates);
            Assert.Equal(0, other.Updates);
            // Only a request more important than the running Normal command, here High, is
            // accepted.
            Assert.True(arbiter.RequestRun(other, AOPriority.High, null));
        }

        [Fact]
        public void ACrashingCommandIsClosedAsCrashedAndItsCallerGoesOn()
        {
            ActiveObjectArbiter arbiter = new ActiveObjectArbiter(true);
            Command failing = new Command(3, null, null);
            Command parent = new Command(1, failing, "parent");
            List<AOResult> results = new List<AOResult>();

            // The failing child throws on its first counted update, so it closes with 1 update.
            arbiter.RequestRun(parent, AOPriority.Low, results.Add);
            for (int frame = 0; frame < 10 && !arbiter.IsEmpty; frame++)
            {
                arbiter.Update();
            }

            Assert.Equal(1, failing.Updates);
            Assert.True(failing.IsDisposed);
            // The parent's callback sees the child's Crashed status. With no child result, the
            // parent closes with its own "parent".
            Assert.Equal(AOCompletionStatus.Crashed, parent.ChildStatus);
            Assert.Equal("parent", Assert.Single(results).Result);
        }
    }

    /// <summary>
    /// A real GraphicsDevice (under Xvfb) and the BeltaRo widgets' services on it, with a one-glyph font.
    /// </summary>
    public sealed class WidgetDeviceFixture : IDisposable
    {
        private readonly TestDeviceGame m_game = new TestDeviceGame();

        public WidgetDeviceFixture()
        {
            m_game.RunOneFrame();
            Texture2D glyphs = new Texture2D(m_game.GraphicsDevice, 8, 16);
            Rectangle glyph = new Rectangle(0, 0, 8, 16);
            SpriteFont font = new SpriteFont(glyphs, new List<Rectangle> { glyph }, new List<Rectangle> { glyph },
                new List<char> { 'A' }, 16, 0.0f, new List<Vector3> { new Vector3(0, 8, 0) }, 'A');
            Services = new WindowBaseServices(m_game.GraphicsDevice, font, m_game.Content, 0);
        }

        public WindowBaseServices Services { get; private set; }

        public void Dispose()
        {
            m_game.Dispose();
        }
    }

    public class BeltaRoWidgetSelectionTests : IClassFixture<WidgetDeviceFixture>
    {
        /// <summary>
        /// A widget that draws nothing and only serves as a cell the grid can select.
        /// </summary>
        private sealed class Cell : AWidget
        {
            public Cell(WindowBaseServices baseServices) : base(baseServices)
            {
            }

            public override void Draw()
            {
            }
        }

        private readonly WindowBaseServices m_services;

        public BeltaRoWidgetSelectionTests(WidgetDeviceFixture fixture)
        {
            m_services = fixture.Services;
        }

        [Theory]
        [InlineData(false, 2)]
        [InlineData(true, 0)]
        public void ListBoxMovesTheSelectionAndReportsIt(bool bWrapAround, int idxAfterLast)
        {
            ListBox listBox = new ListBox(m_services, bWrapAround, 10);
            IListBoxItem second = null;
            listBox.Add("A");
            second = listBox.Add("B");
            listBox.Add("C");
            List<WidgetEvent> events = new List<WidgetEvent>();
            listBox.OnEvent += (sender, widgetEvent) => events.Add(widgetEvent);

            listBox.MoveDown();
            Assert.Same(second, listBox.Selected);
            listBox.MoveDown();
            listBox.MoveDown();
            Assert.Equal(idxAfterLast, listBox.SelectedIdx);
            listBox.MoveUp();

            Assert.Equal(bWrapAround ? 2 : 1, listBox.SelectedIdx);
            Assert.Equal(bWrapAround
                ? new[] { WidgetEvent.Down, WidgetEvent.Down, WidgetEvent.Down, WidgetEvent.Up }
                : new[] { WidgetEvent.Down, WidgetEvent.Down, WidgetEvent.Up }, events);
        }

        [Fact]
        public void GridMovesTheSelectionAcrossRowsAndColumns()
        {
            Grid grid = new Grid(m_services, true, 10);     // as ViewMenu2 makes its grid
            // The 300-pixel rectangle is what gives rows of 4 when the grid lays out its cells.
            grid.ActualScreenSpaceRect = new Rectangle(0, 0, 300, 300);
            for (int i = 0; i < 6; i++)
            {
                grid.Add(new Cell(m_services));
            }
            grid.Update();      // lays the 6 cells out in rows of 4
            List<WidgetEvent> events = new List<WidgetEvent>();
            grid.OnEvent += (sender, widgetEvent) => events.Add(widgetEvent);

            grid.MoveRight();
            Assert.Equal(1, grid.SelectedIdx);
            grid.MoveDown();
            Assert.Equal(5, grid.SelectedIdx);
            // The grid is built with wrap-around, so moving down from row 1 (index 5) goes back to
            // row 0 in the same column (index 1).
            grid.MoveDown();
            Assert.Equal(1, grid.SelectedIdx);
            grid.MoveLeft();
            // Left from index 0 wraps round within row 0 to its last column, index 3.
            grid.MoveLeft();
            Assert.Equal(3, grid.SelectedIdx);
            grid.MoveDown();        // the row below ends before column 3
            Assert.Equal(5, grid.SelectedIdx);
            Assert.Same(grid.At(5), grid.Selected);

            Assert.Equal(new[] { WidgetEvent.Right, WidgetEvent.Down, WidgetEvent.Down, WidgetEvent.Left,
                                 WidgetEvent.Left, WidgetEvent.Down }, events);
        }
    }

    public class SplineTests
    {
        [Fact]
        public void SplinesRunFromTheFirstToTheLastControlPointThroughTheBezierCurve()
        {
            // The four points are the control points of a cubic Bézier curve. Before any Step, Pos
            // is the first point.
            Vector3[] points = { new Vector3(0, 0, 0), new Vector3(10, 40, -8), new Vector3(30, 40, 8), new Vector3(40, 0, 16) };
            Spline1D spline1 = new Spline1D();
            Spline2D spline2 = new Spline2D();
            Spline3D spline3 = new Spline3D();
            spline1.Prepare(Array.ConvertAll(points, p => p.X), 8);
            spline2.Prepare(Array.ConvertAll(points, p => new Vector2(p.X, p.Y)), 8);
            // Each spline is prepared for 8 steps, so 4 steps reach t = 0.5 and 8 steps reach the
            // end.
            spline3.Prepare(points, 8);
            Assert.Equal(points[0], spline3.Pos);

            for (int i = 0; i < 4; i++)
            {
                spline1.Step();
                spline2.Step();
                spline3.Step();
            }
            // The cubic Bézier at t = 0.5 weights the points 1:3:3:1 over 8. That gives X = 160/8
            // = 20, Y = 240/8 = 30 and Z = 16/8 = 2.
            Vector3 half = (points[0] + 3 * points[1] + 3 * points[2] + points[3]) / 8.0f;
            Assert.Equal(half.X, spline1.Pos, 3);
            Assert.True(Vector2.Distance(new Vector2(half.X, half.Y), spline2.Pos) < 0.001f);
            Assert.True(Vector3.Distance(half, spline3.Pos) < 0.001f);

            for (int i = 0; i < 4; i++)
            {
                spline1.Step();
                spline2.Step();
                spline3.Step();
            }
            Assert.Equal(points[3].X, spline1.Pos, 3);
            Assert.True(Vector2.Distance(new Vector2(points[3].X, points[3].Y), spline2.Pos) < 0.001f);
            Assert.True(Vector3.Distance(points[3], spline3.Pos) < 0.001f);
        }
    }

    public class MersenneTwisterTests
    {
        [Fact]
        public void DrawsStayInsideTheirRanges()
        {
            MersenneTwister randomizer = new MersenneTwister();
            int[] directions = new int[4];
            for (int i = 0; i < 400; i++)
            {
                // Random(0, 4) gives 0 to 3, so it can index the array directly. Over 400 draws
                // each value is expected about 100 times, and the test requires more than 50.
                directions[(int)randomizer.Random(0, 4)]++;      // the shuffle's moves
                Assert.InRange(randomizer.RandomF(), -1.0f, 1.0f);
                // The upper bound is exclusive, so the draws run from 120 to 299.
                Assert.InRange(randomizer.Random(120, 300), 120u, 299u);
            }

            Assert.All(directions, count => Assert.True(count > 50));
        }

        [Fact]
        public void DefaultSeedGivesTheMT19937Sequence()
        {
            // MT19937 output for the state this seeding (69069 generator, seed 0x1105) makes.
            uint[] expected = { 3510405877u, 4290933890u, 2191955339u, 564929546u, 152112058u };
            MersenneTwister randomizer = new MersenneTwister();

            // ConvertAll ignores the elements and only calls Random five times, in order, for
            // comparison with the expected sequence.
            Assert.Equal(expected, Array.ConvertAll(expected, _ => randomizer.Random()));
        }
    }

    public class FixedSerializedArrayTests
    {
        // what is written is read back in turn and at its offset: strings (and null), floats and doubles
        [Fact]
        public void ValuesAreReadBackInTurnAndAtTheirOffset()
        {
            // The 64-byte capacity covers all five values written below.
            FixedSerializedArray array = new FixedSerializedArray(64);
            array.Write("Ünïcode");
            // Each offset is taken before its value is written, so that value can later be read at
            // that offset.
            int idxNull = array.Position;
            // A null string is written as a value of its own and is read back as null, not as an
            // empty string.
            array.Write((string)null);
            int idxSingle = array.Position;
            array.Write(-2.5f);
            int idxDouble = array.Position;
            array.Write(Math.PI);
            array.Write(7);

            Assert.Equal("Ünïcode", array.ReadString(0));
            Assert.Null(array.ReadString(idxNull));
            Assert.Equal(-2.5f, array.ReadSingle(idxSingle));
            Assert.Equal(Math.PI, array.ReadDouble(idxDouble));

            // Rewinding to 0 reads the same values again in the order they were written.
            array.Position = 0;
            Assert.Equal("Ünïcode", array.ReadString());
            Assert.Null(array.ReadString());
            Assert.Equal(-2.5f, array.ReadSingle());
            Assert.Equal(Math.PI, array.ReadDouble());
            Assert.Equal(7, array.ReadInt32());
            // After the last read, Position equals Length, so Length is the number of bytes
            // written.
            Assert.Equal(array.Length, array.Position);
        }
    }
}
