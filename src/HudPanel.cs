using System.Collections.Generic;
using Microsoft.Xna.Framework;

/// <summary>
/// Wraps a single puzzle created at construction; every call goes to element 0.
/// </summary>
internal sealed class HudPanel
{
	private List<PuzzleTray> puzzles;
	public HudPanel()
	{
		puzzles = new List<PuzzleTray>();
		puzzles.Add(new PuzzleTray(default(GameMode)));
	}
	/// <summary>
	/// Shared mutable layout values: a change here affects every user of the class.
	/// </summary>
	public static Vector2 HudPosition = new Vector2(910f, 85f);
	public static float HudSpacing = 69f;
	public static int ThresholdLow = 3;
	public static int ThresholdMid = 4;
	public static int ThresholdHigh = 8;
	public static int ThresholdMax = 15;
	public void ForwardInput(InputManager input)
	{
		var puzzle = puzzles[0];
		puzzle.HandleInput(input);
	}
	public bool TryForwardPress(int x, int y)
	{
		var puzzle = puzzles[0];
		return puzzle.IsPieceAligned(x, y);
	}
	public bool IsPanelReady()
	{
		var puzzle = puzzles[0];
		return puzzle.IsSolved();
	}
	public void ForwardTime(float time)
	{
		var puzzle = puzzles[0];
		puzzle.UpdateZoom(time);
	}
	public void ForwardElapsed(float time)
	{
		var puzzle = puzzles[0];
		puzzle.Draw(time);
	}
}
