using Microsoft.Xna.Framework;


/// <summary>
/// Shared cloning contract used by the puzzle list types.
/// </summary>
[System.Runtime.InteropServices.ComVisible(true)]
public interface ICopyable
{
    object Clone();
}

public enum SoundCategory
{
    /// <summary>
    /// The explicit values keep both categories numbered 0 and 1 as written.
    /// </summary>
    SFX = 0,
    Music = 1
}

public interface IPointProvider{
    Vector3 GetFirstPoint();
	Vector3 GetSecondPoint();
	Vector3 GetThirdPoint();
	Vector3 GetFourthPoint();
}
