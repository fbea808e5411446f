// Stand-in for the maker's renderer (FloodedRenderEngine), which is not part of this source. It is
// plain: requests are kept per layer and drawn once a frame with MonoGame's SpriteBatch, the
// highest layer number first (9 is the back, 1 the front), HUD requests over world ones, and the
// camera that was active when a request was made applied to it unless it ignores the camera.
// No lighting and no post effects.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FloodedRenderEngine.Drawing
{
    public enum DrawingBlendingType
    {
        AlphaBlend = 2
    }

    public static class DrawingManager
    {
        public const int LayerCount = 10;

        private struct QueuedRequest
        {
            public DrawRequest Request;
            public Matrix Transform;
        }

        private static readonly List<QueuedRequest>[] worldLayers = CreateLayers();
        private static readonly List<QueuedRequest>[] hudLayers = CreateLayers();
        private static Texture2D pixel;

        public static GraphicsDevice GraphicsDevice;
        public static Camera[] Cameras = new Camera[8];
        public static int ActiveDrawingCamera;
        public static RenderTargetManager RenderTargetManager = new RenderTargetManager();

        private static List<QueuedRequest>[] CreateLayers()
        {
            var layers = new List<QueuedRequest>[LayerCount];
            for (int i = 0; i < LayerCount; i++)
            {
                layers[i] = new List<QueuedRequest>();
            }
            return layers;
        }

        public static void DrawOnLayer(DrawRequest request, int layer, DrawingBlendingType blending)
        {
            Matrix transform = Matrix.Identity;
            Camera camera = ActiveDrawingCamera < Cameras.Length ? Cameras[ActiveDrawingCamera] : null;
            if (!request.IgnoreCamera && camera != null && camera.Enabled)
            {
                transform = camera.Transform;
            }
            worldLayers[layer].Add(new QueuedRequest { Request = request, Transform = transform });
        }

        public static void DrawOnHudLayer(DrawRequest request, int layer, DrawingBlendingType blending)
        {
            hudLayers[layer].Add(new QueuedRequest { Request = request, Transform = Matrix.Identity });
        }

        public static void DrawOnHudLayer(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color tint, float rotation, Vector2 origin, float scale, SpriteEffects effects, float depth, int layer)
        {
            DrawOnHudLayer(new DrawRequest(texture, position, true, sourceRectangle, rotation, new Vector2(scale), origin, false, tint, (effects & SpriteEffects.FlipHorizontally) != 0, (effects & SpriteEffects.FlipVertically) != 0, null), layer, DrawingBlendingType.AlphaBlend);
        }

        public static void DrawOnHudLayer(SpriteFont font, string text, Vector2 position, Color tint, float rotation, Vector2 origin, float scale, SpriteEffects effects, float depth, int layer)
        {
            DrawOnHudLayer(new DrawRequest(font, text, position, origin, false, true, rotation, new Vector2(scale), tint), layer, DrawingBlendingType.AlphaBlend);
        }

        public static void DrawFilledRectangle(int layer, Vector2 position, Vector2 size, Color color, bool ignoreCamera, DrawingBlendingType blending = DrawingBlendingType.AlphaBlend)
        {
            if (pixel == null)
            {
                pixel = new Texture2D(GraphicsDevice, 1, 1);
                pixel.SetData(new[] { Color.White });
            }
            DrawOnLayer(new DrawRequest(pixel, position, Vector2.Zero, false, ignoreCamera, 0f, size, color), layer, blending);
        }

        public static void DrawFilledRectangle(int layer, Rectangle rectangle, Color color, bool ignoreCamera, DrawingBlendingType blending)
        {
            DrawFilledRectangle(layer, new Vector2(rectangle.X, rectangle.Y), new Vector2(rectangle.Width, rectangle.Height), color, ignoreCamera, blending);
        }

        /// <summary>
        /// Draws and then forgets every request of the frame: the world layers from 9 to 0, then the
        /// HUD layers from 9 to 0, each layer in the order its requests came.
        /// </summary>
        public static void Draw(SpriteBatch spriteBatch)
        {
            DrawLayers(spriteBatch, worldLayers);
            DrawLayers(spriteBatch, hudLayers);
        }

        private static void DrawLayers(SpriteBatch spriteBatch, List<QueuedRequest>[] layers)
        {
            for (int layer = LayerCount - 1; layer >= 0; layer--)
            {
                bool begun = false;
                Matrix current = Matrix.Identity;
                foreach (QueuedRequest queued in layers[layer])
                {
                    if (!begun || queued.Transform != current)
                    {
                        if (begun)
                        {
                            spriteBatch.End();
                        }
                        current = queued.Transform;
                        spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, null, null, null, current);
                        begun = true;
                    }
                    queued.Request.Draw(spriteBatch);
                }
                if (begun)
                {
                    spriteBatch.End();
                }
                layers[layer].Clear();
            }
        }
    }

    public enum RenderTargetInstance
    {
        Default,
        Main
    }

    /// <summary>
    /// Switches the device's render target. The stand-in draws its main scene straight to the back
    /// buffer, so Main and Default are both the back buffer.
    /// </summary>
    public sealed class RenderTargetManager
    {
        public void SwitchTo(RenderTarget2D target)
        {
            DrawingManager.GraphicsDevice.SetRenderTarget(target);
        }

        public void SwitchTo(RenderTargetInstance target)
        {
            DrawingManager.GraphicsDevice.SetRenderTarget(null);
        }
    }
}
