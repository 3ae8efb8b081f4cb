using UnityEngine;

// A named texture (an atlas) that GUI objects show.
public class TexturePack : Object
{
	public Texture2D texture;

	public TexturePack(string name, Texture2D texture)
	{
		this.name = name;
		this.texture = texture;
	}
}
