/*
 * Popup menu built in LoadContent with exit, options and accept entries, plus two events. Accept
 * turns off the background, exits, raises the accepted event for the controlling player and
 * requests a save. Options opens a message box whose acceptance raises the confirmed event, then
 * exits this screen. Draw overlays the frame and a scaled preview of the board that shifts down as
 * the transition proceeds.
 */
using System;
using System.Threading;
using FloodedRenderEngine.Drawing;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

internal sealed class PlayerMenuScreen : MenuScreen
{
	/// <summary>
	/// Null while no handler is subscribed.
	/// </summary>
	private EventHandler<PlayerIndexEventArgs> acceptedEvent;
	
	private EventHandler<PlayerIndexEventArgs> confirmedEvent;
	
	public PlayerMenuScreen()
	{
		UseFadeTransition = true;
		IsPopup = true;
		// -1 means no particular player; the same value is cast to PlayerIndex when the events are
		// raised.
		ControllingPlayer = -1;
		TransitionOnTime = TimeSpan.FromSeconds(0.5);
		TransitionOffTime = TimeSpan.FromSeconds(0.5);
	}
	
	public PlayerMenuScreen(PlayerIndex playerIndex)
	{
		UseFadeTransition = true;
		IsPopup = true;
		ControllingPlayer = (int)playerIndex;
		TransitionOnTime = TimeSpan.FromSeconds(0.5);
		TransitionOffTime = TimeSpan.FromSeconds(0.5);
	}
	
	public void SubscribeAccepted(EventHandler<PlayerIndexEventArgs> eventHandler)
	{
		// The combined delegate is swapped in only if the field still holds what was read;
		// otherwise the loop retries, so concurrent subscriptions are not lost. Delegate.Combine
		// with a null previous value returns the new handler.
		var current = this.acceptedEvent;
		EventHandler<PlayerIndexEventArgs> previous;
		do
		{
			previous = current;
			var combined = (EventHandler<PlayerIndexEventArgs>)Delegate.Combine(previous, eventHandler);
			current = Interlocked.CompareExchange<EventHandler<PlayerIndexEventArgs>>(ref this.acceptedEvent, combined, previous);
		}
		while ((object)current != (object)previous);
	}
	
	public void UnsubscribeAccepted(EventHandler<PlayerIndexEventArgs> eventHandler)
	{
		var current = this.acceptedEvent;
		EventHandler<PlayerIndexEventArgs> previous;
		do
		{
			previous = current;
			// Delegate.Remove drops the last matching handler and leaves the list unchanged when
			// there is none.
			var reduced = (EventHandler<PlayerIndexEventArgs>)Delegate.Remove(previous, eventHandler);
			current = Interlocked.CompareExchange<EventHandler<PlayerIndexEventArgs>>(ref this.acceptedEvent, reduced, previous);
		}
		while ((object)current != (object)previous);
	}
	
	public void SubscribeConfirmed(EventHandler<PlayerIndexEventArgs> eventHandler)
	{
		var current = this.confirmedEvent;
		EventHandler<PlayerIndexEventArgs> previous;
		do
		{
			previous = current;
			var combined = (EventHandler<PlayerIndexEventArgs>)Delegate.Combine(previous, eventHandler);
			current = Interlocked.CompareExchange<EventHandler<PlayerIndexEventArgs>>(ref this.confirmedEvent, combined, previous);
		}
		while ((object)current != (object)previous);
	}
	
	public void UnsubscribeConfirmed(EventHandler<PlayerIndexEventArgs> eventHandler)
	{
		var current = this.confirmedEvent;
		EventHandler<PlayerIndexEventArgs> previous;
		do
		{
			previous = current;
			var reduced = (EventHandler<PlayerIndexEventArgs>)Delegate.Remove(previous, eventHandler);
			current = Interlocked.CompareExchange<EventHandler<PlayerIndexEventArgs>>(ref this.confirmedEvent, reduced, previous);
		}
		while ((object)current != (object)previous);
	}
	
