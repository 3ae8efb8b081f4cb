// Stand-in for Unity's Resources and TextAsset (Unity 4 API): text files from <program folder>/Resources, blank textures.
using System;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		byte[] _bytes;

		internal TextAsset(string name, byte[] bytes)
		{
			this.name = name;
			_bytes = bytes;
		}

		public string text
		{
			get
			{
				int bom = _bytes.Length >= 3 && _bytes[0] == 0xEF && _bytes[1] == 0xBB && _bytes[2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString(_bytes, bom, _bytes.Length - bom);
			}
		}
	}

	public static class Resources
	{
		static readonly string[] Extensions = { "", ".json", ".txt", ".bytes" };

		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

		// The first existing file of path, path.json, path.txt, path.bytes; a blank placeholder for textures; else null.
		public static Object Load(string path, Type systemTypeInstance)
		{
			if (typeof(Texture).IsAssignableFrom(systemTypeInstance))
				return new Texture2D(2, 2) { name = Path.GetFileName(path) };
			if (!systemTypeInstance.IsAssignableFrom(typeof(TextAsset))) return null;
			string root = Path.Combine(AppContext.BaseDirectory, "Resources");
			foreach (string extension in Extensions)
			{
				string file = Path.Combine(root, path + extension);
				if (File.Exists(file)) return new TextAsset(Path.GetFileNameWithoutExtension(file), File.ReadAllBytes(file));
			}
			return null;
		}
	}
}
