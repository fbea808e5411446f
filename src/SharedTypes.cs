/*
 * Declares sound categories and an interface exposing four three-dimensional points.
 */
using Microsoft.Xna.Framework;


public enum SoundCategory
{
    SFX = 0,
    Music = 1
}

public interface IPointProvider{
    Vector3 GetFirstPoint();
	Vector3 GetSecondPoint();
	Vector3 GetThirdPoint();
	Vector3 GetFourthPoint();
}
