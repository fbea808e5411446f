#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Arranger;
using FloodedRenderEngine.Drawing;
#endregion

/// <summary>
/// This is the main type for your game
/// </summary>
public sealed class MainGame : Microsoft.Xna.Framework.Game
{

    GraphicsDeviceManager graphics;
    GameConfig gameScreenManager;

    /// <summary>
    /// Shared clock for animations, only ever increased by Update.
    /// </summary>
    public static float AnimationTime = 0;

    public MainGame()
    {
        graphics = new GraphicsDeviceManager(this);

        Content.RootDirectory = "Content";

        // Added before any Guide call, since Guide.IsTrialMode in OnActivated relies on the gamer
        // services component.
        Components.Add(new Microsoft.Xna.Framework.GamerServices.GamerServicesComponent(this));

        Components.Add(new GameManager(this));

        // The resolution must be set before the back buffer size is read from ScreenSize on the
        // next two lines.
        GameManager.SetResolution(GameManager.ScaledSize.X, GameManager.ScaledSize.Y);

        graphics.PreferredBackBufferWidth = GameManager.ScreenSize.X;
        graphics.PreferredBackBufferHeight = GameManager.ScreenSize.Y;

        AudioManager.Initialize(this, DataManager.SettingsFile);

        // When the player's own music is playing, game music starts paused rather than taking over
        // playback.
        if (!MediaPlayer.GameHasControl) { GameManager.IsMusicPaused = true; }

        // Create the screen manager component.
        gameScreenManager = new GameConfig(this);
        Components.Add(gameScreenManager);
    }

    protected override void OnActivated(object sender, EventArgs args)
    {
        GameManager.IsTrialMode = Guide.IsTrialMode;

        base.OnActivated(sender, args);
    }

    /// <summary>
    /// Requests a save of the game progress before the game closes.
    /// </summary>
    protected override void OnExiting(object sender, System.EventArgs args)
    {
        // Instance may still be null if the game exits before the manager exists, so the save is
        // skipped then.
        if (GameManager.Instance != null)
        {
            GameManager.Instance.RequestSave(true);
        }

        base.OnExiting(sender, args);
    }

    /// <summary>
    /// Allows the game to perform any initialization it needs to before starting to run.
    /// This is where it can query for any required services and load any non-graphic
    /// related content. 
    /// </summary>
    protected override void Initialize()
    {
        // The splash screen is the first screen; it hands over to storage selection on its own.
        SplashScreen ss = new SplashScreen();
        gameScreenManager.AddScreen(ss);

        base.Initialize();
    }

    /// <summary>
    /// LoadContent will be called once per game and is the place to load
    /// all of your content.
    /// </summary>
    protected override void LoadContent()
    {
    }

    /// <summary>
    /// UnloadContent will be called once per game and is the place to unload
    /// all content.
    /// </summary>
    protected override void UnloadContent()
    {
    }

    /// <summary>
    /// Allows the game to run logic such as updating the world,
    /// checking for collisions, gathering input, and playing audio.
    /// </summary>
    /// <param name="gameTime">Provides a snapshot of timing values.</param>
    protected override void Update(GameTime gameTime)
    {
        // Advances at half of real time: after 4 seconds of play AnimationTime has grown by 2.
        AnimationTime = AnimationTime + (float)gameTime.ElapsedGameTime.TotalSeconds * 0.5f;

        base.Update(gameTime);
    }

    /// <summary>
    /// This is called when the game should draw itself.
    /// </summary>
    /// <param name="gameTime">Provides a snapshot of timing values.</param>
    protected override void Draw(GameTime gameTime)
    {
         base.Draw(gameTime);
    }
}
