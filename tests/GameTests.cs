/*
 * Checks the player's jobs and the screen rules end to end on the one game that GameFixture keeps
 * running. Each test stays on the xUnit thread and hands game work to the game's thread through
 * f.Run and f.Get. It advances the stopped screen manager with elapsed times it picks, through
 * Step and StepUntil. Input comes from Press, which gives a made-up frame to the top screen, or
 * from PressAOnPad, which goes through the virtual device. Helpers bring the shared statics in
 * GameManager and PuzzleScreen to a known point. ExitLastOrderer keeps the test that ends the game
 * after all the others.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Arranger;
using FloodedRenderEngine.SceneItems;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

/// <summary>
/// Runs the tests by name, the exit test last, since it ends the shared game.
/// </summary>
public sealed class ExitLastOrderer : ITestCaseOrderer
{
    /// <summary>
    /// Sorts first on a 0 or 1 key, so any method named Exit_ comes after every other one, and then
    /// by name within each group; the Job tests therefore come before the Rules_ tests.
    /// </summary>
    public IEnumerable<TTestCase> OrderTestCases<TTestCase>(IEnumerable<TTestCase> testCases) where TTestCase : ITestCase
    {
        return testCases.OrderBy(t => t.TestMethod.Method.Name.StartsWith("Exit_") ? 1 : 0).ThenBy(t => t.TestMethod.Method.Name);
    }
}

/// <summary>
/// The jobs a player does, each from the screen where the program starts it, and the rules they
/// rest on that need the game's window, content and storage.
/// </summary>
[Collection("Game")]
[TestCaseOrderer("ExitLastOrderer", "TilePuzzle.Tests")]
public sealed class GameTests
{
    /// <summary>
    /// The collection fixture is one object for every test in the "Game" collection, so screens,
    /// statics and storage files carry over from one test to the next.
    /// </summary>
    private readonly GameFixture f;

    public GameTests(GameFixture fixture)
    {
        // xUnit builds a new GameTests for each test, so these resets run before every test.
        // Rules_PuzzleSelectLocksTrialAndScroll turns both trial flags off, and both must be set
        // because the game and the guide each keep their own. With shuffling off, the tiles come
        // in the same order on every run.
        f = fixture;
        Guide.IsTrialMode = true;
        GameManager.IsTrialMode = true;
        GameManager.ShuffleTiles = false;
    }

    private bool Has<T>() where T : GameScreen
    {
        // True when any screen in the manager's list is a T, not only the top one. The list is
        // read on whatever thread calls this; inside a StepUntil condition, that is the game's
        // thread.
        return f.Screens.GetScreens().Any(screen => screen is T);
    }

    private static T Field<T>(object owner, string name)
    {
        // When owner is a Type, a static field is read with a null target; otherwise the owner's
        // own field is read. For example, Field<float>(typeof(CreditsScreen), "m_scrollOffset")
        // reads a static field. If the name does not match, GetField returns null and the call
        // throws.
        Type type = owner as Type ?? owner.GetType();
        return (T)type.GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static).GetValue(owner is Type ? null : owner);
    }

    private static List<PuzzleListItem> Puzzles
    {
        // Read anew on each use, so after CreatePuzzleList replaces the list, this gives the new
        // items.
        get { return GameManager.PuzzleList.PuzzleItems; }
    }

    /// <summary>
    /// The storage screen's two presses: the first signs the profile in, the second opens the
    /// selector; then the main menu follows.
    /// </summary>
    private MainMenuScreen StartAtMainMenu()
    {
        // Show clears every screen first, so this starts the same way whichever screens the last
        // test left behind.
        f.Show(() => new StorageSelectScreen());
        f.Press(Buttons.A);
        f.Press(Buttons.A);
        // Steps of 0.1 s let the storage screen's exit transition finish. The menu must be on top
        // and loaded, and the storage screen must be gone.
        f.StepUntil(() => f.Screens.GetScreens().Last() is MainMenuScreen menu && menu.IsContentLoaded && !Has<StorageSelectScreen>(), 0.1f);
        return (MainMenuScreen)f.Top;
    }

    /// <summary>
    /// The puzzle list and progress load at storage selection.
    /// </summary>
    private void EnsureListLoaded()
    {
        // PuzzleList is static and outlives each test, so only the first test that needs it pays
        // for the trip through storage selection.
        if (GameManager.PuzzleList == null)
        {
            StartAtMainMenu();
        }
    }

    /// <summary>
    /// Gives every puzzle a best time: 0 locks all but the first, any other value unlocks them.
    /// </summary>
    private void SetBestTimes(long ticks)
    {
        // The items belong to the game, so they are changed between two of its frames.
        f.Run(() =>
        {
            foreach (PuzzleListItem item in Puzzles)
            {
                item.SavedPuzzle.TimeTicks = ticks;
            }
        });
    }

    /// <summary>
    /// Removes the top screen once its content has loaded, as its exit transition would.
    /// </summary>
    private void RemoveTop()
    {
        // Zero-time steps wait out any worker still loading the top screen, the same rule that
        // Show keeps, and only then remove it.
        f.StepUntil(() => f.Screens.GetScreens().Last().IsContentLoaded, 0f);
        f.Run(() => f.Screens.RemoveScreen(f.Screens.GetScreens().Last()));
    }

    /// <summary>
    /// Opens a puzzle from its first move, as a restart leaves it.
    /// </summary>
    private PuzzleScreen OpenPuzzle(int index)
    {
        EnsureListLoaded();
        // Resizes the grid to its current size: the outer array's length comes first, then the
        // inner one's. This leaves every cell empty, as after a restart, where Job07 expects -1 in
        // every cell.
        SavedPuzzle saved = Puzzles[index].SavedPuzzle;
        saved.InitializeGrid(new Point(saved.Tiles.Length, saved.Tiles[0].Length));
        PuzzleScreen puzzle = f.Show(() => new PuzzleScreen(Puzzles[index]));
        // One 0.1 s step after loading lets the new screen draw once before any input reaches it.
        f.Run(() => f.Step(0.1f));
        return puzzle;
    }

    private Color Pixel(int x, int y)
    {
        var data = new Color[1];
        // Reads the pixel that the last Step drew. It is only called inside f.Get, so the read
        // runs on the game's thread, which owns the device.
        f.Screens.GraphicsDevice.GetBackBufferData(new Rectangle(x, y, 1, 1), data, 0, 1);
        return data[0];
    }

    private static Color Pixel(Texture2D texture, int x, int y)
    {
        var data = new Color[1];
        // Reads from mip level 0, the full-size image that a render target draws into.
        texture.GetData(0, new Rectangle(x, y, 1, 1), data, 0, 1);
        return data[0];
    }

    [Fact]
    public void Job01_SplashFadesInHoldsAndFadesOutThenStorageSelectionFollows()
    {
        f.Show(() => new SplashScreen());
        float time = 0f;
        // time grows by 0.1 on each step, the same elapsed time handed to Step, so it follows the
        // splash screen's own clock.
        f.StepUntil(() => { time += 0.1f; return Has<StorageSelectScreen>(); }, 0.1f);

        // One second in, two held, 3.3 out at 0.3 a second.
        Assert.InRange(time, 6f, 7.5f);
    }

    [Fact]
    public void Job02_StorageSelectionSignsInThenLoadsTheListAndOpensTheMainMenu()
    {
        f.Show(() => new StorageSelectScreen());
        f.Press(Buttons.A);
        // The first A signs in one local profile that is offline, so the second A can go on to
        // storage.
        Assert.NotNull(Gamer.SignedInGamers[PlayerIndex.One]);
        Assert.False(Gamer.SignedInGamers[PlayerIndex.One].IsSignedInToLive);

        f.Press(Buttons.A);
        f.StepUntil(() => f.Top is MainMenuScreen && !Has<StorageSelectScreen>(), 0.1f);

        Assert.True(Has<BackgroundScreen>());
        // More than 18 matters because the select screen shows three rows of six at once, so the
        // list is long enough to scroll.
        Assert.True(GameManager.PuzzleList.PuzzleItems.Count > 18);
        Assert.Equal(PlayerIndex.One, GameManager.ActivePlayer);
    }

    [Fact]
    public void Job03_MainMenuMovesOpensItsScreensAndAsksBeforeExit()
    {
        MainMenuScreen menu = StartAtMainMenu();

        // The menu entries in order are puzzle select, credits, then the exit prompt two steps
        // down.
        f.Press(Buttons.A);
        Assert.IsType<PuzzleSelectScreen>(f.Top);
        RemoveTop();

        f.Press(Buttons.DPadDown);
        f.Press(Buttons.A);
        Assert.IsType<CreditsScreen>(f.Top);
        RemoveTop();

        f.Press(Buttons.DPadDown);
        f.Press(Buttons.DPadDown);
        f.Press(Buttons.A);
        Assert.IsType<MessageBoxScreen>(f.Top);
        f.Press(Buttons.B);
        // B turns down the prompt, and the menu must become active again before more input means
        // anything.
        f.StepUntil(() => f.Top == menu && menu.IsActive, 0.1f);

        // Back asks too; the menu's picture is composed behind the entries before it is drawn.
        f.Press(Buttons.B);
        Assert.IsType<MessageBoxScreen>(f.Top);
        RemoveTop();
        f.StepUntil(() => menu.ScreenState == ScreenState.Active, 0.1f);
        // Step(0) draws one frame without moving time on. The pixel shown is then compared with
        // the same point of the menu's composed target, and composed.A of 255 shows that the
        // target really holds opaque content there.
        Color shown = f.Get(() => { f.Step(0f); return Pixel(100, 100); });
        Color composed = f.Get(() => Pixel(Field<RenderTarget2D>(menu, "avatarTarget"), 100, 100));
        Assert.Equal(255, composed.A);
        Assert.Equal(composed, shown);
    }

    [Fact]
    public void Job04_CreditsScrollAndBackLeavesThem()
    {
        StartAtMainMenu();
        f.Press(Buttons.DPadDown);
        f.Press(Buttons.A);
        var credits = (CreditsScreen)f.Top;
        // The offset is read before the entry transition ends and again once it is active. If it
        // grew smaller, the credits moved while the screen was coming in.
        float start = Field<float>(typeof(CreditsScreen), "m_scrollOffset");
        f.StepUntil(() => credits.ScreenState == ScreenState.Active, 0.1f);
        Assert.True(Field<float>(typeof(CreditsScreen), "m_scrollOffset") < start);

        f.Press(Buttons.B);
        f.StepUntil(() => !Has<CreditsScreen>(), 0.1f);
        Assert.IsType<MainMenuScreen>(f.Top);
    }

    [Fact]
    public void Job05_PuzzleSelectOpensOnlyUnlockedPuzzles()
    {
        StartAtMainMenu();
        // A best time of 0 locks every puzzle but the first, so moving right and pressing A must
        // leave the select screen on top.
        SetBestTimes(0);
        f.Press(Buttons.A);
        f.StepUntil(() => f.Top is PuzzleSelectScreen select && select.IsContentLoaded, 0.1f);

        f.Press(Buttons.DPadRight);
        f.Press(Buttons.A);
        Assert.IsType<PuzzleSelectScreen>(f.Top);

        f.Press(Buttons.DPadLeft);
        f.Press(Buttons.A);
        Assert.IsType<PuzzleScreen>(f.Top);
        Assert.Same(Puzzles[0], PuzzleScreen.CurrentPuzzle);
        // Waits for the opened puzzle to finish loading so the test ends with no worker still
        // running.
        f.StepUntil(() => f.Top.IsContentLoaded, 0f);
    }

    [Fact]
    public void Job06_PlayPlacesLiftsAndTurnsUntilSolved()
    {
        PuzzleScreen puzzle = OpenPuzzle(0);
        f.Press(Buttons.A);
        // With shuffling off, the first piece placed goes into the first cell.
        Assert.Equal(0, Puzzles[0].SavedPuzzle.Tiles[0][0]);

        // Four quarter turns cover every direction, so the loop ends solved or fails at the
        // assert. Each pass lifts the piece, which empties the cell, turns it and places it again.
        for (int turns = 0; turns < 4 && !PuzzleScreen.IsSolved; turns++)
        {
            f.Press(Buttons.X);
            Assert.Equal(-1, Puzzles[0].SavedPuzzle.Tiles[0][0]);
            f.Press(Buttons.RightShoulder);
            f.Press(Buttons.A);
        }
        Assert.True(PuzzleScreen.IsSolved);
        Assert.True(PuzzleScreen.IsOverlayActive);

        // The time stops once solved, and fireworks are launched while the solved view shows.
        long moves = Puzzles[0].SavedPuzzle.Moves;
        f.Run(() => { for (int i = 0; i < 30; i++) f.Step(0.1f); });
        // Thirty steps of 0.1 s go by after solving, and the move count must not change.
        Assert.Equal(moves, Puzzles[0].SavedPuzzle.Moves);
        Assert.NotEmpty(Field<List<ParticleBurst>>(Field<ParticleSpawner>(puzzle, "particles"), "particles"));
    }

    [Fact]
    public void Job06b_YShowsMisplacedPiecesAndBackGivesUp()
    {
        OpenPuzzle(1);
        f.Press(Buttons.A);
        // Turns the placed piece a quarter turn so it sits wrongly, then 20 steps let the board
        // settle before the plain pixel is taken.
        f.Run(() => PuzzleScreen.PuzzleTiles[Puzzles[1].SavedPuzzle.Tiles[0][0]].Rotation(MathHelper.PiOver2));
        f.Run(() => { for (int i = 0; i < 20; i++) f.Step(0.1f); });
        Color plain = f.Get(() => { f.Step(0.1f); return Pixel(500, 360); });

        for (int i = 0; i < 5; i++)
        {
            f.Press(Buttons.Y);
            f.Run(() => f.Step(0.1f));
        }
        Assert.NotEqual(plain, f.Get(() => Pixel(500, 360)));

        f.Press(Buttons.Back);
        Assert.True(PuzzleScreen.IsOverlayActive);
        // A 1.5 s step passes before A, and A then closes the give-up overlay.
        f.Run(() => f.Step(1.5f));
        f.Press(Buttons.A);
        Assert.False(PuzzleScreen.IsOverlayActive);
    }

    [Fact]
    public void Job07_PauseMenuResumesRestartsAfterConfirmAndReturnsWithProgressSaved()
    {
        PuzzleScreen puzzle = OpenPuzzle(1);
        f.Press(Buttons.A);
        f.Press(Buttons.Start);
        Assert.IsType<PlayerMenuScreen>(f.Top);
        // The first pause entry resumes the game. The second restarts, after the message box is
        // confirmed.
        f.Press(Buttons.A);
        f.StepUntil(() => f.Top == puzzle, 0.1f);

        f.Press(Buttons.Start);
        f.Press(Buttons.DPadDown);
        f.Press(Buttons.A);
        Assert.IsType<MessageBoxScreen>(f.Top);
        f.Press(Buttons.A);
        Assert.All(Puzzles[1].SavedPuzzle.Tiles, column => Assert.All(column, tile => Assert.Equal(-1, tile)));
        Assert.Equal(ResourceStrings.GetString(-921618268), PuzzleScreen.OverlayMessage);
        f.StepUntil(() => f.Top == puzzle && puzzle.IsActive, 0.1f);

        // The save file lives under the storage folder, in the container named after CreditsTitle.
        // Deleting it first means that finding it afterwards proves the third pause entry saved.
        string save = Path.Combine(f.StorageFolder, CreditsText.CreditsTitle, ResourceStrings.GetString(-921619883));
        File.Delete(save);
        f.Press(Buttons.A);
        f.Press(Buttons.Start);
        f.Press(Buttons.DPadDown);
        f.Press(Buttons.DPadDown);
        f.Press(Buttons.A);
        Assert.True(puzzle.IsExiting);
        Assert.True(File.Exists(save));
        f.StepUntil(() => !Has<PuzzleScreen>(), 0.1f);
    }

    [Fact]
    public void Job08_LayeredPuzzleDrawsItsLayersIntoTheBoard()
    {
        OpenPuzzle(3);
        Assert.Equal(new Point(512, 512), LayerList.MaxSize);
        Assert.Equal(new Point(2, 2), GameManager.GridSize);
        Assert.NotNull(PuzzleScreen.PlayerAvatar);
        var board = Assert.IsType<RenderTarget2D>(PuzzleScreen.BoardTexture);

        // The sun sits over the sky; the cloud drifts up a tenth of the board a second.
        Color sky = f.Get(() => { GameManager.SessionTime = 0f; f.Step(0f); return Pixel(board, 40, 480); });
        Assert.NotEqual(sky, f.Get(() => Pixel(board, 384, 128)));
        Assert.NotEqual(sky, f.Get(() => Pixel(board, 256, 200)));
        // At 2 s the cloud has risen 2 × 0.1 × 512 = 102.4 px. So (256,200) shows sky again and
        // (256,98), about 102 px higher, shows the cloud.
        Assert.Equal(sky, f.Get(() => { GameManager.SessionTime = 2f; f.Step(0f); return Pixel(board, 256, 200); }));
        Assert.NotEqual(sky, f.Get(() => Pixel(board, 256, 98)));
    }

    [Fact]
    public void Job09_ProgressSavedIsLoadedAtTheNextStart()
    {
        EnsureListLoaded();
        f.Run(() =>
        {
            Puzzles[2].SavedPuzzle.TimeTicks = 1234567L;
            GameManager.Instance.SaveProgress(null);
            // Building the list again resets every best time to 0, so the value restored
            // afterwards can only come from the file.
            GameManager.Instance.CreatePuzzleList();
            Assert.Equal(0L, Puzzles[2].SavedPuzzle.TimeTicks);
            GameManager.Instance.LoadProgress(null);
        });
        Assert.True(GameManager.HasSaveFile);
        Assert.Equal(1234567L, Puzzles[2].SavedPuzzle.TimeTicks);
        // 1234567 ticks is about 0.12 s, which is under a second, so the text rounds down to all
        // zeros.
        Assert.Equal("00:00:00", Puzzles[2].SavedPuzzle.TimeText);
    }

    [Fact]
    public void Job10_MusicPlaysAfterStorageSelectionAndEveryCueIsInTheBank()
    {
        StartAtMainMenu();
        f.StepUntil(() => MediaPlayer.State == MediaState.Playing, 0f);
        // The song playing must be one of the credited songs, named with the shared label in
        // front.
        Assert.Contains(MediaPlayer.Queue.ActiveSong.Name, CreditsText.SongNames.Select(name => ResourceStrings.GetString(-921619744) + name));

        f.Run(() =>
        {
            foreach (int cue in new[] { -921619201, -921619237, -921619251, -921618888, -921618901, -921618905, -921618820 })
            {
                // Plays each of these cues once; any cue that cannot be played throws, and the
                // test fails.
                AudioManager.PlaySound(SoundCategory.SFX, ResourceStrings.GetString(cue));
            }
        });

        // Without audio hardware the game starts and runs silently, and setting volumes does nothing.
        var silent = new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, "TilePuzzle")) { WorkingDirectory = AppContext.BaseDirectory };
        // ALSOFT_DRIVERS is OpenAL Soft's setting, and "none" leaves it no device to open.
        // WaitForExit returning false means the child process was still running after five
        // seconds.
        silent.Environment["ALSOFT_DRIVERS"] = "none";
        using (Process game = Process.Start(silent))
        {
            Assert.False(game.WaitForExit(5000));
            game.Kill();
        }
        f.Run(() =>
        {
            var audio = Field<AudioManager>(typeof(AudioManager), "instance");
            FieldInfo engine = typeof(AudioManager).GetField("audioEngine", BindingFlags.NonPublic | BindingFlags.Instance);
            object hardware = engine.GetValue(audio);
            // Takes the engine away only for the call and then puts it back, so later tests keep
            // their sound.
            engine.SetValue(audio, null);
            AudioManager.SetGlobalVariables();
            engine.SetValue(audio, hardware);
        });
    }

    [Fact]
    public void Job11_TrialPromptOpensThePurchaseScreenWhichRefusesWithoutLive()
    {
        StartAtMainMenu();
        f.Press(Buttons.X);
        var title = Assert.IsType<TitleScreen>(f.Top);
        f.StepUntil(() => title.IsContentLoaded, 0f);

        // A on the title screen tries to buy. The profile is not signed in to Live, so a refusal
        // box with this label comes up.
        f.Press(Buttons.A);
        var refusal = Assert.IsType<MessageBoxScreen>(f.Top);
        Assert.Equal(ResourceStrings.GetString(-921619650), Field<string>(refusal, "message"));
        f.Press(Buttons.B);
        f.StepUntil(() => f.Top == title && title.IsActive, 0.1f);

        f.Press(Buttons.B);
        f.StepUntil(() => !Has<TitleScreen>(), 0.1f);
        Assert.IsType<MainMenuScreen>(f.Top);
    }

    [Fact]
    public void Rules_ScreenManagerDrawsNoScreenBeforeItsContentHasLoaded()
    {
        StartAtMainMenu();
        PuzzleScreen puzzle = null;
        f.Run(() =>
        {
            // The layered board's render target is made on the game's thread, so the worker
            // cannot finish loading within this frame; drawing it unloaded would throw.
            puzzle = new PuzzleScreen(Puzzles[3]);
            f.Screens.AddScreen(puzzle);
            // The Step runs inside the same Run as AddScreen, so the game runs no frame of its own
            // in between.
            f.Step(0.1f);
            Assert.False(puzzle.IsContentLoaded);
        });
        f.StepUntil(() => puzzle.IsContentLoaded, 0f);
    }

    [Fact]
    public void Rules_ScreenManagerGivesNoInputBelowAScreenThatIsLeaving()
    {
        StartAtMainMenu();
        // Only the first puzzle is open, so any new PuzzleScreen on top can only be puzzle 0.
        SetBestTimes(0);
        f.Press(Buttons.A);
        f.StepUntil(() => f.Top is PuzzleSelectScreen select && select.IsContentLoaded, 0.1f);
        f.Press(Buttons.A);
        var old = (PuzzleScreen)f.Top;
        f.StepUntil(() => old.IsContentLoaded && old.ScreenState == ScreenState.Active, 0.1f);

        // Return to the list, then A at once and on every frame until a new puzzle has loaded.
        f.Press(Buttons.Start);
        f.Press(Buttons.DPadDown);
        f.Press(Buttons.DPadDown);
        // The third pause entry leaves for the list. From then on, A comes through the real device
        // each frame, so the manager chooses which screen gets it.
        f.Press(Buttons.A);
        f.StepUntil(() =>
        {
            f.PressAOnPad();
            return f.Screens.GetScreens().Last() is PuzzleScreen puzzle && puzzle != old && puzzle.IsContentLoaded;
        }, 0f, 200);
        // One second of 1/60 s frames gives the old screen's unloading time to run. The asserts
        // then check that it did not clear the statics the new puzzle set.
        f.Run(() => { for (int i = 0; i < 60; i++) f.Step(1f / 60f); });

        Assert.DoesNotContain(old, f.Screens.GetScreens());
        Assert.Same(Puzzles[0], PuzzleScreen.CurrentPuzzle);
        Assert.NotNull(PuzzleScreen.BoardTexture);
        Assert.NotNull(Field<Texture2D>(typeof(PuzzleTray), "slotTexture"));
    }

    [Fact]
    public void Rules_SplashSkipGoesStraightToTheFinalFade()
    {
        f.Show(() => new SplashScreen());
        f.Run(() => f.Step(0.5f));
        // Enter half a second in must skip to the last fade. Finishing under 2 s compares with the
        // full 6.3 s or so of Job01.
        f.Press(new Buttons[0], Keys.Enter);
        float time = 0.5f;
        f.StepUntil(() => { time += 0.1f; return Has<StorageSelectScreen>(); }, 0.1f);
        Assert.True(time < 2f);
    }

    [Fact]
    public void Rules_PuzzleSelectLocksTrialAndScroll()
    {
        StartAtMainMenu();
        // A best time of 1 unlocks every puzzle, so only trial mode can hold back the fifth.
        SetBestTimes(1);
        var select = f.Show(() => new PuzzleSelectScreen());
        f.Run(() => f.Step(0f));

        // Fifth puzzle in trial mode opens the purchase screen instead.
        for (int i = 0; i < 4; i++)
        {
            f.Press(Buttons.DPadRight);
        }
        f.Press(Buttons.A);
        Assert.IsType<TitleScreen>(f.Top);
        RemoveTop();

        Guide.IsTrialMode = false;
        GameManager.IsTrialMode = Guide.IsTrialMode;
        // The selection is still on the fifth puzzle, so the same A now opens it.
        f.Press(Buttons.A);
        Assert.IsType<PuzzleScreen>(f.Top);
        Assert.Same(Puzzles[4], PuzzleScreen.CurrentPuzzle);
        RemoveTop();

        // Three rows of six show; moving below them scrolls one row.
        Assert.Equal(0, Field<int>(select, "scrollRow"));
        for (int i = 0; i < 3; i++)
        {
            // Three steps down from the top row pass the three visible rows, so the view scrolls
            // one row and the selection ends on the last puzzle.
            f.Press(Buttons.DPadDown);
        }
        Assert.Equal(1, Field<int>(select, "scrollRow"));
        Assert.Equal(Puzzles.Count - 1, Field<int>(select, "selectedIndex"));
    }

    [Fact]
    public void Rules_CatalogueGridsAndLayerSizes()
    {
        EnsureListLoaded();
        Assert.Single(Puzzles[0].SavedPuzzle.Tiles);
        Assert.Equal(2, Puzzles[1].SavedPuzzle.Tiles[0].Length);
        // The tall puzzle is two tiles wide and one high in its texture, so its grid is 1 by 2.
        Assert.Single(Puzzles[2].SavedPuzzle.Tiles);
        Assert.Equal(2, Puzzles[2].SavedPuzzle.Tiles[0].Length);

        f.Run(() => new LayerList("Sun;0:0;|Cloud;0:0;3:500", f.Screens.Content));
        // MaxSize is static and set by the layer list made last, here the one built just above.
        Assert.Equal(new Point(256, 128), LayerList.MaxSize);
    }

    [Fact]
    public void Rules_MissingSaveFileClearsHasSaveFile()
    {
        EnsureListLoaded();
        f.Run(() =>
        {
            GameManager.Instance.SaveProgress(null);
            // Saving first means the load finds a file. Loading again after the file is deleted
            // must clear the flag.
            GameManager.Instance.LoadProgress(null);
            Assert.True(GameManager.HasSaveFile);
            File.Delete(Path.Combine(f.StorageFolder, CreditsText.CreditsTitle, ResourceStrings.GetString(-921619883)));
            GameManager.Instance.LoadProgress(null);
            Assert.False(GameManager.HasSaveFile);
        });
    }

    [Fact]
    public void Rules_FireworksEndByThemselvesAndAreReused()
    {
        // Built on the test thread without the game, since spawning and updating here need no
        // graphics device.
        var spawner = new ParticleSpawner();
        spawner.Spawn(Vector2.Zero);
        List<ParticleBurst> bursts = Field<List<ParticleBurst>>(spawner, "particles");
        // At most 100 steps of 0.1 s, that is 10 s, for the burst to run out.
        for (int i = 0; i < 100 && bursts[0].IsActive(); i++)
        {
            spawner.UpdateAll(0.1f);
        }
        Assert.False(bursts[0].IsActive());
        spawner.Spawn(Vector2.Zero);
        // Spawning again reuses the spent burst, so the list keeps one entry.
        Assert.Single(bursts);
        Assert.True(bursts[0].IsActive());
    }

    [Fact]
    public void Exit_ConfirmedExitSavesAndEndsTheGame()
    {
        StartAtMainMenu();
        string save = Path.Combine(f.StorageFolder, CreditsText.CreditsTitle, ResourceStrings.GetString(-921619883));
        File.Delete(save);
        f.Press(Buttons.B);
        // B on the menu asks, and A confirms the exit.
        f.Press(Buttons.A);
        // The game thread must end within 30 s, and the save file written on the way out must
        // exist.
        Assert.True(f.WaitForExit());
        Assert.True(File.Exists(save));
    }
}
