// Stand-in for Unity's Collider, BoxCollider, Physics (layer collision matrix only) and LayerMask.
namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled = true;
		public bool isTrigger;

		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;

		public override Bounds bounds { get { return Mesh.TransformBounds(new Bounds(center, size), transform.localToWorldMatrix); } }
	}

	public static class Physics
	{
		static readonly uint[] _ignored = new uint[32]; // bit b of row a: layers a and b do not collide

		public static bool GetIgnoreLayerCollision(int layer1, int layer2)
		{
			return (_ignored[layer1] & (1u << layer2)) != 0;
		}

		public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
		{
			if (ignore)
			{
				_ignored[layer1] |= 1u << layer2;
				_ignored[layer2] |= 1u << layer1;
			}
			else
			{
				_ignored[layer1] &= ~(1u << layer2);
				_ignored[layer2] &= ~(1u << layer1);
			}
		}
	}

	public struct LayerMask
	{
		// Unity's built-in layers, plus user layer 8 "GUI" from this game's project settings (GUI objects and GUI cameras)
		static readonly string[] _names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null, "GUI" };

		int _mask;

		public int value { get { return _mask; } set { _mask = value; } }

		public static implicit operator int(LayerMask mask) { return mask._mask; }
		public static implicit operator LayerMask(int mask) { return new LayerMask { _mask = mask }; }

		public static int NameToLayer(string layerName)
		{
			return layerName == null ? -1 : System.Array.IndexOf(_names, layerName);
		}

		public static string LayerToName(int layer)
		{
			return layer >= 0 && layer < _names.Length ? _names[layer] ?? "" : "";
		}
	}
}
