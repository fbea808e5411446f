/*
 * Each layer is parsed from a description of the form name;x:y;tracks, where the tracks are
 * separated by '-'. The parse gives the layer a kind, a texture or effect, a position and a set of
 * KeyframeTracks keyed by effect number. Draw handles a shader layer by running the board texture
 * through its effect into a private render target and copying the result back. Other layers build
 * scale, rotation, a bone offset, drift and alpha from whichever tracks are present, then draw the
 * texture, optionally through a time or blur effect. Draw ends and restarts the caller's
 * SpriteBatch, so the batch must already be begun, and Draw leaves it begun.
 */
using System;
using System.Collections.Generic;
using FloodedRenderEngine;
using FloodedRenderEngine.Drawing;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

internal sealed class AvatarLayer
{
	private Texture2D texture;
	
	private Vector2 position;
	
	/// <summary>
	/// Tracks are keyed by the integer value of their EffectKind. A later track of the same kind
	/// only appends its first value to the existing track.
	/// </summary>
	public Dictionary<int, KeyframeTrack> Effects;
	
	public LayerKind Kind;
	
	/// <summary>
	/// Index into the Effects[4] values of the next animation to queue; it wraps back to 0 after
	/// the last value.
	/// </summary>
	private int animationIndex;
	
	/// <summary>
	/// Random offset between 0 and 1, fixed per layer, that shifts the frequency and start of the
	/// sideways drift wave.
	/// </summary>
	private float phase;
	
	private Effect effect;
	
	/// <summary>
	/// Sum of the time values passed to Draw, fed to the effect's time parameter.
	/// </summary>
	private float effectTime;
	
	/// <summary>
	/// Sized from LayerList.MaxSize as it stands when this layer is constructed.
	/// </summary>
	private RenderTarget2D renderTarget;
	
	public AvatarLayer(string description, ContentManager contentManager)
	{
		Effects = new Dictionary<int, KeyframeTrack>();
		// parts[0] names the kind or texture, the optional parts[1] is "x:y", and the optional
		// parts[2] holds the tracks.
		string[] parts = description.Split(new[]
		{
			';'
		});
		if (parts.Length > 2)
		{
			string[] trackTexts = parts[2].Split(new[]
			{
				'-'
			});
			for (int j = 0;j < trackTexts.Length; j++)
			{
				// Empty segments, such as those from "--" or a trailing '-', are skipped.
				if (trackTexts[j] != null && trackTexts[j].Length != 0)
				{
					var track = new KeyframeTrack(trackTexts[j]);
					if (Effects.ContainsKey((int)track.Kind))
					{
						Effects[(int)track.Kind].AddValue(track.Values[0]);
					}
					else
					{
						Effects.Add((int)track.Kind, track);
					}
				}
			}
		}
		// Any name that matches neither resource string loads a texture: the resource prefix
		// joined with the name.
		if (parts[0] == ResourceStrings.GetString(-921618449))
		{
			Kind = LayerKind.Avatar;
		}
		else if (parts[0] == ResourceStrings.GetString(-921618470))
		{
			Kind = LayerKind.Shader;
			effect = contentManager.Load<Effect>(ResourceStrings.GetString(-921618484));
			renderTarget = new RenderTarget2D(DrawingManager.GraphicsDevice, LayerList.MaxSize.X, LayerList.MaxSize.Y, mipMap: false, SurfaceFormat.Color, DepthFormat.Depth24, 0, RenderTargetUsage.DiscardContents);
		}
		else
		{
			texture = contentManager.Load<Texture2D>(ResourceStrings.GetString(-921618377) + parts[0]);
		}
		// A blur track (6) or timed-effect track (8) replaces any effect loaded above; when both
		// are present, this load picks 6.
		if (Effects.ContainsKey(6))
		{
			effect = contentManager.Load<Effect>(ResourceStrings.GetString(-921618401));
		}
		else if (Effects.ContainsKey(8))
		{
			effect = contentManager.Load<Effect>(ResourceStrings.GetString(-921618484));
		}
		if (parts.Length > 1)
		{
			var coordinates = parts[1].Split(new[]
			{
				':'
			});
			// Convert.ToSingle parses with the current culture. Text without a ':' throws
			// IndexOutOfRangeException, and non-numeric text throws FormatException.
			position = new Vector2(Convert.ToSingle(coordinates[0]), Convert.ToSingle(coordinates[1]));
		}
		// Drawn once per layer, so layers built together drift out of step.
		phase = RandomHelper.NextFloat(0f, 1f);
	}
	
