/*
 * Holds the game's shared settings and state in static fields and runs as a per-frame component
 * that saves and loads progress and keeps music playing. Setup must run first: it builds the
 * puzzle list, loads progress through a blocking storage container and sets isInitialized, and
 * until then Update and SaveIfConnected do nothing. Progress is one XML file holding the score,
 * the music and sound volumes as whole percentages, and a serialized list of saved puzzles, which
 * LoadProgress matches back onto the puzzle list by name. Deferred saves and loads are flags that
 * Update services once an asynchronously opened container is ready.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using Arranger;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;

public sealed class GameManager : GameComponent
{
    public static float SessionTime;
    public static PlayerIndex ActivePlayer;
    public static bool IsPaused;
    public static Point ScaledSize;
    public static bool IsTrialMode;
    public static float WidthScale;
    public static float HeightScale;
    public StorageDevice StorageDevice;
    private ContentManager contentManager;
    public string ProfileName;
    public string SaveFileName;
    public static PuzzleList PuzzleList;
    public static bool IsReady;
    public static bool HasSaveFile;
    /// <summary>
    /// Set by a non-immediate RequestSave and cleared only after a successful save in Update or
    /// SaveIfConnected, or when Update finds no usable storage device.
    /// </summary>
    private bool saveRequested;
    /// <summary>
    /// Set by Setup when a device is given and cleared once a load succeeds; while it stays set,
    /// Update holds back any pending save.
    /// </summary>
    private bool loadRequested;
    private bool puzzleListRequested;
    public static GameManager Instance;
    private Song currentSong;
    /// <summary>
    /// Starts at zero, so the first initialized Update checks the music at once.
    /// </summary>
    private float musicCheckTimer;
    private bool isLoadingSong;
    private bool isInitialized;
    /// <summary>
    /// A container opened without waiting. Update polls it across frames until it is open, uses it
    /// for one round of requests, then closes and clears it.
    /// </summary>
    protected SaveContainer ActiveStorage;
    /// <summary>
    /// Seconds between checks for stopped music; Update reloads musicCheckTimer with this after
    /// each check.
    /// </summary>
    private float musicCheckInterval = 3f;
    /// <summary>
    /// Starts at -1, so the first random pick never counts as a repeat.
    /// </summary>
    private int lastSongIndex = -1;

    public static Point DefaultTileSize = new Point(256, 256);
    public static Point GridSize = new Point(0, 0);
    public static Point ScreenSize = new Point(1280, 720);
    /// <summary>
    /// Starts effectively unlimited; TitleScreen quits the game on Back only once this falls to
    /// zero or below.
    /// </summary>
    public static float RemainingTime = float.MaxValue;
    public static float ScaleFactor = 1f;
    public static bool IsMusicPaused = false;
    public static bool ShuffleTiles = false;
    public static bool IsLoaded = true;
    public static bool IsDebugMode = true;
    public static int SavedScore = 1001;
    public static int Score = 1001;
    public static float MusicVolume = 0.5f;
    public static float SoundVolume = 1f;
    public static string DefaultFolderName = ResourceStrings.GetString(-921619755);

    /// <summary>
    /// Registers itself as Instance, which SaveContainer reads to reach the storage device, so this
    /// must be constructed before any SaveContainer.
    /// </summary>
    public GameManager(Game game) : base(game)
    {
        Instance = this;
        isInitialized = false;
        IsTrialMode = Guide.IsTrialMode;
        RemainingTime = float.MaxValue;
    }

    public void ClearInitialized()
    {
        isInitialized = false;
    }

    public bool CreatePuzzleList()
    {
        PuzzleList = new PuzzleList(contentManager);
        return true;
    }

    public bool LoadProgress(SaveContainer container)
    {
        return LoadProgress(container, false);
    }

    /// <summary>
    /// A null container makes this open its own container, wait for it, and close it at the end; a
    /// container passed in is left open for the caller. It returns true whether or not a file was
    /// found or read.
    /// </summary>
    public bool LoadProgress(SaveContainer container, bool force)
    {
        bool ownsContainer = true;
        if (container == null)
        {
            container = new SaveContainer(SaveFileName, true);
        }
        else
        {
            ownsContainer = false;
        }

        // With the empty FolderPath that Setup gives, Path.Combine yields the bare file name, so
        // the file sits at the container root.
        string path = Path.Combine(container.FolderPath, ResourceStrings.GetString(-921619883));
        if (container.FileExists(path))
        {
            HasSaveFile = true;
            // Any read error is swallowed, so a bad file leaves whatever values were read before
            // it failed, and the method still returns true; the file is closed either way.
            try
            {
                using Stream stream = container.OpenFile(path, FileMode.Open);
                using XmlReader reader = XmlReader.Create(stream);
                // Elements must be read in exactly the order SaveProgress writes them, because
                // each named ReadStartElement throws when the next element has a different name.
                reader.ReadStartElement();

                reader.ReadStartElement(ResourceStrings.GetString(-921619782));
                Score = reader.ReadContentAsInt();
                reader.ReadEndElement();

                reader.ReadStartElement(ResourceStrings.GetString(-921619808));
                // Volumes are stored as whole percentages, so a stored 40 becomes 0.4f.
                MusicVolume = reader.ReadContentAsInt() * 0.01f;
                reader.ReadEndElement();

                reader.ReadStartElement(ResourceStrings.GetString(-921619822));
                SoundVolume = reader.ReadContentAsInt() * 0.01f;
                reader.ReadEndElement();

                reader.ReadStartElement(ResourceStrings.GetString(-921619838));
                XmlSerializer serializer = new XmlSerializer(typeof(List<SavedPuzzle>));
                // Needs PuzzleList already built. Saved entries whose name no longer matches a
                // list item are skipped.
                List<SavedPuzzle> savedPuzzles = (List<SavedPuzzle>)serializer.Deserialize(reader);
                PuzzleListItem item;
                foreach (SavedPuzzle savedPuzzle in savedPuzzles)
                {
                    item = PuzzleList.GetPuzzleByName(savedPuzzle.PuzzleName);
                    if (item != null)
                    {
                        item.SavedPuzzle = savedPuzzle;
                        item.UpdateValues();
                    }
                }
                reader.ReadEndElement();

                reader.ReadEndElement();
                reader.Close();
                stream.Close();
            }
            catch
            {
            }
        }
        else
        {
            HasSaveFile = false;
        }

        if (ownsContainer)
        {
            container.Close();
        }
        return true;
    }

    public bool SaveProgress(SaveContainer container)
    {
        return SaveProgress(container, false);
    }

    /// <summary>
    /// Replaces any existing file with a fresh one written as UTF-16 XML. Container ownership works
    /// as in LoadProgress, and the result is always true unless an exception escapes.
    /// </summary>
    public bool SaveProgress(SaveContainer container, bool force)
    {
        bool ownsContainer = true;
        if (container == null)
        {
            container = new SaveContainer(SaveFileName, true);
        }
        else
        {
            ownsContainer = false;
        }

        string path = Path.Combine(container.FolderPath, ResourceStrings.GetString(-921619883));
        if (container.FileExists(path))
        {
            container.DeleteFile(path);
        }

        Stream stream = container.CreateFile(path);
        XmlWriterSettings settings = new XmlWriterSettings();
        settings.Encoding = System.Text.Encoding.Unicode;
        XmlWriter writer = XmlWriter.Create(stream, settings);
        writer.WriteStartElement(ResourceStrings.GetString(-921619721));

        writer.WriteStartElement(ResourceStrings.GetString(-921619782));
        // Writes SavedScore, which LoadProgress reads back into Score.
        writer.WriteValue(SavedScore);
        writer.WriteEndElement();

        writer.WriteStartElement(ResourceStrings.GetString(-921619808));
        // Truncates rather than rounds, so 0.4f is written as 40 and 0.555f as 55.
        writer.WriteValue((int)(MusicVolume * 100f));
        writer.WriteEndElement();

        writer.WriteStartElement(ResourceStrings.GetString(-921619822));
        writer.WriteValue((int)(SoundVolume * 100f));
        writer.WriteEndElement();

        // If gathering or serializing the puzzles throws, the error is swallowed and the root end
        // element is still written.
        try
        {
            List<SavedPuzzle> savedPuzzles = PuzzleList.PuzzlesToSave();
            writer.WriteStartElement(ResourceStrings.GetString(-921619838));
            XmlSerializer serializer = new XmlSerializer(typeof(List<SavedPuzzle>));
            serializer.Serialize(writer, savedPuzzles);
            writer.WriteEndElement();
        }
        catch
        {
        }

        writer.WriteEndElement();
        writer.Close();
        stream.Close();

        if (ownsContainer)
        {
            container.Close();
        }
        return true;
    }

    /// <summary>
    /// With immediate false, only a flag is set and Update saves later; with true, the save runs
    /// now through a blocking container.
    /// </summary>
    public void RequestSave(bool immediate)
    {
        SaveIfConnected(null, immediate, false);
    }

    public void SaveIfConnected(SaveContainer container, bool immediate, bool force)
    {
        if (!isInitialized)
        {
            return;
        }
        if (!immediate)
        {
            saveRequested = true;
            return;
        }
        // With no device, or one that is disconnected, an immediate save is dropped and
        // saveRequested stays as it was.
        if (StorageDevice != null && StorageDevice.IsConnected)
        {
            try
            {
                if (SaveProgress(container, force))
                {
                    saveRequested = false;
                }
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// Ignores height: the width is clamped to at least 1280 and the height follows at 16:9. For
    /// 1920 this gives 1920x1080 with ScaleFactor 1.5 and WidthScale 1; for 1000 it gives 1280x720
    /// with ScaleFactor 1 and WidthScale about 0.667.
    /// </summary>
    public static Point SetResolution(int width, int height)
    {
        Point size;
        float baseWidth = 1280f;
        width = Math.Max(width, 1280);
        size = new Point(width, (int)(width * 0.5625));
        ScreenSize = new Point(width, (int)(width * 0.5625));
        ScaleFactor = ScreenSize.X / baseWidth;
        WidthScale = ScreenSize.X / 1920f;
        HeightScale = ScreenSize.X / 1920f;
        ScaledSize = size;
        return size;
    }

    public static bool IsPlayerSignedIn(PlayerIndex playerIndex)
    {
        foreach (SignedInGamer gamer in Gamer.SignedInGamers)
        {
            if (gamer.PlayerIndex == playerIndex)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Reports the Live status of the gamer on that slot, and false when the slot has no signed-in
    /// gamer.
    /// </summary>
    public static bool IsPlayerLiveSignedIn(PlayerIndex playerIndex)
    {
        foreach (SignedInGamer gamer in Gamer.SignedInGamers)
        {
            if (gamer.PlayerIndex == playerIndex)
            {
                return gamer.IsSignedInToLive;
            }
        }
        return false;
    }

    public override void Initialize()
    {
        base.Initialize();
    }

    /// <summary>
    /// Marks a load as pending when a device is given, then tries it at once with a blocking
    /// container. If the device is null or opening fails, the exception is caught and any pending
    /// flag is left for Update to retry.
    /// </summary>
    public void Setup(ContentManager content, StorageDevice device)
    {
        IsLoaded = false;
        StorageDevice = device;
        if (device != null)
        {
            loadRequested = true;
        }
        SaveFileName = string.Empty;
        ProfileName = string.Empty;
        IsLoaded = true;
        StorageDevice = device;
        contentManager = content;
        SoundVolume = 1f;
        MusicVolume = 0.4f;
        SessionTime = 0f;
        IsReady = true;
        // The list must exist before loading, because LoadProgress attaches saved puzzles to list
        // items by name.
        if (CreatePuzzleList())
        {
            puzzleListRequested = false;
        }
        try
        {
            SaveContainer container = new SaveContainer(SaveFileName, true);
            if (LoadProgress(container))
            {
                loadRequested = false;
            }
            container.Close();
        }
        catch (Exception)
        {
        }
        // Set last, so Update and the save calls stay inert until every step above has run.
        isInitialized = true;
    }

    private void PlayMusicIfStopped()
    {
        // A new song is started only when the game controls the media player, nothing is playing,
        // and no earlier load is still in progress.
        if (MediaPlayer.GameHasControl && MediaPlayer.State != MediaState.Playing && !isLoadingSong && contentManager != null)
        {
            // The song loads on its own thread so that loading it does not stall Update.
            new Thread(new ThreadStart(PlayRandomSong)).Start();
        }
    }

    public override void Update(GameTime gameTime)
    {
        if (!isInitialized)
        {
            return;
        }

        float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
        musicCheckTimer -= elapsed;
        // While IsMusicPaused is set the timer keeps running negative, so the check runs on the
        // first frame after the music is unpaused.
        if (musicCheckTimer < 0f && !IsMusicPaused)
        {
            try
            {
                PlayMusicIfStopped();
            }
            catch
            {
            }
            musicCheckTimer = musicCheckInterval;
        }

        SessionTime += elapsed;

        if (saveRequested || loadRequested)
        {
            // A device that disconnects drops every pending request, including the puzzle list
            // rebuild.
            if (StorageDevice != null && !StorageDevice.IsConnected)
            {
                loadRequested = false;
                puzzleListRequested = false;
                saveRequested = false;
            }

            // Without a device, pending loads and saves are dropped, but puzzleListRequested is
            // kept.
            if (StorageDevice == null)
            {
                loadRequested = false;
                saveRequested = false;
            }
            else if (StorageDevice.IsConnected)
            {
                try
                {
                    if (ActiveStorage == null)
                    {
                        ActiveStorage = new SaveContainer(SaveFileName, false);
                    }
                    // Opening is asynchronous: CompleteOpen is polled on each frame, and returning
                    // here also skips base.Update until the container is open.
                    if (ActiveStorage.State != SaveContainer.ContainerState.Opened)
                    {
                        ActiveStorage.CompleteOpen();
                        return;
                    }
                    try
                    {
                        if (puzzleListRequested && CreatePuzzleList())
                        {
                            puzzleListRequested = false;
                        }
                        if (loadRequested && LoadProgress(ActiveStorage))
                        {
                            loadRequested = false;
                        }
                        // A save waits until any pending load has finished, so stored data is not
                        // overwritten before it has been read.
                        if (saveRequested && !loadRequested && SaveProgress(ActiveStorage))
                        {
                            saveRequested = false;
                        }
                    }
                    catch (Exception)
                    {
                    }
                    // The container is closed after one round, so the next request opens a fresh
                    // one.
                    if (ActiveStorage.State == SaveContainer.ContainerState.Opened)
                    {
                        ActiveStorage.Close();
                        ActiveStorage = null;
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        base.Update(gameTime);
    }

    private void PlayRandomSong()
    {
        isLoadingSong = true;
        // Picks a random song and redraws up to 15 times to avoid the previous one; with a single
        // song every draw matches and it simply repeats.
        int songIndex = RandomHelper.SharedRandom().Next(0, CreditsText.SongNames.Length);
        for (int attempts = 15; lastSongIndex == songIndex && attempts > 0; attempts--)
        {
            songIndex = RandomHelper.SharedRandom().Next(0, CreditsText.SongNames.Length);
        }
        lastSongIndex = songIndex;
        try
        {
            currentSong = contentManager.Load<Song>(ResourceStrings.GetString(-921619744) + CreditsText.SongNames[songIndex]);
        }
        catch (NoAudioHardwareException)
        {
            // Without audio hardware no song plays; isLoadingSong stays set, so none is tried again.
            return;
        }
        // Volume is applied to each new song. Since IsRepeating is off, the song ends and the
        // periodic check in Update then starts another.
        MediaPlayer.Volume = MusicVolume;
        MediaPlayer.IsRepeating = false;
        MediaPlayer.Play(currentSong);
        isLoadingSong = false;
    }
}
