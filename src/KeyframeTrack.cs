/*
 * Parses "kind:value" into an effect kind and parallel lists, where each time is its value ×
 * 0.001: "3:500" gives Times [0.5] and Values [500]. Convert.ToInt16 throws OverflowException
 * outside -32768 to 32767, and AddValue appends another pair.
 */
using System;
using System.Collections.Generic;

internal sealed class KeyframeTrack
{
	public EffectKind Kind;
	public List<float> Times;
	public List<int> Values;
	
	public KeyframeTrack(string input)
	{
		var parts = input.Split(new[]
		{
			':'
		});
		Kind = (EffectKind)Convert.ToInt16(parts[0]);
		Times = new List<float>();
		Values = new List<int>();
		Times.Add((float)Convert.ToInt16(parts[1]) * 0.001f);
		int value = Convert.ToInt16(parts[1]);
		Values.Add(value);
	}
	
	public void AddValue(int value)
	{
		Times.Add((float)value * 0.001f);
		Values.Add(value);
	}
}
