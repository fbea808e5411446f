/*
 * Holds a player's index, current and previous grid positions, and an active flag.
 */
using Microsoft.Xna.Framework;

internal sealed class PlayerSlot
{
    public PlayerIndex Player;
    public Point PreviousPosition;
    public Point Position;
    public bool IsActive;

    public PlayerSlot(PlayerIndex player)
    {
        Player = player;
    }
}
