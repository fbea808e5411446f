/*
 * Base for vertical menus: subclasses fill the entry list and implement OnCancel, and this class
 * moves CurrentIndex, dispatches selection and draws the entries. HandleInput reads only
 * ControllingPlayer when one is set and plays sounds; otherwise it reads any player and plays
 * none. Select and cancel work only near either end of a transition. Update and Draw mark an entry
 * as selected when it is at CurrentIndex and the screen is active. Draw stacks the entries 80
 * pixels apart and slides them slightly during transitions.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

public abstract class MenuScreen : GameScreen
{
    /// <summary>
    /// HandleInput keeps this between 0 and entries.Count - 1. With no entries, a down press goes
    /// to 1 and straight back to 0.
    /// </summary>
    protected int CurrentIndex;
    protected bool UseFadeTransition;

    protected abstract void OnCancel();

	List<MenuEntry> entries = new List<MenuEntry>();
    /// <summary>
    /// -1 means input from any player. The constructor sets it from GameManager.ActivePlayer, so
    /// the else branch runs only if a subclass sets -1.
    /// </summary>
    protected int ControllingPlayer = -1;

    protected MenuScreen()
    {
        TransitionOnTime = TimeSpan.FromSeconds(1.0);
        TransitionOffTime = TimeSpan.FromSeconds(1.0);
        ControllingPlayer = (Int32)GameManager.ActivePlayer;
        UseFadeTransition = false;
    }

    protected IList<MenuEntry> GetEntries()
    {
        return entries;
    }

    protected void SetCurrentIndex(Int32 n)
    {
        CurrentIndex = n;
    }

    protected Int32 GetCurrentIndex()
    {
        return CurrentIndex;
    }

    public override void LoadContent()
    {
        base.LoadContent();
    }

    public override void UnloadContent()
    {
        base.UnloadContent();
    }

    public static void LoadEntryContent(ContentManager content)
    {
        MenuEntry.LoadContent(content);
    }

    public static void UnloadEntryContent()
    {
        MenuEntry.UnloadContent();
    }

    public override void HandleInput(InputManager input)
    {
        if (ControllingPlayer > -1)
        {
            if (input.IsUpPressed((PlayerIndex)ControllingPlayer))
            {
                CurrentIndex--;

                if (CurrentIndex < 0)
                {
                    // Undoing the step holds the index at 0 at the top instead of wrapping to the
                    // bottom.
                    CurrentIndex++;
                }

                // The move sound plays even when the index was already at an end and did not
                // change.
                AudioManager.PlaySound(SoundCategory.SFX, ResourceStrings.GetString(-921619201));
            }

            if (input.IsDownPressed((PlayerIndex)ControllingPlayer))
            {
                CurrentIndex++;

                if (CurrentIndex >= entries.Count)
                {
                    CurrentIndex--;
                }
                AudioManager.PlaySound(SoundCategory.SFX, ResourceStrings.GetString(-921619201));
            }

            // Select and cancel are accepted only when TransitionPosition is above 0.9 or below 0.1, so not
            // mid-transition.
            if (TransitionPosition > 0.9f || TransitionPosition < 0.1f)
            {
                if (input.IsConfirmPressed((PlayerIndex)ControllingPlayer))
                {
                    AudioManager.PlaySound(SoundCategory.SFX, ResourceStrings.GetString(-921619237));
                    OnSelectEntry(CurrentIndex, (PlayerIndex)ControllingPlayer);
                }
                else if (input.IsBackPressed((PlayerIndex)ControllingPlayer))
                {
                    AudioManager.PlaySound(SoundCategory.SFX, ResourceStrings.GetString(-921619251));
                    OnCancel();
                }
            }
        }
        else
        {
            // Without a controlling player, moving is also blocked mid-transition, and no sounds
            // are played.
            if (TransitionPosition > 0.9f || TransitionPosition < 0.1f)
            {
                if (input.IsUpPressed())
                {
                    CurrentIndex--;

                    if (CurrentIndex < 0)
                    {
                        CurrentIndex++;
                    }
                }

                if (input.IsDownPressed())
                {
                    CurrentIndex++;

                    if (CurrentIndex >= entries.Count)
                    {
                        CurrentIndex--;
                    }
                }

                if (input.IsConfirmPressed())
                {
                    OnSelectEntry(CurrentIndex, GameManager.ActivePlayer);
                }
                else if (input.IsBackPressed())
                {
                    OnCancel();
                }
            }
        }
    }

    protected virtual void OnSelectEntry(Int32 n, PlayerIndex player)
    {
        // CurrentIndex is used rather than n. When it lies past the entries, as with an empty
        // list, the int overload runs, which does nothing unless a subclass overrides it.
        if (entries.Count > CurrentIndex)
        {
            entries[CurrentIndex].OnSelectEntry(player);
        }
        else
        {
            OnSelectEntry(CurrentIndex);
        }
    }

    protected virtual void OnSelectEntry(Int32 n)
    {

    }

    public override void Update(float deltaSeconds, bool otherScreenHasFocus, bool coveredByOtherScreen)
    {
        base.Update(deltaSeconds, otherScreenHasFocus, coveredByOtherScreen);

        for (Int32 i = 0; i < entries.Count; i++)
        {
            // No entry is marked selected while IsActive is false.
            bool selected = IsActive && (i == CurrentIndex);

            entries[i].Update(this, selected, deltaSeconds);
        }
    }

    public override void Draw(float transitionAlpha)
    {
        Vector2 position = new Vector2(937, 350);
        if (UseFadeTransition)
        {
            // The first argument falls from 0.6 at TransitionPosition 0 to 0 at 1.
            ScreenManager.FadeBackBufferToBlack((1 - TransitionPosition) * 0.6f, 1);
        }

        // Squaring makes the slide ease; at TransitionPosition 0.5 the offset is 0.25 * 18 = 4.5 pixels.
        float transitionOffset = (float)Math.Pow(TransitionPosition, 2);

        float ScaleX = 0.6f;

        // An exiting screen in either transition shifts down. A screen transitioning out while
        // staying shifts up, a popup coming in shifts down, and any other screen coming in shifts
        // up, each by at most 18 pixels.
        if ((ScreenState == ScreenState.TransitionIn || ScreenState == ScreenState.TransitionOut) && IsExiting)
        {
            position.Y += transitionOffset * (30 * ScaleX);
        }
        else if (ScreenState == ScreenState.TransitionOut && !IsExiting)
        {
            position.Y -= transitionOffset * (30 * ScaleX);
        }
        else if (ScreenState == ScreenState.TransitionIn && IsPopup)
        {
            position.Y += transitionOffset * (30 * ScaleX);
        }
        else if (ScreenState == ScreenState.TransitionIn)
        {
            position.Y -= transitionOffset * (30 * ScaleX);
        }

        for (Int32 i = 0; i < entries.Count; i++)
        {
            MenuEntry entry = entries[i];

            bool selected = IsActive && (i == CurrentIndex);

            entry.Draw(this, position, selected, transitionAlpha);

            position.Y += 80;
        }
    }
}
