using System;

/// <summary>
/// One layer of the game's screens, run by GameConfig. A screen comes in over TransitionOnTime,
/// goes out over TransitionOffTime, and is removed once its exit transition ends.
/// </summary>
public abstract class GameScreen
{
    private volatile bool isContentLoaded;
    private bool otherScreenHasFocus;

    public GameConfig ScreenManager { get; internal set; }

    /// <summary>
    /// A popup lets the screens below it show and keep running.
    /// </summary>
    public bool IsPopup { get; protected set; }

    public TimeSpan TransitionOnTime { get; protected set; } = TimeSpan.Zero;
    public TimeSpan TransitionOffTime { get; protected set; } = TimeSpan.Zero;

    /// <summary>
    /// 1 is fully off screen, 0 fully on.
    /// </summary>
    public float TransitionPosition { get; protected set; } = 1f;

    public float TransitionAlpha
    {
        get { return 1f - TransitionPosition; }
    }

    public ScreenState ScreenState { get; protected set; } = ScreenState.TransitionIn;

    /// <summary>
    /// True once ExitScreen has started the exit transition; the screen is removed when it ends.
    /// </summary>
    public bool IsExiting { get; protected internal set; }

    public bool IsActive
    {
        get { return !otherScreenHasFocus && (ScreenState == ScreenState.TransitionIn || ScreenState == ScreenState.Active); }
    }

    /// <summary>
    /// Set by GameScreen.LoadContent; screens that load on a worker thread call it when they finish.
    /// GameConfig neither updates nor draws a screen before this is set.
    /// </summary>
    public bool IsContentLoaded
    {
        get { return isContentLoaded; }
    }

    public virtual void LoadContent()
    {
        isContentLoaded = true;
    }

    public virtual void UnloadContent()
    {
        isContentLoaded = false;
    }

    public virtual void Update(float elapsed, bool otherScreenHasFocus, bool coveredByOtherScreen)
    {
        this.otherScreenHasFocus = otherScreenHasFocus;

        if (IsExiting)
        {
            ScreenState = ScreenState.TransitionOut;
            if (!UpdateTransition(elapsed, TransitionOffTime, 1))
            {
                ScreenManager.RemoveScreen(this);
            }
        }
        else if (coveredByOtherScreen)
        {
            ScreenState = UpdateTransition(elapsed, TransitionOffTime, 1) ? ScreenState.TransitionOut : ScreenState.Hidden;
        }
        else
        {
            ScreenState = UpdateTransition(elapsed, TransitionOnTime, -1) ? ScreenState.TransitionIn : ScreenState.Active;
        }
    }

    /// <summary>
    /// Moves TransitionPosition towards its end in the given direction; false once it is there.
    /// </summary>
    private bool UpdateTransition(float elapsed, TimeSpan time, int direction)
    {
        float delta = time == TimeSpan.Zero ? 1f : (float)(elapsed / time.TotalSeconds);
        TransitionPosition += delta * direction;

        if ((direction < 0 && TransitionPosition <= 0f) || (direction > 0 && TransitionPosition >= 1f))
        {
            TransitionPosition = Math.Clamp(TransitionPosition, 0f, 1f);
            return false;
        }
        return true;
    }

    public virtual void HandleInput(InputManager input)
    {
    }

    /// <summary>
    /// Runs for every screen before any screen draws, so render targets can be filled first.
    /// </summary>
    public virtual void PreRender(float elapsed)
    {
    }

    public virtual void Draw(float elapsed)
    {
    }

    /// <summary>
    /// With no off time the screen is removed at once; otherwise it goes out first.
    /// </summary>
    public virtual void ExitScreen()
    {
        if (TransitionOffTime == TimeSpan.Zero)
        {
            ScreenManager.RemoveScreen(this);
        }
        else
        {
            IsExiting = true;
        }
    }
}
