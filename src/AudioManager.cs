/*
 * Wraps one audio engine and its sound and wave banks, keyed by sound category, behind static
 * methods that reach the single instance stored by Initialize, so Initialize has to run before any
 * of them that read it. Banks are loaded and unloaded one category at a time. Cues are played
 * either without position, or at a 2D position lifted to z = 0 and heard through one shared
 * listener and emitter. Cues started by PlayCueAt are tracked: each Update reapplies their
 * position, disposes the stopped ones, keeps their holders in a pool for reuse and then updates
 * the engine.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

using FloodedRenderEngine;

public sealed class AudioManager : GameComponent
{
    // Fields
    AudioEngine audioEngine;
    /// <summary>
    /// Both dictionaries are keyed by the SoundCategory's int value, and GetCue and PlaySound treat
    /// a category as playable only when it has an entry in both.
    /// </summary>
    Dictionary<int, SoundBank> soundBanks = new Dictionary<int, SoundBank>();
    Dictionary<int, WaveBank> waveBanks = new Dictionary<int, WaveBank>();

    /// <summary>
    /// Holds a cue started by PlayCueAt with its position and velocity at z = 0, so Update can
    /// reapply them each frame; holders are recycled through cuePool rather than reallocated.
    /// </summary>
    sealed class ActiveCue
    {
        // Methods
        public ActiveCue()
        {
        }

        // Fields
        public Cue Cue;
        public Vector3 Position;
        public Vector3 Velocity;
    }

    private AudioManager(Game game, string filename)
        : base(game)
    {
        // With no audio hardware, audioEngine stays null and the play methods that check it do
        // nothing. MonoGame finds the missing hardware only when its sound system starts, so that
        // is started first.
        try
        {
            SoundEffect.Initialize();
            audioEngine = new AudioEngine(filename);
        }
        catch (NoAudioHardwareException)
        {
            audioEngine = null;

            foreach (SoundBank soundBank in soundBanks.Values)
            {
                soundBank.Dispose();
            }
            foreach (WaveBank waveBank in waveBanks.Values)
            {
                waveBank.Dispose();
            }
        }
    }
    /// <summary>
    /// Set by Initialize; a second call replaces it and, with a non-null game, adds another
    /// component.
    /// </summary>
    static AudioManager instance = null;
    private static AudioListener listener = new AudioListener();
    /// <summary>
    /// One emitter serves every positioned play, so each use overwrites all four of its fields
    /// first.
    /// </summary>
    private static AudioEmitter emitter = new AudioEmitter();
    private static List<ActiveCue> activeCues = new List<ActiveCue>();
    /// <summary>
    /// Holders of stopped cues, popped by PlayCueAt before it creates a new one.
    /// </summary>
    private static Stack<ActiveCue> cuePool = new Stack<ActiveCue>();

    public static AudioListener GetListener()
    {
        return listener;
    }

    public static void SetListener(AudioListener value)
    {
        listener = value;
    }

    /// <summary>
    /// With a null game the component is not added to the game's components, so the game loop never
    /// calls its Update.
    /// </summary>
    public static void Initialize(Game game, string filename)
    {
        instance = new AudioManager(game, filename);
        if (game != null)
        {
            game.Components.Add(instance);
        }

    }

    public static void SetGlobalVariables()
    {
        if (instance.audioEngine == null)
        {
            return;
        }
        // Pushes the current music and sound volumes into two engine global variables; call it
        // again after either volume changes.
        instance.audioEngine.SetGlobalVariable(ResourceStrings.GetString(-921618847), GameManager.MusicVolume);
        instance.audioEngine.SetGlobalVariable(ResourceStrings.GetString(-921618861), GameManager.SoundVolume);
    }

    /// <summary>
    /// Disposes the category's banks and removes their entries.
    /// </summary>
    public static void UnloadBank(SoundCategory category)
    {
        // Works without an engine too: a category with no banks is simply skipped.
        if (instance.soundBanks.ContainsKey((int)category))
        {
            instance.soundBanks[(int)category].Dispose();
            instance.soundBanks.Remove((int)category);
        }
        if (instance.waveBanks.ContainsKey((int)category))
        {
            instance.waveBanks[(int)category].Dispose();
            instance.waveBanks.Remove((int)category);
        }
    }

    public static void LoadBank(SoundCategory category)
    {
        // Bank file names are built from a shared prefix, the category name, and an extension for
        // each bank type. A category that is already loaded is skipped, and so is every one when
        // there is no audio engine.
        if (instance.audioEngine == null)
        {
            return;
        }
        if (!instance.soundBanks.ContainsKey((int)category))
        {
            // Sound and wave banks are checked separately, so a category with only one of them
            // loaded gets just the missing one.
            instance.soundBanks.Add((int)category, new SoundBank(instance.audioEngine, ResourceStrings.GetString(-921618877) + category.ToString() + ResourceStrings.GetString(-921618762)));
        }
        if (!instance.waveBanks.ContainsKey((int)category))
        {
            instance.waveBanks.Add((int)category, new WaveBank(instance.audioEngine, ResourceStrings.GetString(-921618877) + category.ToString() + ResourceStrings.GetString(-921618781)));
        }
    }

    /// <summary>
    /// The cue comes back unplayed and is not tracked, so the caller starts and disposes it.
    /// </summary>
    public static Cue GetCue(SoundCategory category, string cueName)
    {
        // A category that was never loaded, or was unloaded, gives no cue.
        if (instance == null || instance.audioEngine == null ||
            !instance.soundBanks.ContainsKey((int)category) ||
            !instance.waveBanks.ContainsKey((int)category))
        {
            return null;
        }
        return instance.soundBanks[(int)category].GetCue(cueName);
    }

    public static void PlaySound(SoundCategory category, string cueName)
    {
        if (instance != null && instance.audioEngine != null &&
            instance.soundBanks.ContainsKey((int)category) &&
            instance.waveBanks.ContainsKey((int)category))
        {
            instance.soundBanks[(int)category].PlayCue(cueName);
        }
    }

    public static void PlaySoundAt(SoundCategory category, string cueName, Vector2 position, Vector2 velocity)
    {
        // Distance is measured in the XY plane only, ignoring the listener's Z. Listener at (0, 0)
        // and position (800, 700) give about 1063, which is over 1000, so nothing plays.
        if (Vector2.Distance(new Vector2(listener.Position.X, listener.Position.Y), position) > 1000)
        {
            return;
        }

        emitter.Position = new Vector3(position, 0);
        emitter.Forward = Vector3.Zero;
        emitter.Up = Vector3.Zero;
        emitter.Velocity = new Vector3(velocity, 0);

        // Unlike PlaySound, the bank is indexed directly, so the category has to be loaded and the
        // instance present.
        instance.soundBanks[(int)category].PlayCue(cueName, listener, emitter);
    }

    public static Cue PlayCueAt(SoundCategory category, string cueName, Vector2 position, Vector2 velocity)
    {
        if (Vector2.Distance(new Vector2(listener.Position.X, listener.Position.Y), position) > 1000)
        {
            return null;
        }
        // Reuses a pooled holder when one exists; every field is overwritten below, so nothing
        // from its previous cue remains in use.
        ActiveCue entry;
        if (cuePool.Count > 0)
        {
            entry = cuePool.Pop();

        }
        else
        {
            entry = new ActiveCue();
        }

        entry.Cue = instance.soundBanks[(int)category].GetCue(cueName);
        entry.Position = new Vector3(position, 0);
        entry.Velocity = new Vector3(velocity, 0);
        // Position is applied before Play so the cue starts out at its location.
        ApplyPosition(entry);

        entry.Cue.Play();

        // Once tracked, the cue is disposed by Update after it stops, so callers must not use the
        // returned cue past that point.
        activeCues.Add(entry);
        return entry.Cue;
    }

    public override void Update(GameTime gameTime)
    {
        // Indexed loop because entries are removed while walking the list; the index only advances
        // when the entry stays.
        int cueIndex = 0;
        while (cueIndex < activeCues.Count)
        {
            ActiveCue entry = activeCues[cueIndex];
            if (entry.Cue.IsStopped)
            {
                entry.Cue.Dispose();
                cuePool.Push(entry);
                activeCues.RemoveAt(cueIndex);
            }
            else
            {
                ApplyPosition(entry);
                cueIndex++;
            }
        }

        if (audioEngine != null)
        {
            // The engine is updated after the 3D values are applied, so this frame's positions
            // take effect.
            audioEngine.Update();
        }

        base.Update(gameTime);
    }

    protected override void Dispose(bool disposing)
    {
        // The finally block lets the base component dispose even if disposing a bank throws.
        try
        {
            if (disposing)
            {

                foreach (SoundBank soundBank in soundBanks.Values)
                {
                    soundBank.Dispose();
                }
                foreach (WaveBank waveBank in waveBanks.Values)
                {
                    waveBank.Dispose();
                }
                waveBanks.Clear();
                soundBanks.Clear();
                if (audioEngine != null)
                {
                    audioEngine.Dispose();
                    audioEngine = null;
                }
            }
        }
        finally
        {
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Copies the entry's stored position and velocity into the shared emitter, then applies it
    /// with the shared listener to this cue.
    /// </summary>
    private static void ApplyPosition(ActiveCue entry)
    {
        emitter.Position = entry.Position;
        emitter.Forward = Vector3.Zero;
        emitter.Up = Vector3.Zero;
        emitter.Velocity = entry.Velocity;

        entry.Cue.Apply3D(listener, emitter);
    }
}
