/*
 * Wraps a DrawRequest for one sprite and moves it each update, either by a constant velocity or by
 * a horizontal scroll that wraps at the source rectangle's width. Draw submits the request to
 * DrawingManager on the sprite's layer and blend type. For a scrolling sprite it also submits a
 * second copy one width to the side, so the strip stays covered as it wraps.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FloodedRenderEngine.Drawing;

sealed class MovingSprite
{
    protected DrawRequest drawRequest;
    protected int layerIndex;
    protected DrawingBlendingType blendingType;

    public Vector2 constantVelocity;    // (0,0) == stationary
    public Vector2 scrollVelocity; //multiplied by tick time, could even be negative


    /// <summary>
    /// The shorter constructors chain to the full one. They use a centred relative pivot of (0.5,
    /// 0.5) and no scroll, and they ignore the camera unless told otherwise.
    /// </summary>
    public MovingSprite(Texture2D texture, Vector2 position, int layer, DrawingBlendingType blendMode)
        : this(texture, position, new Vector2(0.5f), true, true, Vector2.Zero, layer, blendMode)
    {
    }

    public MovingSprite(Texture2D texture, Vector2 position, bool ignoresCam, int layer, DrawingBlendingType blendMode)
        : this(texture, position, new Vector2(0.5f), true, ignoresCam, Vector2.Zero, layer, blendMode)
    {
    }

    public MovingSprite(
        Texture2D texture,
        Vector2 position,
        Vector2 pivot,
        bool isPivotRelative,
        int layer,
        DrawingBlendingType blendMode)
        : this(texture, position, pivot, isPivotRelative, true, Vector2.Zero, layer, blendMode)
    {
    }

    public MovingSprite(
        Texture2D texture,
        Vector2 position,
        Vector2 pivot,
        bool isPivotRelative,
        bool ignoresCam,
        Vector2 scroll,
        int layer,
        DrawingBlendingType blendMode)
    {
        layerIndex = layer;
        blendingType = blendMode;
        scrollVelocity = scroll;

        drawRequest = new DrawRequest();
        drawRequest.texture = texture;
        drawRequest.pivot = pivot;
        drawRequest.isPivotRelative = isPivotRelative;
        drawRequest.tint = Color.White;
        drawRequest.scaleRatio = new Vector2(1f);
        drawRequest.rotation = 0f;
        drawRequest.position = position;
        drawRequest.IgnoreCamera = ignoresCam;
    }

    public Vector2 GetPosition()
    {
        return drawRequest.position;
    }

    public void SetPosition(Vector2 position)
    {
        drawRequest.position = position;
    }

    public Vector2 GetScale()
    {
        return drawRequest.scaleRatio;
    }

    public void SetScale(Vector2 scale)
    {
        drawRequest.scaleRatio = scale;
    }

    public bool IsIgnoringCamera()
    {
        return drawRequest.IgnoreCamera;
    }

    public void SetIgnoreCamera(bool ignoreCamera)
    {
        drawRequest.IgnoreCamera = ignoreCamera;
    }

    public Color GetTint()
    {
        return drawRequest.tint;
    }

    public void SetTint(Color tint)
    {
        drawRequest.tint = tint;
    }

    public float GetRotation()
    {
        return drawRequest.rotation;
    }

    public void SetRotation(float rotation)
    {
        drawRequest.rotation = rotation;
    }

    /// <summary>
    /// Constant velocity takes precedence: when it is non-zero, the scroll velocity is not applied
    /// that update. Ticks multiplies either velocity, so velocities are expressed per tick unit.
    /// </summary>
    public void Update(float ticks)
    {
        if (constantVelocity.Length() > 0f)
        {
            drawRequest.position += constantVelocity * ticks;
            return;
        }

        if (scrollVelocity.Length() > 0f)
        {
            drawRequest.position += scrollVelocity * ticks;

            // Wrapping reads sourceRectangle.Value, so the request needs a source rectangle
            // whenever scroll X is non-zero. For example, with width 512, scroll (100, 0) and
            // ticks 0.1, X moves by 10 each update until it reaches 512, then resets to 0.
            if (scrollVelocity.X > 0f && drawRequest.position.X >= drawRequest.sourceRectangle.Value.Width)
            {
                drawRequest.position.X = 0f;
                return;
            }

            // A negative scroll wraps back to 0 once X falls to minus the width.
            if (scrollVelocity.X < 0f && drawRequest.position.X <= -drawRequest.sourceRectangle.Value.Width)
            {
                drawRequest.position.X = 0f;
            }
        }
    }

    public void Draw(float ticks)
    {
        DrawingManager.DrawOnLayer(drawRequest, layerIndex, blendingType);

        // The second copy is drawn one width to the side the strip came from. At X 200 with width
        // 512 and a positive scroll, the copies sit at 200 and -312, which fills the gap the first
        // copy leaves.
        if (scrollVelocity.X != 0f)
        {
            Vector2 position = drawRequest.position;

            if (scrollVelocity.X > 0f)
            {
                drawRequest.position = new Vector2(drawRequest.position.X - drawRequest.sourceRectangle.Value.Width, drawRequest.position.Y);
            }
            else if (scrollVelocity.X < 0f)
            {
                drawRequest.position = new Vector2(drawRequest.position.X + drawRequest.sourceRectangle.Value.Width, drawRequest.position.Y);
            }

            DrawingManager.DrawOnLayer(drawRequest, layerIndex, blendingType);

            // Restores the position because drawRequest holds the sprite's own state. Leaving the
            // offset in place would shift the sprite and throw off its wrap checks.
            drawRequest.position = position;
        }
    }
}
