using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One game for all the tests that need a window: MainGame as Program.Main starts it, with the
/// virtual pad, run on its own thread. Tests hand it work that runs between two of its frames;
/// GameConfig is stopped, and the tests step it with the elapsed time they choose.
/// </summary>
public sealed class GameFixture : IDisposable
{
    private sealed class Driver : GameComponent
    {
        public readonly ConcurrentQueue<Action> Work = new ConcurrentQueue<Action>();

        public Driver(Game game) : base(game)
        {
        }

        public override void Update(GameTime gameTime)
        {
            while (Work.TryDequeue(out Action action))
            {
                action();
            }
        }
    }

    [DllImport("libSDL2-2.0.so.0")]
    private static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);

    [DllImport("libSDL2-2.0.so.0")]
    private static extern void SDL_JoystickUpdate();

    private readonly Thread thread;
    private Driver driver;
    private VirtualGamePad pad;

    public MainGame Game { get; private set; }
    public GameConfig Screens { get; private set; }
    public string StorageFolder { get; } = Path.Combine(Path.GetTempPath(), "TilePuzzleTests", Guid.NewGuid().ToString("N"));

    public GameFixture()
    {
        StorageDevice.RootDirectory = StorageFolder;
        var ready = new ManualResetEventSlim();
        thread = new Thread(() =>
        {
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            Game = new MainGame();
            pad = new VirtualGamePad(Game);
            Game.Components.Add(pad);
            driver = new Driver(Game);
            Game.Components.Add(driver);
            ready.Set();
            Game.Run();
        });
        thread.Start();
        ready.Wait();
        Run(() =>
        {
            Screens = Game.Components.OfType<GameConfig>().Single();
            Screens.Enabled = false;
            Screens.Visible = false;
        });
    }

    /// <summary>
    /// Runs the action on the game's thread between two frames, or at once when already there.
    /// </summary>
    public void Run(Action action)
    {
        if (Thread.CurrentThread == thread)
        {
            action();
            return;
        }
        Exception error = null;
        var done = new ManualResetEventSlim();
        driver.Work.Enqueue(() =>
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                error = e;
            }
            done.Set();
        });
        if (!done.Wait(TimeSpan.FromSeconds(60)))
        {
            throw new TimeoutException("The game's thread did not run the work.");
        }
        if (error != null)
        {
            ExceptionDispatchInfo.Capture(error).Throw();
        }
    }

    public T Get<T>(Func<T> read)
    {
        T value = default(T);
        Run(() => value = read());
        return value;
    }

    /// <summary>
    /// Updates and draws the screens once with the given elapsed time.
    /// </summary>
    public void Step(float seconds)
    {
        var time = new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(seconds));
        Screens.Update(time);
        Screens.Draw(time);
    }

    /// <summary>
    /// Steps frame by frame, letting the game run its own frames in between (worker threads load
    /// content through them), until the condition holds.
    /// </summary>
    public void StepUntil(Func<bool> condition, float seconds = 1f / 60f, int frames = 2000)
    {
        for (int i = 0; i < frames; i++)
        {
            if (Get(() => { Step(seconds); return condition(); }))
            {
                return;
            }
        }
        throw new TimeoutException("The condition was not met.");
    }

    /// <summary>
    /// Removes every screen and adds a new one, then waits until its content has loaded. The
    /// screen is made only after the old ones are gone, since a puzzle screen's unloading clears
    /// the statics that the next one sets.
    /// </summary>
    public T Show<T>(Func<T> create) where T : GameScreen
    {
        T screen = null;
        // A screen still loading on its worker thread is not taken away under it.
        StepUntil(() => Screens.GetScreens().All(old => old.IsContentLoaded), 0f);
        Run(() =>
        {
            foreach (GameScreen old in Screens.GetScreens())
            {
                Screens.RemoveScreen(old);
            }
            screen = create();
            Screens.AddScreen(screen);
        });
        StepUntil(() => screen.IsContentLoaded, 0f);
        return screen;
    }

    public GameScreen Top
    {
        get { return Get(() => Screens.GetScreens().LastOrDefault()); }
    }

    /// <summary>
    /// Hands the top screen one frame of input in which the pad buttons and keys went down.
    /// </summary>
    public void Press(Buttons[] buttons, params Keys[] keys)
    {
        var input = new InputManager();
        for (int i = 0; i < 4; i++)
        {
            input.GamePadStates[i] = i == 0 ? new GamePadState(Vector2.Zero, Vector2.Zero, 0f, 0f, buttons) : new GamePadState();
            input.KeyboardStates[i] = new KeyboardState(keys);
        }
        Run(() => Screens.GetScreens().Last().HandleInput(input));
    }

    public void Press(params Buttons[] buttons)
    {
        Press(buttons, new Keys[0]);
    }

    /// <summary>
    /// Holds A on the virtual pad for one step and lets it go for the next, so that the screen
    /// manager reads it from the device and hands it to the screen it chooses.
    /// </summary>
    public void PressAOnPad()
    {
        var joystick = (IntPtr)typeof(VirtualGamePad).GetField("joystick", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(pad);
        Run(() =>
        {
            foreach (byte value in new byte[] { 1, 0 })
            {
                SDL_JoystickSetVirtualButton(joystick, 0, value);
                SDL_JoystickUpdate();
                Step(1f / 60f);
            }
        });
    }

    public bool WaitForExit()
    {
        return thread.Join(TimeSpan.FromSeconds(30));
    }

    public void Dispose()
    {
        if (thread.IsAlive)
        {
            Run(() => Game.Exit());
            thread.Join(TimeSpan.FromSeconds(30));
        }
    }
}

[CollectionDefinition("Game")]
public sealed class GameCollection : ICollectionFixture<GameFixture>
{
}
