using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using BeltaRo.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace PictureCollection.Tests
{
    /// <summary>
    /// Runs a MonoGame game's frames with a test's script between them, while SDL stands in for the devices: a
    /// virtual SDL game controller (SDL's virtual joystick), key and mouse wheel events put in SDL's event queue,
    /// and the X server's pointer buttons (XTest). A frame is what Game.Run's loop does: MonoGame's SDL event
    /// pump, which reads them into GamePad.GetState, Keyboard.GetState and Mouse.GetState as from real devices,
    /// then Tick. (Game.Run itself crashes in a process that has had a Game before, as the test process has.)
    /// What a script sets is seen by the next frame. When the script ends the window closes (Exit, as on SDL's
    /// quit event); the run ends when the game has exited.
    /// </summary>
    internal sealed class SdlInput
    {
        /// <summary>
        /// The X11 and XTest imports below also tie these tests to an X server.
        /// </summary>
        private const string Sdl = "libSDL2-2.0.so.0";
        /// <summary>
        /// A script still running after this many steps is stopped, and Run then fails its assert.
        /// </summary>
        private const int MaxFrames = 1200;

        /// <summary>SDL_GameControllerButton</summary>
        public enum PadButton { A, B, X, Y, Back, Guide, Start, LeftStick, RightStick, LeftShoulder, RightShoulder, DPadUp, DPadDown, DPadLeft, DPadRight }

        /// <summary>SDL keycodes</summary>
        public const int KeyDown = 0x40000051;

        /// <summary>
        /// Field order and sizes must match SDL_VirtualJoystickDesc, which SDL reads by layout.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct VirtualJoystickDesc
        {
            public ushort version, type, naxes, nbuttons, nhats, vendor_id, product_id, padding;
            public uint button_mask, axis_mask;
            public IntPtr name, userdata, Update, SetPlayerIndex, Rumble, RumbleTriggers, SetLED, SendEffect;
        }

        /// <summary>SDL_Event: a key event, or a mouse wheel event (its steps where the key's code is)</summary>
        [StructLayout(LayoutKind.Explicit, Size = 56)]
        private struct SdlEvent
        {
            /// <summary>
            /// The struct is 56 bytes like SDL_Event, because SDL_PushEvent copies a whole event
            /// from it.
            /// </summary>
            [FieldOffset(0)] public uint type;
            [FieldOffset(12)] public byte state;
            [FieldOffset(20)] public int sym;
        }

        [DllImport(Sdl)] private static extern int SDL_JoystickAttachVirtualEx(ref VirtualJoystickDesc desc);
        [DllImport(Sdl)] private static extern IntPtr SDL_JoystickOpen(int index);
        [DllImport(Sdl)] private static extern void SDL_JoystickClose(IntPtr joystick);
        [DllImport(Sdl)] private static extern int SDL_JoystickDetachVirtual(int index);
        [DllImport(Sdl)] private static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);
        [DllImport(Sdl)] private static extern int SDL_PushEvent(ref SdlEvent ev);
        [DllImport("libX11.so.6")] private static extern IntPtr XOpenDisplay(IntPtr name);
        [DllImport("libX11.so.6")] private static extern int XCloseDisplay(IntPtr display);
        [DllImport("libXtst.so.6")] private static extern int XTestFakeButtonEvent(IntPtr display, uint button, bool isPress, ulong delay);

        /// <summary>
        /// Holds the enumerators of the script and of the IEnumerables it yields, innermost on top.
        /// </summary>
        private readonly Stack<IEnumerator> m_script = new Stack<IEnumerator>();
        private readonly List<IntPtr> m_pads = new List<IntPtr>();
        private int m_frames;
        private bool m_bExited;
        private Exception m_error;

        /// <summary>
        /// Runs the script on the game, one step (up to its next <c>yield return</c>) a frame; a step that yields
        /// an IEnumerable runs it in its place until it ends. Disposes of the game after.
        /// </summary>
        public static void Run(Game game, Func<SdlInput, IEnumerable> script)
        {
            using (game)
            {
                SdlInput input = new SdlInput();
                game.Exiting += (sender, e) => input.m_bExited = true;
                // Platform and SdlRunLoop are MonoGame's non-public members, found by name. If
                // either is renamed, this throws NullReferenceException.
                object platform = typeof(Game).GetField("Platform", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game);
                MethodInfo pump = platform.GetType().GetMethod("SdlRunLoop", BindingFlags.NonPublic | BindingFlags.Instance);
                // One frame first, so the game is initialized before the script's first step.
                game.RunOneFrame();
                input.m_script.Push(script(input).GetEnumerator());
                // Each round runs one script step, then one frame, so what a step pushes is read
                // by that frame's pump.
                while (input.Step())
                    Frame();
                // the window closes; MonoGame drops the unplugged pads on the next frames (one it still held would outlive SDL)
                while (input.m_pads.Count > 0)
                    input.Unplug(input.m_pads.Count - 1);
                game.Exit();
                for (int i = 0; i < 3; i++)
                    Frame();
                // Rethrown with its original stack trace, only after the window has closed.
                if (input.m_error != null)
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(input.m_error).Throw();
                Assert.True(input.m_frames < MaxFrames, "the script did not end");

                // One pass of Game.Run's loop. Events are pumped before Tick so that Update sees
                // them.
                void Frame()
                {
                    pump.Invoke(platform, null);
                    game.IsFixedTimeStep = false;   // one Update a frame, without waiting for the next 60th of a second
                    game.Tick();
                }
            }
        }

        /// <summary>Runs the script on a game of its own (a plain MonoGame game with a device).</summary>
        public static void Run(Func<SdlInput, Game, IEnumerable> script)
        {
            TestDeviceGame game = new TestDeviceGame();
            Run(game, input => script(input, game));
        }

        /// <summary>The script's next step; false once it has ended (or failed, or run too long) or the game has exited.</summary>
        private bool Step()
        {
            if (m_bExited || ++m_frames >= MaxFrames)
                return false;
            try
            {
                // A yielded IEnumerable starts at once, in the same step. One that ends pops back
                // to its caller without using a frame. Only a yield of anything else ends the
                // step. A string is IEnumerable too, so it would be walked char by char.
                while (m_script.Count > 0)
                {
                    IEnumerator step = m_script.Peek();
                    if (!step.MoveNext())
                        m_script.Pop();
                    else if (step.Current is IEnumerable inner)
                        m_script.Push(inner.GetEnumerator());
                    else
                        return true;
                }
            }
            catch (Exception e)
            {
                // A failing script ends the run like a finished one.
                m_error = e;
            }
            return false;
        }

        /// <summary>Plugs in a game controller; returns its number for <see cref="Press"/>.</summary>
        public int Plug()
        {
            VirtualJoystickDesc desc = new VirtualJoystickDesc
            {
                version = 1, type = 1, naxes = 6, nbuttons = 15, vendor_id = 0x045e, product_id = 0x028e,
                name = Marshal.StringToHGlobalAnsi("test controller")
            };
            // SDL returns a device index, or a negative value on failure. Opening that gives null,
            // and the assert fails.
            IntPtr pad = SDL_JoystickOpen(SDL_JoystickAttachVirtualEx(ref desc));
            Assert.NotEqual(IntPtr.Zero, pad);
            m_pads.Add(pad);
            // Unplug also uses this number as SDL's device index, so it holds only while no other
            // joystick is attached.
            return m_pads.Count - 1;
        }

        /// <summary>
        /// Closed before it is detached. The pads after it move down one number, as SDL's device
        /// indexes do.
        /// </summary>
        public void Unplug(int pad)
        {
            SDL_JoystickClose(m_pads[pad]);
            SDL_JoystickDetachVirtual(pad);
            m_pads.RemoveAt(pad);
        }

        public void Press(int pad, PadButton button, bool bDown)
        {
            // The PadButton value is passed as SDL's button number, so the enum must keep
            // SDL_GameControllerButton's order.
            SDL_JoystickSetVirtualButton(m_pads[pad], (int)button, (byte)(bDown ? 1 : 0));
        }

        public void Key(int keycode, bool bDown)
        {
            SdlEvent ev = new SdlEvent { type = bDown ? 0x300u : 0x301u, state = (byte)(bDown ? 1 : 0), sym = keycode };
            SDL_PushEvent(ref ev);
        }

        /// <summary>Turns the mouse wheel the given steps (up when positive).</summary>
        public void Wheel(int steps)
        {
            // The steps go where a wheel event's y is; a negative count turns the wheel down.
            SdlEvent ev = new SdlEvent { type = 0x403u, sym = steps };
            SDL_PushEvent(ref ev);
        }

        /// <summary>Presses or releases a button of the X server's pointer (3: the right button).</summary>
        public void Mouse(uint button, bool bDown)
        {
            IntPtr display = XOpenDisplay(IntPtr.Zero);
            XTestFakeButtonEvent(display, button, bDown, 0);
            XCloseDisplay(display);
        }
    }

    public class VirtualGamepadTests
    {
        /// <summary>Runs frames, calling each on every one.</summary>
        internal static IEnumerable Frames(int count, Action each)
        {
            // Each call runs inside the step, before that frame pumps, so a scan sees only input
            // pushed before the previous frame.
            for (int i = 0; i < count; i++)
            {
                each();
                yield return null;
            }
        }

        [Fact]
        public void HeldKeyRepeatsAfterTheInitialDelayThenAtTheRepeatDelay()
        {
            List<int> pressedAtScan = new List<int>();
            int releases = 0;
            SdlInput.Run(Script);

            IEnumerable Script(SdlInput input, Game game)
            {
                InputEventManager mgr = new InputEventManager();
                VirtualGamepad gamepad = new VirtualGamepad(mgr);
                gamepad.ButtonRepeatEnabled = true;
                gamepad.AddMapping(Keys.Down, VirtualButtons.PadDown);
                int scan = 0;
                gamepad.OnButtonStatusChanged += (btn, bPressed) =>
                {
                    if (bPressed)
                        pressedAtScan.Add(scan);
                    else
                        releases++;
                };
                input.Key(SdlInput.KeyDown, true);
                yield return Frames(50, () => { mgr.Scan(); scan++; });
                input.Key(SdlInput.KeyDown, false);
                yield return Frames(3, () => { mgr.Scan(); scan++; });
            }

            // Scan 0 runs before the key event is pumped, so the press comes at scan 1. Repeats
            // follow 25 scans later, then every 10: 26, 36, 46. The next, 56, is past the 50 scans
            // held.
            Assert.Equal(new[] { 1, 26, 36, 46 }, pressedAtScan);
            Assert.Equal(1, releases);
        }

        // two wheel steps in one frame are two presses, each released in the next scan
        [Fact]
        public void EachMouseWheelStepIsAPressAndARelease()
        {
            List<(VirtualButtons, bool)> events = new List<(VirtualButtons, bool)>();
            SdlInput.Run(Script);

            IEnumerable Script(SdlInput input, Game game)
            {
                InputEventManager mgr = new InputEventManager();
                VirtualGamepad gamepad = new VirtualGamepad(mgr);
                gamepad.AddMouseMapping();
                gamepad.OnButtonStatusChanged += (btn, bPressed) => events.Add((btn, bPressed));
                input.Wheel(-2);
                yield return Frames(5, mgr.Scan);
                input.Wheel(1);
                yield return Frames(3, mgr.Scan);
            }

            Assert.Equal(new[]
            {
                (VirtualButtons.MouseWheelDown, true), (VirtualButtons.MouseWheelDown, false),
                (VirtualButtons.MouseWheelDown, true), (VirtualButtons.MouseWheelDown, false),
                (VirtualButtons.MouseWheelUp, true), (VirtualButtons.MouseWheelUp, false),
            }, events);
        }

        [Fact]
        public void OnceLockedToThePressingPadOtherPadsAreIgnoredAndItsUnplugDisconnects()
        {
            List<(VirtualButtons, bool)> events = new List<(VirtualButtons, bool)>();
            // These start at the values the asserts reject, so a script that stops early fails.
            PlayerIndex locked = PlayerIndex.One;
            bool bConnectedBefore = false, bConnectedAfter = true;
            SdlInput.Run(Script);

            IEnumerable Script(SdlInput input, Game game)
            {
                InputEventManager mgr = new InputEventManager();
                VirtualGamepad gamepad = new VirtualGamepad(mgr);
                gamepad.OnButtonStatusChanged += (btn, bPressed) => events.Add((btn, bPressed));
                // This handler is registered after the recording one, so events.Count is 1 during
                // the first press, and the lock takes the pad that made it.
                gamepad.OnButtonStatusChanged += (btn, bPressed) =>
                {
                    if (events.Count == 1)
                        locked = gamepad.SYS_SetControllingPlayerNow();
                };
                gamepad.AddMapping(PlayerIndex.One);
                gamepad.AddMapping(PlayerIndex.Two);
                gamepad.AddMapping(PlayerIndex.Three);
                gamepad.AddMapping(PlayerIndex.Four);
                int first = input.Plug();
                int second = input.Plug();
                // Two scans let the game see both pads before any button is pressed.
                yield return Frames(2, mgr.Scan);
                // The second pad presses first and takes the lock; B from the first pad must then
                // be ignored.
                foreach (var (pad, button) in new[] { (second, SdlInput.PadButton.A), (first, SdlInput.PadButton.B), (second, SdlInput.PadButton.X) })
                {
                    input.Press(pad, button, true);
                    yield return Frames(2, mgr.Scan);
                    input.Press(pad, button, false);
                    yield return Frames(2, mgr.Scan);
                }
                bConnectedBefore = gamepad.IsConnected;
                input.Unplug(second);
                yield return Frames(2, mgr.Scan);
                bConnectedAfter = gamepad.IsConnected;
            }

            Assert.Equal(PlayerIndex.Two, locked);
            Assert.Equal(new[]
            {
                (VirtualButtons.A, true), (VirtualButtons.A, false), (VirtualButtons.X, true), (VirtualButtons.X, false),
            }, events);
            Assert.True(bConnectedBefore);
            Assert.False(bConnectedAfter);
        }
    }
}
