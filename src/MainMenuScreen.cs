/*
 * Builds the title menu with play, credits and exit entries and draws it over a picture composed
 * offscreen. PreRender draws the background, the player's avatar and the overlay into
 * avatarTarget, which Draw puts on the HUD layer along with a purchase prompt in trial mode.
 * Update watches whether the avatar still needs loading or a new description and, while no load is
 * running, hands that work to a background thread. UnloadContent releases the target and the
 * avatar. Choosing Exit, either from its entry or through cancel, goes through a confirmation box.
 */
using System;
using System.Threading;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using FloodedRenderEngine;
using FloodedRenderEngine.Drawing;

public sealed class MainMenuScreen : MenuScreen
{
    Texture2D overlayTexture;
    Texture2D backgroundTexture;

    /// <summary>
    /// Set on the main thread before the load thread starts, and cleared by that thread when it
    /// finishes without an exception. While it is set, Update starts no further load.
    /// </summary>
    bool isLoadingAvatar;
	RenderTarget2D avatarTarget;
	Avatar avatar = new Avatar(GameManager.ActivePlayer, new Point(236, 307));

    public MainMenuScreen()
    {
        TransitionOffTime = TimeSpan.FromSeconds(0.5);
        TransitionOnTime = TimeSpan.FromSeconds(0.5);
    }

    public override void LoadContent()
    {
        // Clearing first keeps a repeated LoadContent from adding the entries twice. The order of
        // the Add calls fixes their indices as 0, 1 and 2.
        GetEntries().Clear();

        MenuEntry play = new MenuEntry(ResourceStrings.GetString(-921618646));
        play.SubscribeSelected(OpenPuzzleSelect);
        GetEntries().Add(play);

        MenuEntry credits = new MenuEntry(ResourceStrings.GetString(-921618658));
        credits.SubscribeSelected(OpenCredits);
        GetEntries().Add(credits);

        MenuEntry exit = new MenuEntry(ResourceStrings.GetString(-921618676));
        exit.SubscribeSelected(ConfirmExit);
        GetEntries().Add(exit);

        overlayTexture = ScreenManager.Content.Load<Texture2D>(ResourceStrings.GetString(-921618572));
        backgroundTexture = ScreenManager.Content.Load<Texture2D>(ResourceStrings.GetString(-921618593));

        avatar.LoadContent(ScreenManager.Content, ScreenManager.GraphicsDevice);
        // The target matches the overlay's size, so overlayTexture must be loaded before this
        // line. PreRender redraws the target every frame.
        avatarTarget = new RenderTarget2D(ScreenManager.GraphicsDevice, overlayTexture.Width, overlayTexture.Height, false, SurfaceFormat.Color, DepthFormat.Depth24, 0, RenderTargetUsage.DiscardContents);

        base.LoadContent();
    }

    public override void UnloadContent()
    {
        overlayTexture = null;
        backgroundTexture = null;
        avatarTarget.Dispose();
        avatarTarget = null;

        // Update, PreRender and the load thread all check avatar for null, so clearing it here
        // stops them from using it.
        if (avatar != null)
        {
            avatar.RemoveAvatarDescription();
            avatar = null;
        }

        base.UnloadContent();
    }

    public override void HandleInput(InputManager input)
    {
        // Held, not pressed, so ShowPurchaseScreen is called every frame while X stays down in trial mode.
        if (GameManager.IsTrialMode && input.IsButtonHeld(Buttons.X))
        {
            ScreenManager.ShowPurchaseScreen();
        }

        base.HandleInput(input);
    }

    public override void Update(float deltaSeconds, bool otherScreenHasFocus, bool coveredByOtherScreen)
    {
        bool loadAvatar = false;
        if (avatar != null)
        {
            avatar.Update(deltaSeconds);
            // A load is wanted either for the first content load or when the avatar asks for a new
            // description.
            if (avatar.NeedsNewAvatar || !avatar.IsLoadComplete)
            {
                loadAvatar = true;
            }
        }
        if (loadAvatar && !isLoadingAvatar)
        {
            StartAvatarLoad();
        }

        base.Update(deltaSeconds, otherScreenHasFocus, coveredByOtherScreen);
    }

    protected void OpenPuzzleSelect(object sender, PlayerIndexEventArgs e)
    {
        ScreenManager.AddScreen(new PuzzleSelectScreen());
    }

