// Stand-in for Unity's Material, Shader, Texture and Texture2D: property holders; a shader is only its name.
using System.Collections.Generic;

namespace UnityEngine
{
	// HasProperty: true for "_Color", "_MainTex" and any property set on this material (there is no shader to ask).
	public class Material : Object
	{
		Dictionary<string, object> _props = new Dictionary<string, object>();
		internal int ownerId; // instance id of the Renderer that made this copy through .material (0: shared)

		// stand-in: a blank material for scene code (Unity needs a Shader)
		public Material()
		{
			_props["_Color"] = Color.white;
		}

		public Material(Shader shader) : this()
		{
			this.shader = shader;
		}

		public Material(Material source)
		{
			name = source.name + " (Instance)";
			shader = source.shader;
			_props = new Dictionary<string, object>(source._props);
		}

		public Shader shader { get; set; }

		T Get<T>(string key)
		{
			object v;
			return _props.TryGetValue(key, out v) && v is T ? (T)v : default(T);
		}

		public bool HasProperty(string propertyName)
		{
			return propertyName == "_Color" || propertyName == "_MainTex" || _props.ContainsKey(propertyName);
		}

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

		public Vector2 mainTextureOffset
		{
			get { return Get<Vector2>("_MainTex\u0001offset"); }
			set { SetTextureOffset("_MainTex", value); }
		}

		public void SetColor(string propertyName, Color value) { _props[propertyName] = value; }
		public Color GetColor(string propertyName) { return Get<Color>(propertyName); }
		public void SetFloat(string propertyName, float value) { _props[propertyName] = value; }
		public void SetVector(string propertyName, Vector4 value) { _props[propertyName] = value; }
		public Vector4 GetVector(string propertyName) { return Get<Vector4>(propertyName); }
		public void SetTexture(string propertyName, Texture value) { _props[propertyName] = value; }
		public Texture GetTexture(string propertyName) { return Get<Texture>(propertyName); }
		public void SetTextureOffset(string propertyName, Vector2 offset) { _props[propertyName + "\u0001offset"] = offset; }
	}

	public class Shader : Object
	{
		// any name is found: there are no shader files to look in
		public static Shader Find(string name)
		{
			// Each call makes a new Shader, so two finds of one name give different objects; Unity
			// gives one shader, and null for unknown names.
			Shader shader = new Shader();
			shader.name = name;
			return shader;
		}
	}

	public class Texture : Object
	{
		public int width;
		public int height;
	}

	// a blank placeholder of the given size
	public class Texture2D : Texture
	{
		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
		}
	}
}
