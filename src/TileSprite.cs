/*
 * Represents one puzzle tile as a single reusable DrawRequest that shows one tile-sized cell of
 * PuzzleScreen.BoardTexture. The constructor picks the cell from the grid position and gives the
 * tile a random quarter-turn rotation. PuzzleScreen.CurrentPuzzle and BoardTexture must be set
 * before a tile is built. The accessors read or change the texture, tint and rotation, and Draw
 * fills in position, scale, alpha and layer before submitting the request.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using FloodedRenderEngine;
using FloodedRenderEngine.Drawing;

public sealed class TileSprite
{
    public Int32 Index;
    public Point GridPosition;

    protected DrawRequest Request;
    protected DrawingBlendingType BlendingType;

    public TileSprite(Int32 index, Point position)
    {
        Index = index;
        GridPosition = position;

        Int32 column = position.X;
        Int32 row = position.Y;
        // With PuzzleOption 1 the source cell is rotated: column takes Y and row becomes GridSize.X
        // - 1 - X.
        if (PuzzleScreen.CurrentPuzzle.PuzzleOption == 1)
        {
            column = position.Y;
            row = GameManager.GridSize.X - 1 - position.X;
        }

        BlendingType = DrawingBlendingType.AlphaBlend;
        Request = new DrawRequest();
        Request.texture = PuzzleScreen.BoardTexture;
        Request.pivot = new Vector2(0.5f);
        Request.isPivotRelative = true;
        Request.tint = Color.White;
        Request.scaleRatio = new Vector2(1);
        // Next(4) gives 0 to 3, so the starting rotation is -π, -π/2, 0 or π/2.
        Request.rotation = -MathHelper.Pi + RandomHelper.SharedRandom().Next(4) * MathHelper.PiOver2;
        // Column 2, row 1 with a 64-pixel tile selects the rectangle at (128, 64), 64 by 64.
        Request.sourceRectangle = new Rectangle(column * GameManager.DefaultTileSize.X, row * GameManager.DefaultTileSize.Y, GameManager.DefaultTileSize.X, GameManager.DefaultTileSize.Y);
        Request.tint = Color.White;
        Request.IgnoreCamera = true;
    }

    public Texture2D Texture()
    {
        return Request.texture;
    }

    public void Texture(Texture2D texture)
    {
        Request.texture = texture;
    }

    public Color Tint()
    {
        return Request.tint;
    }

    public void Tint(Color tintColor)
    {
        Request.tint = tintColor;
    }

    public float Rotation()
    {
        return Request.rotation;

    }

    public void Rotation(float rotation)
    {
        Request.rotation = rotation;
    }

    public void Draw(Vector2 position, Single scale, Single alpha, Int32 floatingLayer, bool isInHudLayer)
    {
        // Tint is reset to white times alpha here, so a colour set through Tint(Color) lasts only
        // until the next Draw.
        Request.tint = Color.White * alpha;
        Request.scaleRatio = new Vector2(scale);
        Request.IgnoreCamera = isInHudLayer;
        Request.position = position;
        DrawingManager.DrawOnLayer(Request, floatingLayer, BlendingType);
    }
}
