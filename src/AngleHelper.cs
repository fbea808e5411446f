/*
 * Wraps the difference of two angles in radians into [-π, π] by adding or subtracting full turns;
 * for example, 3π/2 becomes -π/2.
 */
using Microsoft.Xna.Framework;

internal sealed class AngleHelper
{
	
	public AngleHelper()
	{
	}
	
	public static float WrapAngleDifference(float angle, float other)
	{
		return WrapAngle(angle - other);
	}
	
	private static float WrapAngle(float angle)
	{
		while (angle < -MathHelper.Pi)
		{
			angle += MathHelper.TwoPi;
		}
		while (angle > MathHelper.Pi)
		{
			angle -= MathHelper.TwoPi;
		}
		return angle;
	}
}
