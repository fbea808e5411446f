/*
 * Wraps one shared Random to give floats in a range and random unit directions; every method draws
 * from the same instance.
 */
using System;
using Microsoft.Xna.Framework;

public static class RandomHelper
{
    private readonly static Random random = new Random();

	public static Random SharedRandom()
    {
        return random;
    }

    public static float NextFloat(float minValue, float maxValue)
    {
        return minValue + ((float)random.NextDouble() * (maxValue - minValue));
    }

    public static Vector2 RandomUnitVector()
    {
        float rad = NextFloat(0.0f, MathHelper.TwoPi);
        return new Vector2((float)Math.Cos(rad), (float)Math.Sin(rad));
    }

    public static Vector2 RandomDirectionInRange(float minDegrees, float maxDegrees)
    {
        // Subtracting π/2 makes 0 degrees point to (0, -1), which is up when Y grows downward, and
        // 90 degrees point to (1, 0).
        float rad = NextFloat(MathHelper.ToRadians(minDegrees), MathHelper.ToRadians(maxDegrees)) - MathHelper.PiOver2;
        return new Vector2((float)Math.Cos(rad), (float)Math.Sin(rad));
    }
}
