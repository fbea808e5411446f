/*
 * Shows the credits as a roll that scrolls up the screen and closes when the back button is
 * pressed. Update moves a shared scroll offset upward each frame and wraps it back to the bottom
 * once every line of CreditsText.CreditsLines has passed the top. Draw lays the lines out 40
 * scaled pixels apart from that offset, fades them near the top and bottom bands, and adds a
 * back-button prompt.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using FloodedRenderEngine.Drawing;

sealed class CreditsScreen : GameScreen
{
    /// <summary>
    /// Static, so every CreditsScreen instance shares one offset. The constructor resets it to 85%
    /// of the screen height, so each new screen starts the roll near the bottom.
    /// </summary>
    static float m_scrollOffset = GameManager.ScreenSize.Y;

    public CreditsScreen()
    {
        IsPopup = false;
        TransitionOffTime = TimeSpan.FromSeconds(0.5);
        TransitionOnTime = TimeSpan.FromSeconds(0.5);
        m_scrollOffset = GameManager.ScreenSize.Y * 0.85f;
    }

    public override void LoadContent()
    {
        base.LoadContent();
    }

    public override void UnloadContent()
    {
        base.UnloadContent();
    }

    public override void HandleInput(InputManager input)
    {
        if (input.IsBackPressed(GameManager.ActivePlayer))
        {
            ExitScreen();
        }

        base.HandleInput(input);
    }

    public override void Update(float deltaSeconds, bool otherScreenHasFocus, bool coveredByOtherScreen)
    {
        base.Update(deltaSeconds, otherScreenHasFocus, coveredByOtherScreen);

        // The roll moves up 100 pixels per second, times WidthScale.
        m_scrollOffset -= deltaSeconds * (100.0f * GameManager.WidthScale);
        Int32 numLines = CreditsText.CreditsLines.Length;

        // Wraps once the last line is above the top. With 17 lines and WidthScale 1 the threshold
        // is -680, and the roll restarts at the screen's bottom edge rather than at the
        // constructor's 85%.
        if (m_scrollOffset < -(numLines * (40.0f * GameManager.WidthScale)))
        {
            m_scrollOffset = GameManager.ScreenSize.Y;
        }
    }

    public override void Draw(float transitionAlpha)
    {
        base.Draw(transitionAlpha);

        Vector2 origin = Vector2.Zero;

        Single defaultStringScale = 0.65f * GameManager.ScaleFactor;

        Vector2 position = new Vector2(300 * GameManager.ScaleFactor, m_scrollOffset) + origin;

        for (Int32 i = 0; i < CreditsText.CreditsLines.Length; i++)
        {
            // Lines wholly off screen are not drawn but still advance the position, so the drawn
            // lines keep their spacing.
            if (position.Y < -40 * GameManager.WidthScale || position.Y > GameManager.ScreenSize.Y)
            {
                position.Y = position.Y + 40 * GameManager.WidthScale;
                continue;
            }


	        float depthAlphaMultiplier;

	        Single minPos = 260 * GameManager.HeightScale;
	        Single maxPos = 820 * GameManager.HeightScale;
	        Single posDiv = (40) * GameManager.HeightScale;

	        if (position.Y - origin.Y < minPos)
	        {
		        // With HeightScale 1, a line at Y 240 gets (240 - 220) / 40 = 0.5 alpha, and a
		        // line at Y 220 or less gets 0.
		        Single alphaPos = (position.Y - origin.Y) - (minPos - posDiv);
		        depthAlphaMultiplier = Math.Max(0, alphaPos / posDiv);
	        }
	        else if (position.Y - origin.Y > maxPos)
	        {
		        // This mirrors the top fade: Y 840 gives (860 - 840) / 40 = 0.5, and Y 860 or more
		        // gives 0.
		        Single alphaPos = (maxPos + posDiv) - (position.Y - origin.Y);
		        depthAlphaMultiplier = Math.Max(0, alphaPos / posDiv);
	        }
	        else
	        {
		        depthAlphaMultiplier = 1.0f;
	        }

	        string str = CreditsText.CreditsLines[i];
	        // Empty entries are blank spacer rows: nothing is drawn, but the position still
	        // advances.
	        if (str != string.Empty)
	        {
            	DrawingManager.DrawOnHudLayer(ScreenManager.Font, str, position, new Color(0.0f, 0.0f, 0.0f) * depthAlphaMultiplier * TransitionAlpha, 0.0f, Vector2.Zero, defaultStringScale, SpriteEffects.None, 0.0f, 1);
	        }

	        position.Y = position.Y + 40 * GameManager.WidthScale;
        }

        Vector2 strPos = new Vector2(150, GameManager.ScreenSize.Y - 100);
        DrawingManager.DrawOnHudLayer(ScreenManager.ButtonBTexture, strPos, null, Color.White * TransitionAlpha, 0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0f, 1);

        string prompt = ResourceStrings.GetString(-921619137);
        strPos.X += (ScreenManager.ButtonBTexture.Width * 1.0f) + 10;
        strPos.Y = strPos.Y + 5;
        DrawingManager.DrawOnHudLayer(ScreenManager.Font, prompt, strPos, Color.Black * TransitionAlpha, 0.0f, Vector2.Zero, 0.7f, SpriteEffects.None, 0.0f, 1);
   }
}