	public override void LoadContent()
	{
		// Clearing first keeps repeated LoadContent calls from duplicating entries; the entries
		// are added in exit, options, accept order.
		this.GetEntries().Clear();
		var exitEntry = new MenuEntry(ResourceStrings.GetString(-921619137));
		exitEntry.SubscribeSelected(OnExitSelected);
		this.GetEntries().Add(exitEntry);
		var optionsEntry = new MenuEntry(ResourceStrings.GetString(-921619160));
		optionsEntry.SubscribeSelected(OnOptionsSelected);
		this.GetEntries().Add(optionsEntry);
		var acceptEntry = new MenuEntry(ResourceStrings.GetString(-921619171));
		acceptEntry.SubscribeSelected(OnAcceptSelected);
		this.GetEntries().Add(acceptEntry);
		base.LoadContent();
	}
	
	protected void OnExitSelected(object sender, PlayerIndexEventArgs e)
	{
		ExitScreen();
	}
	
	protected void OnAcceptSelected(object sender, PlayerIndexEventArgs e)
	{
		// The background is switched off and this screen exits before handlers run. The save is
		// requested after them, and only when a GameManager instance exists.
		BackgroundScreen.IsActive = false;
		ExitScreen();
		if (this.acceptedEvent != null)
		{
			this.acceptedEvent(null, new PlayerIndexEventArgs((PlayerIndex)ControllingPlayer));
		}
		if (GameManager.Instance != null)
		{
			GameManager.Instance.RequestSave(true);
		}
	}
	
	protected void OnOptionsSelected(object sender, PlayerIndexEventArgs e)
	{
		// The box reuses the options entry's text as its title. Only its acceptance reaches
		// OnConfirmed, which can run after this screen has already exited.
		var messageBox = new MessageBoxScreen(ResourceStrings.GetString(-921619160), ResourceStrings.GetString(-921619178), ControllingPlayer);
		messageBox.SubscribeAccepted(OnConfirmed);
		ScreenManager.AddScreen(messageBox);
		ExitScreen();
	}
	
	protected void OnConfirmed(object sender, PlayerIndexEventArgs e)
	{
		if (this.confirmedEvent != null)
		{
			this.confirmedEvent(null, new PlayerIndexEventArgs((PlayerIndex)ControllingPlayer));
		}
	}
	
	public override void UnloadContent()
	{
		base.UnloadContent();
	}
	
	protected override void OnCancel()
	{
		ExitScreen();
	}
	
	public override void Draw(float elapsed)
	{
		base.Draw(elapsed);
		if (PuzzleScreen.BoardTexture != null)
		{
			// Squaring the transition eases the slide: position 0.5 moves the preview 7.5 pixels
			// down, and 1 moves it 30.
			var transition = (float)Math.Pow(TransitionPosition, 2.0);
			var maxSize = 350f;
			// Fits the longer board side to 350 pixels: a 700×500 board draws at 0.5.
			var scale = maxSize / (float)Math.Max(PuzzleScreen.BoardTexture.Width, PuzzleScreen.BoardTexture.Height);
			var rotation = 0f;
			if (PuzzleScreen.CurrentPuzzle.PuzzleOption == 1)
			{
				rotation = MathHelper.PiOver2;
			}
			DrawingManager.DrawOnHudLayer(ScreenManager.FrameTexture, new Vector2(400f, (float)GameManager.ScreenSize.Y * 0.5f + 30f * transition), null, Color.White * TransitionAlpha, 0f, new Vector2((float)ScreenManager.FrameTexture.Width * 0.5f, (float)ScreenManager.FrameTexture.Height * 0.5f), 1f, SpriteEffects.None, 0f, 1);
			DrawingManager.DrawOnHudLayer(PuzzleScreen.BoardTexture, new Vector2(400f, (float)GameManager.ScreenSize.Y * 0.5f + 30f * transition), null, Color.White * TransitionAlpha, rotation, new Vector2((float)PuzzleScreen.BoardTexture.Width * 0.5f, (float)PuzzleScreen.BoardTexture.Height * 0.5f), scale, SpriteEffects.None, 0f, 1);
		}
	}
}
