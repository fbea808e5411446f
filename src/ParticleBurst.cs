/*
 * Moves one point up the screen from a spawn point, drifting sideways more as it climbs, and when
 * the climb ends plays a particle effect there, copied from a scene template and given a random
 * colour. Update runs the two phases: rising until riseProgress reaches 1, then updating the
 * effect until it has stopped and has no live particles, after which the burst marks itself
 * inactive. Draw shows only the effect, so nothing is drawn during the rise. Launch resets every
 * field, which lets ParticleSpawner reuse an inactive burst.
 */
using System;
using System.Linq;
using System.Text;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;

using FloodedRenderEngine.SceneItems;
using FloodedRenderEngine;

sealed class ParticleBurst
{
    // Fields
    bool active;
    bool exploded;
    Vector2 position;
    float riseProgress;
    float drift;
    float riseSpeed;
    Color color;
    ParticleEffect effect;

    // Methods

    public ParticleBurst(Vector2 spawnLocation)
    {
        Launch(spawnLocation);
    }

    public bool IsActive()
    {
        return active;
    }

    public void SetActive(bool value)
    {
        active = value;
    }

    public void Launch(Vector2 spawnLocation)
    {
        // Start from the given location, or from a random point along the bottom edge of the
        // screen when it is zero
        position = spawnLocation;
        if (spawnLocation == Vector2.Zero)
        {
            // On a 1280-wide screen X falls between 204.8 and 1120.
            position = new Vector2(RandomHelper.NextFloat(GameManager.ScreenSize.X * 0.160f, GameManager.ScreenSize.X * 0.875f), GameManager.ScreenSize.Y);
        }
        active = true;
        exploded = false;
        // A fresh effect per launch, stopped straight away so it only starts once the rise
        // completes.
        effect = new ParticleEffect();
        ((ParticleEffect)SceneManager.ActiveScene.GetTemplateItem(ResourceStrings.GetString(-921620306))).CopyValuesTo(effect);
        effect.Layer = 1;
        effect.Stop();
        // variable colours, drift and rising speed for each particle
        color = new Color(RandomHelper.SharedRandom().Next(0, 256), RandomHelper.SharedRandom().Next(0, 256), RandomHelper.SharedRandom().Next(0, 256), 255);
        effect.Color = color;
        drift = RandomHelper.NextFloat(-1f, 1f);
        riseSpeed = RandomHelper.NextFloat(0.50f, 1f);
        riseProgress = 0f;
    }

    public void Update(float elapsed)
    {
        if (exploded)
        {
            // Total above free particle count means some particles are still alive, so the burst
            // keeps updating until they have all expired.
            if ((effect.IsPlaying) || (effect.Emitter.ParticleTypes[0].TotalParticleCount > effect.Emitter.ParticleTypes[0].FreeParticleCount))
            {
                effect.Update(elapsed);
            }
            else
            {
                effect.Stop();
                active = false;
            }

        }
        else
        {
            // Math.Min caps the value at exactly 1, which the equality test below relies on. With
            // riseSpeed 0.5 it takes 2 units of elapsed, during which the point climbs about 0.92
            // of the screen height.
            riseProgress = Math.Min(1f, riseProgress + riseSpeed * elapsed);
            position.Y -= elapsed * GameManager.ScreenSize.Y * 0.460f;
            // Sideways speed grows with riseProgress, so the path bends further the higher it
            // gets.
            position.X += elapsed * GameManager.ScreenSize.X * 0.100f * drift * riseProgress;
            if (riseProgress == 1)
            {
                effect.Position = position;
                effect.Reset();
                effect.Play();
                exploded = true;
            }
        }

    }

    public void Draw(float progress)
    {
        if (exploded)
        {
            effect.Draw(progress);
        }
    }
}
