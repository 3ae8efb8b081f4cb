// Stand-in for Unity's Camera (Unity 4 API): settings holder with real perspective/orthographic projection from its transform.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum CameraClearFlags
	{
		Skybox = 1,
		Depth = 3,
	}

	public class Camera : Behaviour
	{
		static readonly List<Camera> _all = new List<Camera>();

		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public bool orthographic;
		public float orthographicSize = 5f;
		public float depth;
		public int cullingMask = -1;
		public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0.02f);
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
		public Rect rect = new Rect(0f, 0f, 1f, 1f);
		float _aspect;
		bool _aspectSet;

		public Camera()
		{
			_all.Add(this);
		}

		// the first enabled camera on an active object tagged "MainCamera" (in creation order)
		public static Camera main
		{
			get
			{
				for (int i = 0; i < _all.Count; i++)
				{
					Camera c = _all[i];
					if (c == null)
					{
						_all.RemoveAt(i--);
						continue;
					}
					if (c.isActiveAndEnabled && c.CompareTag("MainCamera"))
					{
						return c;
					}
				}
				return null;
			}
		}

		Rect pixels
		{
			get { return new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height); }
		}

		// default: the ratio of the camera's pixel rect (Screen.width / Screen.height for the full-screen rect)
		public float aspect
		{
			get
			{
				if (_aspectSet)
				{
					return _aspect;
				}
				Rect p = pixels;
				return p.height > 0f ? p.width / p.height : 1f;
			}
			set { _aspect = value; _aspectSet = true; }
		}

		public void ResetAspect()
		{
			_aspectSet = false;
		}

		// x, y: 0..1 across the camera's rect (origin bottom-left); z: distance along the view direction (+z of the transform)
		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float halfH = orthographic ? orthographicSize : p.z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			float halfW = halfH * aspect;
			return new Vector3(0.5f + 0.5f * p.x / halfW, 0.5f + 0.5f * p.y / halfH, p.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 v = WorldToViewportPoint(position);
			Rect p = pixels;
			return new Vector3(p.x + v.x * p.width, p.y + v.y * p.height, v.z);
		}
	}
}
