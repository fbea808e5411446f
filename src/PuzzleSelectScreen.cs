/*
 * Shows the puzzles of GameManager.PuzzleList as a scrolling grid of thumbnails and opens the
 * chosen one in a PuzzleScreen. LoadContent hands texture loading to a background thread, which
 * calls the base LoadContent only after all six textures are set. Draw draws nothing until
 * IsContentLoaded is true. HandleInput moves selectedIndex over the flat list, one step for left
 * and right and one row for up and down, then moves scrollRow so the selection stays in view. Draw
 * sets the grid to 6 columns and 3 visible rows, and HandleInput uses whatever Draw last set.
 */
using System;
using System.Threading;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using FloodedRenderEngine.Drawing;

/// <summary>
/// Grid of puzzles where each puzzle opens only once the one before it has a nonzero TimeTicks, unless
/// every puzzle is unlocked.
/// </summary>
sealed class PuzzleSelectScreen : GameScreen
{
    bool allPuzzlesUnlocked;
    /// <summary>
    /// Index into PuzzleItems. Its row is selectedIndex / columns and its column is selectedIndex %
    /// columns.
    /// </summary>
    int selectedIndex;
    /// <summary>
    /// First visible row. The visible items run from scrollRow * columns to scrollRow * columns +
    /// visibleRows * columns - 1.
    /// </summary>
    int scrollRow;

    Texture2D backdropTexture;
    Texture2D arrowTexture;
    Texture2D slotTexture;
    Texture2D frameTexture;
    Texture2D highlightTexture;
    Texture2D lockTexture;

    /// <summary>
    /// These are starting values only. Draw replaces them with 3 rows of 6 the first time it draws,
    /// so until the content has loaded, HandleInput steps and scrolls with 5 columns and 4 rows.
    /// </summary>
    int visibleRows = 4;
    int columns = 5;

    public PuzzleSelectScreen()
    {
        scrollRow = 0;
        selectedIndex = 0;

        TransitionOffTime = TimeSpan.FromSeconds(0.5);
        TransitionOnTime = TimeSpan.FromSeconds(0.5);
    }

    public override void LoadContent()
    {
        // With GameConfig.IsLoadComplete false no textures load and base.LoadContent is never reached from
        // here.
        if (!GameConfig.IsLoadComplete)
        {
            return;
        }

        // LoadContent returns at once; the textures are assigned on this thread while the game
        // keeps running.
        Thread loadThread = new Thread(ThreadTask);
        loadThread.Start();
    }

    public override void UnloadContent()
    {
        backdropTexture = null;
        arrowTexture = null;
        slotTexture = null;
        frameTexture = null;
        highlightTexture = null;
        lockTexture = null;

        base.UnloadContent();
    }

    public override void HandleInput(InputManager input)
    {
        if (input.IsBackPressed(GameManager.ActivePlayer))
        {
            AudioManager.PlaySound(SoundCategory.SFX, ResourceStrings.GetString(-921619251));
            ExitScreen();
        }
        else if (input.IsConfirmPressed(GameManager.ActivePlayer))
        {
            {
                // This guards against an index past the list, so confirm on an empty list does
                // nothing.
                if (selectedIndex < GameManager.PuzzleList.PuzzleItems.Count)
                {
                    AudioManager.PlaySound(SoundCategory.SFX, ResourceStrings.GetString(-921619237));

                    // The first puzzle is always open; any other needs the previous puzzle's TimeTicks to
                    // be nonzero, the same rule Draw uses for the lock icon.
                    if (selectedIndex <= 0 || allPuzzlesUnlocked || GameManager.PuzzleList.PuzzleItems[selectedIndex - 1].SavedPuzzle.TimeTicks != 0)
                    {
                        // In trial mode only indices 0 to 3 can be played; higher ones call ShowPurchaseScreen
                        // instead of opening the puzzle.
                        if (GameManager.IsTrialMode && selectedIndex >= 4)
                        {
                            ScreenManager.ShowPurchaseScreen();
                        }
                        else
                        {
                            // The chosen item is passed to the new screen, which is added to the
                            // ScreenManager.
                            ScreenManager.AddScreen(new PuzzleScreen(GameManager.PuzzleList.PuzzleItems[selectedIndex]));
                        }
                    }
                }
            }
        }
        else if (input.WasButtonPressed(Buttons.LeftThumbstickLeft, GameManager.ActivePlayer) || input.WasButtonPressed(Buttons.DPadLeft, GameManager.ActivePlayer))
        {
            {
                // Left moves through the flat list, so at the start of a row it goes to the end of
                // the row above: with 6 columns, index 6 becomes 5.
                selectedIndex = Math.Max(0, selectedIndex - 1);
            }
        }
        else if (input.WasButtonPressed(Buttons.LeftThumbstickRight, GameManager.ActivePlayer) || input.WasButtonPressed(Buttons.DPadRight, GameManager.ActivePlayer))
        {
            {
                selectedIndex = Math.Min(GameManager.PuzzleList.PuzzleItems.Count - 1, selectedIndex + 1);
            }
        }
        else if (input.WasButtonPressed(Buttons.LeftThumbstickUp, GameManager.ActivePlayer) || input.WasButtonPressed(Buttons.DPadUp, GameManager.ActivePlayer))
        {
            {
                // Up stops at 0 instead of keeping the column: with 6 columns, index 3 becomes 0.
                selectedIndex = Math.Max(0, selectedIndex - columns);
            }
        }
        else if (input.WasButtonPressed(Buttons.LeftThumbstickDown, GameManager.ActivePlayer) || input.WasButtonPressed(Buttons.DPadDown, GameManager.ActivePlayer))
        {
            {
                // Down stops at the last item: with 14 puzzles and 6 columns, index 10 becomes 13,
                // not 16.
                selectedIndex = Math.Min(GameManager.PuzzleList.PuzzleItems.Count - 1, selectedIndex + columns);
            }
        }

        // One row per frame is enough because a single press moves at most one row. With 6 columns
        // and 3 rows at scrollRow 0, index 18 gives 18 > 17 and scrolls to row 1. Going left from
        // index 6 at scrollRow 1 gives 5 - 6 < 0 and scrolls back to row 0.
        if (selectedIndex - (scrollRow * columns) > (visibleRows * columns) - 1)
        {
            scrollRow++;
        }
        else if (selectedIndex - (scrollRow * columns) < 0)
        {
            scrollRow--;
        }

        base.HandleInput(input);
    }

