// Stand-in for the maker's renderer (FloodedRenderEngine): one sprite or text to draw, kept by
// value, so a caller may change and queue the same request again in one frame.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FloodedRenderEngine.Drawing
{
    public struct DrawRequest
    {
        public Texture2D texture;
        public SpriteFont font;
        public string text;
        public Vector2 position;
        /// <summary>
        /// The origin, as a fraction of the source size when isPivotRelative, else in pixels.
        /// </summary>
        public Vector2 pivot;
        public bool isPivotRelative;
        public Color tint;
        public Vector2 scaleRatio;
        public float rotation;
        public Rectangle? sourceRectangle;
        public bool IgnoreCamera;
        public bool flipHorizontally;
        public bool flipVertically;
        /// <summary>
        /// A shader for the request; the stand-in applies none.
        /// </summary>
        public Effect effect;

        public DrawRequest(Texture2D texture, Vector2 position, Vector2 pivot, bool isPivotRelative, bool ignoreCamera, float rotation, Vector2 scale, Color tint)
            : this(texture, position, ignoreCamera, null, rotation, scale, pivot, isPivotRelative, tint, false, false, null)
        {
        }

        public DrawRequest(SpriteFont font, string text, Vector2 position, Vector2 pivot, bool isPivotRelative, bool ignoreCamera, float rotation, Vector2 scale, Color tint)
            : this(null, position, ignoreCamera, null, rotation, scale, pivot, isPivotRelative, tint, false, false, null)
        {
            this.font = font;
            this.text = text;
        }

        public DrawRequest(Texture2D texture, Vector2 position, bool ignoreCamera, Rectangle? sourceRectangle, float rotation, Vector2 scale, Vector2 pivot, bool isPivotRelative, Color tint, bool flipHorizontally, bool flipVertically, Effect effect)
        {
            this.texture = texture;
            font = null;
            text = null;
            this.position = position;
            IgnoreCamera = ignoreCamera;
            this.sourceRectangle = sourceRectangle;
            this.rotation = rotation;
            scaleRatio = scale;
            this.pivot = pivot;
            this.isPivotRelative = isPivotRelative;
            this.tint = tint;
            this.flipHorizontally = flipHorizontally;
            this.flipVertically = flipVertically;
            this.effect = effect;
        }

        internal void Draw(SpriteBatch spriteBatch)
        {
            SpriteEffects effects = (flipHorizontally ? SpriteEffects.FlipHorizontally : SpriteEffects.None) | (flipVertically ? SpriteEffects.FlipVertically : SpriteEffects.None);
            if (font != null)
            {
                Vector2 origin = isPivotRelative ? pivot * font.MeasureString(text) : pivot;
                spriteBatch.DrawString(font, text, position, tint, rotation, origin, scaleRatio, effects, 0f);
                return;
            }
            Vector2 size = sourceRectangle.HasValue ? new Vector2(sourceRectangle.Value.Width, sourceRectangle.Value.Height) : new Vector2(texture.Width, texture.Height);
            spriteBatch.Draw(texture, position, sourceRectangle, tint, rotation, isPivotRelative ? pivot * size : pivot, scaleRatio, effects, 0f);
        }
    }
}
