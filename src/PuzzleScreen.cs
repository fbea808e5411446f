/*
 * Runs the in-game screen for one tile puzzle: it builds the board texture and tile list on a
 * worker thread, adds elapsed time to the saved puzzle, steers and zooms the camera, and draws the
 * board, grid lines, tiles, highlights and overlays. The constructor resets static state that
 * other classes read, such as the camera, tile list, cursors, current puzzle and solved flag.
 * LoadContent starts ThreadLoadContent, which calls the base LoadContent only after CreateTiles
 * has run. Each frame, HandleInput sets flags, Update turns them into timed fades and camera
 * motion, PreRender redraws layered boards into a render target, and Draw places tiles from the
 * saved Tiles grid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using System.Threading;
using Microsoft.Xna.Framework.Content;
using FloodedRenderEngine;
using FloodedRenderEngine.Drawing;
using FloodedRenderEngine.SceneItems;
using Arranger;


using System.Xml.Serialization;
using Color = Microsoft.Xna.Framework.Color;

internal sealed class PuzzleScreen : GameScreen
{

    #region Initialization and Content Loading
    /// <summary>
    /// Camera shared with the drawing code; the constructor registers it as camera slot 0, and Draw
    /// selects slot 0 before drawing the board.
    /// </summary>
    public static Camera MainCamera;
    /// <summary>
    /// Tiles indexed by id; SavedPuzzle.Tiles[x][y] holds an index into this list, and a negative
    /// value marks a cell with no tile.
    /// </summary>
    public static List<TileSprite> PuzzleTiles;
    public static int TileCounter;
    /// <summary>
    /// Cursor per player, keyed by the PlayerIndex cast to int; Update reads the active player's
    /// entry to follow its PreviousPosition.
    /// </summary>
    public static Dictionary<int, PlayerSlot> PlayerCursors;
    public static PuzzleListItem CurrentPuzzle;

    Texture2D starTexture;
    Texture2D hudTexture;
    Texture2D victoryTexture;
    /// <summary>
    /// Either a texture loaded by puzzle name or, for layered puzzles, the render target that
    /// PreRender redraws; CreateTiles divides its size by the tile size to get the grid.
    /// </summary>
    public static Texture2D BoardTexture;
    Texture2D gridCorner;
    Texture2D gridHorizontal;

    HudPanel hudPanel;
    public static Avatar PlayerAvatar;

    RenderTarget2D renderTarget;

    /// <summary>
    /// Set by ThreadLoadContent when the puzzle lists layer textures; PreRender then composes the
    /// board into the render target each frame.
    /// </summary>
    bool isLayered = false;
    LayerList layers;
    /// <summary>
    /// Overlay fade value from 0 to 1: it rises by one unit per second while IsOverlayActive is
    /// set, then falls back to 0; Draw multiplies overlay colours by it.
    /// </summary>
    float screenShowTimer;
    public static bool IsOverlayActive;
    /// <summary>
    /// Seconds an active overlay stays up once fully faded in; restart sets it to 2.
    /// </summary>
    public static float OverlayTimer;
    /// <summary>
    /// Set to 0.5 while Y is held and drained at 2 per second, so the misaligned-tile glow lasts
    /// about a quarter second after release.
    /// </summary>
    float fadeIn;
    /// <summary>
    /// Strength of the red highlight on misaligned tiles, eased between 0 and 1 at 2 per second.
    /// </summary>
    float glowIn;
    /// <summary>
    /// Seconds left before the solved-board view drifts back to the automatic centre and fit zoom;
    /// stick or trigger input resets it to 2.
    /// </summary>
    float zoomTimer;
    ParticleSpawner particles;
    float animateTimer;
    /// <summary>
    /// While set, Update shows a message box and exits instead of running the game, and Draw draws
    /// nothing.
    /// </summary>
    bool messageBoxPending;
    /// <summary>
    /// Set when Back is pressed on an unsolved puzzle; it keeps the dark overlay with the victory
    /// texture up until A, B or Back clears IsOverlayActive, and it is cleared again once the fade
    /// reaches 0.
    /// </summary>
    bool finishedPuzzle;
    /// <summary>
    /// Set before an avatar loading thread starts and cleared at the end of that thread, so Update
    /// starts at most one such thread at a time.
    /// </summary>
    bool isThreadBusy;

    /// <summary>
    /// Resets static state left over from a previous puzzle, registers a single cursor for the
    /// active player, and takes the tile size from the list item's TileSize array, element 0 as
    /// width and element 1 as height.
    /// </summary>
    public PuzzleScreen(PuzzleListItem newPuzzleListItem)
    {
        TileCounter = 0;
        PlayerCursors = new Dictionary<int, PlayerSlot>();
        PlayerCursors.Add((int)GameManager.ActivePlayer, new PlayerSlot(GameManager.ActivePlayer));

        messageBoxPending = false;
        IsSolved = false;
        finishedPuzzle = false;
        CurrentPuzzle = newPuzzleListItem;
        IsOverlayActive = false;
        screenShowTimer = 0f;
        glowIn = 0f;
        zoomTimer = 0f;

        GameManager.DefaultTileSize = new Point(CurrentPuzzle.TileSize[0], CurrentPuzzle.TileSize[1]);

        if (particles == null)
        {
            particles = new ParticleSpawner();
        }

        // The camera starts at zoom 1, centred on the screen, covering the full screen size.
        MainCamera = new Camera();
        MainCamera.ViewPortPosition = new Point(0, 0);
        MainCamera.ViewPortSize = GameManager.ScreenSize;
        MainCamera.ZoomTarget = new Vector2(1);
        MainCamera.ViewPortIndex = 0;
        MainCamera.Enabled = true;
        MainCamera.Position = MainCamera.ScreenCenter;
        DrawingManager.Cameras[0] = MainCamera;

        TransitionOnTime = TimeSpan.FromSeconds(0.5);
        TransitionOffTime = TimeSpan.FromSeconds(0.5);

    }

    public static string OverlayMessage = string.Empty;
    public static bool IsSolved = false;
    /// <summary>
    /// Does nothing until GameConfig reports loading complete; otherwise it starts
    /// ThreadLoadContent, so the base LoadContent runs later on that worker thread through
    /// FinishLoadContent.
    /// </summary>
    public override void LoadContent()
    {
        if (!GameConfig.IsLoadComplete)
        {
            return;

        }

        Thread thread = new Thread(new ThreadStart(ThreadLoadContent));
        thread.Start();
    }

    /// <summary>
    /// Disposes the render target that layered puzzles own, drops texture references, and removes
    /// the avatar description before releasing the avatar, so a new screen starts without them.
    /// </summary>
    public override void UnloadContent()
    {
        starTexture = null;
        hudTexture = null;
        victoryTexture = null;
        BoardTexture = null;
        if (renderTarget != null)
        {
            renderTarget.Dispose();
        }
        gridCorner = null;
        gridHorizontal = null;


        if (PlayerAvatar != null)
        {
            PlayerAvatar.RemoveAvatarDescription();
            PlayerAvatar = null;
        }

        layers = null;
        CurrentPuzzle = null;

        // The tray's content is unloaded together with the screen's.
        PuzzleTray.UnloadContent();

        base.UnloadContent();
    }



    /// <summary>
    /// Rebuilds PuzzleTiles for the current board and either applies the saved rotations or
    /// replaces a saved grid whose size no longer matches; it also creates a new HudPanel, loads
    /// the tray, and reads IsSolved from the panel.
    /// </summary>
    void CreateTiles()
    {
        PuzzleTiles = new List<TileSprite>();

        // Integer division drops any partial tile: a 1024 by 768 board with 128 pixel tiles gives
        // an 8 by 6 grid.
        GameManager.GridSize = new Point(BoardTexture.Width / GameManager.DefaultTileSize.X, BoardTexture.Height / GameManager.DefaultTileSize.Y);


        // Option 1 swaps the axes, so the same board becomes a 6 by 8 grid.
        if (CurrentPuzzle.PuzzleOption == 1)
        {
            GameManager.GridSize = new Point(BoardTexture.Height / GameManager.DefaultTileSize.Y, BoardTexture.Width / GameManager.DefaultTileSize.X);
        }



        int id = 0;
        // Ids are assigned column by column, so id = x * GridSize.Y + y. With 9 rows, the tile at
        // (2,3) gets id 21.
        for (int x = 0; x < GameManager.GridSize.X; x++)
        {
            for (int y = 0; y < GameManager.GridSize.Y; y++)
            {

                TileSprite tile = new TileSprite(id, new Point(x, y));
                PuzzleTiles.Add(tile);
                id++;
            }
        }



        // The saved grid is reused only when both of its dimensions match the computed grid.
        if (GameManager.GridSize.X == CurrentPuzzle.SavedPuzzle.Tiles.Length && GameManager.GridSize.Y == CurrentPuzzle.SavedPuzzle.Tiles[0].Length)
        {

            for (int x = 0; x < GameManager.GridSize.X; x++)
            {
                for (int y = 0; y < GameManager.GridSize.Y; y++)
                {

                    // Each occupied cell names a tile id, and that tile gets the rotation saved
                    // for the cell; empty cells are skipped.
                    int tileIndex = CurrentPuzzle.SavedPuzzle.Tiles[x][y];

                    if (tileIndex >= 0)
                    {
                        TileSprite tile = PuzzleTiles[tileIndex];


                        tile.Rotation(CurrentPuzzle.SavedPuzzle.Rotations[x][y]);
                    }

                }
            }



        }
        else
        {
            // On a size mismatch the saved layout is replaced by a fresh one of the new size, with
            // the same name, keeping only TimeTicks.
            SavedPuzzle newSaveData = new SavedPuzzle(CurrentPuzzle.SavedPuzzle.PuzzleName, GameManager.GridSize);

            newSaveData.TimeTicks = CurrentPuzzle.SavedPuzzle.TimeTicks;


            CurrentPuzzle.SavedPuzzle = newSaveData;


            CurrentPuzzle.UpdateValues();

        }

        hudPanel = new HudPanel();

        PuzzleTray.LoadContent(ScreenManager.Content, ScreenManager.Font, ScreenManager);

        // IsSolved must be set here because HandleInput, Update and Draw choose their branches
        // from it as soon as the tiles exist.
        IsSolved = hudPanel.IsSolved();


    }

    public override void ExitScreen()
    {
        base.ExitScreen();
    }
    #endregion





    #region Input Handling


    /// <summary>
    /// Responds to user input, changing the screen accordingly.
    /// </summary>
    public override void HandleInput(InputManager input)
    {
        // Outside the finished state, tile input goes to the HUD only while unsolved; Back, Start
        // and Y are checked in that order, so one frame acts on at most one of them.
        if (!finishedPuzzle)
        {
            if (!IsSolved)
            {
                hudPanel.HandleInput(input);
            }

            if (input.WasButtonPressed(Buttons.Back, GameManager.ActivePlayer))
            {
                // Back on a solved puzzle does nothing; on an unsolved one it raises the overlay
                // that Draw shows with the victory texture.
                if (!IsSolved && !finishedPuzzle)
                {
                    IsOverlayActive = true;

                    finishedPuzzle = true;
                }

            }
            else if (input.WasButtonPressed(Buttons.Start, GameManager.ActivePlayer))
            {
                // The menu's accepted event leads to the return-and-exit handler, and its
                // confirmed event leads to the restart handler.
                PlayerMenuScreen menu = new PlayerMenuScreen(GameManager.ActivePlayer);

                menu.SubscribeAccepted(new EventHandler<PlayerIndexEventArgs>(ingameMenuReturnEventHandler));
                menu.SubscribeConfirmed(new EventHandler<PlayerIndexEventArgs>(ingameMenuRestartEventHandler));
                ScreenManager.AddScreen(menu);
            }
            else if (input.IsButtonHeld(Buttons.Y, GameManager.ActivePlayer))
            {
                fadeIn = 0.5f;
            }


        }
        else
        {
            // In the finished state, A, B or Back only clears IsOverlayActive; Update then fades
            // the overlay out and clears finishedPuzzle when the fade ends.
            if (input.WasButtonPressed(Buttons.Back, GameManager.ActivePlayer) || input.WasButtonPressed(Buttons.B, GameManager.ActivePlayer) || input.WasButtonPressed(Buttons.A, GameManager.ActivePlayer))
            {
                IsOverlayActive = false;
            }

        }




        base.HandleInput(input);
    }




    #region Menu Handling

    /// <summary>
    /// Copies each tile's current rotation into SavedPuzzle.Rotations and writes 0 for empty cells.
    /// When the puzzle is solved, it also stores the elapsed time as the best time.
    /// </summary>
    void StoreTileRotations()
    {

        for (int x = 0; x < GameManager.GridSize.X; x++)
        {
            for (int y = 0; y < GameManager.GridSize.Y; y++)
            {
                int tileIndex = CurrentPuzzle.SavedPuzzle.Tiles[x][y];

                if (tileIndex >= 0)
                {


                    CurrentPuzzle.SavedPuzzle.Rotations[x][y] = PuzzleTiles[tileIndex].Rotation();
                }
                else
                {
                    CurrentPuzzle.SavedPuzzle.Rotations[x][y] = 0;
                }

            }
        }

        if (IsSolved)
        {


            // Moves holds elapsed ticks and TimeTicks the best result, where 0 means none: a saved
            // 90 seconds with 75 seconds elapsed gives 75, while 100 seconds elapsed leaves 90.
            if (CurrentPuzzle.SavedPuzzle.TimeTicks == 0 || CurrentPuzzle.SavedPuzzle.Moves < CurrentPuzzle.SavedPuzzle.TimeTicks)
            {
                CurrentPuzzle.SavedPuzzle.TimeTicks = CurrentPuzzle.SavedPuzzle.Moves;
            }
        }
    }


    /// <summary>
    /// Handles the restart request from the in-game menu.
    /// </summary>
    void ingameMenuRestartEventHandler(object sender, PlayerIndexEventArgs e)
    {
        // Rotations and the best time are stored before the grid is reinitialised, so a finished
        // run's best time is kept.
        StoreTileRotations();

        CurrentPuzzle.SavedPuzzle.InitializeGrid(GameManager.GridSize);
        CurrentPuzzle.UpdateValues();

        // CreateTiles runs after the grid is reset so that the new tiles match the fresh layout;
        // the overlay then shows a message for 2 seconds.
        CreateTiles();

        IsOverlayActive = true;
        OverlayTimer = 2f;
        OverlayMessage = ResourceStrings.GetString(-921618268);
    }


    /// <summary>
    /// Handles the Return from InGameMenu event
    /// </summary>
    void ingameMenuReturnEventHandler(object sender, PlayerIndexEventArgs e)
    {
        // Writes the current rotations and values back to the list item before the particles are
        // released and the screen exits.
        StoreTileRotations();

        CurrentPuzzle.UpdateValues();

        particles.ReleaseAll();
        ExitScreen();
    }



    #endregion

    /// <summary>
    /// Handles three cases: a pending message box, which is shown before exiting; the unsolved
    /// game, which counts time and lets the camera follow the cursor; and the solved board, which
    /// can be panned and zoomed freely. Shared victory-glow and overlay timers follow. Nothing but
    /// the base update runs while another screen has focus or covers this one.
    /// </summary>
    public override void Update(float timeElapsed, bool otherScreenHasFocus, bool coveredByOtherScreen)
    {
        if (messageBoxPending)
        {

            // The message box waits until the Guide is not showing and the screen is not already
            // exiting; the screen exits right after the box is requested.
            if (!IsExiting && !Guide.IsVisible)
            {
                List<string> answers = new List<string>();
                answers.Add(ResourceStrings.GetString(-921620049));
                string message = ResourceStrings.GetString(-921618296);
                string question = ResourceStrings.GetString(-921618190);

                Guide.BeginShowMessageBox(GameManager.ActivePlayer, message, question, answers, 0, MessageBoxIcon.Alert, null, null);
                ExitScreen();
            }

            base.Update(timeElapsed, otherScreenHasFocus, coveredByOtherScreen);
        }
        else
        {
            if (!otherScreenHasFocus && !coveredByOtherScreen)
            {

                // For layered puzzles with an avatar, a loading thread starts whenever the avatar
                // reports it needs a new description or has not finished loading, and no other
                // loading thread is running.
                if (layers != null && layers.HasAvatar)
                {
                    bool isStillLoading = false;

                    if (PlayerAvatar != null)
                    {
                        PlayerAvatar.Update(timeElapsed);

                        if (PlayerAvatar.NeedsNewAvatar || !PlayerAvatar.IsLoadComplete)
                        {
                            isStillLoading = true;
                        }
                    }

                    if (isStillLoading && !isThreadBusy)
                    {
                        StartAvatarThreadLoad();
                    }


                }




                if (!IsSolved)
                {
                    if (!finishedPuzzle)
                    {
                        // Elapsed time accumulates into Moves in TimeSpan ticks, and only while
                        // the puzzle is neither solved nor in the finished overlay.
                        CurrentPuzzle.SavedPuzzle.Moves += TimeSpan.FromSeconds(timeElapsed).Ticks;
                        hudPanel.UpdateZoom(timeElapsed);
                    }

                    if (!GameManager.ShuffleTiles)
                    {
                        PlayerSlot cursor = PlayerCursors[(int)GameManager.ActivePlayer];
                        // Camera target is the cursor's previous cell in board units, with X
                        // shifted by 140 divided by the zoom: at zoom 0.5 the shift is 280 units.
                        Vector2 offsetToPos = new Vector2((cursor.PreviousPosition.X * GameManager.DefaultTileSize.X) + 140 / MainCamera.Zoom.X, (cursor.PreviousPosition.Y * GameManager.DefaultTileSize.Y));

                        if (MainCamera.Position.X > offsetToPos.X)
                        {
                            // Each axis moves at up to six tile widths per second and is clamped
                            // so it never passes the target: at 128 pixel tiles and 0.016 seconds,
                            // about 12.3 units per frame.
                            MainCamera.PositionX = Math.Max(offsetToPos.X, MainCamera.Position.X - (timeElapsed * GameManager.DefaultTileSize.X * 6));
                        }
                        else if (MainCamera.Position.X < offsetToPos.X)
                        {
                            MainCamera.PositionX = Math.Min(offsetToPos.X, MainCamera.Position.X + (timeElapsed * GameManager.DefaultTileSize.X * 6));
                        }

                        if (MainCamera.Position.Y > offsetToPos.Y)
                        {
                            MainCamera.PositionY = Math.Max(offsetToPos.Y, MainCamera.Position.Y - (timeElapsed * GameManager.DefaultTileSize.Y * 6));
                        }
                        else if (MainCamera.Position.Y < offsetToPos.Y)
                        {
                            MainCamera.PositionY = Math.Min(offsetToPos.Y, MainCamera.Position.Y + (timeElapsed * GameManager.DefaultTileSize.Y * 6));
                        }


                    }
                    else
                    {
                        // While tiles shuffle, the camera is pinned to the board centre. Half a
                        // tile is subtracted because each tile is drawn centred on x * size;
                        // option 1 swaps the width and height.
                        MainCamera.Position = new Vector2(BoardTexture.Width * 0.5f - (GameManager.DefaultTileSize.X * 0.5f), BoardTexture.Height * 0.5f - (GameManager.DefaultTileSize.Y * 0.5f));
                        if (CurrentPuzzle.PuzzleOption == 1)
                        {
                            MainCamera.Position = new Vector2(BoardTexture.Height * 0.5f - (GameManager.DefaultTileSize.X * 0.5f), BoardTexture.Width * 0.5f - (GameManager.DefaultTileSize.Y * 0.5f));
                        }
                    }
                }
                else
                {

                    // Once solved, the centring and fit-zoom targets use the board's size, with
                    // the axes swapped for option 1.
                    float puzzleWidth = BoardTexture.Width;
                    float puzzleHeight = BoardTexture.Height;

                    if (CurrentPuzzle.PuzzleOption == 1)
                    {
                        puzzleWidth = BoardTexture.Height;
                        puzzleHeight = BoardTexture.Width;

                    }


                    // Gamepad state is read directly here, not through the InputManager passed to
                    // HandleInput.
                    GamePadState gamePadState = GamePad.GetState(GameManager.ActivePlayer);


                    {
                        if (gamePadState.ThumbSticks.Left != Vector2.Zero)
                        {


                            // Left stick pans at 100 units per second, with stick Y inverted
                            // because screen Y grows downward; any stick input delays the
                            // automatic recentring for 2 seconds.
                            MainCamera.Position = new Vector2(MainCamera.Position.X + gamePadState.ThumbSticks.Left.X * timeElapsed * 100, MainCamera.Position.Y - gamePadState.ThumbSticks.Left.Y * timeElapsed * 100);

                            zoomTimer = 2f;




                        }
                        else
                        {
                            if (zoomTimer == 0f)
                            {

                                if (MainCamera.Position.X != (puzzleWidth * 0.5f - (GameManager.DefaultTileSize.X * 0.5f)) || MainCamera.Position.Y != (puzzleHeight * 0.5f - (GameManager.DefaultTileSize.Y * 0.5f)))
                                {
                                    // Recentring speed grows with distance: 10 plus half the
                                    // distance, so 200 units away moves at 110 units per second
                                    // and slows as the camera nears the centre.
                                    float speed = 10 + Vector2.Distance(MainCamera.Position, new Vector2(puzzleWidth * 0.5f - (GameManager.DefaultTileSize.X * 0.5f), puzzleHeight * 0.5f - (GameManager.DefaultTileSize.Y * 0.5f))) * 0.5f;

                                    if (MainCamera.Position.X > (puzzleWidth * 0.5f - (GameManager.DefaultTileSize.X * 0.5f)))
                                    {
                                        MainCamera.PositionX = Math.Max((puzzleWidth * 0.5f - (GameManager.DefaultTileSize.X * 0.5f)), MainCamera.Position.X - (timeElapsed * speed));
                                    }
                                    if (MainCamera.Position.X < (puzzleWidth * 0.5f - (GameManager.DefaultTileSize.X * 0.5f)))
                                    {
                                        MainCamera.PositionX = Math.Min((puzzleWidth * 0.5f - (GameManager.DefaultTileSize.X * 0.5f)), MainCamera.Position.X + (timeElapsed * speed));
                                    }
                                    if (MainCamera.Position.Y > (puzzleHeight * 0.5f - (GameManager.DefaultTileSize.Y * 0.5f)))
                                    {
                                        MainCamera.PositionY = Math.Max((puzzleHeight * 0.5f - (GameManager.DefaultTileSize.Y * 0.5f)), MainCamera.Position.Y - (timeElapsed * speed));
                                    }
                                    if (MainCamera.Position.Y < (puzzleHeight * 0.5f - (GameManager.DefaultTileSize.Y * 0.5f)))
                                    {
                                        MainCamera.PositionY = Math.Min((puzzleHeight * 0.5f - (GameManager.DefaultTileSize.Y * 0.5f)), MainCamera.Position.Y + (timeElapsed * speed));
                                    }


                                }

                            }
                        }



                        // Left trigger zooms out to no less than 0.2 and takes precedence over the
                        // right trigger, which zooms in to no more than 1.25; the rate is the
                        // trigger value per second.
                        if ((gamePadState.Triggers.Left > 0 || gamePadState.Triggers.Right > 0))
                        {
                            if (gamePadState.Triggers.Left > 0)
                            {
                                MainCamera.Zoom = new Vector2(Math.Max(0.2f, MainCamera.Zoom.X - (gamePadState.Triggers.Left * timeElapsed)));
                            }
                            else if (gamePadState.Triggers.Right > 0)
                            {
                                MainCamera.Zoom = new Vector2(Math.Min(1.25f, MainCamera.Zoom.X + (gamePadState.Triggers.Right * timeElapsed)));
                            }

                            zoomTimer = 2f;



                        }
                        else
                        {
                            if (zoomTimer == 0f)
                            {
                                // Fit zoom makes the board fill 90 percent of the tighter screen
                                // axis: a 1280 by 720 screen and a 2000 by 1000 board give
                                // min(0.576, 0.648), which is 0.576.
                                float widthZoom = GameManager.ScreenSize.X * 0.9f / puzzleWidth;
                                float heightZoom = GameManager.ScreenSize.Y * 0.9f / puzzleHeight;
                                float targetZoom = Math.Min(widthZoom, heightZoom);
                                if (MainCamera.Zoom.X > targetZoom)
                                {

                                    // Zoom moves toward the fit value at one unit per second and
                                    // is clamped so it stops on it.
                                    MainCamera.Zoom = new Vector2(Math.Max(targetZoom, MainCamera.Zoom.X - timeElapsed));
                                }
                                if (MainCamera.Zoom.X < targetZoom)
                                {

                                    MainCamera.Zoom = new Vector2(Math.Min(targetZoom, MainCamera.Zoom.X + timeElapsed));
                                }


                            }
                        }






                        // zoomTimer is clamped at 0, which the exact comparisons with 0f above
                        // depend on.
                        zoomTimer = Math.Max(0f, (zoomTimer - timeElapsed));







                        // While solved, two particles spawn at the origin once per second.
                        animateTimer -= timeElapsed;
                        if (animateTimer <= 0)
                        {
                            particles.Spawn(Vector2.Zero);
                            particles.Spawn(Vector2.Zero);
                            animateTimer = 1;
                        }


                    }





                }

                particles.UpdateAll(timeElapsed);

                MainCamera.Update(timeElapsed);





                // The board counts as complete only when every cell holds a tile index of 0 or
                // more; a single negative entry fails the check.
                bool isVictory = true;
                for (int x = 0; x < GameManager.GridSize.X; x++)
                {
                    for (int y = 0; y < GameManager.GridSize.Y; y++)
                    {
                        int tileIndex = CurrentPuzzle.SavedPuzzle.Tiles[x][y];

                        if (tileIndex < 0)
                        {
                            isVictory = false;
                        }
                    }
                }

                // The glow fades in on a complete, unshuffling board or while Y has recently been
                // held, and fades out otherwise.
                if ((isVictory && !GameManager.ShuffleTiles) || fadeIn > 0)
                {



                    fadeIn = Math.Max(0, fadeIn - (timeElapsed * 2));

                    glowIn = Math.Min(1, glowIn + (timeElapsed * 2));

                }
                else
                {
                    glowIn = Math.Max(0, glowIn - (timeElapsed * 2));
                }


                if (IsOverlayActive)
                {

                    // The overlay fades in over one second, and only at full strength does
                    // OverlayTimer start counting down.
                    screenShowTimer = Math.Min(1, screenShowTimer + timeElapsed);
                    if (screenShowTimer == 1)
                    {
                        OverlayTimer -= timeElapsed;


                        if (OverlayTimer < 0)
                        {
                            // A timed-out overlay closes on its own except in the unsolved
                            // finished state, which waits for a button in HandleInput.
                            if (!finishedPuzzle || IsSolved)
                            {
                                IsOverlayActive = false;
                            }
                        }


                    }

                }

                // Once the overlay is inactive it fades out at one unit per second; at 0 the
                // message text and finishedPuzzle are cleared.
                if (screenShowTimer > 0 && !IsOverlayActive)
                {
                    screenShowTimer = Math.Max(0, screenShowTimer - timeElapsed);

                    if (screenShowTimer == 0)
                    {

                        OverlayMessage = string.Empty;



                        finishedPuzzle = false;

                    }



                }
            }

            base.Update(timeElapsed, otherScreenHasFocus, coveredByOtherScreen);
        }
    }









    /// <summary>
    /// isThreadBusy is set before the thread starts so that the next Update cannot start a second
    /// thread.
    /// </summary>
    void StartAvatarThreadLoad()
    {
        isThreadBusy = true;
        Thread thread = new Thread(new ThreadStart(ThreadLoadAvatarContent));
        thread.Start();
    }

    /// <summary>
    /// For layered puzzles, renders the avatar first and then draws every layer into the render
    /// target, which is also BoardTexture, before switching back to the main target.
    /// </summary>
    public override void PreRender(float timeElapsed)
    {


        if (isLayered)
        {
            if (PlayerAvatar != null)
            {
                PlayerAvatar.Render();
            }
            DrawingManager.RenderTargetManager.SwitchTo(renderTarget);
            ScreenManager.SpriteBatch.Begin();




            foreach (AvatarLayer layer in layers)
            {
                layer.Draw(timeElapsed, ScreenManager.SpriteBatch, PlayerAvatar);


            }

            ScreenManager.SpriteBatch.End();

            DrawingManager.RenderTargetManager.SwitchTo(RenderTargetInstance.Main);
        }
        base.PreRender(timeElapsed);
    }





    /// <summary>
    /// Draws the board background, outline and grid lines clipped to the visible area, the tiles,
    /// the glow on misaligned tiles, the HUD or star, the particles, and the overlay on camera 4.
    /// </summary>
    public override void Draw(float timeElapsed)
    {
        if (messageBoxPending)
        {
            return;
        }
        DrawingManager.ActiveDrawingCamera = 0;

        // Squaring TransitionPosition eases the slide: at 0.5 the board is drawn 600 times 0.25,
        // which is 150 units lower.
        float eased = (float)Math.Pow(TransitionPosition, 2);
        float dropOffset = 600 * eased;








        // Built as left, top, right and bottom rather than a size: the camera's half-screen
        // extent, the screen half-size divided by zoom, clamped to the board, whose tiles are
        // centred on multiples of the tile size and so start half a tile before 0.
        Rectangle drawRectangle = new Rectangle((int)Math.Max(-(GameManager.DefaultTileSize.X / 2), MainCamera.Position.X - GameManager.ScreenSize.X / 2 / MainCamera.Zoom.X), (int)(Math.Max(-(GameManager.DefaultTileSize.Y / 2), MainCamera.Position.Y - GameManager.ScreenSize.Y / 2 / MainCamera.Zoom.Y) + dropOffset),

        (int)Math.Min(GameManager.GridSize.X * GameManager.DefaultTileSize.X - GameManager.DefaultTileSize.X / 2, MainCamera.Position.X + GameManager.ScreenSize.X / 2 / MainCamera.Zoom.X + GameManager.DefaultTileSize.X / 2),
        (int)Math.Min(GameManager.GridSize.Y * GameManager.DefaultTileSize.Y - GameManager.DefaultTileSize.Y / 2, MainCamera.Position.Y + GameManager.ScreenSize.Y / 2 / MainCamera.Zoom.Y + GameManager.DefaultTileSize.Y / 2)

        );



        // Converts the right and bottom values stored in Width and Height into a real width and
        // height.
        drawRectangle.Width = drawRectangle.Width - drawRectangle.X; drawRectangle.Height = drawRectangle.Height - drawRectangle.Y;


        DrawingManager.DrawFilledRectangle(9, drawRectangle, Microsoft.Xna.Framework.Color.White * TransitionAlpha, false, DrawingBlendingType.AlphaBlend);



        // The whole board's frame, built the same way as right and bottom first and then turned
        // into a size on the next line.
        Rectangle outlineBox = new Rectangle(-(GameManager.DefaultTileSize.X / 2), (int)(-(GameManager.DefaultTileSize.Y / 2) + dropOffset), GameManager.GridSize.X * GameManager.DefaultTileSize.X - GameManager.DefaultTileSize.X / 2, GameManager.GridSize.Y * GameManager.DefaultTileSize.Y - GameManager.DefaultTileSize.Y / 2);


        outlineBox.Width = outlineBox.Width - outlineBox.X; outlineBox.Height = outlineBox.Height - outlineBox.Y;



        // Corner pieces are the same texture rotated a quarter turn per corner, centred on each
        // corner of the frame.
        DrawingManager.DrawOnLayer(new DrawRequest(gridCorner, new Vector2(outlineBox.X, outlineBox.Y), new Vector2(0.5f), true, false, 0, Vector2.One, Microsoft.Xna.Framework.Color.White * TransitionAlpha), 9, DrawingBlendingType.AlphaBlend);
        DrawingManager.DrawOnLayer(new DrawRequest(gridCorner, new Vector2(outlineBox.Right, outlineBox.Y), new Vector2(0.5f), true, false, MathHelper.PiOver2, Vector2.One, Microsoft.Xna.Framework.Color.White * TransitionAlpha), 9, DrawingBlendingType.AlphaBlend);
        DrawingManager.DrawOnLayer(new DrawRequest(gridCorner, new Vector2(outlineBox.X, outlineBox.Bottom), new Vector2(0.5f), true, false, MathHelper.Pi + MathHelper.PiOver2, Vector2.One, Microsoft.Xna.Framework.Color.White * TransitionAlpha), 9, DrawingBlendingType.AlphaBlend);
        DrawingManager.DrawOnLayer(new DrawRequest(gridCorner, new Vector2(outlineBox.Right, outlineBox.Bottom), new Vector2(0.5f), true, false, MathHelper.Pi, Vector2.One, Microsoft.Xna.Framework.Color.White * TransitionAlpha), 9, DrawingBlendingType.AlphaBlend);


        // Edge pieces are centred on each side's midpoint and stretched along X to the side length
        // minus one corner texture's width or height.
        DrawingManager.DrawOnLayer(new DrawRequest(gridHorizontal, new Vector2(outlineBox.X + (outlineBox.Width * 0.5f), outlineBox.Y), new Vector2(0.5f), true, false, 0, new Vector2(outlineBox.Width - gridCorner.Width, 1), Microsoft.Xna.Framework.Color.White * TransitionAlpha), 9, DrawingBlendingType.AlphaBlend);
        DrawingManager.DrawOnLayer(new DrawRequest(gridHorizontal, new Vector2(outlineBox.X, outlineBox.Y + (outlineBox.Height * 0.5f)), new Vector2(0.5f), true, false, MathHelper.Pi + MathHelper.PiOver2, new Vector2(outlineBox.Height - gridCorner.Height, 1), Microsoft.Xna.Framework.Color.White * TransitionAlpha), 9, DrawingBlendingType.AlphaBlend);
        DrawingManager.DrawOnLayer(new DrawRequest(gridHorizontal, new Vector2(outlineBox.X + (outlineBox.Width * 0.5f), outlineBox.Bottom), new Vector2(0.5f), true, false, MathHelper.Pi, new Vector2(outlineBox.Width - gridCorner.Width, 1), Microsoft.Xna.Framework.Color.White * TransitionAlpha), 9, DrawingBlendingType.AlphaBlend);
        DrawingManager.DrawOnLayer(new DrawRequest(gridHorizontal, new Vector2(outlineBox.Right, outlineBox.Y + (outlineBox.Height * 0.5f)), new Vector2(0.5f), true, false, MathHelper.PiOver2, new Vector2(outlineBox.Height - gridCorner.Height, 1), Microsoft.Xna.Framework.Color.White * TransitionAlpha), 9, DrawingBlendingType.AlphaBlend);




        for (int x = 0; x < GameManager.GridSize.X; x++)
        {

            Rectangle lineRect;

            if (x > 0)
            {
                // Vertical lines sit on tile boundaries and are 2 divided by the zoom units wide,
                // so they stay about 2 pixels on screen; subtracting 1 divided by the zoom centres
                // them on the boundary.
                lineRect = new Rectangle((x * GameManager.DefaultTileSize.X) - (GameManager.DefaultTileSize.X / 2) - (int)(1 / MainCamera.Zoom.X), drawRectangle.Y, (int)(2 / MainCamera.Zoom.X), drawRectangle.Height);
                DrawingManager.DrawFilledRectangle(9, lineRect, Microsoft.Xna.Framework.Color.DarkGray * TransitionAlpha, false, DrawingBlendingType.AlphaBlend);
            }


            for (int y = 0; y < GameManager.GridSize.Y; y++)
            {

                if (y > 0)
                {
                    // Horizontal lines follow the same rule and add the transition offset, because
                    // they take their own Y from the tile grid.
                    lineRect = new Rectangle(drawRectangle.X, (y * GameManager.DefaultTileSize.Y) - (GameManager.DefaultTileSize.Y / 2) - (int)(1 / MainCamera.Zoom.Y) + (int)dropOffset, drawRectangle.Width, (int)(2 / MainCamera.Zoom.Y));
                    DrawingManager.DrawFilledRectangle(9, lineRect, Microsoft.Xna.Framework.Color.DarkGray * TransitionAlpha, false, DrawingBlendingType.AlphaBlend);
                }


                int tileIndex = CurrentPuzzle.SavedPuzzle.Tiles[x][y];
                if (tileIndex >= 0)
                {
                    TileSprite tile = PuzzleTiles[tileIndex];

                    // Tiles are drawn centred on x times and y times the tile size, shifted down
                    // by the transition offset.
                    tile.Draw(new Vector2(x * GameManager.DefaultTileSize.X, (y * GameManager.DefaultTileSize.Y) + dropOffset), 1, 1, 8, false);


                }
            }
        }



        if (glowIn > 0)
        {






            // The sine term swings between 0 and 2, so highlightAlpha ranges from 0.1 to 0.4
            // before glowIn and TransitionAlpha scale it.
            float pulseAlpha = (float)Math.Sin(GameManager.SessionTime * 6) + 1;
            float highlightAlpha = MathHelper.Clamp(0.1f + (pulseAlpha * 0.05f * 3), 0, 1);


            for (int x = 0; x < GameManager.GridSize.X; x++)
            {


                for (int y = 0; y < GameManager.GridSize.Y; y++)
                {
                    int tileIndex = CurrentPuzzle.SavedPuzzle.Tiles[x][y];
                    if (tileIndex >= 0)
                    {

                        // Tiles for which IsPieceAligned returns false get the red pulsing
                        // highlight.
                        if (!hudPanel.IsPieceAligned(x, y))
                        {
                            Rectangle outlineRect = new Rectangle((int)((x * GameManager.DefaultTileSize.X) - (GameManager.DefaultTileSize.X * 0.5f)), (int)((y * GameManager.DefaultTileSize.Y) - (GameManager.DefaultTileSize.Y * 0.5f)), GameManager.DefaultTileSize.X, GameManager.DefaultTileSize.Y);

                            DrawingManager.DrawFilledRectangle(7, outlineRect, Microsoft.Xna.Framework.Color.Red * highlightAlpha * glowIn * TransitionAlpha, false, DrawingBlendingType.AlphaBlend);

                        }

                    }


                }
            }

        }









        // The HUD is drawn only while unsolved; a solved puzzle shows the star texture at a fixed
        // spot.
        if (!IsSolved)
        {

            hudPanel.Draw(TransitionPosition);




        }
        else
        {
            DrawingManager.DrawOnLayer(new DrawRequest(starTexture, new Vector2(1020, 610 + dropOffset), Vector2.Zero, false, true, 0, Vector2.One, Microsoft.Xna.Framework.Color.White * TransitionAlpha), HudPanel.HudLayer, DrawingBlendingType.AlphaBlend);


        }

        particles.DrawAll(timeElapsed);

        DrawingManager.ActiveDrawingCamera = 4;



        if (screenShowTimer > 0)
        {

            // The finished state dims the screen to 80 percent black, scaled by the fade, and
            // centres the victory texture.
            if (finishedPuzzle)
            {
                DrawingManager.DrawFilledRectangle(1, Vector2.Zero, new Vector2(GameManager.ScreenSize.X, GameManager.ScreenSize.Y), Microsoft.Xna.Framework.Color.Black * screenShowTimer * 0.8f, true, DrawingBlendingType.AlphaBlend);
                DrawingManager.DrawOnHudLayer(new DrawRequest(victoryTexture, MainCamera.ScreenCenter, new Vector2(0.5f), true, true, 0f, new Vector2(1), Microsoft.Xna.Framework.Color.White * screenShowTimer), 1, DrawingBlendingType.AlphaBlend);
            }
            else if (IsSolved)
            {


                DrawingManager.DrawOnHudLayer(new DrawRequest(hudTexture, MainCamera.ScreenCenter, new Vector2(0.5f), true, true, 0f, new Vector2(1), Microsoft.Xna.Framework.Color.White * screenShowTimer), 1, DrawingBlendingType.AlphaBlend);



                // TimeSpan text is cut at the first dot to drop fractions: 00:03:25.4870000
                // becomes 00:03:25. The elapsed time is drawn left of centre and the best time,
                // when one exists, to the right.
                string time = TimeSpan.FromTicks(CurrentPuzzle.SavedPuzzle.Moves).ToString();
                if (time.Contains('.'))
                {
                    time = time.Substring(0, time.IndexOf('.'));
                }

                DrawingManager.DrawOnHudLayer(new DrawRequest(ScreenManager.Font, time, MainCamera.ScreenCenter + new Vector2(-198, 110), ScreenManager.Font.MeasureString(time) * 0.5f, false, true, 0f, new Vector2(0.75f), new Microsoft.Xna.Framework.Color(31, 46, 79) * screenShowTimer), 1, DrawingBlendingType.AlphaBlend);


                if (CurrentPuzzle.SavedPuzzle.TimeTicks > 0)
                {
                    time = TimeSpan.FromTicks(CurrentPuzzle.SavedPuzzle.TimeTicks).ToString();
                    if (time.Contains('.'))
                    {
                        time = time.Substring(0, time.IndexOf('.'));
                    }

                    DrawingManager.DrawOnHudLayer(new DrawRequest(ScreenManager.Font, time, MainCamera.ScreenCenter + new Vector2(183, 110), ScreenManager.Font.MeasureString(time) * 0.5f, false, true, 0f, new Vector2(0.75f), new Microsoft.Xna.Framework.Color(31, 46, 79) * screenShowTimer), 1, DrawingBlendingType.AlphaBlend);

                }


            }
            else
            {


                // The message is drawn twice: a 70 percent black copy two units up and to the left
                // as a shadow, then the white text centred on the screen.
                DrawingManager.DrawOnHudLayer(new DrawRequest(ScreenManager.Font, OverlayMessage, MainCamera.ScreenCenter - new Vector2(2, 2), ScreenManager.Font.MeasureString(OverlayMessage) * 0.5f, false, true, 0f, new Vector2(1), Microsoft.Xna.Framework.Color.Black * screenShowTimer * 0.7f), 1, DrawingBlendingType.AlphaBlend);
                DrawingManager.DrawOnHudLayer(new DrawRequest(ScreenManager.Font, OverlayMessage, MainCamera.ScreenCenter, ScreenManager.Font.MeasureString(OverlayMessage) * 0.5f, false, true, 0f, new Vector2(1), Microsoft.Xna.Framework.Color.White * screenShowTimer), 1, DrawingBlendingType.AlphaBlend);
            }
        }


        base.Draw(timeElapsed);
    }

    /// <summary>
    /// Runs the base LoadContent; it is called only from the end of ThreadLoadContent.
    /// </summary>
    void FinishLoadContent()
    {
        base.LoadContent();
    }

    /// <summary>
    /// Loads the textures and the puzzle board on a worker thread, then builds the tiles.
    /// </summary>
    void ThreadLoadContent()
    {

        // Texture asset names are looked up from ResourceStrings.
        starTexture = ScreenManager.Content.Load<Texture2D>(ResourceStrings.GetString(-921618169));
        hudTexture = ScreenManager.Content.Load<Texture2D>(ResourceStrings.GetString(-921618113));
        victoryTexture = ScreenManager.Content.Load<Texture2D>(ResourceStrings.GetString(-921618147));
        gridCorner = ScreenManager.Content.Load<Texture2D>(ResourceStrings.GetString(-921618073));
        gridHorizontal = ScreenManager.Content.Load<Texture2D>(ResourceStrings.GetString(-921618108));

        // A puzzle with a non-empty Textures array is layered and gets its board from the render
        // target; any other puzzle loads its board asset by name.
        if (CurrentPuzzle.Textures != null && CurrentPuzzle.Textures.Length > 0)
        {
            isLayered = true;
        }
        else
        {
            BoardTexture = ScreenManager.Content.Load<Texture2D>(ResourceStrings.GetString(-921618377) + CurrentPuzzle.Name);
        }

        if (isLayered)
        {
            layers = new LayerList(CurrentPuzzle.Textures, ScreenManager.Content);

            if (layers.HasAvatar)
            {
                // The avatar is created only when one of the layers needs it; Update and
                // ThreadLoadAvatarContent then finish loading it.
                PlayerAvatar = new Avatar(GameManager.ActivePlayer, new Point(525, 682), true);
            }

            // A layered puzzle draws its layers into this render target in PreRender, and the
            // target itself becomes the board texture.
            renderTarget = new RenderTarget2D(ScreenManager.GraphicsDevice, LayerList.MaxSize.X, LayerList.MaxSize.Y, false, SurfaceFormat.Color, DepthFormat.Depth24, 0, RenderTargetUsage.DiscardContents);
            BoardTexture = renderTarget;
        }

        // CreateTiles needs BoardTexture to be set, so it runs after both branches have assigned
        // it.
        CreateTiles();

        FinishLoadContent();

    }


    /// <summary>
    /// Loads the avatar's content if needed and requests a description for the active player's
    /// signed-in gamer, falling back to a null gamer when that request throws; the outer catch
    /// ensures isThreadBusy is still cleared when loading throws.
    /// </summary>
    void ThreadLoadAvatarContent()
    {
        try
        {
            if (PlayerAvatar != null)
            {
                if (!PlayerAvatar.IsLoadComplete || PlayerAvatar.NeedsNewAvatar)
                {

                    if (!PlayerAvatar.IsLoadComplete)
                    {
                        PlayerAvatar.LoadContent(ScreenManager.Content, ScreenManager.GraphicsDevice);
                    }

                    if (PlayerAvatar.NeedsNewAvatar)
                    {
                        try
                        {
                            PlayerAvatar.BeginGetAvatarDescription(SignedInGamer.SignedInGamers[GameManager.ActivePlayer]);


                        }
                        catch
                        {

                            PlayerAvatar.BeginGetAvatarDescription(null);
                        }


                    }

                }
            }
        }
        catch
        {
        }

        isThreadBusy = false;

        return;
    }

    #endregion
}
