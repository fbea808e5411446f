/*
 * Exercises the puzzle game's rules without a running game, window or graphics device. It covers
 * saved-puzzle scoring and medal tiers, tray placement and rotation, layer text parsing, menu
 * navigation, credits scrolling and edge-triggered input. RuleInput.Pad builds a single input
 * frame, and most tests pass such frames to a HandleInput method. Many tests set statics on
 * GameManager and PuzzleScreen before constructing the object under test, so that setup has to
 * come first. Some tests restore shared flags in finally blocks, and private tray fields and the
 * credits offset are reached through reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Arranger;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

/// <summary>
/// Rule tests that need no running game, window or graphics device.
/// </summary>
internal static class RuleInput
{
    /// <summary>
    /// One frame in which player one's listed buttons went down (all were up before).
    /// </summary>
    public static InputManager Pad(params Buttons[] buttons)
    {
        // A fresh manager's previous states read as all buttons up, so every listed button counts
        // as newly pressed in this frame, as PressIsDownNowAndUpBefore checks.
        var input = new InputManager();
        input.GamePadStates[0] = new GamePadState(Vector2.Zero, Vector2.Zero, 0f, 0f, buttons);
        return input;
    }
}

public class SavedPuzzleRuleTests
{
    /// <summary>
    /// Builds an unshuffled puzzle with every tile on its own cell, where id = x * height + y. In a
    /// 2x3 grid, cell (1,2) holds 1 * 3 + 2 = 5.
    /// </summary>
    private static SavedPuzzle Grid(int width, int height)
    {
        // The flag is read by the SavedPuzzle constructor, so it has to be cleared before
        // construction for the grid to come out unshuffled.
        GameManager.ShuffleTiles = false;
        var saved = new SavedPuzzle("p", new Point(width, height));
        for (int x = 0; x < width; x++)
            for (int y = 0; y < height; y++)
                saved.Tiles[x][y] = x * height + y;
        return saved;
    }

    [Fact]
    public void ScoreCountsOwnTileAtOwnCellWithinTolerance()
    {
        // Tracing the six cells: (0,0) is empty, (0,1) at 0.11 is out, (0,2) at -0.09 counts,
        // (1,0) and (1,1) are swapped, and (1,2) counts. That gives 2 of 6, or 33.333 percent.
        var saved = Grid(2, 3); // tile 5 belongs at (1,2): tile / height, tile % height
        saved.Tiles[0][0] = -1;                                   // empty: never counts
        saved.Rotations[0][1] = 0.11f;                            // outside 0.1
        saved.Rotations[0][2] = -0.09f;                           // sign ignored, inside 0.1
        saved.Tiles[1][0] = 4; saved.Tiles[1][1] = 3;             // swapped pair
        Assert.Equal(2f / 6f * 100f, saved.CalculateScore(new PuzzleListItem()), 3);
    }

    [Fact]
    public void TallPuzzleScoreTargetsQuarterTurnEitherWay()
    {
        // With PuzzleOption 1 the target rotation is a quarter turn. Four tiles at plus or minus
        // pi/2 (one off by 0.05) score 100, and turning one tile back to 0 leaves 3 of 4, or 75.
        var saved = Grid(2, 2);
        var tall = new PuzzleListItem { PuzzleOption = 1 };
        saved.Rotations[0][0] = saved.Rotations[1][0] = MathHelper.PiOver2;
        saved.Rotations[0][1] = saved.Rotations[1][1] = -MathHelper.PiOver2 + 0.05f;
        Assert.Equal(100f, saved.CalculateScore(tall), 3);
        saved.Rotations[1][1] = 0f;
        Assert.Equal(75f, saved.CalculateScore(tall), 3);
    }

    /// <summary>
    /// The thresholds 100, 200 and 300 are tried in order, and the first one the time does not
    /// exceed sets the tier to its position plus one. The preset tier of 7 shows which cases leave
    /// the tier untouched.
    /// </summary>
    [Theory]
    [InlineData(100L, 1)]   // first threshold met wins (inclusive)
    [InlineData(101L, 2)]
    [InlineData(300L, 3)]
    [InlineData(301L, 7)]   // slower than all three: unchanged
    [InlineData(0L, 7)]     // no time: unchanged
    public void MedalTierIsFirstThresholdMet(long ticks, int expectedTier)
    {
        var saved = Grid(1, 1);
        saved.MedalTier = 7;
        saved.TimeTicks = ticks;
        saved.UpdateResults(new PuzzleListItem { MedalMaxTime = new long[] { 100, 200, 300 } });
        Assert.Equal(expectedTier, saved.MedalTier);
    }

    [Fact]
    public void ResultTextsAreTruncatedScoreAndHoursMinutesSeconds()
    {
        var saved = Grid(1, 3);
        saved.Tiles[0][2] = -1; // 2 of 3 correct: 66.7 %, truncated
        // The time is 1 h 2 min 3.6 s. The time text drops the fraction, giving 01:02:03.
        saved.TimeTicks = new TimeSpan(0, 1, 2, 3, 600).Ticks;
        saved.UpdateResults(new PuzzleListItem { MedalMaxTime = new long[] { 1, 2, 3 } });
        // 2 / 3 * 100 = 66.67 is cut to 66, then followed by the resource suffix.
        Assert.Equal("66" + ResourceStrings.GetString(-921619538), saved.ScoreText);
        Assert.Equal("01:02:03", saved.TimeText);
    }

    [Fact]
    public void ShuffledGridDealsEveryTileOnceElseAllEmpty()
    {
        try
        {
            // With shuffling on, a 3x4 grid holds the ids 0 to 11 exactly once each in 3 columns
            // of 4.
            GameManager.ShuffleTiles = true;
            var shuffled = new SavedPuzzle("p", new Point(3, 4));
            Assert.Equal(3, shuffled.Tiles.Length);
            Assert.All(shuffled.Tiles, column => Assert.Equal(4, column.Length));
            Assert.Equal(Enumerable.Range(0, 12), shuffled.Tiles.SelectMany(c => c).OrderBy(t => t));

            // With shuffling off, reinitialising to 2x3 resets the move count and leaves all six
            // cells at -1.
            GameManager.ShuffleTiles = false;
            shuffled.Moves = 5;
            shuffled.InitializeGrid(new Point(2, 3));
            Assert.Equal(0L, shuffled.Moves);
            Assert.Equal(6, shuffled.Tiles.SelectMany(c => c).Count(t => t == -1));
        }
        finally
        {
            // The flag is static, so it is cleared even when an assert fails and later tests still
            // build unshuffled grids.
            GameManager.ShuffleTiles = false;
        }
    }
}

public class TrayRuleTests
{
    private static readonly Point[] Cursor = { Point.Zero };

    /// <summary>
    /// Builds the statics as PuzzleScreen.CreateTiles does, with the given ids already on their
    /// own cells, every tile at rotation 0, and the tray sorted so selection 0 is its lowest id.
    /// </summary>
    private static PuzzleTray NewTray(int width, int height, int option, params int[] placed)
    {
        GameManager.ShuffleTiles = false;
        GameManager.ActivePlayer = PlayerIndex.One;
        // CreateTiles-style setup depends on these statics, so they are assigned before the
        // SavedPuzzle and tray are created.
        GameManager.GridSize = new Point(width, height);
        GameManager.DefaultTileSize = new Point(64, 64);
        var saved = new SavedPuzzle("tray", GameManager.GridSize);
        foreach (int id in placed)
            saved.Tiles[id / height][id % height] = id;
        PuzzleScreen.CurrentPuzzle = new PuzzleListItem
        {
            Name = "tray", TileSize = new[] { 64, 64 }, TextureSize = new[] { 64 * width, 64 * height },
            PuzzleOption = option, MedalMaxTime = new long[] { 1, 2, 3 }, SavedPuzzle = saved,
        };
        PuzzleScreen.PuzzleTiles = new List<TileSprite>();
        for (int x = 0; x < width; x++)
            for (int y = 0; y < height; y++)
            {
                // Tiles use the same numbering as the grid, so PuzzleTiles[i] is the sprite of
                // piece i, and the tests index it directly.
                var tile = new TileSprite(x * height + y, new Point(x, y));
                tile.Rotation(0f);
                PuzzleScreen.PuzzleTiles.Add(tile);
            }
        // A single cursor is registered, keyed 0 for player one, and the Player property reads it
        // back.
        PuzzleScreen.PlayerCursors = new Dictionary<int, PlayerSlot> { { 0, new PlayerSlot(PlayerIndex.One) } };
        var tray = new PuzzleTray(GameMode.Normal);
        Tray(tray).Sort();
        return tray;
    }

    /// <summary>
    /// List&lt;int&gt; is a reference type, so this returns the tray's own list, and the Sort in
    /// NewTray reorders the real pending pieces.
    /// </summary>
    private static List<int> Tray(PuzzleTray tray) =>
        (List<int>)typeof(PuzzleTray).GetField("pendingPieces", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(tray);

    private static int Selected(PuzzleTray tray) =>
        (int)typeof(PuzzleTray).GetField("selectedIndex", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(tray);

    private static PlayerSlot Player => PuzzleScreen.PlayerCursors[0];
    private static int[][] Cells => PuzzleScreen.CurrentPuzzle.SavedPuzzle.Tiles;

    [Fact]
    public void APlacesSelectedPieceAndSwapsOccupiedCellBackIntoTray()
    {
        // The board starts empty and the cursor at (0,0). The first A places selection 0, piece 0,
        // and removes it from the tray.
        var tray = NewTray(2, 2, 0);
        tray.HandleInput(RuleInput.Pad(Buttons.A));
        Assert.Equal(0, Cells[0][0]);
        Assert.Equal(new[] { 1, 2, 3 }, Tray(tray));

        // Selection 0 now holds piece 1. Placing it on the occupied cell sends piece 0 to the end
        // of the tray, and the selection follows it to index 2.
        tray.HandleInput(RuleInput.Pad(Buttons.A)); // occupied: piece 0 comes back, last
        Assert.Equal(1, Cells[0][0]);
        Assert.Equal(new[] { 2, 3, 0 }, Tray(tray));
        Assert.Equal(2, Selected(tray));
    }

    [Fact]
    public void XLiftsAndSelectsWhileBLiftsKeepingSelection()
    {
        // Pieces 0 and 2 start on the board, so only 1 and 3 are pending.
        var tray = NewTray(2, 2, 0, 0, 2); // board holds 0 at (0,0) and 2 at (1,0)
        Assert.Equal(new[] { 1, 3 }, Tray(tray));

        // B lifts the piece under the cursor at (0,0) into the tray but leaves the selection at
        // index 0.
        tray.HandleInput(RuleInput.Pad(Buttons.B));
        Assert.Equal(-1, Cells[0][0]);
        Assert.Equal(new[] { 1, 3, 0 }, Tray(tray));
        Assert.Equal(0, Selected(tray));

        Player.PreviousPosition = new Point(1, 0);
        // X lifts piece 2 from (1,0) and selects it at its new index, 3.
        tray.HandleInput(RuleInput.Pad(Buttons.X));
        Assert.Equal(-1, Cells[1][0]);
        Assert.Equal(new[] { 1, 3, 0, 2 }, Tray(tray));
        Assert.Equal(3, Selected(tray));
    }

    [Fact]
    public void ShouldersTurnSelectedPieceAQuarterAndWrapAtPi()
    {
        // Selection 0 is piece 0, so its sprite is the one that turns. Left subtracts a quarter
        // turn and right adds one.
        var tray = NewTray(2, 2, 0);
        TileSprite selected = PuzzleScreen.PuzzleTiles[0];

        tray.HandleInput(RuleInput.Pad(Buttons.LeftShoulder));
        Assert.Equal(-MathHelper.PiOver2, selected.Rotation(), 4);
        tray.HandleInput(RuleInput.Pad(Buttons.LeftShoulder)); // reaches -pi: stored as +pi
        Assert.Equal((float)Math.PI, selected.Rotation(), 4);

        // From the half turn that the deal or the right wrap leaves, a turn still turns.
        selected.Rotation(-(float)Math.PI);
        tray.HandleInput(RuleInput.Pad(Buttons.LeftShoulder));
        Assert.Equal(MathHelper.PiOver2, selected.Rotation(), 4);

        // Landing on +pi stores -pi, mirroring the left wrap that stores +pi. One more right turn
        // from -pi gives -pi/2.
        selected.Rotation(MathHelper.PiOver2);
        tray.HandleInput(RuleInput.Pad(Buttons.RightShoulder)); // reaches +pi: stored as -pi
        Assert.Equal(-(float)Math.PI, selected.Rotation(), 4);
        tray.HandleInput(RuleInput.Pad(Buttons.RightShoulder));
        Assert.Equal(-MathHelper.PiOver2, selected.Rotation(), 4);
        // Only the selected piece turns; piece 1 keeps rotation 0.
        Assert.Equal(0f, PuzzleScreen.PuzzleTiles[1].Rotation());
    }

    [Fact]
    public void DPadMovesCursorClampedToGrid()
    {
        // On a 3x2 grid the cursor clamps at (0,0), and four steps right and down stop at (2,1).
        // One step back then moves it normally.
        var tray = NewTray(3, 2, 0);
        tray.HandleInput(RuleInput.Pad(Buttons.DPadLeft));
        tray.HandleInput(RuleInput.Pad(Buttons.DPadUp));
        Assert.Equal(Point.Zero, Player.PreviousPosition);

        for (int i = 0; i < 4; i++)
        {
            tray.HandleInput(RuleInput.Pad(Buttons.DPadRight));
            tray.HandleInput(RuleInput.Pad(Buttons.DPadDown));
        }
        Assert.Equal(new Point(2, 1), Player.PreviousPosition);

        tray.HandleInput(RuleInput.Pad(Buttons.DPadLeft));
        tray.HandleInput(RuleInput.Pad(Buttons.DPadUp));
        Assert.Equal(new Point(1, 0), Player.PreviousPosition);
    }

    [Fact]
    public void SolvedOnlyWithEveryOwnPieceTurnedRight()
    {
        // Every piece sits on its own cell. Rotations of plus or minus 0.09 are within tolerance,
        // while 0.15 is not.
        var tray = NewTray(2, 2, 0, 0, 1, 2, 3);
        PuzzleScreen.PuzzleTiles[1].Rotation(0.09f);
        PuzzleScreen.PuzzleTiles[2].Rotation(-0.09f);
        Assert.True(tray.IsSolved());

        PuzzleScreen.PuzzleTiles[3].Rotation(0.15f);
        Assert.False(tray.IsSolved());
        PuzzleScreen.PuzzleTiles[3].Rotation(0f);

        // Exchanging pieces 0 and 1 puts both on the wrong cell, which is enough to break the
        // solve.
        Cells[0][0] = 1; Cells[0][1] = 0; // both pieces on the wrong cell
        Assert.False(tray.IsSolved());
        Assert.False(NewTray(2, 2, 0, 0, 1, 2).IsSolved()); // piece 3 still in the tray
    }

    [Fact]
    public void TallPuzzleSolvedWithQuarterTurnEitherWay()
    {
        // For the tall option each piece must be a quarter turn in either direction. Alternating
        // +pi/2 and -pi/2 solves it, and a piece at 0 does not.
        var tray = NewTray(2, 2, 1, 0, 1, 2, 3);
        for (int i = 0; i < 4; i++)
            PuzzleScreen.PuzzleTiles[i].Rotation(i % 2 == 0 ? MathHelper.PiOver2 : -MathHelper.PiOver2);
        Assert.True(tray.IsSolved());
        PuzzleScreen.PuzzleTiles[2].Rotation(0f);
        Assert.False(tray.IsSolved());
    }

    [Fact]
    public void SolvingPlacementRaisesSolvedOverlay()
    {
        try
        {
            // These statics outlive the test, so they are reset before it and again in finally.
            PuzzleScreen.IsSolved = false;
            PuzzleScreen.IsOverlayActive = false;
            PuzzleScreen.OverlayTimer = 0f;
            // Pieces 0 and 1 are placed and 2 and 3 are pending. Selection 0 is piece 2, which
            // goes to its own cell (1,0).
            var tray = NewTray(2, 2, 0, 0, 1);
            Player.PreviousPosition = new Point(1, 0);
            tray.HandleInput(RuleInput.Pad(Buttons.A)); // piece 2 placed, 3 still pending
            Assert.False(PuzzleScreen.IsSolved);

            // Piece 3 is now selection 0. Placing it on (1,1) completes the board, which sets the
            // solved flag and starts the overlay with a 5 s timer.
            Player.PreviousPosition = new Point(1, 1);
            tray.HandleInput(RuleInput.Pad(Buttons.A));
            Assert.True(PuzzleScreen.IsSolved);
            Assert.True(PuzzleScreen.IsOverlayActive);
            Assert.Equal(5f, PuzzleScreen.OverlayTimer);
        }
        finally
        {
            PuzzleScreen.IsSolved = false;
            PuzzleScreen.IsOverlayActive = false;
            PuzzleScreen.OverlayTimer = 0f;
        }
    }
}

public class LayerParsingRuleTests
{
    [Fact]
    public void KeyframeTrackReadsKindAndValueAsMillisecondTime()
    {
        // The text is kind:value. The value is kept as is and also read as milliseconds, so 1500
        // gives a time of 1.5 s. Parsing 40000 throws OverflowException.
        var track = new KeyframeTrack("3:1500");
        Assert.Equal((EffectKind)3, track.Kind);
        Assert.Equal(1.5f, track.Times[0], 4);
        Assert.Equal(1500, track.Values[0]);
        Assert.Throws<OverflowException>(() => new KeyframeTrack("3:40000"));
    }

    [Fact]
    public void AvatarLayerMergesRepeatedTracksInOrder()
    {
        // Pins the resource string that the layer text below starts with.
        Assert.Equal("RC91137EF", ResourceStrings.GetString(-921618449));
        // Tracks in the third section are separated by dashes. Repeated kinds merge in order: 4:1
        // and 4:2 give values 1 and 2 at 0.001 s and 0.002 s, and 3:500 gives 0.5 s.
        var layer = new AvatarLayer("RC91137EF;10:20;4:1-4:2-3:500", null);
        Assert.Equal(LayerKind.Avatar, layer.Kind);
        Assert.Equal(new[] { 3, 4 }, layer.Effects.Keys.OrderBy(k => k));
        Assert.Equal(new[] { 1, 2 }, layer.Effects[4].Values);
        Assert.Equal(0.002f, layer.Effects[4].Times[1], 5);
        Assert.Equal(0.5f, layer.Effects[3].Times[0], 5);
        // Text with only two sections yields no effects.
        Assert.Empty(new AvatarLayer("RC91137EF;10:20", null).Effects); // no tracks section
    }
}

public class MenuRuleTests
{
    private static PlayerMenuScreen NewMenu()
    {
        GameManager.ActivePlayer = PlayerIndex.One;
        var menu = new PlayerMenuScreen(PlayerIndex.One);
        // Input is handled against the entries built here, so LoadContent must run before
        // HandleInput.
        menu.LoadContent();
        return menu;
    }

    [Fact]
    public void UpAtFirstEntryStaysThere()
    {
        var menu = NewMenu();
        bool accepted = false;
        menu.SubscribeAccepted((s, e) => accepted = true);
        // Up at entry 0 stays on entry 0, so the A that follows exits the menu instead of
        // accepting.
        menu.HandleInput(RuleInput.Pad(Buttons.DPadUp));
        menu.HandleInput(RuleInput.Pad(Buttons.A)); // entry 0 exits
        Assert.True(menu.IsExiting);
        Assert.False(accepted);
    }

    [Fact]
    public void DownPastLastEntryStaysOnLast()
    {
        // The shared flag is saved so the test leaves it as it found it.
        bool wasActive = BackgroundScreen.IsActive;
        try
        {
            var menu = NewMenu();
            PlayerIndex? accepted = null;
            menu.SubscribeAccepted((s, e) => accepted = e.GetPlayerIndex());
            // Four downs stop on the last entry, entry 2, and A on it raises Accepted with player
            // one.
            for (int i = 0; i < 4; i++)
                menu.HandleInput(RuleInput.Pad(Buttons.DPadDown));
            menu.HandleInput(RuleInput.Pad(Buttons.A)); // entry 2 accepts
            Assert.Equal(PlayerIndex.One, accepted);
        }
        finally
        {
            BackgroundScreen.IsActive = wasActive;
        }
    }

    [Fact]
    public void SelectAndCancelIgnoredMidTransition()
    {
        var menu = NewMenu();
        // Both A and B are ignored while the screen is still transitioning.
        menu.Update(0.25f, false, false); // halfway in: TransitionPosition 0.5
        menu.HandleInput(RuleInput.Pad(Buttons.A));
        menu.HandleInput(RuleInput.Pad(Buttons.B));
        Assert.False(menu.IsExiting);

        // Once the transition is complete, B exits the menu.
        menu.Update(0.25f, false, false); // fully in
        menu.HandleInput(RuleInput.Pad(Buttons.B));
        Assert.True(menu.IsExiting);
    }
}

public class CreditsRuleTests
{
    private static readonly FieldInfo Offset =
        typeof(CreditsScreen).GetField("m_scrollOffset", BindingFlags.NonPublic | BindingFlags.Static);

    [Fact]
    public void ScrollStartsLowMovesUpAndRestartsAfterLastLine()
    {
        // At 720 lines tall, the scroll starts at 0.85 of the height, which is 612.
        GameManager.SetResolution(1280, 720);
        float scale = GameManager.WidthScale;
        var screen = new CreditsScreen();
        Assert.Equal(720f * 0.85f, (float)Offset.GetValue(null), 3);

        // One second of update moves the text up 100 * scale.
        screen.Update(1f, false, false);
        Assert.Equal(720f * 0.85f - 100f * scale, (float)Offset.GetValue(null), 3);

        // This is the offset at which every 40 * scale line has scrolled above the top.
        float top = -(CreditsText.CreditsLines.Length * 40f * scale);
        Offset.SetValue(null, top + 1f);
        screen.Update(0.01f, false, false); // still above the threshold
        Assert.Equal(top + 1f - scale, (float)Offset.GetValue(null), 3);
        // After the last line passes, the scroll restarts at the full height of 720, not at the
        // opening 612.
        screen.Update(0.01f, false, false); // every line has passed the top
        Assert.Equal(720f, (float)Offset.GetValue(null));
    }
}

public class InputRuleTests
{
    [Fact]
    public void PressIsDownNowAndUpBefore()
    {
        // A press means down in the current state and up in the previous one, for both pads and
        // keyboards.
        var input = RuleInput.Pad(Buttons.A);
        input.KeyboardStates[0] = new KeyboardState(Keys.Enter);
        Assert.True(input.WasButtonPressed(Buttons.A, PlayerIndex.One));
        Assert.True(input.WasKeyPressed(Keys.Enter, PlayerIndex.One));

        // Copying the current state into the previous one turns the press into a hold, which no
        // longer counts as a press.
        input.PreviousGamePadStates[0] = input.GamePadStates[0];
        input.PreviousKeyboardStates[0] = input.KeyboardStates[0];
        Assert.False(input.WasButtonPressed(Buttons.A, PlayerIndex.One)); // held
        Assert.False(input.WasKeyPressed(Keys.Enter, PlayerIndex.One));
    }

    [Fact]
    public void TryFindButtonPressReturnsLowestPressingPlayer()
    {
        var input = new InputManager();
        // When no pad reports a press, the method returns false and leaves the out value as
        // PlayerIndex.One.
        Assert.False(input.TryFindButtonPress(Buttons.X, out PlayerIndex nobody));
        Assert.Equal(PlayerIndex.One, nobody);

        var x = new GamePadState(Vector2.Zero, Vector2.Zero, 0f, 0f, Buttons.X);
        // Player one only holds X, while players two and four press it. The lowest pressing
        // player, Two, is the one returned.
        input.GamePadStates[0] = input.PreviousGamePadStates[0] = x; // player one only holds it
        input.GamePadStates[1] = x;
        input.GamePadStates[3] = x;
        Assert.True(input.TryFindButtonPress(Buttons.X, out PlayerIndex found));
        Assert.Equal(PlayerIndex.Two, found);
    }
}
