/*
 * Shows the title image over a backdrop and handles two inputs. A opens the marketplace for the
 * signed-in player who pressed it, or shows a message box when that is not possible. B or Back
 * leaves the screen, or quits the game once RemainingTime has run out. Content loads on a
 * background thread, with base.LoadContent called only after the texture has loaded, and listeners
 * attach through the Add and Remove methods to be told before the screen exits.
 */
using System;
using System.Text;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using FloodedRenderEngine.Drawing;

public sealed class TitleScreen : GameScreen
{
    private Texture2D titleTexture;

    private event EventHandler<EventArgs> BackPressed;
    private event EventHandler<EventArgs> MarketplaceOpened;

    public TitleScreen()
    {
        TransitionOnTime = TimeSpan.FromSeconds(0.5);
        TransitionOffTime = TimeSpan.FromSeconds(0.5);
    }

    public void AddBackPressedHandler(EventHandler<EventArgs> handler)
    {
        BackPressed += handler;
    }

    public void RemoveBackPressedHandler(EventHandler<EventArgs> handler)
    {
        BackPressed -= handler;
    }

    public void AddMarketplaceHandler(EventHandler<EventArgs> handler)
    {
        MarketplaceOpened += handler;
    }

    public void RemoveMarketplaceHandler(EventHandler<EventArgs> handler)
    {
        MarketplaceOpened -= handler;
    }

    public override void LoadContent()
    {
        new Thread(new ThreadStart(LoadContentInBackground)).Start();
    }

    public override void UnloadContent()
    {
        titleTexture = null;
        base.UnloadContent();
    }

    public override void HandleInput(InputManager input)
    {
        // Starts with ActivePlayer; among the signed-in gamers who pressed A, the last one in the
        // list wins.
        PlayerIndex playerIndex = GameManager.ActivePlayer;
        if (input.WasButtonPressed(Buttons.A) || input.WasKeyPressed(Keys.A))
        {
            for (int i = 0; i < Gamer.SignedInGamers.Count; i++)
            {
                PlayerIndex gamerIndex = Gamer.SignedInGamers[i].PlayerIndex;
                if (input.WasButtonPressed(Buttons.A, gamerIndex) || input.WasKeyPressed(Keys.A, gamerIndex))
                {
                    playerIndex = gamerIndex;
                }
            }

            // The indexer gives null for a slot with no signed-in gamer, which the checks below
            // handle.
            SignedInGamer gamer = Gamer.SignedInGamers[playerIndex];
            if (gamer != null && gamer.IsSignedInToLive && gamer.Privileges.AllowPurchaseContent)
            {
                // Listeners are notified only while the screen is not already exiting, so a press
                // during the exit transition does not notify them again.
                if (MarketplaceOpened != null && !IsExiting)
                {
                    MarketplaceOpened(this, EventArgs.Empty);
                }
                Guide.ShowMarketplace(playerIndex);
                ExitScreen();
                return;
            }

            MessageBoxScreen messageBox;
            // The message differs for a gamer who is absent or offline and for one who lacks the
            // purchase privilege.
            if (gamer == null || !gamer.IsSignedInToLive)
            {
                messageBox = new MessageBoxScreen(ResourceStrings.GetString(-921619773), ResourceStrings.GetString(-921619650));
                ScreenManager.AddScreen(messageBox);
                return;
            }

            messageBox = new MessageBoxScreen(ResourceStrings.GetString(-921619773), ResourceStrings.GetString(-921619591));
            ScreenManager.AddScreen(messageBox);
            return;
        }

        if (input.WasButtonPressed(Buttons.B) || input.WasButtonPressed(Buttons.Back))
        {
            if (GameManager.RemainingTime <= 0f)
            {
                ScreenManager.Game.Exit();
                return;
            }
            if (BackPressed != null && !IsExiting)
            {
                BackPressed(this, EventArgs.Empty);
            }
            ExitScreen();
        }
    }

    public override void Update(float gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
    {
        base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
    }

    public override void Draw(float gameTime)
    {
        // Squaring eases the motion, so at a transition position of 1 the title sits 20 pixels
        // above centre.
        float transitionOffset = (float)Math.Pow(TransitionPosition, 2d);
        float offsetY = -transitionOffset * 20f;

        // The backdrop is drawn only while BackgroundScreen is visible and both of its textures
        // are loaded.
        if (BackgroundScreen.IsVisible && ScreenManager != null && ScreenManager.SpinnerTexture != null && ScreenManager.EmblemTexture != null)
        {
            DrawingManager.DrawFilledRectangle(2, new Rectangle(0, 0, GameManager.ScreenSize.X, GameManager.ScreenSize.Y), new Color(45, 79, 127) * TransitionAlpha, true, DrawingBlendingType.AlphaBlend);
            DrawingManager.DrawOnLayer(new DrawRequest(ScreenManager.SpinnerTexture, new Vector2(937f, 211f), new Vector2(0.5f), true, true, MainGame.AnimationTime, Vector2.One, Color.White * TransitionAlpha), 2, DrawingBlendingType.AlphaBlend);
            DrawingManager.DrawOnLayer(new DrawRequest(ScreenManager.EmblemTexture, new Vector2(936f, 441f), new Vector2(0.5f), true, true, 0f, Vector2.One, Color.White * TransitionAlpha), 2, DrawingBlendingType.AlphaBlend);
        }

        // The origin is the texture's centre, so the title is centred on the screen.
        DrawingManager.DrawOnHudLayer(titleTexture, new Vector2(GameManager.ScreenSize.X * 0.5f, GameManager.ScreenSize.Y * 0.5f + offsetY), null, Color.White * TransitionAlpha, 0f, new Vector2(titleTexture.Width * 0.5f, titleTexture.Height * 0.5f), 1f, SpriteEffects.None, 0f, 1);
    }

    private void FinishLoadContent()
    {
        base.LoadContent();
    }

    private void LoadContentInBackground()
    {
        // Runs on a worker thread; base.LoadContent is called only after the texture has loaded.
        titleTexture = ScreenManager.Content.Load<Texture2D>(ResourceStrings.GetString(-921619641));
        FinishLoadContent();
    }
}
