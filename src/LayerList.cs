/*
 * Splits the text on '|' and builds one layer per part, in order. It records whether any part is
 * an avatar and grows the shared MaxSize to the largest image width and height.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

internal sealed class LayerList : List<AvatarLayer>
{
	public bool HasAvatar;
	public LayerList(string text, ContentManager contentManager)
	{
		HasAvatar = false;
		var parts = text.Split(new[]
		{
			'|'
		});
		// MaxSize is reset on each construction, so the most recently built list sets it for all
		// layers. Layers created in this loop see only the size reached so far.
		MaxSize = default(Point);
		foreach (var part in parts)
		{
			var layer = new AvatarLayer(part, contentManager);
			if (layer.Kind == LayerKind.Avatar)
			{
				HasAvatar = true;
			}
			else if (layer.Kind == LayerKind.Image)
			{
				if (MaxSize.X < layer.GetWidth())
				{
					MaxSize.X = layer.GetWidth();
				}
				if (MaxSize.Y < layer.GetHeight())
				{
					MaxSize.Y = layer.GetHeight();
				}
			}
			Add(layer);
		}
	}
	public static Point MaxSize = default(Point);
}