    protected void OpenCredits(object sender, PlayerIndexEventArgs e)
    {
        ScreenManager.AddScreen(new CreditsScreen());
    }

    protected void ConfirmExit(object sender, PlayerIndexEventArgs e)
    {
        // Only accepting the box reaches ExitGame. The box is opened for the player who chose
        // Exit.
        MessageBoxScreen confirmBox = new MessageBoxScreen(string.Empty, ResourceStrings.GetString(-921618503), (int)e.GetPlayerIndex(), true);
        confirmBox.SubscribeAccepted(ExitGame);
        ScreenManager.AddScreen(confirmBox);
    }

    protected void ExitGame(object sender, PlayerIndexEventArgs e)
    {
        // Exit only when IsExiting is false.
        if (!IsExiting)
        {
            ScreenManager.Game.Exit();
            ExitScreen();
        }
    }

    void StartAvatarLoad()
    {
        isLoadingAvatar = true;
        // The thread runs LoadAvatarTask off the game loop, so Update keeps running while the
        // avatar loads.
        Thread loadThread = new Thread(LoadAvatarTask);
        loadThread.Start();
    }

    public override void PreRender(float deltaSeconds)
    {
        if (avatar != null)
        {
            avatar.Render();
        }

        // Inside the target, the overlay is drawn over the avatar and the avatar over the
        // background. Switching back to the default target afterwards lets the rest of the frame
        // draw to it.
        DrawingManager.RenderTargetManager.SwitchTo(avatarTarget);

		ScreenManager.SpriteBatch.Begin();
        ScreenManager.SpriteBatch.Draw(backgroundTexture, new Vector2(0, 0), Color.White);
		if (avatar != null)
        {
	        avatar.DrawDirect(new Vector2(337, 361), 0, Color.White, ScreenManager.SpriteBatch);
		}
		ScreenManager.SpriteBatch.Draw(overlayTexture, new Vector2(0, 0), Color.White);
		ScreenManager.SpriteBatch.End();
        DrawingManager.RenderTargetManager.SwitchTo(RenderTargetInstance.Default);

        base.PreRender(deltaSeconds);
    }

    public override void Draw(float transitionAlpha)
    {
        DrawingManager.DrawOnHudLayer(avatarTarget, new Vector2(0, 0), null, Color.White * TransitionAlpha, 0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0f, 1);

        if (GameManager.IsTrialMode)
        {
			Vector2 strPos = new Vector2(120, GameManager.ScreenSize.Y - 130);
			DrawingManager.DrawOnHudLayer(ScreenManager.ButtonXTexture, strPos, null, Color.White * TransitionAlpha, 0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0f, 1);

	        var prompt = ResourceStrings.GetString(-921618531);
	        strPos.X += (ScreenManager.ButtonXTexture.Width * 1.0f) + 10;
	        strPos.Y = strPos.Y + 5;

	        DrawingManager.DrawOnHudLayer(ScreenManager.Font, prompt, new Vector2(strPos.X + 2, strPos.Y + 2), new Color(0, 0, 0) * TransitionAlpha, 0.0f, Vector2.Zero, 0.7f, SpriteEffects.None, 0.0f, 1);
        }

        base.Draw(transitionAlpha);
    }

    protected override void OnCancel()
    {
        // Cancel opens the same confirmation as the Exit entry, for the active player.
        ConfirmExit(null, new PlayerIndexEventArgs(GameManager.ActivePlayer));
    }

    void LoadAvatarTask()
    {
        try
        {
            if (avatar != null)
            {
                // The conditions are checked again here because Update only asked whether any work
                // was needed.
                if (!avatar.IsLoadComplete || avatar.NeedsNewAvatar)
                {
                    if (!avatar.IsLoadComplete)
                    {
                        avatar.LoadContent(ScreenManager.Content, ScreenManager.GraphicsDevice);
                    }

                    if (avatar.NeedsNewAvatar)
                    {
                        // If reading the signed-in gamer throws, the description is requested with
                        // null instead.
                        try
                        {
                            avatar.BeginGetAvatarDescription(Gamer.SignedInGamers[GameManager.ActivePlayer]);
                        }
                        catch
                        {
                            avatar.BeginGetAvatarDescription(null);
                        }
                    }
                }
            }
        }
        catch
        {
            // A failed load is not retried: isLoadingAvatar stays set, so no new load starts.
            return;
        }

        isLoadingAvatar = false;
    }
}
