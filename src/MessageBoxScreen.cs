/*
 * A popup that darkens the screens below it and draws a framed title, a message and, optionally,
 * button prompts, all on HUD layer 1 and faded by TransitionAlpha. HandleInput reads confirm or
 * back either from any player (negative controllingPlayer) or from one fixed player. Confirm plays
 * a sound, raises Accepted with that player, then exits; back plays a different sound and exits.
 * Because IsPopup is set, GameConfig does not mark the screens beneath as covered, so they stay
 * shown rather than transitioning out.
 */
using System;
using FloodedRenderEngine.Drawing;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

/// <summary>
/// A popup with a title and a message over the darkened screens below. Confirm raises Accepted and
/// closes it, back only closes it. ControllingPlayer -1 takes any player's input.
/// </summary>
public sealed class MessageBoxScreen : GameScreen
{
    private readonly string title;
    private readonly string message;
    private readonly int controllingPlayer;
    private readonly bool includeUsageText;
    private event EventHandler<PlayerIndexEventArgs> Accepted;

    public MessageBoxScreen(string title, string message)
        : this(title, message, -1)
    {
    }

    public MessageBoxScreen(string title, string message, int controllingPlayer)
        : this(title, message, controllingPlayer, false)
    {
    }

    /// <summary>
    /// With includeUsageText the box shows the confirm and back buttons under the message.
    /// </summary>
    public MessageBoxScreen(string title, string message, int controllingPlayer, bool includeUsageText)
    {
        this.title = title;
        this.message = message;
        this.controllingPlayer = controllingPlayer;
        this.includeUsageText = includeUsageText;
        IsPopup = true;
        TransitionOnTime = TimeSpan.FromSeconds(0.2);
        TransitionOffTime = TimeSpan.FromSeconds(0.2);
    }

    public void SubscribeAccepted(EventHandler<PlayerIndexEventArgs> handler)
    {
        Accepted += handler;
    }

    public override void HandleInput(InputManager input)
    {
        // With a negative controllingPlayer the index passed to Accepted is
        // GameManager.ActivePlayer; otherwise the number is cast directly, so 1 gives the
        // PlayerIndex whose value is 1.
        PlayerIndex playerIndex = controllingPlayer < 0 ? GameManager.ActivePlayer : (PlayerIndex)controllingPlayer;
        bool confirmed = controllingPlayer < 0 ? input.IsConfirmPressed() : input.IsConfirmPressed(playerIndex);
        bool cancelled = controllingPlayer < 0 ? input.IsBackPressed() : input.IsBackPressed(playerIndex);

        // Confirm is tested first, so if both buttons register in one frame only the accept path
        // runs.
        if (confirmed)
        {
            AudioManager.PlaySound(SoundCategory.SFX, ResourceStrings.GetString(-921619237));
            if (Accepted != null)
            {
                // Accepted is raised before ExitScreen, so handlers run while the box is still on
                // the stack.
                Accepted(this, new PlayerIndexEventArgs(playerIndex));
            }
            // With a 0.2 s off time ExitScreen only sets IsExiting; from then on GameConfig gives
            // this screen no input, so Accepted cannot fire twice during the fade-out.
            ExitScreen();
        }
        else if (cancelled)
        {
            AudioManager.PlaySound(SoundCategory.SFX, ResourceStrings.GetString(-921619251));
            ExitScreen();
        }
    }

    public override void Draw(float elapsed)
    {
        // At full alpha the screens below get 60% black; halfway through a transition, 30%.
        ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 0.6f, 1);

        Texture2D frame = ScreenManager.FrameTexture;
        SpriteFont font = ScreenManager.Font;
        Vector2 center = new Vector2(GameManager.ScreenSize.X, GameManager.ScreenSize.Y) * 0.5f;
        Color textColor = Color.Black * TransitionAlpha;

        DrawingManager.DrawOnHudLayer(frame, center, null, Color.White * TransitionAlpha, 0f, new Vector2(frame.Width, frame.Height) * 0.5f, 1f, SpriteEffects.None, 0f, 1);
        DrawingManager.DrawOnHudLayer(font, title, center - new Vector2(0f, 120f), textColor, 0f, font.MeasureString(title) * 0.5f, 0.8f, SpriteEffects.None, 0f, 1);
        DrawingManager.DrawOnHudLayer(font, message, center, textColor, 0f, font.MeasureString(message) * 0.5f, 0.7f, SpriteEffects.None, 0f, 1);

        if (includeUsageText)
        {
            // The first prompt starts 190 px left of and 120 px below centre; the second sits 195
            // px to its right.
            Vector2 position = center + new Vector2(-190f, 120f);
            DrawPrompt(ScreenManager.ButtonATexture, ResourceStrings.GetString(-921618788), position, font, textColor);
            DrawPrompt(ScreenManager.ButtonBTexture, ResourceStrings.GetString(-921619137), position + new Vector2(195f, 0f), font, textColor);
        }
    }

    private void DrawPrompt(Texture2D button, string text, Vector2 position, SpriteFont font, Color textColor)
    {
        DrawingManager.DrawOnHudLayer(button, position, null, Color.White * TransitionAlpha, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0f, 1);
        // Both draws use a zero origin, so the label is anchored at its top-left, 10 px past the
        // button's width and 5 px lower.
        DrawingManager.DrawOnHudLayer(font, text, position + new Vector2(button.Width + 10f, 5f), textColor, 0f, Vector2.Zero, 0.6f, SpriteEffects.None, 0f, 1);
    }
}
