// Stand-in for the maker's renderer (FloodedRenderEngine): a 2D camera. Position is the world point
// shown at the centre of its view port, Zoom its scale; Update turns both into the view transform
// that world requests made while it is the active camera are drawn with.
using Microsoft.Xna.Framework;

namespace FloodedRenderEngine.Drawing
{
    public sealed class Camera
    {
        public Vector2 Position;
        public Vector2 Zoom = Vector2.One;
        public Vector2 ZoomTarget = Vector2.One;
        public Point ViewPortPosition;
        public Point ViewPortSize;
        public int ViewPortIndex;
        public bool Enabled;
        public Matrix Transform = Matrix.Identity;

        public float PositionX
        {
            get { return Position.X; }
            set { Position.X = value; }
        }

        public float PositionY
        {
            get { return Position.Y; }
            set { Position.Y = value; }
        }

        public Vector2 ScreenCenter
        {
            get { return new Vector2(ViewPortPosition.X + ViewPortSize.X * 0.5f, ViewPortPosition.Y + ViewPortSize.Y * 0.5f); }
        }

        public void Update(float elapsed)
        {
            Transform = Matrix.CreateTranslation(-Position.X, -Position.Y, 0f) * Matrix.CreateScale(Zoom.X, Zoom.Y, 1f) * Matrix.CreateTranslation(ScreenCenter.X, ScreenCenter.Y, 0f);
        }
    }
}
