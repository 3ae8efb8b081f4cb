using System.Collections.Generic;
using UnityEngine;

// Hands out texture packs by name; there is no art, so each is a blank texture of that name, made once.
public class ResourceManager
{
	private const int BLANK_TEXTURE_SIZE = 4;

	private Dictionary<string, TexturePack> _packs = new Dictionary<string, TexturePack>();

	public TexturePack GetTexturePack(string name)
	{
		TexturePack pack;

		if (!_packs.TryGetValue(name, out pack))
		{
			Texture2D texture = new Texture2D(BLANK_TEXTURE_SIZE, BLANK_TEXTURE_SIZE);
			texture.name = name;

			pack = new TexturePack(name, texture);
			_packs[name] = pack;

			Debug.Log("ResourceManager: made texture pack [" + name + "]");
		}

		return pack;
	}
}
