using System;
using FloodedRenderEngine.Drawing;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

/// <summary>
/// One line of a menu: its text, drawn on the HUD with the screen manager's font, and the event
/// raised when it is chosen. The selected entry grows and sits on the shared selection bar.
/// </summary>
public sealed class MenuEntry
{
    private static Texture2D selectionTexture;

    private readonly string text;
    private float selectionFade;
    private event EventHandler<PlayerIndexEventArgs> Selected;

    public MenuEntry(string text)
    {
        this.text = text;
    }

    public static void LoadContent(ContentManager content)
    {
        selectionTexture = content.Load<Texture2D>("Screens/MenuEntry");
    }

    public static void UnloadContent()
    {
        selectionTexture = null;
    }

    public void SubscribeSelected(EventHandler<PlayerIndexEventArgs> handler)
    {
        Selected += handler;
    }

    public void OnSelectEntry(PlayerIndex playerIndex)
    {
        if (Selected != null)
        {
            Selected(this, new PlayerIndexEventArgs(playerIndex));
        }
    }

    /// <summary>
    /// The selection fades in over a quarter second and out again when the entry loses it.
    /// </summary>
    public void Update(MenuScreen screen, bool selected, float elapsed)
    {
        float fadeSpeed = elapsed * 4f;
        selectionFade = selected ? Math.Min(selectionFade + fadeSpeed, 1f) : Math.Max(selectionFade - fadeSpeed, 0f);
    }

    /// <summary>
    /// Draws the text centred on the position.
    /// </summary>
    public void Draw(MenuScreen screen, Vector2 position, bool selected, float elapsed)
    {
        SpriteFont font = screen.ScreenManager.Font;
        float alpha = screen.TransitionAlpha;
        DrawingManager.DrawOnHudLayer(selectionTexture, position, null, Color.White * alpha * selectionFade, 0f, new Vector2(selectionTexture.Width, selectionTexture.Height) * 0.5f, 1f, SpriteEffects.None, 0f, 1);
        float scale = 0.8f + selectionFade * 0.1f;
        DrawingManager.DrawOnHudLayer(font, text, position, Color.Black * alpha, 0f, font.MeasureString(text) * 0.5f, scale, SpriteEffects.None, 0f, 1);
    }
}
