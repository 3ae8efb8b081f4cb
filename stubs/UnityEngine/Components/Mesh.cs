// Stand-in for Unity's Mesh, CombineInstance and MeshFilter: vertex data holders; CombineMeshes really concatenates.
using System.Collections.Generic;

namespace UnityEngine
{
	public struct CombineInstance
	{
		public Mesh mesh;
		public Matrix4x4 transform;
	}

	public class Mesh : Object
	{
		Vector3[] _vertices = new Vector3[0];
		int[] _triangles = new int[0];
		Vector2[] _uv = new Vector2[0];
		Vector2[] _uv2 = new Vector2[0];
		Color[] _colors = new Color[0];
		internal int ownerId; // instance id of the MeshFilter that made this copy through .mesh (0: a shared mesh)

		public Bounds bounds;

		public Mesh()
		{
		}

		internal Mesh(Mesh source)
		{
			name = source.name + " Instance";
			_vertices = source.vertices;
			_triangles = source.triangles;
			_uv = source.uv;
			_uv2 = source.uv2;
			_colors = source.colors;
			bounds = source.bounds;
		}

		// as Unity, getters and setters copy the arrays; setting vertices recalculates the bounds
		public Vector3[] vertices { get { return (Vector3[])_vertices.Clone(); } set { _vertices = Copy(value); RecalculateBounds(); } }
		public int[] triangles { get { return (int[])_triangles.Clone(); } set { _triangles = Copy(value); } }
		public Vector2[] uv { get { return (Vector2[])_uv.Clone(); } set { _uv = Copy(value); } }
		public Vector2[] uv2 { get { return (Vector2[])_uv2.Clone(); } set { _uv2 = Copy(value); } }
		public Color[] colors { get { return (Color[])_colors.Clone(); } set { _colors = Copy(value); } }

		static T[] Copy<T>(T[] a)
		{
			return a == null ? new T[0] : (T[])a.Clone();
		}

		public void Clear()
		{
			_vertices = new Vector3[0];
			_triangles = new int[0];
			_uv = new Vector2[0];
			_uv2 = new Vector2[0];
			_colors = new Color[0];
			bounds = new Bounds();
		}

		public void RecalculateBounds()
		{
			if (_vertices.Length == 0)
			{
				bounds = new Bounds();
				return;
			}
			Bounds b = new Bounds(_vertices[0], Vector3.zero);
			foreach (Vector3 v in _vertices)
			{
				b.Encapsulate(v);
			}
			bounds = b;
		}

		// Concatenates the meshes (null entries skipped), vertices moved by each instance's matrix; uv/uv2/colors are kept
		// when any source has them (missing ones filled with zero / white). Sub-meshes are not modelled.
		public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes = true, bool useMatrices = true)
		{
			List<Vector3> verts = new List<Vector3>();
			List<int> tris = new List<int>();
			List<Vector2> uvs = new List<Vector2>(), uvs2 = new List<Vector2>();
			List<Color> cols = new List<Color>();
			bool anyUv = false, anyUv2 = false, anyCol = false;
			foreach (CombineInstance ci in combine)
			{
				if (ci.mesh == null)
				{
					continue;
				}
				Mesh m = ci.mesh;
				int start = verts.Count;
				foreach (Vector3 v in m._vertices)
				{
					verts.Add(useMatrices ? ci.transform.MultiplyPoint3x4(v) : v);
				}
				foreach (int t in m._triangles)
				{
					tris.Add(start + t);
				}
				anyUv |= Append(uvs, m._uv, m._vertices.Length, Vector2.zero);
				anyUv2 |= Append(uvs2, m._uv2, m._vertices.Length, Vector2.zero);
				anyCol |= Append(cols, m._colors, m._vertices.Length, Color.white);
			}
			Clear();
			vertices = verts.ToArray();
			_triangles = tris.ToArray();
			_uv = anyUv ? uvs.ToArray() : new Vector2[0];
			_uv2 = anyUv2 ? uvs2.ToArray() : new Vector2[0];
			_colors = anyCol ? cols.ToArray() : new Color[0];
		}

		static bool Append<T>(List<T> to, T[] from, int count, T fill)
		{
			for (int i = 0; i < count; i++)
			{
				to.Add(i < from.Length ? from[i] : fill);
			}
			return from.Length > 0;
		}

		// the world-space box around a local box (its 8 corners through the matrix)
		internal static Bounds TransformBounds(Bounds local, Matrix4x4 m)
		{
			Vector3 c = local.center, e = local.extents;
			Bounds b = new Bounds(m.MultiplyPoint3x4(c), Vector3.zero);
			for (int i = 0; i < 8; i++)
			{
				b.Encapsulate(m.MultiplyPoint3x4(c + new Vector3((i & 1) != 0 ? e.x : -e.x, (i & 2) != 0 ? e.y : -e.y, (i & 4) != 0 ? e.z : -e.z)));
			}
			return b;
		}
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh;

		// first access makes (and keeps) this filter's own copy of the shared mesh, or a new mesh if there is none
		public Mesh mesh
		{
			get
			{
				int id = GetInstanceID();
				if (sharedMesh == null)
				{
					sharedMesh = new Mesh();
					sharedMesh.ownerId = id;
				}
				else if (sharedMesh.ownerId != id)
				{
					sharedMesh = new Mesh(sharedMesh);
					sharedMesh.ownerId = id;
				}
				return sharedMesh;
			}
			set { sharedMesh = value; }
		}
	}
}
