using System;
using FloodedRenderEngine.Drawing;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

/// <summary>
/// Contains the player index associated with the current event.
/// </summary>
public sealed class PlayerIndexEventArgs : System.EventArgs
{
    private PlayerIndex playerIndex;

    public PlayerIndexEventArgs(PlayerIndex playerIndex)
    {
        this.playerIndex = playerIndex;
    }

    public PlayerIndex GetPlayerIndex()
    {
        return this.playerIndex; 
    }
}