	/// <summary>
	/// Only valid for layers that loaded a texture; avatar and shader layers leave the texture
	/// null.
	/// </summary>
	public int GetWidth()
	{
		return texture.Width;
	}
	
	public int GetHeight()
	{
		return texture.Height;
	}
	
	public void Draw(float time, SpriteBatch spriteBatch, Avatar avatar)
	{
		if (Kind == LayerKind.Shader)
		{
			// The caller's batch is ended so the board can be redrawn through the effect into
			// renderTarget. The target then switches back to the board texture, the result is
			// copied onto it, and the batch is left begun for the caller.
			spriteBatch.End();
			DrawingManager.RenderTargetManager.SwitchTo(renderTarget);
			effectTime += time;
			effect.Parameters[ResourceStrings.GetString(-921618312)].SetValue(effectTime);
			spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, null, null, effect);
			effect.CurrentTechnique.Passes[0].Apply();
			spriteBatch.Draw(PuzzleScreen.BoardTexture, Vector2.Zero, Color.White);
			spriteBatch.End();
			DrawingManager.RenderTargetManager.SwitchTo((RenderTarget2D)PuzzleScreen.BoardTexture);
			spriteBatch.Begin();
			spriteBatch.Draw(renderTarget, Vector2.Zero, Color.White);
			return;
		}
		var drawPosition = position;
		var scale = 1f;
		var alpha = 1f;
		var rotation = 0f;
		var drawTexture = texture;
		if (Effects.ContainsKey(3))
		{
			// Times holds the raw value × 0.001, so a track "3:500" draws at scale 0.5.
			scale = Effects[3].Times[0];
		}
		if (Kind == LayerKind.Avatar)
		{
			// An animation is queued only when the avatar's queue is empty, cycling through the
			// values: for values [2, 5], it queues 2, then 5, then 2 again.
			if (PuzzleScreen.PlayerAvatar.CountQueuedAnimations() is 0 && Effects.ContainsKey(4))
			{
				PuzzleScreen.PlayerAvatar.QueueAnimation((AvatarAnimationType)Effects[4].Values[animationIndex]);
				animationIndex++;
				if (animationIndex >= Effects[4].Values.Count)
				{
					animationIndex = 0;
				}
			}
			if (PuzzleScreen.CurrentPuzzle.PuzzleOption == 1)
			{
				rotation = -MathHelper.PiOver2;
			}
			if (avatar != null)
			{
				// Setting avatar.Scale here makes the bone offsets below use this layer's scale.
				alpha *= avatar.EnterAlpha;
				avatar.Scale = new Vector2(scale);
				drawTexture = avatar.GetTexture();
			}
		}
		if (Effects.ContainsKey(1))
		{
			// Effects[1].Times[0] acts as a spin rate: "1:1000" adds 1 radian per unit of
			// SessionTime.
			rotation += GameManager.SessionTime * Effects[1].Times[0];
		}
		if (Effects.ContainsKey(5))
		{
			// Requires a non-null avatar. axis is (1, 1), so its factors leave the offsets
			// unchanged; with PuzzleOption 1, X and Y are swapped to follow the quarter-turn
			// rotation.
			var bonePosition = avatar.GetBonePosition(Effects[5].Values[0]);
			var axis = new Point(1, 1);
			var offsetX = bonePosition.X * (float)axis.X * avatar.Scale.X;
			var offsetY = -bonePosition.Y * (float)axis.Y * avatar.Scale.Y;
			if (PuzzleScreen.CurrentPuzzle.PuzzleOption == 1)
			{
				offsetX = -bonePosition.Y * (float)axis.X * avatar.Scale.X;
				offsetY = -bonePosition.X * (float)axis.Y * avatar.Scale.Y;
			}
			drawPosition.Y += offsetY;
			drawPosition.X += offsetX;
			alpha *= avatar.EnterAlpha;
		}
		if (Effects.ContainsKey(2))
		{
			// wave runs from 0 to 2, so horizontal sways between -20 and +20.
			var wave = (float)Math.Sin((GameManager.SessionTime * (1.5f + phase) - phase)) + 1f;
			var horizontal = -20f + wave * 20f;
			// One cycle lasts 10 SessionTime units, and Times[0] delays it. With SessionTime 27
			// and Times[0] 0.5, (2.7 - 0.5) % 1 = 0.2, so the layer sits 0.2 × MaxSize.Y above its
			// position. C# % keeps the sign of the dividend, so before the delay has passed the
			// offset is downward.
			var vertical = (GameManager.SessionTime * 0.1f - Effects[2].Times[0]) % 1f * -LayerList.MaxSize.Y;
			if (PuzzleScreen.CurrentPuzzle.PuzzleOption == 1)
			{
				vertical = horizontal;
				horizontal = (GameManager.SessionTime * 0.1f - Effects[2].Times[0]) % 1f * -LayerList.MaxSize.X;
			}
			drawPosition.Y += vertical;
			drawPosition.X += horizontal;
		}
		// This path draws the texture at the origin, with no position, rotation, scale or alpha
		// applied.
		if (Effects.ContainsKey(8) && drawTexture != null)
		{
			spriteBatch.End();
			effectTime += time;
			effect.Parameters[ResourceStrings.GetString(-921618312)].SetValue(effectTime);
			spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, effect);
			effect.CurrentTechnique.Passes[0].Apply();
			spriteBatch.Draw(drawTexture, Vector2.Zero, Color.White);
			spriteBatch.End();
			spriteBatch.Begin();
		}
		else if (Effects.ContainsKey(6) && drawTexture != null)
		{
			spriteBatch.End();
			// The blur samples only along X; its radius comes from Effects[6].Values[0], and the
			// kernel's sigma is radius / 2.
			effect.CurrentTechnique = effect.Techniques[ResourceStrings.GetString(-921618313)];
			var radius = Effects[6].Values[0];
			const float k = 2f;
			var weights = ComputeGaussianWeights(radius, k);
			effect.Parameters[ResourceStrings.GetString(-921618344)].SetValue(weights);
			effect.Parameters[ResourceStrings.GetString(-921618346)].SetValue(drawTexture);
			var offsets = ComputeSampleOffsets(radius, (float)drawTexture.Width, (float)drawTexture.Height);
			effect.Parameters[ResourceStrings.GetString(-921618244)].SetValue(offsets);
			spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, effect);
			effect.CurrentTechnique.Passes[0].Apply();
			spriteBatch.Draw(drawTexture, drawPosition, null, Color.White * alpha, rotation, new Vector2((float)drawTexture.Width * 0.5f, (float)drawTexture.Height * 0.5f), scale, SpriteEffects.None, 0f);
			spriteBatch.End();
			spriteBatch.Begin();
		}
		else if (drawTexture != null)
		{
			spriteBatch.Draw(drawTexture, drawPosition, null, Color.White * alpha, rotation, new Vector2((float)drawTexture.Width * 0.5f, (float)drawTexture.Height * 0.5f), scale, SpriteEffects.None, 0f);
		}
	}
	
	/// <summary>
	/// Returns 2r+1 horizontal offsets in texture coordinates; with r = 2 and a width of 100, they
	/// are -0.02, -0.01, 0, 0.01, 0.02.
	/// </summary>
	private Vector2[] ComputeSampleOffsets(int radius, float width, float height)
	{
		var offsets = new Vector2[radius * 2 + 1];
		var texelWidth = 1f / width;
		for (var i = -radius;i <= radius; i++)
		{
			offsets[i + radius] = new Vector2((float)i * texelWidth, 0f);
		}
		return offsets;
	}
	
	/// <summary>
	/// Builds 2r+1 Gaussian weights that sum to 1, so the normalization factor cancels out. With r
	/// = 2 and smoothRadius 2: sigma = 1, and the raw values 0.135, 0.607, 1, 0.607, 0.135 become
	/// 0.054, 0.244, 0.403, 0.244, 0.054. A radius of 0 gives sigma 0, and the single weight is NaN
	/// (0/0).
	/// </summary>
	private float[] ComputeGaussianWeights(int radius, float smoothRadius)
	{
		var weights = new float[radius * 2 + 1];
		var sigma = (float)radius / smoothRadius;
		var twoSigmaSquared = 2f * sigma * sigma;
		var normalization = (float)Math.Sqrt((double)twoSigmaSquared * Math.PI);
		var total = 0f;
		for (var i = -radius;i <= radius; i++)
		{
			var distance = (float)(i * i);
			var index = i + radius;
			weights[index] = (float)Math.Exp((double)(-distance / twoSigmaSquared)) / normalization;
			total += weights[index];
		}
		var n = 0;
		while (n < weights.Length)
		{
			weights[n] /= total;
			n++;
		}
		return weights;
	}
}
