// Stand-in for the maker's renderer (FloodedRenderEngine): the active scene with its template items,
// and a plain particle effect. Playing it throws one burst of particles out from its position; they
// fly, slow and fade for a while, and then report themselves free.
using System.Collections.Generic;
using FloodedRenderEngine.Drawing;
using FloodedRenderEngine.SceneItems;
using Microsoft.Xna.Framework;

namespace FloodedRenderEngine
{
    public static class SceneManager
    {
        public static Scene ActiveScene = new Scene();
    }
}

namespace FloodedRenderEngine.SceneItems
{
    /// <summary>
    /// The stand-in has no scene files: a template asked for by a name it does not hold yet is made
    /// as a particle effect with the default settings.
    /// </summary>
    public sealed class Scene
    {
        private readonly Dictionary<string, SceneItem> templates = new Dictionary<string, SceneItem>();

        public SceneItem GetTemplateItem(string name)
        {
            if (!templates.TryGetValue(name, out SceneItem item))
            {
                item = new ParticleEffect();
                templates.Add(name, item);
            }
            return item;
        }
    }

    public class SceneItem
    {
        public int Layer;
        public Vector2 Position;

        public virtual void CopyValuesTo(SceneItem target)
        {
            target.Layer = Layer;
            target.Position = Position;
        }
    }

    public sealed class ParticleType
    {
        internal readonly Vector2[] Positions;
        internal readonly Vector2[] Velocities;
        internal readonly float[] Ages;
        public readonly float LifeTime;

        public ParticleType(int count, float lifeTime)
        {
            Positions = new Vector2[count];
            Velocities = new Vector2[count];
            Ages = new float[count];
            LifeTime = lifeTime;
            for (int i = 0; i < count; i++)
            {
                Ages[i] = lifeTime;
            }
        }

        public int TotalParticleCount
        {
            get { return Ages.Length; }
        }

        /// <summary>
        /// Particles that have lived out their life time.
        /// </summary>
        public int FreeParticleCount
        {
            get
            {
                int free = 0;
                foreach (float age in Ages)
                {
                    if (age >= LifeTime)
                    {
                        free++;
                    }
                }
                return free;
            }
        }
    }

    public sealed class ParticleEmitter
    {
        public List<ParticleType> ParticleTypes = new List<ParticleType>();
    }

    public sealed class ParticleEffect : SceneItem
    {
        public ParticleEmitter Emitter = new ParticleEmitter();
        public int ParticleCount = 40;
        public float LifeTime = 1.5f;
        public float Speed = 220f;
        public Color Color = Color.Gold;

        public bool IsPlaying { get; private set; }

        public ParticleEffect()
        {
            Emitter.ParticleTypes.Add(new ParticleType(ParticleCount, LifeTime));
        }

        public override void CopyValuesTo(SceneItem target)
        {
            base.CopyValuesTo(target);
            ParticleEffect effect = (ParticleEffect)target;
            effect.ParticleCount = ParticleCount;
            effect.LifeTime = LifeTime;
            effect.Speed = Speed;
            effect.Color = Color;
            effect.Emitter.ParticleTypes[0] = new ParticleType(ParticleCount, LifeTime);
        }

        public void Play()
        {
            IsPlaying = true;
        }

        public void Stop()
        {
            IsPlaying = false;
        }

        /// <summary>
        /// Frees every particle.
        /// </summary>
        public void Reset()
        {
            ParticleType particles = Emitter.ParticleTypes[0];
            for (int i = 0; i < particles.TotalParticleCount; i++)
            {
                particles.Ages[i] = particles.LifeTime;
            }
        }

        /// <summary>
        /// A playing effect throws all its particles out at once and then stops emitting; live
        /// particles move, slow down and age.
        /// </summary>
        public void Update(float elapsed)
        {
            ParticleType particles = Emitter.ParticleTypes[0];
            if (IsPlaying)
            {
                for (int i = 0; i < particles.TotalParticleCount; i++)
                {
                    particles.Positions[i] = Position;
                    particles.Velocities[i] = RandomHelper.RandomUnitVector() * RandomHelper.NextFloat(0.3f, 1f) * Speed;
                    particles.Ages[i] = 0f;
                }
                IsPlaying = false;
            }
            for (int i = 0; i < particles.TotalParticleCount; i++)
            {
                if (particles.Ages[i] < particles.LifeTime)
                {
                    particles.Positions[i] += particles.Velocities[i] * elapsed;
                    particles.Velocities[i] *= 1f - elapsed;
                    particles.Ages[i] += elapsed;
                }
            }
        }

        public void Draw(float elapsed)
        {
            ParticleType particles = Emitter.ParticleTypes[0];
            for (int i = 0; i < particles.TotalParticleCount; i++)
            {
                if (particles.Ages[i] < particles.LifeTime)
                {
                    float alpha = 1f - particles.Ages[i] / particles.LifeTime;
                    DrawingManager.DrawFilledRectangle(Layer, particles.Positions[i] - new Vector2(3f), new Vector2(6f), Color * alpha, true);
                }
            }
        }
    }
}
