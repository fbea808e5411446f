/*
 * Handles piece placement on the puzzle grid in one of two modes chosen by
 * GameManager.ShuffleTiles, with SavedPuzzle.Tiles as the grid (a negative value marks an empty
 * cell). In swap mode, each player's cursor picks a cell with A, moves, and a second A swaps the
 * two cells' pieces; the shoulders rotate the piece under the cursor. In tray mode, pieces not on
 * the grid wait in pendingPieces: the active player places the selected piece with A, takes pieces
 * back with X or B, rotates the selection and scrolls a window of TrayRows rows. LoadContent fills
 * shared static textures that Draw needs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

using FloodedRenderEngine.Drawing;

sealed class PuzzleTray
{
    // Fields
    List<int> pendingPieces;
    GameMode gameMode;
    /// <summary>
    /// Index into pendingPieces; it starts at 0 and can be -1 or out of range when the tray is
    /// empty, so every use checks it.
    /// </summary>
    int selectedIndex;
    /// <summary>
    /// Scrolling limit compared by Draw to decide whether to show the lower arrow; it is negative
    /// when all pieces fit.
    /// </summary>
    int maxScrollRow;
    int scrollRow;
    /// <summary>
    /// Static and shared by every tray; slot, highlight, arrow and container textures are only
    /// loaded in tray mode.
    /// </summary>
    static Texture2D slotTexture;
    static Texture2D selectedSlotTexture;
    static Texture2D cursorTexture;
    static Texture2D highlightTexture;
    static Texture2D scrollArrowTexture;
    static Texture2D containerTexture;
    static SpriteFont font;
    static GameConfig config;

    // Methods
    public PuzzleTray(GameMode mode)
    {
        gameMode = mode;
        pendingPieces = new List<int>();
        // In swap mode the tray stays empty and both scroll fields keep their default 0.
        if (!GameManager.ShuffleTiles)
        {
            // Only GameMode.Normal fills the tray; other modes start with an empty tray.
            if (gameMode == GameMode.Normal)
            {
                // Collects every piece index already on the grid, one entry per occupied cell.
                List<int> placedPieces = new List<int>();
                for (int i = 0; i < GameManager.GridSize.X; i++)
                {
                    for (int j = 0; j < GameManager.GridSize.Y; j++)
                    {
                        if (PuzzleScreen.CurrentPuzzle.SavedPuzzle.Tiles[i][j] >= 0)
                        {
                            placedPieces.Add(PuzzleScreen.CurrentPuzzle.SavedPuzzle.Tiles[i][j]);
                        }
                    }
                }
                // Works on a copy so the removals below leave PuzzleTiles unchanged.
                List<TileSprite> remainingTiles = PuzzleScreen.PuzzleTiles.GetRange(0, PuzzleScreen.PuzzleTiles.Count);
                // Draws tiles in random order; a tile already on the grid consumes its
                // placedPieces entry, any other is appended to the tray. With tiles 0, 1 and 2 and
                // only tile 1 placed, the tray ends up as 0 and 2 in a random order.
                while (remainingTiles.Count > 0)
                {
                    int i = RandomHelper.SharedRandom().Next(remainingTiles.Count);
                    if (placedPieces.Contains(remainingTiles[i].Index))
                    {
                        placedPieces.Remove(remainingTiles[i].Index);
                    }
                    else
                    {
                        pendingPieces.Add(remainingTiles[i].Index);
                    }
                    remainingTiles.RemoveAt(i);
                }
            }
            scrollRow = 0;
            // Number of tray rows that can scroll past the visible rows: with 40 pieces,
            // TrayColumns 4 and TrayRows 8, that is ceil(40/4) - 8 = 2. It can go negative
            // when everything fits.
            maxScrollRow = (int)Math.Ceiling((double)pendingPieces.Count / HudPanel.TrayColumns) - HudPanel.TrayRows;
        }
    }

    /// <summary>
    /// Must run before Draw, which reads these textures; the selected-slot and cursor textures are
    /// loaded in both modes.
    /// </summary>
    public static void LoadContent(Microsoft.Xna.Framework.Content.ContentManager assetManager, Microsoft.Xna.Framework.Graphics.SpriteFont spriteFont, GameConfig screenManager)
    {
        selectedSlotTexture = assetManager.Load<Texture2D>(ResourceStrings.GetString(-921619111));
        cursorTexture = assetManager.Load<Texture2D>(ResourceStrings.GetString(-921619134));
        if (!GameManager.ShuffleTiles)
        {
            slotTexture = assetManager.Load<Texture2D>(ResourceStrings.GetString(-921619040));
            highlightTexture = assetManager.Load<Texture2D>(ResourceStrings.GetString(-921619050));
            scrollArrowTexture = assetManager.Load<Texture2D>(ResourceStrings.GetString(-921618953));
            containerTexture = assetManager.Load<Texture2D>(ResourceStrings.GetString(-921618989));
        }
        config = screenManager;
        font = spriteFont;
    }

    public static void UnloadContent()
    {
        slotTexture = null;
        selectedSlotTexture = null;
        cursorTexture = null;
        highlightTexture = null;
        scrollArrowTexture = null;
        containerTexture = null;
        config = null;
        font = null;
    }

    /// <summary>
    /// Recomputes maxScrollRow each call so the arrows follow tray changes, then zooms the main
    /// camera with the active player's triggers in tray mode. Left wins over right and zooms out
    /// down to 0.2: zoom 1.0 with left fully pressed over 0.5 gives 0.5. Right zooms in up to 1.25
    /// when the puzzle has textures, otherwise up to 1.0.
    /// </summary>
    public void UpdateZoom(float elapsed)
    {
        if (!GameManager.ShuffleTiles)
        {
            maxScrollRow = (int)Math.Ceiling((double)pendingPieces.Count / HudPanel.TrayColumns) - HudPanel.TrayRows;
            GamePadState gamePadState = GamePad.GetState(GameManager.ActivePlayer);
            if (gamePadState.Triggers.Left > 0)
            {
                // Zoom is kept uniform, driven by its X component.
                PuzzleScreen.MainCamera.Zoom = new Vector2(Math.Max(0.2f, PuzzleScreen.MainCamera.Zoom.X - gamePadState.Triggers.Left * elapsed));
                return;
            }
            else if (gamePadState.Triggers.Right > 0)
            {
                float targetZoom = 1.0f;
                if (PuzzleScreen.CurrentPuzzle.Textures.Length > 0)
                {
                    targetZoom = 1.25f;
                }
                PuzzleScreen.MainCamera.Zoom = new Vector2(Math.Min(targetZoom, PuzzleScreen.MainCamera.Zoom.X + gamePadState.Triggers.Right * elapsed));
            }
        }
    }

    public void HandleInput(InputManager input)
    {
        if (GameManager.ShuffleTiles)
        {
            // Each cursor is handled on its own, and the else-if chain lets one player take one
            // action per frame.
            foreach (PlayerSlot player in PuzzleScreen.PlayerCursors.Values)
            {
                if (input.WasButtonPressed(Buttons.A, player.Player))
                {
                    AudioManager.PlaySound(SoundCategory.SFX, ResourceStrings.GetString(-921618888));
                    // Second press: PreviousPosition is the moving cursor and Position the picked
                    // cell. Their pieces swap only when the cursor's cell holds a piece; otherwise
                    // the pick is dropped with nothing moved.
                    if (player.IsActive)
                    {
                        int idx = PuzzleScreen.CurrentPuzzle.SavedPuzzle.Tiles[player.PreviousPosition.X][player.PreviousPosition.Y];
                        if (idx >= 0)
                        {
                            PuzzleScreen.CurrentPuzzle.SavedPuzzle.Tiles[player.PreviousPosition.X][player.PreviousPosition.Y] = PuzzleScreen.CurrentPuzzle.SavedPuzzle.Tiles[player.Position.X][player.Position.Y];
                            PuzzleScreen.CurrentPuzzle.SavedPuzzle.Tiles[player.Position.X][player.Position.Y] = idx;
                        }
                        player.IsActive = false;
                    }
                    else
                    {
                        // First press picks the cursor's cell unless another player's active pick
                        // already holds that same cell.
                        bool otherPlayerRotating = false;
                        foreach (PlayerSlot otherPlayer in PuzzleScreen.PlayerCursors.Values)
                        {
                            if (otherPlayer.IsActive && otherPlayer.Position == player.PreviousPosition)
                            {
                                otherPlayerRotating = true;
                                break;
                            }
                        }
                        if (!otherPlayerRotating)
                        {
                            player.Position = player.PreviousPosition;
                            player.IsActive = true;
                        }
                    }
                }
                else if (input.WasButtonPressed(Buttons.LeftShoulder, player.Player) && PuzzleScreen.CurrentPuzzle.SavedPuzzle.Tiles[player.PreviousPosition.X][player.PreviousPosition.Y] >= 0)
                {
                    // Like A, the shoulders do nothing on an empty cell.
                    TileSprite tile = PuzzleScreen.PuzzleTiles[PuzzleScreen.CurrentPuzzle.SavedPuzzle.Tiles[player.PreviousPosition.X][player.PreviousPosition.Y]];
                    tile.Rotation(tile.Rotation() - MathHelper.PiOver2);
                    // Wraps the rotation a full turn so it stays within [-pi, pi]. The 0.10 slack absorbs
                    // float drift after repeated quarter turns, e.g. -pi/2 - pi/2 is about
                    // -3.1416, which is snapped to +pi.
                    if (tile.Rotation() <= -(MathHelper.Pi - 0.10f))
                    {
                        tile.Rotation(tile.Rotation() + MathHelper.TwoPi);
                    }
                    AudioManager.PlaySound(SoundCategory.SFX, ResourceStrings.GetString(-921618901));
                }
                else if (input.WasButtonPressed(Buttons.RightShoulder, player.Player) && PuzzleScreen.CurrentPuzzle.SavedPuzzle.Tiles[player.PreviousPosition.X][player.PreviousPosition.Y] >= 0)
                {
                    TileSprite tile = PuzzleScreen.PuzzleTiles[PuzzleScreen.CurrentPuzzle.SavedPuzzle.Tiles[player.PreviousPosition.X][player.PreviousPosition.Y]];
                    tile.Rotation(tile.Rotation() + MathHelper.PiOver2);
                    // Mirror of the left wrap: a value that reaches about +pi or past it turns back a full turn.
                    if (tile.Rotation() >= MathHelper.Pi - 0.10f)
                    {
                        tile.Rotation(tile.Rotation() - MathHelper.TwoPi);
                    }
                    AudioManager.PlaySound(SoundCategory.SFX, ResourceStrings.GetString(-921618901));
                }
                else if (input.WasButtonPressed(Buttons.B, player.Player))
                {
                    // Cancels the pick without touching the grid.
                    player.IsActive = false;
                    AudioManager.PlaySound(SoundCategory.SFX, ResourceStrings.GetString(-921618905));
                }
                else if (input.WasButtonPressed(Buttons.LeftThumbstickLeft, player.Player)
                    || input.WasButtonPressed(Buttons.DPadLeft, player.Player))
                {
                    AudioManager.PlaySound(SoundCategory.SFX, ResourceStrings.GetString(-921619201));
                    // Cursor movement is clamped to the grid, from 0 to GridSize - 1 on each axis.
                    player.PreviousPosition.X = Math.Max(0, player.PreviousPosition.X - 1);
                }
                else if (input.WasButtonPressed(Buttons.LeftThumbstickRight, player.Player)
                    || input.WasButtonPressed(Buttons.DPadRight, player.Player))
                {
                    AudioManager.PlaySound(SoundCategory.SFX, ResourceStrings.GetString(-921619201));
                    player.PreviousPosition.X = Math.Min(GameManager.GridSize.X - 1, player.PreviousPosition.X + 1);
                }
                else if (input.WasButtonPressed(Buttons.LeftThumbstickUp, player.Player)
                    || input.WasButtonPressed(Buttons.DPadUp, player.Player))
                {
                    AudioManager.PlaySound(SoundCategory.SFX, ResourceStrings.GetString(-921619201));
                    player.PreviousPosition.Y = Math.Max(0, player.PreviousPosition.Y - 1);
                }
                else if (input.WasButtonPressed(Buttons.LeftThumbstickDown, player.Player)
                    || input.WasButtonPressed(Buttons.DPadDown, player.Player))
                {
                    AudioManager.PlaySound(SoundCategory.SFX, ResourceStrings.GetString(-921619201));
                    player.PreviousPosition.Y = Math.Min(GameManager.GridSize.Y - 1, player.PreviousPosition.Y + 1);
                }
            }
        }
        else
        {
            // Tray mode only uses the active player's cursor, looked up by player index.
            PlayerSlot player = PuzzleScreen.PlayerCursors[(int)GameManager.ActivePlayer];
            if (input.WasButtonPressed(Buttons.A, GameManager.ActivePlayer))
            {
                // Places the selected piece on the cursor's cell; a piece already there goes to
                // the tray end and becomes the selection. Tray [5, 9], selection 0, cell holding
                // 3: the tray becomes [5, 9, 3], 5 is placed, leaving [9, 3] with selection 1 on
                // piece 3.
                if (selectedIndex >= 0 && selectedIndex < pendingPieces.Count())
                {
                    int swapIndex = PuzzleScreen.CurrentPuzzle.SavedPuzzle.Tiles[player.PreviousPosition.X][player.PreviousPosition.Y];
                    if (swapIndex >= 0)
                    {
                        pendingPieces.Add(swapIndex);
                        PuzzleScreen.CurrentPuzzle.SavedPuzzle.Tiles[player.PreviousPosition.X][player.PreviousPosition.Y] = -1;
                    }
                    PuzzleScreen.CurrentPuzzle.SavedPuzzle.Tiles[player.PreviousPosition.X][player.PreviousPosition.Y] = pendingPieces[selectedIndex];
                    pendingPieces.RemoveAt(selectedIndex);
                    if (swapIndex >= 0)
                    {
                        selectedIndex = pendingPieces.Count - 1;
                    }
                }
                // After a placement without a swap the selection can sit past the end; it falls
                // back to the last piece, or -1 once the tray is empty.
                if (selectedIndex >= pendingPieces.Count)
                {
                    selectedIndex = pendingPieces.Count - 1;
                }
                // The solved check runs on every A press, even when nothing was placed.
                bool solved = IsSolved();
                if (solved)
                {
                    PuzzleScreen.IsSolved = true;
                    PuzzleScreen.IsOverlayActive = true;
                    PuzzleScreen.OverlayTimer = 5.0f;
                    PuzzleScreen.OverlayMessage = ResourceStrings.GetString(-921618921);
                    AudioManager.PlaySound(SoundCategory.SFX, ResourceStrings.GetString(-921618820));
                }
                AudioManager.PlaySound(SoundCategory.SFX, ResourceStrings.GetString(-921618888));
            }
            else if (input.WasButtonPressed(Buttons.X, GameManager.ActivePlayer))
            {
                // Takes the cell's piece back into the tray and selects the last entry, which is
                // that piece; with an empty cell and empty tray the selection becomes -1.
                int idx = PuzzleScreen.CurrentPuzzle.SavedPuzzle.Tiles[player.PreviousPosition.X][player.PreviousPosition.Y];
                if (idx >= 0)
                {
                    pendingPieces.Add(idx);
                    PuzzleScreen.CurrentPuzzle.SavedPuzzle.Tiles[player.PreviousPosition.X][player.PreviousPosition.Y] = -1;
                }
                selectedIndex = pendingPieces.Count - 1;
                if (pendingPieces.Count == 1)
                {
                    selectedIndex = 0;
                }
                AudioManager.PlaySound(SoundCategory.SFX, ResourceStrings.GetString(-921618905));
            }
            else if (input.WasButtonPressed(Buttons.B, GameManager.ActivePlayer))
            {
                // Also takes the cell's piece back, but keeps the current selection unless the
                // tray had been empty, in which case the returned piece is selected.
                int idx = PuzzleScreen.CurrentPuzzle.SavedPuzzle.Tiles[player.PreviousPosition.X][player.PreviousPosition.Y];
                if (idx >= 0)
                {
                    pendingPieces.Add(idx);
                    PuzzleScreen.CurrentPuzzle.SavedPuzzle.Tiles[player.PreviousPosition.X][player.PreviousPosition.Y] = -1;
                }
                if (pendingPieces.Count == 1)
                {
                    selectedIndex = 0;
                }
                AudioManager.PlaySound(SoundCategory.SFX, ResourceStrings.GetString(-921618905));
            }
            else if (input.WasButtonPressed(Buttons.LeftShoulder, GameManager.ActivePlayer))
            {
                // Rotates the selected tray piece with the same wrap as in swap mode; the sound
                // plays even when no piece is selected.
                if (selectedIndex >= 0 && selectedIndex < pendingPieces.Count)
                {
                    TileSprite tile = PuzzleScreen.PuzzleTiles[pendingPieces[selectedIndex]];
                    tile.Rotation(tile.Rotation() - MathHelper.PiOver2);
                    if (PuzzleScreen.PuzzleTiles[pendingPieces[selectedIndex]].Rotation() <= -(MathHelper.Pi - 0.10f))
                    {
                        PuzzleScreen.PuzzleTiles[pendingPieces[selectedIndex]].Rotation(PuzzleScreen.PuzzleTiles[pendingPieces[selectedIndex]].Rotation() + MathHelper.TwoPi);
                    }
                }
                AudioManager.PlaySound(SoundCategory.SFX, ResourceStrings.GetString(-921618901));
            }
            else if (input.WasButtonPressed(Buttons.RightShoulder, GameManager.ActivePlayer))
            {
                if (selectedIndex >= 0 && selectedIndex < pendingPieces.Count)
                {
                    TileSprite tile = PuzzleScreen.PuzzleTiles[pendingPieces[selectedIndex]];
                    tile.Rotation(tile.Rotation() + MathHelper.PiOver2);
                    if (PuzzleScreen.PuzzleTiles[pendingPieces[selectedIndex]].Rotation() >= MathHelper.Pi - 0.10f)
                    {
                        PuzzleScreen.PuzzleTiles[pendingPieces[selectedIndex]].Rotation(PuzzleScreen.PuzzleTiles[pendingPieces[selectedIndex]].Rotation() - MathHelper.TwoPi);
                    }
                }
                AudioManager.PlaySound(SoundCategory.SFX, ResourceStrings.GetString(-921618901));
            }
            else if (input.WasButtonPressed(Buttons.RightThumbstickLeft, GameManager.ActivePlayer))
            {
                // On an empty tray, right gives -1 and left gives 0; placement, rotation and Draw
                // all range-check before using it.
                selectedIndex = Math.Max(0, selectedIndex - 1);
            }
            else if (input.WasButtonPressed(Buttons.RightThumbstickRight, GameManager.ActivePlayer))
            {
                selectedIndex = Math.Min(pendingPieces.Count - 1, selectedIndex + 1);
            }
            else if (input.WasButtonPressed(Buttons.RightThumbstickUp, GameManager.ActivePlayer))
            {
                // Up and down on the right stick jump one tray row, which is TrayColumns slots
                // wide.
                selectedIndex = Math.Max(0, selectedIndex - HudPanel.TrayColumns);
            }
            else if (input.WasButtonPressed(Buttons.RightThumbstickDown, GameManager.ActivePlayer))
            {
                selectedIndex = Math.Min(pendingPieces.Count - 1, selectedIndex + HudPanel.TrayColumns);
            }
            else if (input.WasButtonPressed(Buttons.LeftThumbstickLeft, GameManager.ActivePlayer)
                || input.WasButtonPressed(Buttons.DPadLeft, GameManager.ActivePlayer))
            {
                AudioManager.PlaySound(SoundCategory.SFX, ResourceStrings.GetString(-921619201));
                player.PreviousPosition.X = Math.Max(0, player.PreviousPosition.X - 1);
            }
            else if (input.WasButtonPressed(Buttons.LeftThumbstickRight, GameManager.ActivePlayer)
                || input.WasButtonPressed(Buttons.DPadRight, GameManager.ActivePlayer))
            {
                AudioManager.PlaySound(SoundCategory.SFX, ResourceStrings.GetString(-921619201));
                player.PreviousPosition.X = Math.Min(GameManager.GridSize.X - 1, player.PreviousPosition.X + 1);
            }
            else if (input.WasButtonPressed(Buttons.LeftThumbstickUp, GameManager.ActivePlayer)
                || input.WasButtonPressed(Buttons.DPadUp, GameManager.ActivePlayer))
            {
                AudioManager.PlaySound(SoundCategory.SFX, ResourceStrings.GetString(-921619201));
                player.PreviousPosition.Y = Math.Max(0, player.PreviousPosition.Y - 1);
            }
            else if (input.WasButtonPressed(Buttons.LeftThumbstickDown, GameManager.ActivePlayer)
                || input.WasButtonPressed(Buttons.DPadDown, GameManager.ActivePlayer))
            {
                AudioManager.PlaySound(SoundCategory.SFX, ResourceStrings.GetString(-921619201));
                player.PreviousPosition.Y = Math.Min(GameManager.GridSize.Y - 1, player.PreviousPosition.Y + 1);
            }

            // Scrolls one row at a time so the selection stays in the TrayRows visible rows.
            // With TrayColumns 4 and TrayRows 8, selection 32 at row 0 gives 32 > 31, so it
            // scrolls to 1. An empty tray (selection -1) scrolls back no further than row 0.
            if (selectedIndex - scrollRow * HudPanel.TrayColumns > HudPanel.TrayRows * HudPanel.TrayColumns - 1)
            {
                scrollRow++;
            }
            else if (selectedIndex - scrollRow * HudPanel.TrayColumns < 0 && scrollRow > 0)
            {
                scrollRow--;
            }
        }
    }

    /// <summary>
    /// A cell counts as aligned when it holds a piece whose GridPosition is this cell and whose
    /// absolute rotation lies within 0.10 of the target: 0, or pi/2 when PuzzleOption is 1. With
    /// the absolute value, both +pi/2 and -pi/2 pass; -1.5708 gives 1.5708, inside 1.4708 to
    /// 1.6708.
    /// </summary>
    public bool IsPieceAligned(int xIndex, int yIndex)
    {
        int tileIndex = PuzzleScreen.CurrentPuzzle.SavedPuzzle.Tiles[xIndex][yIndex];
        if (tileIndex < 0)
        {
            return false;
        }
        float desiredOrientation = 0;
        if (PuzzleScreen.CurrentPuzzle.PuzzleOption == 1)
        {
            desiredOrientation = MathHelper.PiOver2;
        }
        if (Math.Abs(PuzzleScreen.PuzzleTiles[tileIndex].Rotation()) > desiredOrientation + 0.10f
            || Math.Abs(PuzzleScreen.PuzzleTiles[tileIndex].Rotation()) < desiredOrientation - 0.10f
            || PuzzleScreen.PuzzleTiles[tileIndex].GridPosition.X != xIndex
            || PuzzleScreen.PuzzleTiles[tileIndex].GridPosition.Y != yIndex)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// A non-empty tray fails at once; then every cell has to be aligned, and an empty cell fails,
    /// so the grid must be full. In swap mode the tray is empty, so only the grid decides.
    /// </summary>
    public bool IsSolved()
    {
        if (pendingPieces.Count > 0)
        {
            return false;
        }
        for (int i = 0; i < GameManager.GridSize.X; i++)
        {
            for (int j = 0; j < GameManager.GridSize.Y; j++)
            {
                if (!IsPieceAligned(i, j))
                {
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// progress 0 draws everything in place; towards 1 it slides down by 600 times progress squared
    /// and fades. At progress 0.5 the offset is 150 and the alpha 0.5.
    /// </summary>
    public void Draw(float progress)
    {
        float eased = (float)Math.Pow(progress, 2);
        float dropOffset = 600f * eased;
        float fadeAlpha = 1 - progress;
        foreach (PlayerSlot player in PuzzleScreen.PlayerCursors.Values)
        {
            // The scale makes the cursor texture span 1.4 times the tile size on each axis.
            DrawingManager.DrawOnLayer(new DrawRequest(cursorTexture, new Microsoft.Xna.Framework.Vector2(player.PreviousPosition.X * GameManager.DefaultTileSize.X, player.PreviousPosition.Y * GameManager.DefaultTileSize.Y + dropOffset), new Microsoft.Xna.Framework.Vector2(0.50f), true, false, 0f, new Microsoft.Xna.Framework.Vector2((float)GameManager.DefaultTileSize.X / (float)cursorTexture.Width * 1.4f, (float)GameManager.DefaultTileSize.Y / (float)cursorTexture.Height * 1.4f), Microsoft.Xna.Framework.Color.White * fadeAlpha), HudPanel.HudLayer, DrawingBlendingType.AlphaBlend);
            if (GameManager.ShuffleTiles)
            {
                if (player.IsActive)
                {
                    // In swap mode a red cursor marks the picked cell while a pick is active.
                    DrawingManager.DrawOnLayer(new DrawRequest(cursorTexture, new Microsoft.Xna.Framework.Vector2(player.Position.X * GameManager.DefaultTileSize.X, player.Position.Y * GameManager.DefaultTileSize.Y + dropOffset), new Microsoft.Xna.Framework.Vector2(0.50f), true, false, 0f, new Microsoft.Xna.Framework.Vector2((float)GameManager.DefaultTileSize.X / (float)cursorTexture.Width * 1.4f, (float)GameManager.DefaultTileSize.Y / (float)cursorTexture.Height * 1.4f), Microsoft.Xna.Framework.Color.Red * fadeAlpha), HudPanel.HudLayer, DrawingBlendingType.AlphaBlend);
                }
            }
            else
            {
                // Tray mode previews the cell's current piece at 0.7 scale, offset half a tile
                // right and up, and the selected piece at full scale on the cursor.
                if (pendingPieces.Count > selectedIndex && selectedIndex >= 0)
                {
                    int idx = PuzzleScreen.CurrentPuzzle.SavedPuzzle.Tiles[player.PreviousPosition.X][player.PreviousPosition.Y];
                    if (idx >= 0)
                    {
                        PuzzleScreen.PuzzleTiles[idx].Draw(new Microsoft.Xna.Framework.Vector2(player.PreviousPosition.X * GameManager.DefaultTileSize.X + GameManager.DefaultTileSize.X * 0.50f, player.PreviousPosition.Y * GameManager.DefaultTileSize.Y - GameManager.DefaultTileSize.Y * 0.50f + dropOffset), 0.7f, 1f * fadeAlpha, 8, false);
                    }
                    PuzzleScreen.PuzzleTiles[pendingPieces[selectedIndex]].Draw(new Microsoft.Xna.Framework.Vector2(player.PreviousPosition.X * GameManager.DefaultTileSize.X, player.PreviousPosition.Y * GameManager.DefaultTileSize.Y + dropOffset), 1f, 1f * fadeAlpha, 8, false);
                }
            }
        }
        if (!GameManager.ShuffleTiles)
        {
            DrawingManager.DrawOnLayer(new DrawRequest(containerTexture, new Microsoft.Xna.Framework.Vector2(120, 50), Microsoft.Xna.Framework.Vector2.Zero, false, true, 0f, Microsoft.Xna.Framework.Vector2.One, Microsoft.Xna.Framework.Color.White * fadeAlpha), HudPanel.HudLayer, DrawingBlendingType.AlphaBlend);
            float slotSpacing = -5.0f;
            {
                // Counts every tray piece, visible or not, so it stays equal to the piece's index
                // in pendingPieces.
                int piecesShown = 0;
                foreach (int tileIndex in pendingPieces)
                {
                    TileSprite tile = PuzzleScreen.PuzzleTiles[tileIndex];
                    // Only the TrayRows rows from scrollRow down are drawn, but
                    // piecesShown still counts every piece so the indices match selectedIndex.
                    if (piecesShown >= scrollRow * HudPanel.TrayColumns && piecesShown - scrollRow * HudPanel.TrayColumns - HudPanel.TrayRows * HudPanel.TrayColumns < 0)
                    {
                        // Slot grid offset: for relative slot k, the column is k % TrayColumns
                        // and the row is k / TrayColumns. The spacing is negative, so
                        // neighbouring slots overlap by 5 pixels.
                        float xOffset = piecesShown - scrollRow * HudPanel.TrayColumns > 0 ? (slotTexture.Width + slotSpacing) * ((piecesShown - scrollRow * HudPanel.TrayColumns) % HudPanel.TrayColumns) : 0;
                        float yOffset = piecesShown - scrollRow * HudPanel.TrayColumns > 0 ? (slotTexture.Height + slotSpacing) * ((int)((piecesShown - scrollRow * HudPanel.TrayColumns) / HudPanel.TrayColumns)) : 0;
                        Microsoft.Xna.Framework.Vector2 slotPosition = HudPanel.HudPosition + new Microsoft.Xna.Framework.Vector2(xOffset, yOffset + dropOffset);
                        if (piecesShown == selectedIndex)
                        {
                            DrawingManager.DrawOnLayer(new DrawRequest(selectedSlotTexture, slotPosition, new Microsoft.Xna.Framework.Vector2(0.50f), true, true, 0f, Microsoft.Xna.Framework.Vector2.One, Microsoft.Xna.Framework.Color.White * fadeAlpha), HudPanel.HudLayer, DrawingBlendingType.AlphaBlend);
                        }
                        else
                        {
                            DrawingManager.DrawOnLayer(new DrawRequest(slotTexture, slotPosition, new Microsoft.Xna.Framework.Vector2(0.50f), true, true, 0f, Microsoft.Xna.Framework.Vector2.One, Microsoft.Xna.Framework.Color.White * fadeAlpha), HudPanel.HudLayer, DrawingBlendingType.AlphaBlend);
                        }
                        if (tile != null)
                        {
                            // Scales tiles so their larger dimension matches the tray spacing.
                            float imageScale = HudPanel.HudSpacing / Math.Max(GameManager.DefaultTileSize.X, GameManager.DefaultTileSize.Y);
                            tile.Draw(slotPosition, imageScale, fadeAlpha, HudPanel.HudLayer, true);
                        }
                    }
                    piecesShown++;
                }
                // The upper arrow shows when rows are hidden above; the lower one while scrollRow
                // is below maxScrollRow, which never holds when maxScrollRow is negative.
                if (scrollRow > 0)
                {
                    DrawingManager.DrawOnLayer(new DrawRequest(scrollArrowTexture, HudPanel.HudPosition + new Microsoft.Xna.Framework.Vector2(308, -10 + dropOffset), true, null, 0, Microsoft.Xna.Framework.Vector2.One, new Microsoft.Xna.Framework.Vector2(1f), true, Microsoft.Xna.Framework.Color.White * fadeAlpha, false, false, null), HudPanel.HudLayer, DrawingBlendingType.AlphaBlend);
                }
                if (scrollRow < maxScrollRow)
                {
                    DrawingManager.DrawOnLayer(new DrawRequest(scrollArrowTexture, HudPanel.HudPosition + new Microsoft.Xna.Framework.Vector2(308, 580 + dropOffset), true, null, 0, Microsoft.Xna.Framework.Vector2.One, new Microsoft.Xna.Framework.Vector2(1f), true, Microsoft.Xna.Framework.Color.White * fadeAlpha, false, true, null), HudPanel.HudLayer, DrawingBlendingType.AlphaBlend);
                }
            }
        }
    }
}
