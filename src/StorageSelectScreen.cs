/*
 * Start screen that fades in a logo and waits for a signed-in player with a connected gamepad to
 * press A or Start, or the A or Enter key. It then opens the storage selector for that player.
 * Once a device is returned, it sets up the game manager and audio, counts down exitDelay, adds
 * the background and main menu screens and exits. Flags carry the flow: HandleInput requests the
 * selector, Draw shows the wait text, Update opens the selector, and the selector callback ends
 * the wait. Textures load on a separate thread, which also runs the base LoadContent.
 */
using System;
using System.Threading;
using FloodedRenderEngine.Drawing;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

internal sealed class StorageSelectScreen : GameScreen
{
	private Texture2D logoTexture;
	
	private Texture2D promptTexture;
	
	private Texture2D extraTexture;
	
	/// <summary>
	/// Counted down by elapsed only after a device is chosen; when it drops below 0, the main menu
	/// opens.
	/// </summary>
	private float exitDelay;
	
	/// <summary>
	/// Logo alpha, rising by 0.5 per unit of elapsed, so it reaches 1 after 2 units.
	/// </summary>
	private float fadeIn;
	
	private bool waitingForStorage;
	
	private Vector2 center;
	
	private Rectangle screenBounds;
	
	/// <summary>
	/// While true, the press prompt is hidden and the wait text is drawn.
	/// </summary>
	private bool selectingDevice;
	
	/// <summary>
	/// Set by Draw once the wait text has been drawn; Update opens the selector only after that.
	/// </summary>
	private bool promptShown;
	
	private bool selectorRequested;
	
	/// <summary>
	/// True from opening the selector until its callback completes, so the selector is not opened
	/// twice.
	/// </summary>
	private bool selectorOpen;
	
	private bool exitRequested;
	
	private int pressedPlayer;
	
	/// <summary>
	/// -1 while no player has been accepted.
	/// </summary>
	private int controllingPlayer = -1;
	
	public StorageSelectScreen()
	{
		this.TransitionOffTime = TimeSpan.FromSeconds(1.0);
		this.TransitionOnTime = TimeSpan.FromSeconds(1.0);
		exitDelay = 2f;
		fadeIn = 0f;
		waitingForStorage = true;
		exitRequested = false;
		center = new Vector2((float)GameManager.ScreenSize.X * 0.5f, (float)GameManager.ScreenSize.Y * 0.5f);
		screenBounds = new Rectangle(0, 0, GameManager.ScreenSize.X, GameManager.ScreenSize.Y);
		this.IsPopup = true;
	}
	
	public override void LoadContent()
	{
		// base.LoadContent is deferred to the loader thread and runs after both textures load.
		new Thread(LoadTextures).Start();
	}
	
	public override void UnloadContent()
	{
		logoTexture = null;
		promptTexture = null;
		extraTexture = null;
		base.UnloadContent();
	}
	
	public override void Update(float elapsed, bool otherScreenHasFocus, bool coveredByOtherScreen)
	{
		if (waitingForStorage)
		{
			fadeIn = Math.Min(fadeIn + elapsed * 0.5f, 1f);
		}
		else
		{
			exitDelay -= elapsed;
			// IsExiting and exitRequested stop the menu screens from being added again on later
			// frames.
			if (exitDelay < 0.0f && !this.IsExiting && !exitRequested)
			{
				OpenMainMenu();
			}
		}
		// When OpenMainMenu ran earlier in this same Update, the screen exits in that frame and
		// the flag is cleared.
		if (exitRequested)
		{
			ExitScreen();
			exitRequested = false;
		}
		if (waitingForStorage && selectorRequested && promptShown && !selectorOpen && !Guide.IsVisible)
		{
			try
			{
				selectorRequested = false;
				selectingDevice = true;
				StorageDevice.BeginShowSelector((PlayerIndex)controllingPlayer, OnStorageSelected, null);
				selectorOpen = true;
			}
			catch
			{
				// If opening the selector throws, the wait text is hidden again and no player is
				// chosen, so the next press asks for the selector again.
				selectingDevice = false;
				controllingPlayer = -1;
			}
		}
		base.Update(elapsed, otherScreenHasFocus, coveredByOtherScreen);
	}
	
	public override void HandleInput(InputManager input)
	{
		// Input is read while storage is pending and controllingPlayer is -1 or 0.
		if (waitingForStorage && controllingPlayer < 1)
		{
			pressedPlayer = -1;
			var playerIndex = PlayerIndex.One;
			// Because && binds tighter than ||, the controllingPlayer < 0 test applies only to the
			// Enter key check.
			if (input.TryFindButtonPress(Buttons.A, out playerIndex) || input.TryFindButtonPress(Buttons.Start, out playerIndex) || input.TryFindKeyPress(Keys.A, out playerIndex) || input.TryFindKeyPress(Keys.Enter, out playerIndex) && controllingPlayer < 0)
			{
				pressedPlayer = (int)playerIndex;
				// A player who is not signed in, or whose gamepad is disconnected, gets the
				// sign-in guide instead: one pane, with offline accounts allowed.
				if (Gamer.SignedInGamers[playerIndex] != null && GamePad.GetCapabilities(playerIndex).IsConnected)
				{
					if (!Guide.IsVisible)
					{
						controllingPlayer = pressedPlayer;
						selectorRequested = true;
						selectingDevice = true;
					}
				}
				else if (!Guide.IsVisible)
				{
					Guide.ShowSignIn(1, false);
				}
			}
			base.HandleInput(input);
		}
	}
	
