/*
 * Keeps a list of ParticleBursts that only ever grows, reusing inactive bursts before creating new
 * ones, and forwards update and draw calls to the active ones. ReleaseAll only clears the active
 * flags; each burst's effect is left as it is until a later Launch replaces it.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;

using FloodedRenderEngine.SceneItems;
using FloodedRenderEngine;

public sealed class ParticleSpawner
{
    // Fields
    List<ParticleBurst> particles;

    // Methods
    public ParticleSpawner()
    {
        particles = new List<ParticleBurst>();
    }

    public void Spawn(Vector2 spawnLocation)
    {
        // The first inactive burst is relaunched and the method returns, so one Spawn starts
        // exactly one burst.
        foreach (ParticleBurst particle in particles)
        {
            if (!particle.IsActive())
            {
                particle.Launch(spawnLocation);
                return;
            }
        }
        // A new burst is added only when every existing one is active.
        particles.Add(new ParticleBurst(spawnLocation));
    }

    public void ReleaseAll()
    {
        // declare all particles to be free for reuse
        foreach (ParticleBurst particle in particles)
        {
            particle.SetActive(false);
        }
    }

    public void UpdateAll(float elapsed)
    {
        // let the active particles update themselves
        foreach (ParticleBurst particle in particles)
        {
            if (particle.IsActive())
            {
                particle.Update(elapsed);
            }
        }
    }

    public void DrawAll(float progress)
    {
        // let the active particles draw themselves
        foreach (ParticleBurst particle in particles)
        {
            if (particle.IsActive())
            {
                particle.Draw(progress);
            }
        }
    }
}
