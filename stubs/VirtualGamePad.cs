// Stand-in for the Xbox pad, a device this machine does not have. It attaches an SDL virtual game
// controller (6 axes and 15 buttons in SDL's order), which MonoGame then reports as a connected pad
// on PlayerIndex.One, and each frame sets its buttons and axes from keyboard keys. None of these
// keys is one the game itself reads from the keyboard, so no press counts twice.
using System;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

public sealed class VirtualGamePad : GameComponent
{
    private const string Sdl = "libSDL2-2.0.so.0";
    private const int GameControllerType = 1;

    [DllImport(Sdl)]
    private static extern int SDL_JoystickAttachVirtual(int type, int axes, int buttons, int hats);

    [DllImport(Sdl)]
    private static extern IntPtr SDL_JoystickOpen(int deviceIndex);

    [DllImport(Sdl)]
    private static extern int SDL_JoystickSetVirtualAxis(IntPtr joystick, int axis, short value);

    [DllImport(Sdl)]
    private static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);

    /// <summary>
    /// SDL's button order: A, B, X, Y, Back, Guide, Start, left stick, right stick, left shoulder,
    /// right shoulder, D-pad up, down, left, right. Keys.None leaves a button unmapped.
    /// </summary>
    public static readonly Keys[] ButtonKeys =
    {
        Keys.Z, Keys.X, Keys.C, Keys.V, Keys.Back, Keys.None, Keys.P, Keys.None, Keys.None,
        Keys.Q, Keys.E, Keys.I, Keys.K, Keys.J, Keys.L
    };

    /// <summary>
    /// Stick directions as (negative, positive) keys, in SDL's axis order: left X, left Y, right X,
    /// right Y. SDL's Y axes grow downwards.
    /// </summary>
    public static readonly Keys[,] StickKeys =
    {
        { Keys.F, Keys.H }, { Keys.T, Keys.G }, { Keys.NumPad4, Keys.NumPad6 }, { Keys.NumPad8, Keys.NumPad2 }
    };

    public static readonly Keys[] TriggerKeys = { Keys.D1, Keys.D3 };

    private IntPtr joystick;

    public VirtualGamePad(Game game) : base(game)
    {
    }

    public override void Initialize()
    {
        int deviceIndex = SDL_JoystickAttachVirtual(GameControllerType, 6, ButtonKeys.Length, 0);
        if (deviceIndex >= 0)
        {
            joystick = SDL_JoystickOpen(deviceIndex);
        }
        base.Initialize();
    }

    public override void Update(GameTime gameTime)
    {
        if (joystick == IntPtr.Zero)
        {
            return;
        }
        KeyboardState keyboard = Keyboard.GetState();
        for (int button = 0; button < ButtonKeys.Length; button++)
        {
            SDL_JoystickSetVirtualButton(joystick, button, (byte)(ButtonKeys[button] != Keys.None && keyboard.IsKeyDown(ButtonKeys[button]) ? 1 : 0));
        }
        for (int axis = 0; axis < 4; axis++)
        {
            int value = (keyboard.IsKeyDown(StickKeys[axis, 1]) ? short.MaxValue : 0) - (keyboard.IsKeyDown(StickKeys[axis, 0]) ? short.MaxValue : 0);
            SDL_JoystickSetVirtualAxis(joystick, axis, (short)value);
        }
        // SDL reads a trigger axis over its whole range, so a released trigger sits at the minimum.
        for (int trigger = 0; trigger < 2; trigger++)
        {
            SDL_JoystickSetVirtualAxis(joystick, 4 + trigger, keyboard.IsKeyDown(TriggerKeys[trigger]) ? short.MaxValue : short.MinValue);
        }
    }
}
