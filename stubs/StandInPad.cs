// Stand-in for the Xbox 360 controller, which can't be had here. It attaches an SDL virtual game
// controller to the SDL library that MonoGame loaded, so MonoGame reads it as a pad, and on each
// Update sets its buttons from the keyboard and from Held, which tests set.
using System;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Xbox360Game4
{
    public unsafe class StandInPad : GameComponent
    {
        // Each pad button, its key, and its number in SDL's default mapping for a virtual game
        // controller. The triggers are axes 4 and 5.
        private static readonly (Buttons Button, Keys Key, int Number)[] Map =
        {
            (Buttons.A, Keys.A, 0), (Buttons.B, Keys.B, 1), (Buttons.X, Keys.X, 2), (Buttons.Y, Keys.Y, 3),
            (Buttons.Back, Keys.Back, 4), (Buttons.Start, Keys.Enter, 6),
            (Buttons.LeftShoulder, Keys.Q, 9), (Buttons.RightShoulder, Keys.E, 10),
            (Buttons.DPadUp, Keys.Up, 11), (Buttons.DPadDown, Keys.Down, 12),
            (Buttons.DPadLeft, Keys.Left, 13), (Buttons.DPadRight, Keys.Right, 14),
            (Buttons.LeftTrigger, Keys.Z, 4), (Buttons.RightTrigger, Keys.C, 5),
        };

        private readonly IntPtr joystick;
        private readonly delegate* unmanaged<IntPtr, int, byte, int> setButton;
        private readonly delegate* unmanaged<IntPtr, int, short, int> setAxis;

        /// <summary>
        /// The buttons held down besides those of the keyboard.
        /// </summary>
        public Buttons Held;

        public StandInPad(Game game) : base(game)
        {
            // MonoGame keeps the handle of the SDL library it loaded in its internal class Sdl.
            IntPtr sdl = (IntPtr)typeof(Game).Assembly.GetType("Sdl").GetField("NativeLibrary").GetValue(null);
            var attachVirtual = (delegate* unmanaged<int, int, int, int, int>)NativeLibrary.GetExport(sdl, "SDL_JoystickAttachVirtual");
            var open = (delegate* unmanaged<int, IntPtr>)NativeLibrary.GetExport(sdl, "SDL_JoystickOpen");
            setButton = (delegate* unmanaged<IntPtr, int, byte, int>)NativeLibrary.GetExport(sdl, "SDL_JoystickSetVirtualButton");
            setAxis = (delegate* unmanaged<IntPtr, int, short, int>)NativeLibrary.GetExport(sdl, "SDL_JoystickSetVirtualAxis");
            // Type 1 is a game controller, with 6 axes, 15 buttons and no hats.
            joystick = open(attachVirtual(1, 6, 15, 0));
            Update(null);
        }

        public override void Update(GameTime gameTime)
        {
            KeyboardState keyboard = Keyboard.GetState();
            foreach (var (button, key, number) in Map)
            {
                bool down = (Held & button) != 0 || keyboard.IsKeyDown(key);
                if (button == Buttons.LeftTrigger || button == Buttons.RightTrigger)
                {
                    setAxis(joystick, number, down ? short.MaxValue : short.MinValue);
                }
                else
                {
                    setButton(joystick, number, (byte)(down ? 1 : 0));
                }
            }
        }
    }
}
