/*
 * Shows a splash logo as a popup screen. LoadContent loads the texture on a background thread.
 * Update then fades the logo in, holds it, fades it out, and finally adds a StorageSelectScreen
 * and exits. Input can skip straight to the final fade. The lerpToZero and fadingIn flags select
 * the phase, and lerpToZero is checked first.
 */
using System;
using Arranger;
using FloodedRenderEngine.Drawing;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Threading;

sealed class SplashScreen : GameScreen
{
    Texture2D splashTexture;
    float displayTimeSecondsRemaining;
    float alpha;
    bool lerpToZero;
    Color tint;
    bool fadingIn;

    // CONSTRUCTOR
    public SplashScreen()
    {
       TransitionOnTime = TimeSpan.FromSeconds(.1);
       TransitionOffTime = TimeSpan.FromSeconds(.1);

       IsPopup = true;

       displayTimeSecondsRemaining = 2.0f;
       alpha = 0.0f;
       lerpToZero = false;
       tint = Color.White;
       fadingIn = true;
    }

    //LOAD the content needed for screen
    public override void LoadContent()
    {
        Thread loadThread = new Thread(new ThreadStart(LoadingThreadFunction));
        loadThread.Start();
    }

    public override void UnloadContent()
    {
        splashTexture = null;

        base.UnloadContent();
    }

    /// <summary>
    /// Without input the timeline runs as follows. Alpha rises by elapsed and reaches 1 after one
    /// second. The two-second hold then counts down. The fade-out drops 0.3 per second, taking
    /// about 3.3 seconds. When alpha hits 0, lerpToZero is set and the following update moves on.
    /// </summary>
    public override void Update(float elapsed, bool otherScreenHasFocus, bool coveredByOtherScreen)
    {          
        if (lerpToZero == true)
        {
            if (alpha > 0.0f)
            {
                // The skip fade runs at 0.5 per second from whatever alpha it started at, so it
                // takes two seconds from full opacity.
                alpha = Math.Max(alpha - elapsed * 0.5f, 0.0f);
            }
            if (alpha <= 0.0f)
            {
                alpha = 0.0f;
                // ExitScreen starts a transition-off. IsExiting stops the updates during that
                // transition from adding another StorageSelectScreen.
                if (!IsExiting)
                {
                    LoadNextScreen();
                }
            }
        }
        else if (fadingIn == true)
        {
            if (alpha < 1.0f)
            {
                alpha = Math.Min(alpha + elapsed, 1.0f);
            }
            else
            {
                alpha = 1.0f;
                if (displayTimeSecondsRemaining > 0.0f)
                {
                    displayTimeSecondsRemaining -= elapsed;
                }
                else
                {
                    fadingIn = false;
                    displayTimeSecondsRemaining = 0.0f;
                }
            }
        }
        else if (fadingIn == false)
        {
            if (alpha > 0.0f)
            {
                alpha = Math.Max(alpha - elapsed * 0.3f, 0.0f);
            }
            if (alpha <= 0.0f)
            {
                alpha = 0.0f;
                lerpToZero = true;
            }
        }


        base.Update(elapsed, otherScreenHasFocus, coveredByOtherScreen);
    }

    public override void HandleInput(InputManager input)
    {
        // Once a skip or the final fade has started, input is ignored and base.HandleInput is not
        // called.
        if (lerpToZero == false)
        {
            if (input.WasButtonPressed(Buttons.Start) ||
                input.WasButtonPressed(Buttons.A) ||
                input.WasKeyPressed(Keys.A) ||
                input.WasKeyPressed(Keys.Enter))
            {
                lerpToZero = true;
            }
            base.HandleInput(input);
        }
    }


    public override void Draw(float elapsed)
    {
        DrawingManager.DrawFilledRectangle(1, new Vector2(0,0), new Vector2(GameManager.ScreenSize.X, GameManager.ScreenSize.Y), new Color(1f, 1f, 1f), true);

        // Centres the scaled texture on screen. For example, with a screen width of 1280, a
        // texture 400 wide and ScaleFactor 1.5, X = (1280 - 600) / 2 = 340.
        Vector2 position = new Vector2((GameManager.ScreenSize.X - (splashTexture.Width * GameManager.ScaleFactor)) / 2.0f,
                   (GameManager.ScreenSize.Y - (splashTexture.Height * GameManager.ScaleFactor)) / 2.0f);

        DrawingManager.DrawOnHudLayer(splashTexture, position, null, 
            new Color(255, 255, 255) * alpha, 0f, 
            new Vector2(0,0), GameManager.ScaleFactor, 
            SpriteEffects.None, 0.0f, 1);
       
    }

    private void LoadNextScreen()
    {
        ScreenManager.AddScreen(new StorageSelectScreen());

        ExitScreen();
    }

    private void LoadLogoContentFinished()
    {
        base.LoadContent();
    }

    /// <summary>
    /// Runs on the thread started in LoadContent. base.LoadContent is called only after the splash
    /// texture has loaded.
    /// </summary>
    private void LoadingThreadFunction()
    {

        ContentManager content = ScreenManager.Content;
        splashTexture = content.Load<Texture2D>("Screens/Backgrounds/splashlogo");
        LoadLogoContentFinished();
    }
}