	public override void Draw(float elapsed)
	{
		if (this.ScreenState == ScreenState.TransitionIn)
		{
			DrawingManager.DrawFilledRectangle(1, Vector2.Zero, new Vector2(GameManager.ScreenSize.X, GameManager.ScreenSize.Y), new Color(1f, 1f, 1f), true, DrawingBlendingType.AlphaBlend);
		}
		var alpha = 0f;
		if (waitingForStorage)
		{
			alpha = fadeIn;
		}
		else
		{
			// After storage is chosen, the logo fades with the transition: fadeIn 1 at position
			// 0.25 gives alpha 0.75.
			alpha = MathHelper.Clamp(fadeIn * (1f - TransitionPosition), 0f, 1f);
		}
		DrawingManager.DrawFilledRectangle(1, new Rectangle(0, 0, GameManager.ScreenSize.X, GameManager.ScreenSize.Y), new Color(45, 79, 127) * this.TransitionAlpha, true, DrawingBlendingType.AlphaBlend);
		DrawingManager.DrawOnLayer(new DrawRequest(ScreenManager.SpinnerTexture, new Vector2(937f, 211f), new Vector2(0.5f), true, true, MainGame.AnimationTime, Vector2.One, Color.White * this.TransitionAlpha), 1, DrawingBlendingType.AlphaBlend);
		DrawingManager.DrawOnLayer(new DrawRequest(ScreenManager.EmblemTexture, new Vector2(936f, 441f), new Vector2(0.5f), true, true, 0f, Vector2.One, Color.White * this.TransitionAlpha), 1, DrawingBlendingType.AlphaBlend);
		var tint = new Color(1f, 1f, 1f) * alpha;
		DrawingManager.DrawOnHudLayer(logoTexture, center, null, tint, 0f, new Vector2((int)(logoTexture.Width * 0.5f), (int)(logoTexture.Height * 0.5f)), GameManager.ScaleFactor, SpriteEffects.None, 0f, 1);
		// The press prompt needs the game to be loaded or debug mode to be on, and no selection or
		// exit in progress.
		if (!selectingDevice && !exitRequested && (GameManager.IsLoaded || GameManager.IsDebugMode))
		{
			DrawingManager.DrawOnHudLayer(promptTexture, new Vector2((float)GameManager.ScreenSize.X - (250f + (float)promptTexture.Width) * GameManager.ScaleFactor, (float)GameManager.ScreenSize.Y - (100f + (float)promptTexture.Height) * GameManager.ScaleFactor), null, tint, 0f, Vector2.Zero, GameManager.ScaleFactor, SpriteEffects.None, 0f, 1);
			DrawingManager.DrawOnHudLayer(ScreenManager.Font, ResourceStrings.GetString(-921618550), new Vector2((float)GameManager.ScreenSize.X - (200f + (float)promptTexture.Width) * GameManager.ScaleFactor, (float)GameManager.ScreenSize.Y - (95f + (float)promptTexture.Height) * GameManager.ScaleFactor), new Color(0f, 0f, 0f) * (1f - TransitionPosition), 0f, Vector2.Zero, GameManager.ScaleFactor * 0.7f, SpriteEffects.None, 0f, 1);
		}
		if (selectingDevice || exitRequested)
		{
			promptShown = true;
			var text = ResourceStrings.GetString(-921620419);
			DrawingManager.DrawOnHudLayer(ScreenManager.Font, text, new Vector2((float)GameManager.ScreenSize.X * 0.5f, (float)GameManager.ScreenSize.Y - 220f * GameManager.ScaleFactor), new Color(0f, 0f, 0f) * (1f - TransitionPosition) * 0.3f, 0f, ScreenManager.Font.MeasureString(text) * 0.5f, GameManager.ScaleFactor * 0.6f, SpriteEffects.None, 0f, 1);
		}
	}
	
	protected void OnStorageSelected(IAsyncResult result)
	{
		if (result.IsCompleted)
		{
			// EndShowSelector returns null when no device is chosen. In that case the player
			// choice is cleared, so a new press starts over.
			selectorOpen = false;
			var storageDevice = StorageDevice.EndShowSelector(result);
			if (storageDevice != null)
			{
				GameManager.ActivePlayer = (PlayerIndex)controllingPlayer;
				GameManager.Instance.Setup(ScreenManager.Content, storageDevice);
				AudioManager.SetGlobalVariables();
				// Cleared last, after setup, because Update starts the exit countdown as soon as
				// this is false.
				waitingForStorage = false;
				return;
			}
			selectingDevice = false;
			controllingPlayer = -1;
		}
	}
	
	private void OpenMainMenu()
	{
		ScreenManager.AddScreen(new BackgroundScreen());
		// The background is added inactive before the main menu is stacked above it.
		BackgroundScreen.IsActive = false;
		ScreenManager.AddScreen(new MainMenuScreen());
		exitRequested = true;
	}
	
	private void CompleteLoading()
	{
		base.LoadContent();
	}
	
	/// <summary>
	/// Runs on the thread started in LoadContent.
	/// </summary>
	private void LoadTextures()
	{
		var contentManager = ScreenManager.Content;
		logoTexture = contentManager.Load<Texture2D>(ResourceStrings.GetString(-921618437));
		promptTexture = contentManager.Load<Texture2D>(ResourceStrings.GetString(-921620333));
		CompleteLoading();
	}
}
