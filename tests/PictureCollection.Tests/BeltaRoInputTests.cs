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
    /// A MonoGame game whose frames run a test's script while SDL stands in for the devices: a virtual SDL
    /// game controller (SDL's virtual joystick) and key events put in SDL's event queue. Each frame is what
    /// Game.Run's loop does: MonoGame's SDL event pump, which reads both into GamePad.GetState and
    /// Keyboard.GetState as from a real pad and keyboard, then Tick. (Game.Run itself crashes in a process
    /// that has had a Game before, as the test process has.) What a script sets is seen by the next frame.
    /// </summary>
    internal sealed class SdlInputGame : Game
    {
        private const string Sdl = "libSDL2-2.0.so.0";
        private const int MaxFrames = 600;

        /// <summary>SDL_GameControllerButton</summary>
        public enum PadButton { A, B, X, Y, Back, Guide, Start, LeftStick, RightStick, LeftShoulder, RightShoulder, DPadUp, DPadDown, DPadLeft, DPadRight }

        /// <summary>SDL keycodes</summary>
        public const int KeyDown = 0x40000051;

        [StructLayout(LayoutKind.Sequential)]
        private struct VirtualJoystickDesc
        {
            public ushort version, type, naxes, nbuttons, nhats, vendor_id, product_id, padding;
            public uint button_mask, axis_mask;
            public IntPtr name, userdata, Update, SetPlayerIndex, Rumble, RumbleTriggers, SetLED, SendEffect;
        }

        [StructLayout(LayoutKind.Explicit, Size = 56)]
        private struct KeyboardEvent
        {
            [FieldOffset(0)] public uint type;
            [FieldOffset(12)] public byte state;
            [FieldOffset(20)] public int sym;
        }

        [DllImport(Sdl)] private static extern int SDL_JoystickAttachVirtualEx(ref VirtualJoystickDesc desc);
        [DllImport(Sdl)] private static extern IntPtr SDL_JoystickOpen(int index);
        [DllImport(Sdl)] private static extern void SDL_JoystickClose(IntPtr joystick);
        [DllImport(Sdl)] private static extern int SDL_JoystickDetachVirtual(int index);
        [DllImport(Sdl)] private static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);
        [DllImport(Sdl)] private static extern int SDL_PushEvent(ref KeyboardEvent ev);

        private readonly Stack<IEnumerator> m_script = new Stack<IEnumerator>();
        private readonly List<IntPtr> m_pads = new List<IntPtr>();
        private int m_frames;
        private int m_framesToExit;
        private bool m_bExited;
        private Exception m_error;

        private SdlInputGame(Func<SdlInputGame, IEnumerable> script)
        {
            GraphicsDeviceManager graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferWidth = 320;
            graphics.PreferredBackBufferHeight = 240;
            IsFixedTimeStep = false;
            m_script.Push(script(this).GetEnumerator());
        }

        /// <summary>
        /// Runs the script, one step (up to its next <c>yield return</c>) a frame; a step that yields an
        /// IEnumerable runs it in its place until it ends.
        /// </summary>
        public static void Run(Func<SdlInputGame, IEnumerable> script)
        {
            using (SdlInputGame game = new SdlInputGame(script))
            {
                object platform = typeof(Game).GetField("Platform", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game);
                MethodInfo pump = platform.GetType().GetMethod("SdlRunLoop", BindingFlags.NonPublic | BindingFlags.Instance);
                game.RunOneFrame();
                while (!game.m_bExited)
                {
                    pump.Invoke(platform, null);
                    game.Tick();
                }
                if (game.m_error != null)
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(game.m_error).Throw();
                Assert.True(game.m_frames < MaxFrames, "the script did not end");
            }
        }

        protected override void Update(GameTime gameTime)
        {
            if (m_framesToExit > 0)
            {
                // MonoGame drops an unplugged pad on the next frames; one it still held would outlive SDL
                m_bExited = --m_framesToExit == 0;
                return;
            }
            try
            {
                if (++m_frames < MaxFrames)
                {
                    while (m_script.Count > 0)
                    {
                        IEnumerator step = m_script.Peek();
                        if (!step.MoveNext())
                            m_script.Pop();
                        else if (step.Current is IEnumerable inner)
                            m_script.Push(inner.GetEnumerator());
                        else
                            return;
                    }
                }
            }
            catch (Exception e)
            {
                m_error = e;
            }
            while (m_pads.Count > 0)
                Unplug(m_pads.Count - 1);
            m_framesToExit = 3;
        }

        /// <summary>Plugs in a game controller; returns its number for <see cref="Press"/>.</summary>
        public int Plug()
        {
            VirtualJoystickDesc desc = new VirtualJoystickDesc
            {
                version = 1, type = 1, naxes = 6, nbuttons = 15, vendor_id = 0x045e, product_id = 0x028e,
                name = Marshal.StringToHGlobalAnsi("test controller")
            };
            IntPtr pad = SDL_JoystickOpen(SDL_JoystickAttachVirtualEx(ref desc));
            Assert.NotEqual(IntPtr.Zero, pad);
            m_pads.Add(pad);
            return m_pads.Count - 1;
        }

        public void Unplug(int pad)
        {
            SDL_JoystickClose(m_pads[pad]);
            SDL_JoystickDetachVirtual(pad);
            m_pads.RemoveAt(pad);
        }

        public void Press(int pad, PadButton button, bool bDown)
        {
            SDL_JoystickSetVirtualButton(m_pads[pad], (int)button, (byte)(bDown ? 1 : 0));
        }

        public void Key(int keycode, bool bDown)
        {
            KeyboardEvent ev = new KeyboardEvent { type = bDown ? 0x300u : 0x301u, state = (byte)(bDown ? 1 : 0), sym = keycode };
            SDL_PushEvent(ref ev);
        }
    }

    public class VirtualGamepadTests
    {
        /// <summary>Runs frames, calling each on every one.</summary>
        internal static IEnumerable Frames(int count, Action each)
        {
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
            SdlInputGame.Run(Script);

            IEnumerable Script(SdlInputGame game)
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
                game.Key(SdlInputGame.KeyDown, true);
                yield return Frames(50, () => { mgr.Scan(); scan++; });
                game.Key(SdlInputGame.KeyDown, false);
                yield return Frames(3, () => { mgr.Scan(); scan++; });
            }

            Assert.Equal(new[] { 1, 26, 36, 46 }, pressedAtScan);
            Assert.Equal(1, releases);
        }

        [Fact]
        public void OnceLockedToThePressingPadOtherPadsAreIgnoredAndItsUnplugDisconnects()
        {
            List<(VirtualButtons, bool)> events = new List<(VirtualButtons, bool)>();
            PlayerIndex locked = PlayerIndex.One;
            bool bConnectedBefore = false, bConnectedAfter = true;
            SdlInputGame.Run(Script);

            IEnumerable Script(SdlInputGame game)
            {
                InputEventManager mgr = new InputEventManager();
                VirtualGamepad gamepad = new VirtualGamepad(mgr);
                gamepad.OnButtonStatusChanged += (btn, bPressed) => events.Add((btn, bPressed));
                gamepad.OnButtonStatusChanged += (btn, bPressed) =>
                {
                    if (events.Count == 1)
                        locked = gamepad.SYS_SetControllingPlayerNow();
                };
                gamepad.AddMapping(PlayerIndex.One);
                gamepad.AddMapping(PlayerIndex.Two);
                gamepad.AddMapping(PlayerIndex.Three);
                gamepad.AddMapping(PlayerIndex.Four);
                int first = game.Plug();
                int second = game.Plug();
                yield return Frames(2, mgr.Scan);
                foreach (var (pad, button) in new[] { (second, SdlInputGame.PadButton.A), (first, SdlInputGame.PadButton.B), (second, SdlInputGame.PadButton.X) })
                {
                    game.Press(pad, button, true);
                    yield return Frames(2, mgr.Scan);
                    game.Press(pad, button, false);
                    yield return Frames(2, mgr.Scan);
                }
                bConnectedBefore = gamepad.IsConnected;
                game.Unplug(second);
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
