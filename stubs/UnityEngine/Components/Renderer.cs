// Stand-in for Unity 4's Renderer, MeshRenderer and SkinnedMeshRenderer: material slots (with Unity's instancing on .material) and bounds.
namespace UnityEngine
{
	public class Renderer : Component
	{
		public bool enabled = true;
		public bool castShadows = true;
		public bool receiveShadows = true;
		Material[] _materials = new Material[0]; // replaced, never written in place (Instantiate copies the reference)

		public Material sharedMaterial
		{
			get { return _materials.Length > 0 ? _materials[0] : null; }
			set
			{
				Material[] a = _materials.Length > 0 ? (Material[])_materials.Clone() : new Material[1];
				a[0] = value;
				_materials = a;
			}
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])_materials.Clone(); }
			set { _materials = value == null ? new Material[0] : (Material[])value.Clone(); }
		}

		// first access replaces the shared material by this renderer's own copy and keeps it
		public Material material
		{
			get
			{
				Material m = sharedMaterial;
				if (m != null && m.ownerId != GetInstanceID())
				{
					m = new Material(m);
					m.ownerId = GetInstanceID();
					sharedMaterial = m;
				}
				return m;
			}
			set { sharedMaterial = value; }
		}

		public Material[] materials
		{
			get
			{
				Material[] a = (Material[])_materials.Clone();
				for (int i = 0; i < a.Length; i++)
				{
					if (a[i] != null && a[i].ownerId != GetInstanceID())
					{
						a[i] = new Material(a[i]);
						a[i].ownerId = GetInstanceID();
					}
				}
				_materials = a;
				return (Material[])a.Clone();
			}
			set { sharedMaterials = value; }
		}

		protected virtual Mesh boundsMesh
		{
			get
			{
				MeshFilter f = GetComponent<MeshFilter>();
				return f != null ? f.sharedMesh : null;
			}
		}

		// world box of the mesh's bounds through the transform; no mesh: a zero-size box at the position
		public Bounds bounds
		{
			get
			{
				Mesh m = boundsMesh;
				return m != null ? Mesh.TransformBounds(m.bounds, transform.localToWorldMatrix) : new Bounds(transform.position, Vector3.zero);
			}
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh;

		protected override Mesh boundsMesh { get { return sharedMesh; } }
	}
}