    public override void Update(float deltaSeconds, bool otherScreenHasFocus, bool coveredByOtherScreen)
    {
        base.Update(deltaSeconds, otherScreenHasFocus, coveredByOtherScreen);
    }

    public override void Draw(float transitionAlpha)
    {
        // Skip drawing until IsContentLoaded is set.
        if (!IsContentLoaded)
        {
            return;
        }

        // These are set every drawn frame, and HandleInput reads them on later frames.
        columns = 6;
        visibleRows = 3;

        for (Int32 i = 0; i < GameManager.PuzzleList.PuzzleItems.Count; i++)
        {
            // An item is visible when its offset from the first shown item is between 0 and
            // visibleRows * columns - 1.
            if (i >= scrollRow * columns && i - (scrollRow * columns) - (visibleRows * columns) < 0)
            {
                // Cells are 168 pixels apart starting from (230, 140), both shifted by -6.25. With
                // 6 columns at scrollRow 0, item 7 sits in column 1, row 1, at (391.75, 301.75).
                Vector2 pos = new Vector2(
                    230f + (168f * ((i - (scrollRow * columns)) % columns)) - 6.25f,
                    140 + (168 * ((i - (scrollRow * columns)) / columns)) - 6.25f);

                DrawingManager.DrawOnHudLayer(new DrawRequest(slotTexture, pos, new Vector2(0.5f), true, true, 0.0f, Vector2.One, Color.White * TransitionAlpha), 1, DrawingBlendingType.AlphaBlend);
                if(i == selectedIndex)
                {
                 // The highlight is drawn after the slot and before the thumbnail, at 0.65 scale.
                 DrawingManager.DrawOnHudLayer(new DrawRequest(highlightTexture, pos, new Vector2(0.5f), true, true, 0.0f, new Vector2(0.65f), Color.White * TransitionAlpha), 1, DrawingBlendingType.AlphaBlend);
                }

                DrawingManager.DrawOnHudLayer(new DrawRequest(GameManager.PuzzleList.PuzzleItems[i].ThumbTexture, pos, new Vector2(0.5f), true, true, 0.0f, Vector2.One, Color.White * TransitionAlpha), 1, DrawingBlendingType.AlphaBlend);
                // This is the same lock rule as HandleInput. A locked item shows the lock texture
                // and no time or score text.
                if (i > 0 && GameManager.PuzzleList.PuzzleItems[i - 1].SavedPuzzle.TimeTicks == 0 && !allPuzzlesUnlocked)
                {
                    DrawingManager.DrawOnHudLayer(new DrawRequest(lockTexture, pos, new Vector2(0.5f), true, true, 0.0f, Vector2.One, Color.White * TransitionAlpha), 1, DrawingBlendingType.AlphaBlend);
                }
                else
                {
                    DrawingManager.DrawOnHudLayer(new DrawRequest(frameTexture, pos, new Vector2(0.5f), true, true, 0.0f, Vector2.One, Color.White * TransitionAlpha), 1, DrawingBlendingType.AlphaBlend);

                    // Items with a positive TimeTicks show TimeText centred under the slot; others show
                    // ScoreText right-aligned 60 pixels to the right.
                    if (GameManager.PuzzleList.PuzzleItems[i].SavedPuzzle.TimeTicks > 0)
                    {
                        {
                            string str = GameManager.PuzzleList.PuzzleItems[i].SavedPuzzle.TimeText;
                            Vector2 strSize = ScreenManager.Font.MeasureString(str);
                            DrawingManager.DrawOnHudLayer(new DrawRequest(ScreenManager.Font, str, pos + new Vector2(0f, 54f), strSize * 0.5f, false, true, 0.0f, new Vector2(0.6f), Color.Black * TransitionAlpha), 1, DrawingBlendingType.AlphaBlend);
                        }
                    }
                    else
                    {
                        string str = GameManager.PuzzleList.PuzzleItems[i].SavedPuzzle.ScoreText;
                        Vector2 strSize = ScreenManager.Font.MeasureString(str);
                        DrawingManager.DrawOnHudLayer(new DrawRequest(ScreenManager.Font, str, pos + new Vector2(60f, 54f), strSize * new Vector2(1f, 0.5f), false, true, 0.0f, new Vector2(0.6f), Color.Black * TransitionAlpha), 1, DrawingBlendingType.AlphaBlend);
                    }
                }
            }
        }

        // The upper arrow shows only when rows are hidden above.
        if (scrollRow > 0)
        {
            DrawingManager.DrawOnLayer(new DrawRequest(arrowTexture, new Vector2(1150f, 100f), true, null, 0.0f, Vector2.One, new Vector2(0.5f), true, Color.White * TransitionAlpha, false, false, null), HudPanel.HudLayer, DrawingBlendingType.AlphaBlend);
        }

        // The lower arrow shows while rows remain below. 14 puzzles make ceil(14 / 6) = 3 rows,
        // minus 3 visible gives 0, so there is no arrow at scrollRow 0. 20 puzzles give 4 - 3 = 1,
        // so the arrow shows at scrollRow 0.
        if (scrollRow < Math.Ceiling((double)GameManager.PuzzleList.PuzzleItems.Count / columns) - visibleRows)
        {
            DrawingManager.DrawOnLayer(new DrawRequest(arrowTexture, new Vector2(1150f, 600f), true, null, 0.0f, Vector2.One, new Vector2(0.5f), true, Color.White * TransitionAlpha, false, true, null), HudPanel.HudLayer, DrawingBlendingType.AlphaBlend);
        }

        Vector2 strPos = new Vector2(150, GameManager.ScreenSize.Y - 100);
        DrawingManager.DrawOnHudLayer(ScreenManager.ButtonBTexture, strPos, null, Color.White * TransitionAlpha, 0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0f, 1);

        string prompt = ResourceStrings.GetString(-921619137);
        strPos.X += (ScreenManager.ButtonBTexture.Width * 1.0f) + 10;
        strPos.Y = strPos.Y + 5;
        DrawingManager.DrawOnHudLayer(ScreenManager.Font, prompt, strPos, Color.Black * TransitionAlpha, 0.0f, Vector2.Zero, 0.7f, SpriteEffects.None, 0.0f, 1);

        // Dim the select prompt while the highlighted puzzle is still locked
        strPos = new Vector2(490, GameManager.ScreenSize.Y - 100);

        float alpha = 1f;
        // This is the same lock test as the grid, applied to the selected item. The alpha dims
        // both the button and its label.
        if (selectedIndex > 0 && !allPuzzlesUnlocked && GameManager.PuzzleList.PuzzleItems[selectedIndex - 1].SavedPuzzle.TimeTicks == 0)
        {
            alpha = 0.5f;
        }
        DrawingManager.DrawOnHudLayer(ScreenManager.ButtonATexture, strPos, null, Color.White * TransitionAlpha * alpha, 0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0f, 1);

        prompt = ResourceStrings.GetString(-921618788);
        strPos.X += (ScreenManager.ButtonATexture.Width * 1.0f) + 10;
        strPos.Y = strPos.Y + 5;
        DrawingManager.DrawOnHudLayer(ScreenManager.Font, prompt, strPos, Color.Black * TransitionAlpha * alpha, 0.0f, Vector2.Zero, 0.7f, SpriteEffects.None, 0.0f, 1);

        base.Draw(transitionAlpha);
    }

    void LoadContentAfter()
    {
        // Runs the base LoadContent for this screen. ThreadTask calls it only after every texture
        // field is set.
        base.LoadContent();
    }

    void ThreadTask()
    {
        // All six loads finish, one after another, before the base LoadContent below runs.
        backdropTexture = ScreenManager.Content.Load<Texture2D>(ResourceStrings.GetString(-921619050));
        arrowTexture = ScreenManager.Content.Load<Texture2D>(ResourceStrings.GetString(-921618953));
        slotTexture = ScreenManager.Content.Load<Texture2D>(ResourceStrings.GetString(-921618805));
        frameTexture = ScreenManager.Content.Load<Texture2D>(ResourceStrings.GetString(-921618706));
        highlightTexture = ScreenManager.Content.Load<Texture2D>(ResourceStrings.GetString(-921619134));
        lockTexture = ScreenManager.Content.Load<Texture2D>(ResourceStrings.GetString(-921618748));

        LoadContentAfter();
    }
}
