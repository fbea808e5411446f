using System;
using System.Threading;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using FloodedRenderEngine;
using FloodedRenderEngine.Drawing;

/// <summary>
/// Main menu with play, credits and exit, drawing the player's avatar into a render target behind
/// the entries.
/// </summary>
public sealed class MainMenuScreen : MenuScreen
{
    Texture2D overlayTexture;
    Texture2D backgroundTexture;

    bool isLoadingAvatar;
	RenderTarget2D avatarTarget;
	Avatar avatar = new Avatar(GameManager.ActivePlayer, new Point(236, 307));

    public MainMenuScreen()
    {
        bl(TimeSpan.FromSeconds(0.5));
        bk(TimeSpan.FromSeconds(0.5));
    }

    public override void LoadContent()
    {
        // Cleared first so reloading content does not duplicate the three entries.
        GetEntries().Clear();

        MenuEntry play = new MenuEntry(ResourceStrings.GetString(-921618646));
        play.dx(OpenPuzzleSelect);
        GetEntries().Add(play);

        MenuEntry credits = new MenuEntry(ResourceStrings.GetString(-921618658));
        credits.dx(OpenCredits);
        GetEntries().Add(credits);

        MenuEntry exit = new MenuEntry(ResourceStrings.GetString(-921618676));
        exit.dx(ConfirmExit);
        GetEntries().Add(exit);

        overlayTexture = pi().po().Load<Texture2D>(ResourceStrings.GetString(-921618572));
        backgroundTexture = pi().po().Load<Texture2D>(ResourceStrings.GetString(-921618593));

        avatar.LoadContent(pi().po(), pi().pm());
        // The render target takes the overlay's size, so the overlay must load before this line.
        avatarTarget = new RenderTarget2D(pi().pm(), overlayTexture.Width, overlayTexture.Height, false, SurfaceFormat.Color, DepthFormat.Depth24, 0, RenderTargetUsage.DiscardContents);

        base.LoadContent();
    }

    public override void UnloadContent()
    {
        overlayTexture = null;
        backgroundTexture = null;
        avatarTarget = null;

        if (avatar != null)
        {
            avatar.RemoveAvatarDescription();
            avatar = null;
        }

        base.UnloadContent();
    }

    public override void HandleInput(InputManager input)
    {
        // Held, not pressed, so co is called every frame while X stays down in trial mode.
        if (GameManager.IsTrialMode && input.IsButtonHeld(Buttons.X))
        {
            pi().co();
        }

        base.HandleInput(input);
    }

    public override void Update(float deltaSeconds, bool otherScreenHasFocus, bool coveredByOtherScreen)
    {
        bool loadAvatar = false;
        if (avatar != null)
        {
            avatar.Update(deltaSeconds);
            if (avatar.NeedsNewAvatar || !avatar.IsLoadComplete)
            {
                loadAvatar = true;
            }
        }
        // isLoadingAvatar stops a second load thread from starting while one is running.
        if (loadAvatar && !isLoadingAvatar)
        {
            StartAvatarLoad();
        }

        base.Update(deltaSeconds, otherScreenHasFocus, coveredByOtherScreen);
    }

    protected void OpenPuzzleSelect(object sender, PlayerIndexEventArgs e)
    {
        pi().cn(new PuzzleSelectScreen());
    }

    protected void OpenCredits(object sender, PlayerIndexEventArgs e)
    {
        pi().cn(new CreditsScreen());
    }

    protected void ConfirmExit(object sender, PlayerIndexEventArgs e)
    {
        MessageBoxScreen con = new MessageBoxScreen(string.Empty, ResourceStrings.GetString(-921618503), (int)e.GetPlayerIndex(), true);
        con.dj(ExitGame);
        pi().cn(con);
    }

    protected void ExitGame(object sender, PlayerIndexEventArgs e)
    {
        // Exit only when bm is false.
        if (!bm())
        {
            pi().pl().Exit();
            ExitScreen();
        }
    }

    void StartAvatarLoad()
    {
        isLoadingAvatar = true;
        Thread loadThread = new Thread(LoadAvatarTask);
        loadThread.Start();
    }

    public override void PreRender(float deltaSeconds)
    {
        if (avatar != null)
        {
            avatar.Render();
        }

        // Background, avatar and overlay are composed into avatarTarget in this order, so the
        // overlay lies over the avatar; Draw then shows the result.
        DrawingManager.RenderTargetManager.SwitchTo(avatarTarget);

		pi().pp().Begin();
        pi().pp().Draw(backgroundTexture, new Vector2(0, 0), Color.White);
		if (avatar != null)
        {
	        avatar.DrawDirect(new Vector2(337, 361), 0, Color.White, pi().pp());
		}
		pi().pp().Draw(overlayTexture, new Vector2(0, 0), Color.White);
		pi().pp().End();
        // Restores the default target so later drawing goes to the screen.
        DrawingManager.RenderTargetManager.SwitchTo(RenderTargetInstance.Default);

        base.PreRender(deltaSeconds);
    }

    public override void Draw(float transitionAlpha)
    {
        DrawingManager.DrawOnHudLayer(avatarTarget, new Vector2(0, 0), null, Color.White * pj(), 0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0f, 1);

        if (GameManager.IsTrialMode)
        {
			Vector2 strPos = new Vector2(120, GameManager.ScreenSize.Y - 130);
			DrawingManager.DrawOnHudLayer(pi().cd, strPos, null, Color.White * pj(), 0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0f, 1);

	        var on = ResourceStrings.GetString(-921618531);
	        strPos.X += (pi().cd.Width * 1.0f) + 10;
	        strPos.Y = strPos.Y + 5;

	        DrawingManager.DrawOnHudLayer(pi().pq(), on, new Vector2(strPos.X + 2, strPos.Y + 2), new Color(0, 0, 0) * pj(), 0.0f, Vector2.Zero, 0.7f, SpriteEffects.None, 0.0f, 1);
        }

        base.Draw(transitionAlpha);
    }

    protected override void OnCancel()
    {
        // Back on the main menu asks for exit confirmation instead of leaving directly.
        ConfirmExit(null, new PlayerIndexEventArgs(GameManager.ActivePlayer));
    }

    void LoadAvatarTask()
    {
        try
        {
            if (avatar != null)
            {
                if (!avatar.IsLoadComplete || avatar.NeedsNewAvatar)
                {
                    if (!avatar.IsLoadComplete)
                    {
                        avatar.LoadContent(pi().po(), pi().pm());
                    }

                    if (avatar.NeedsNewAvatar)
                    {
                        try
                        {
                            // If looking up the signed-in gamer throws, the description is
                            // requested with null instead.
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
        }

        isLoadingAvatar = false;
    }
}
