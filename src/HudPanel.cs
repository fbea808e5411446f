/*
 * Passes input handling, piece-alignment and solved checks, zoom updates and drawing through to
 * one PuzzleTray. It also holds public static layout numbers shared by every instance.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

/// <summary>
/// Wraps a single tray created at construction; every call goes to element 0.
/// </summary>
internal sealed class HudPanel
{
	private List<PuzzleTray> trays;
	public HudPanel()
	{
		trays = new List<PuzzleTray>();
		// default(GameMode) is the enum's zero value.
		trays.Add(new PuzzleTray(default(GameMode)));
	}
	public static Vector2 HudPosition = new Vector2(910f, 85f);
	public static float HudSpacing = 69f;
	public static int HudLayer = 3;
	public static int TrayColumns = 4;
	public static int TrayRows = 8;
	public static int ThresholdMax = 15;
	public void HandleInput(InputManager input)
	{
		var tray = trays[0];
		tray.HandleInput(input);
	}
	public bool IsPieceAligned(int x, int y)
	{
		var tray = trays[0];
		return tray.IsPieceAligned(x, y);
	}
	public bool IsSolved()
	{
		var tray = trays[0];
		return tray.IsSolved();
	}
	public void UpdateZoom(float time)
	{
		var tray = trays[0];
		tray.UpdateZoom(time);
	}
	public void Draw(float time)
	{
		var tray = trays[0];
		tray.Draw(time);
	}
}
