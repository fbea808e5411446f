using System;
using FloodedRenderEngine.Drawing;
using Microsoft.Xna.Framework;

/// <summary>
/// The plain backdrop behind the menus, at the back of every screen. It is never covered, so it
/// stays on while screens open over it.
/// </summary>
public sealed class BackgroundScreen : GameScreen
{
    /// <summary>
    /// Switched off by the screens that take over from the start-up screens.
    /// </summary>
    public static new bool IsActive;

    /// <summary>
    /// True while the backdrop is loaded and shown.
    /// </summary>
    public static bool IsVisible;

    public BackgroundScreen()
    {
        TransitionOnTime = TimeSpan.FromSeconds(0.5);
        TransitionOffTime = TimeSpan.FromSeconds(0.5);
    }

    public override void LoadContent()
    {
        IsVisible = true;
        base.LoadContent();
    }

    public override void UnloadContent()
    {
        IsVisible = false;
        base.UnloadContent();
    }

    public override void Update(float elapsed, bool otherScreenHasFocus, bool coveredByOtherScreen)
    {
        base.Update(elapsed, otherScreenHasFocus, false);
    }

    public override void Draw(float elapsed)
    {
        DrawingManager.DrawFilledRectangle(9, Vector2.Zero, new Vector2(GameManager.ScreenSize.X, GameManager.ScreenSize.Y), new Color(236, 240, 246) * TransitionAlpha, true);
    }
}
