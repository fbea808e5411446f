// Stand-in for the console's avatar renderer, reached through the maker's renderer
// (FloodedRenderEngine); neither can be had. Loading completes at once, a description request is
// answered at once, queued animations are counted and play out one after another, and it draws
// nothing: it has no texture and no bones.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;

namespace FloodedRenderEngine
{
    public enum AvatarAnimationType
    {
    }

    public sealed class Avatar
    {
        /// <summary>
        /// Seconds each queued animation plays.
        /// </summary>
        public const float AnimationLength = 2f;

        private readonly Queue<AvatarAnimationType> animations = new Queue<AvatarAnimationType>();
        private float animationTime;

        public bool IsLoadComplete { get; private set; }
        public bool NeedsNewAvatar { get; private set; } = true;
        public float EnterAlpha { get; private set; } = 1f;
        public Vector2 Scale { get; set; } = Vector2.One;

        public Avatar(PlayerIndex playerIndex, Point size)
        {
        }

        public Avatar(PlayerIndex playerIndex, Point size, bool renderToTexture)
        {
        }

        public void LoadContent(ContentManager content, GraphicsDevice graphicsDevice)
        {
            IsLoadComplete = true;
        }

        public void BeginGetAvatarDescription(Gamer gamer)
        {
            NeedsNewAvatar = false;
        }

        public void RemoveAvatarDescription()
        {
            NeedsNewAvatar = true;
        }

        public void QueueAnimation(AvatarAnimationType animation)
        {
            animations.Enqueue(animation);
        }

        public int CountQueuedAnimations()
        {
            return animations.Count;
        }

        public void Update(float elapsed)
        {
            if (animations.Count == 0)
            {
                return;
            }
            animationTime += elapsed;
            if (animationTime >= AnimationLength)
            {
                animationTime = 0f;
                animations.Dequeue();
            }
        }

        public void Render()
        {
        }

        public void DrawDirect(Vector2 position, float rotation, Color tint, SpriteBatch spriteBatch)
        {
        }

        public Texture2D GetTexture()
        {
            return null;
        }

        public Vector2 GetBonePosition(int bone)
        {
            return Vector2.Zero;
        }
    }
}
