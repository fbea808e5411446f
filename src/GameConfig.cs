using System.Collections.Generic;
using FloodedRenderEngine.Drawing;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

/// <summary>
/// The screen manager: keeps the stack of screens, updates them from the top, gives input to the
/// top active screen only (none while a screen above it is still leaving), and draws every shown
/// screen whose content has loaded.
/// </summary>
public sealed class GameConfig : DrawableGameComponent
{
    private readonly List<GameScreen> screens = new List<GameScreen>();
    private readonly List<GameScreen> screensToUpdate = new List<GameScreen>();
    private readonly InputManager input = new InputManager();
    private Texture2D blankTexture;

    /// <summary>
    /// Set once the manager's own content has loaded; screens added before then load after it.
    /// </summary>
    public static bool IsLoadComplete;

    public SpriteBatch SpriteBatch { get; private set; }
    public SpriteFont Font { get; private set; }
    public Texture2D SpinnerTexture { get; private set; }
    public Texture2D EmblemTexture { get; private set; }
    public Texture2D FrameTexture { get; private set; }
    public Texture2D ButtonATexture { get; private set; }
    public Texture2D ButtonBTexture { get; private set; }
    public Texture2D ButtonXTexture { get; private set; }

    public ContentManager Content
    {
        get { return Game.Content; }
    }

    public GameConfig(Game game) : base(game)
    {
    }

    protected override void LoadContent()
    {
        SpriteBatch = new SpriteBatch(GraphicsDevice);
        DrawingManager.GraphicsDevice = GraphicsDevice;
        blankTexture = new Texture2D(GraphicsDevice, 1, 1);
        blankTexture.SetData(new[] { Color.White });

        Font = Content.Load<SpriteFont>("Fonts/MenuFont");
        SpinnerTexture = Content.Load<Texture2D>("Screens/Spinner");
        EmblemTexture = Content.Load<Texture2D>("Screens/Badge");
        FrameTexture = Content.Load<Texture2D>("Screens/Frame");
        ButtonATexture = Content.Load<Texture2D>("Buttons/ButtonA");
        ButtonBTexture = Content.Load<Texture2D>("Buttons/ButtonB");
        ButtonXTexture = Content.Load<Texture2D>("Buttons/ButtonX");
        MenuScreen.LoadEntryContent(Content);
        AudioManager.LoadBank(SoundCategory.SFX);
        IsLoadComplete = true;

        foreach (GameScreen screen in screens.ToArray())
        {
            screen.LoadContent();
        }
    }

    protected override void UnloadContent()
    {
        foreach (GameScreen screen in screens)
        {
            screen.UnloadContent();
        }
        MenuScreen.UnloadEntryContent();
    }

    public override void Update(GameTime gameTime)
    {
        float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
        input.UpdateInputStates(elapsed);

        screensToUpdate.Clear();
        screensToUpdate.AddRange(screens);

        bool otherScreenHasFocus = false;
        bool coveredByOtherScreen = false;

        while (screensToUpdate.Count > 0)
        {
            GameScreen screen = screensToUpdate[screensToUpdate.Count - 1];
            screensToUpdate.RemoveAt(screensToUpdate.Count - 1);

            // A screen still loading keeps the focus from the screens below it but does not run.
            if (!screen.IsContentLoaded)
            {
                otherScreenHasFocus = true;
                continue;
            }

            screen.Update(elapsed, otherScreenHasFocus, coveredByOtherScreen);

            // A screen that is leaving takes no input, and the screens below it get none until it
            // is gone.
            if (screen.IsExiting && screens.Contains(screen))
            {
                otherScreenHasFocus = true;
            }

            if (screen.ScreenState == ScreenState.TransitionIn || screen.ScreenState == ScreenState.Active)
            {
                if (!otherScreenHasFocus)
                {
                    screen.HandleInput(input);
                    otherScreenHasFocus = true;
                }
                if (!screen.IsPopup)
                {
                    coveredByOtherScreen = true;
                }
            }
        }
    }

    public override void Draw(GameTime gameTime)
    {
        float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
        List<GameScreen> shown = screens.FindAll(screen => screen.IsContentLoaded && screen.ScreenState != ScreenState.Hidden);

        foreach (GameScreen screen in shown)
        {
            screen.PreRender(elapsed);
        }

        GraphicsDevice.SetRenderTarget(null);
        GraphicsDevice.Clear(Color.Black);

        foreach (GameScreen screen in shown)
        {
            screen.Draw(elapsed);
        }

        DrawingManager.Draw(SpriteBatch);
    }

    /// <summary>
    /// Adds a screen on top; its content loads at once if the manager's own content has loaded.
    /// </summary>
    public void AddScreen(GameScreen screen)
    {
        screen.ScreenManager = this;
        screen.IsExiting = false;
        if (IsLoadComplete)
        {
            screen.LoadContent();
        }
        screens.Add(screen);
    }

    public void RemoveScreen(GameScreen screen)
    {
        if (IsLoadComplete)
        {
            screen.UnloadContent();
        }
        screens.Remove(screen);
        screensToUpdate.Remove(screen);
    }

    public GameScreen[] GetScreens()
    {
        return screens.ToArray();
    }

    /// <summary>
    /// Darkens everything drawn so far on the HUD of the given layer, and the world below it.
    /// </summary>
    public void FadeBackBufferToBlack(float alpha, int layer)
    {
        DrawingManager.DrawOnHudLayer(new DrawRequest(blankTexture, Vector2.Zero, Vector2.Zero, false, true, 0f, new Vector2(GameManager.ScreenSize.X, GameManager.ScreenSize.Y), Color.Black * alpha), layer, DrawingBlendingType.AlphaBlend);
    }

    /// <summary>
    /// Opens the purchase screen; while it loads it holds the focus, so a held button opens one.
    /// </summary>
    public void ShowPurchaseScreen()
    {
        AddScreen(new TitleScreen());
    }
}
