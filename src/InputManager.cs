/*
 * Tracks keyboard and gamepad state for four player slots and turns it into edge-triggered
 * actions. UpdateInputStates must be called once per frame: it moves the current states into the
 * previous arrays and polls new ones, and every pressed query compares the two, so a held key
 * counts on a single frame only. Each action maps several inputs, such as arrow keys, d-pad and
 * left thumbstick for directions, and the overloads without a PlayerIndex accept input from any
 * slot.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

public sealed class InputManager
{
    /// <summary>
    /// All four arrays are indexed by (int)PlayerIndex, 0 to 3.
    /// </summary>
    public readonly KeyboardState[] KeyboardStates;
    public readonly GamePadState[] GamePadStates;
    public readonly KeyboardState[] PreviousKeyboardStates;
    public readonly GamePadState[] PreviousGamePadStates;

    /// <summary>
    /// The arrays start as default states with nothing down, so anything already held when the
    /// first update runs counts as newly pressed.
    /// </summary>
    public InputManager()
    {
        KeyboardStates = new KeyboardState[4];
        GamePadStates = new GamePadState[4];
        PreviousKeyboardStates = new KeyboardState[4];
        PreviousGamePadStates = new GamePadState[4];
    }

    public bool IsUpPressed()
    {
        return WasKeyPressed(Keys.Up) || WasButtonPressed(Buttons.DPadUp) || WasButtonPressed(Buttons.LeftThumbstickUp);
    }

    public bool IsUpPressed(PlayerIndex playerIndex)
    {
        return WasKeyPressed(Keys.Up, playerIndex) || WasButtonPressed(Buttons.DPadUp, playerIndex) || WasButtonPressed(Buttons.LeftThumbstickUp, playerIndex);
    }

    public bool IsDownPressed()
    {
        return WasKeyPressed(Keys.Down) || WasButtonPressed(Buttons.DPadDown) || WasButtonPressed(Buttons.LeftThumbstickDown);
    }

    public bool IsDownPressed(PlayerIndex playerIndex)
    {
        return WasKeyPressed(Keys.Down, playerIndex) || WasButtonPressed(Buttons.DPadDown, playerIndex) || WasButtonPressed(Buttons.LeftThumbstickDown, playerIndex);
    }

    public bool IsRightPressed()
    {
        return WasKeyPressed(Keys.Right) || WasButtonPressed(Buttons.DPadRight) || WasButtonPressed(Buttons.LeftThumbstickRight);
    }

    public bool IsRightPressed(PlayerIndex playerIndex)
    {
        return WasKeyPressed(Keys.Right, playerIndex) || WasButtonPressed(Buttons.DPadRight, playerIndex) || WasButtonPressed(Buttons.LeftThumbstickRight, playerIndex);
    }

    public bool IsLeftPressed()
    {
        return WasKeyPressed(Keys.Left) || WasButtonPressed(Buttons.DPadLeft) || WasButtonPressed(Buttons.LeftThumbstickLeft);
    }

    public bool IsLeftPressed(PlayerIndex playerIndex)
    {
        return WasKeyPressed(Keys.Left, playerIndex) || WasButtonPressed(Buttons.DPadLeft, playerIndex) || WasButtonPressed(Buttons.LeftThumbstickLeft, playerIndex);
    }

    public bool IsConfirmPressed()
    {
        // Start counts as confirm here and also as pause, so one press can satisfy both queries.
        return WasKeyPressed(Keys.Space) || WasKeyPressed(Keys.Enter) || WasKeyPressed(Keys.A) || WasButtonPressed(Buttons.A) || WasButtonPressed(Buttons.Start);
    }

    public bool IsConfirmPressed(PlayerIndex playerIndex)
    {
        return WasKeyPressed(Keys.Space, playerIndex) || WasKeyPressed(Keys.Enter, playerIndex) || WasKeyPressed(Keys.A, playerIndex) || WasButtonPressed(Buttons.A, playerIndex) || WasButtonPressed(Buttons.Start, playerIndex);
    }

    public bool IsBackPressed()
    {
        // Escape counts as back and also as pause.
        return WasKeyPressed(Keys.Escape) || WasKeyPressed(Keys.B) || WasButtonPressed(Buttons.B) || WasButtonPressed(Buttons.Back);
    }

    public bool IsBackPressed(PlayerIndex playerIndex)
    {
        return WasKeyPressed(Keys.Escape, playerIndex) || WasKeyPressed(Keys.B, playerIndex) || WasButtonPressed(Buttons.B, playerIndex) || WasButtonPressed(Buttons.Back, playerIndex);
    }

    public bool IsPausePressed()
    {
        return WasKeyPressed(Keys.Escape) || WasButtonPressed(Buttons.Start);
    }

    public bool IsPausePressed(PlayerIndex playerIndex)
    {
        return WasKeyPressed(Keys.Escape, playerIndex) || WasButtonPressed(Buttons.Start, playerIndex);
    }

    public void UpdateInputStates(float elapsed)
    {
        for (int i = 0; i < 4; i++)
        {
            // Previous states must be copied before polling, otherwise current and previous would
            // match and no press would ever register.
            PreviousKeyboardStates[i] = KeyboardStates[i];
            PreviousGamePadStates[i] = GamePadStates[i];
            KeyboardStates[i] = Keyboard.GetState((PlayerIndex)i);
            GamePadStates[i] = GamePad.GetState((PlayerIndex)i);
        }
    }

    public bool WasKeyPressed(Keys key)
    {
        for (int i = 0; i < 4; i++)
        {
            if (WasKeyPressed(key, (PlayerIndex)i))
            {
                return true;
            }
        }
        return false;
    }

    public bool WasKeyPressed(Keys key, PlayerIndex playerIndex)
    {
        // True only on the frame the key goes from up to down.
        return KeyboardStates[(int)playerIndex].IsKeyDown(key) && PreviousKeyboardStates[(int)playerIndex].IsKeyUp(key);
    }

    public bool TryFindKeyPress(Keys key, out PlayerIndex playerIndex)
    {
        for (int i = 0; i < 4; i++)
        {
            if (WasKeyPressed(key, (PlayerIndex)i))
            {
                playerIndex = (PlayerIndex)i;
                return true;
            }
        }
        // On failure playerIndex is PlayerIndex.One, so callers must check the return value before
        // using it.
        playerIndex = PlayerIndex.One;
        return false;
    }

    /// <summary>
    /// Level-triggered: true on every frame the key is down.
    /// </summary>
    public bool IsKeyHeld(Keys key, PlayerIndex playerIndex)
    {
        return KeyboardStates[(int)playerIndex].IsKeyDown(key);
    }

    public bool WasButtonPressed(Buttons button)
    {
        for (int i = 0; i < 4; i++)
        {
            if (WasButtonPressed(button, (PlayerIndex)i))
            {
                return true;
            }
        }
        return false;
    }

    public bool WasButtonPressed(Buttons button, PlayerIndex playerIndex)
    {
        // Same edge test as for keys: down now and up on the previous frame.
        return GamePadStates[(int)playerIndex].IsButtonDown(button) && PreviousGamePadStates[(int)playerIndex].IsButtonUp(button);
    }

    public bool TryFindButtonPress(Buttons button, out PlayerIndex playerIndex)
    {
        for (int i = 0; i < 4; i++)
        {
            if (WasButtonPressed(button, (PlayerIndex)i))
            {
                playerIndex = (PlayerIndex)i;
                return true;
            }
        }
        playerIndex = PlayerIndex.One;
        return false;
    }

    /// <summary>
    /// True while any of the four slots holds the button down.
    /// </summary>
    public bool IsButtonHeld(Buttons button)
    {
        for (int i = 0; i < 4; i++)
        {
            if (GamePadStates[i].IsButtonDown(button))
            {
                return true;
            }
        }
        return false;
    }

    public bool IsButtonHeld(Buttons button, PlayerIndex playerIndex)
    {
        return GamePadStates[(int)playerIndex].IsButtonDown(button);
    }
}
