/*
 * Stand-in for SharpDX.XInput, with only the members GamingController and SingleModule call. A
 * gamepad is a device that is not rebuilt here: this stand-in answers as a machine with no
 * gamepad connected, so no Controller is ever connected and its state stays at rest.
 */
using System;

namespace SharpDX.XInput
{
    public enum UserIndex { One, Two, Three, Four }

    [Flags]
    public enum GamepadButtonFlags : short
    {
        None = 0,
        DPadUp = 0x0001,
        DPadRight = 0x0008,
        LeftThumb = 0x0040,
        LeftShoulder = 0x0100,
        RightShoulder = 0x0200,
        X = 0x4000,
        Y = unchecked((short)0x8000),
    }

    public struct Gamepad
    {
        public GamepadButtonFlags Buttons;
        public short LeftThumbX;
    }

    public struct State
    {
        public Gamepad Gamepad;
    }

    public struct Vibration
    {
    }

    public class Controller
    {
        public Controller(UserIndex userIndex)
        {
        }

        public bool IsConnected => false;

        public State GetState()
        {
            return new State();
        }

        public void SetVibration(Vibration vibration)
        {
        }
    }
}
