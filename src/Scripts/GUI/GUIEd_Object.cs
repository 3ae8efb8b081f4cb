using System;
using UnityEngine;

// Something with a rectangle on the screen: a GUIEd_Screen or a GUIEd_Object.
public interface IGUIObject
{
	Rect screenBounds { get; }
}

// How a normalised rectangle is measured.
public enum ScreenSpace
{
	TLOrigin,	// 0,0 at the top left, y down
}

public delegate void eventCallback(GUIEd_Object guiObject);

// A node of the GUI: a rectangle placed in fractions of its parent's rectangle, with an optional image,
// text (a localisation id or raw text, laid out by GUIObjectTextData) and input (GUIEd_Input).
// Screen bounds are in pixels with the origin at the top left; moving the transform (relative to its screen)
// moves the object, world units being pixels with y up.
public class GUIEd_Object : MonoBehaviour, IGUIObject
{
	public enum ChangeFlag
	{
		All,
		Position,
		TextScale,
		TextRotation,
		TextEdge,
		TextOutlines,
	}

	[Serializable]
	public class TextOutline
	{
		public float edge;
		public float blur;
		public Vector2 offset;
		public Color topLeft = Color.black;
		public Color topRight = Color.black;
		public Color bottomLeft = Color.black;
		public Color bottomRight = Color.black;
	}

	// Which edges of the parent the offsets are measured from.
	[Serializable]
	public class EdgeAnchor
	{
		public bool right;
		public bool bottom;
	}

	// Extra offset in pixels (what a drag moves).
	[Serializable]
	public class PixelBounds
	{
		public float xoffset;
		public float yoffset;
	}

	[Serializable]
	public class VertexColours
	{
		public Color topLeft = Color.white;
		public Color topRight = Color.white;
		public Color bottomLeft = Color.white;
		public Color bottomRight = Color.white;
	}

	#region Inspector

	// placement in fractions of the parent
	public float xoffset = 0.0f;
	[SerializeField] private float _yoffset = 0.0f;
	public float width = 1.0f;
	[SerializeField] private float _height = 1.0f;
	public EdgeAnchor anchor = new EdgeAnchor();
	public PixelBounds bounds = new PixelBounds();
	public float pixelOffsetX = 0.0f;
	public float pixelOffsetY = 0.0f;

	[SerializeField] private bool _visible = true;
	[SerializeField] private bool _markedActive = true;
	public bool isInteractive = true;

	// image
	public Texture2D image;
	[SerializeField] private Color _uniformColor = Color.white;
	public Color gizmoColor = Color.white;

	// text
	[SerializeField] private string _textid = "";
	[SerializeField] private bool _rawText = false;
	[SerializeField] private string _customLocalisationRoot = "";
	[SerializeField] private FontPack _fontPack;
	public float textscale = 0.8f;
	public bool textscaleAsPercentage = true;	// textscale is a fraction of the object's height
	public float lineheight = 1.0f;
	public bool wordwrap = true;
	public GUIObjectTextData.Alignment textalign = GUIObjectTextData.Alignment.CENTRE;
	public GUIObjectTextData.Anchor textanchor = GUIObjectTextData.Anchor.CENTRE;
	public GUIObjectTextData.Fitting textfitting = GUIObjectTextData.Fitting.KEEP;
	public float textrotation = 0.0f;
	[SerializeField] private int _textMaxChars = -1;	// characters shown (whitespace aside); -1: all
	public float gradientScale = 1.0f;
	public float edgeBias = 0.0f;
	public float edgeBlur = 0.0f;
	public VertexColours vertexColours = new VertexColours();

	#endregion

	private GUIObjectTextData _textData;
	private GUIObjectImageData _imageData;
	private GUIEd_Input _input;
	private GUIEd_Screen _screen;
	private string _path;

	#region Monobehaviour functions

	void Awake()
	{
		if (input != null)
		{
			input.Init();
			input.PostInit();
		}

		CheckForTextData(false);
	}

	void LateUpdate()
	{
		if (_textData != null)
		{
			_textData.Refresh();
		}
	}

	#endregion

	#region Hierarchy

	public GUIEd_Screen screen
	{
		get
		{
			if (_screen == null)
			{
				for (Transform t = transform; t != null; t = t.parent)
				{
					_screen = t.GetComponent<GUIEd_Screen>();

					if (_screen != null)
					{
						break;
					}
				}
			}

			return _screen;
		}
	}

	// the nearest GUIEd_Object above this one on its screen, or null
	public GUIEd_Object parentObject
	{
		get
		{
			for (Transform t = transform.parent; t != null; t = t.parent)
			{
				if (t.GetComponent<GUIEd_Screen>() != null)
				{
					return null;
				}

				GUIEd_Object found = t.GetComponent<GUIEd_Object>();

				if (found != null)
				{
					return found;
				}
			}

			return null;
		}
	}

	public IGUIObject parent
	{
		get
		{
			GUIEd_Object p = parentObject;
			return (p != null) ? (IGUIObject)p : screen;
		}
	}

	// "<screen>/<child>/.../<this>"
	public string path
	{
		get
		{
			if (_path == null)
			{
				string result = name;

				for (Transform t = transform.parent; t != null; t = t.parent)
				{
					result = t.name + "/" + result;

					if (t.GetComponent<GUIEd_Screen>() != null)
					{
						break;
					}
				}

				_path = result;
			}

			return _path;
		}
	}

	// path: child names under this object separated by "/"
	public GUIEd_Object GetGUIObject(string path)
	{
		GUIEd_Object found = FindGUIObject(transform, path);

		if (found == null)
		{
			Debug.LogWarning("GUIEd_Object: no GUI object [" + path + "] under [" + this.path + "]");
		}

		return found;
	}

	internal static GUIEd_Object FindGUIObject(Transform root, string path)
	{
		Transform t = root;

		foreach (string part in path.Split('/'))
		{
			Transform next = null;

			for (int i = 0; i < t.childCount; ++i)
			{
				if (t.GetChild(i).name == part)
				{
					next = t.GetChild(i);
					break;
				}
			}

			if (next == null)
			{
				return null;
			}

			t = next;
		}

		return t.GetComponent<GUIEd_Object>();
	}

	// A copy of prefab (an inactive template) under this object, named name and active.
	public GUIEd_Object AddChild(GUIEd_Object prefab, string name)
	{
		GameObject go = (GameObject)Instantiate(prefab.gameObject);
		go.name = name;
		go.transform.parent = transform;
		go.transform.localPosition = prefab.transform.localPosition;
		go.transform.localRotation = prefab.transform.localRotation;
		go.transform.localScale = prefab.transform.localScale;
		go.SetActive(true);

		GUIEd_Object child = go.GetComponent<GUIEd_Object>();
		child.CheckForTextData(false);
		return child;
	}

	public GUIEd_Input input
	{
		get
		{
			if (_input == null)
			{
				_input = GetComponent<GUIEd_Input>();
			}

			return _input;
		}
	}

	public GUIEd_Clip GetClipArea()
	{
		for (GUIEd_Object o = this; o != null; o = o.parentObject)
		{
			GUIEd_Clip clip = o.GetComponent<GUIEd_Clip>();

			if (clip != null)
			{
				return clip;
			}
		}

		return null;
	}

	#endregion

	#region Visibility and activation

	public bool visible
	{
		get { return _visible; }
		set
		{
			_visible = value;
			UpdateRenderers();
		}
	}

	// visible, and so is every GUI object above it
	public bool isVisible
	{
		get
		{
			GUIEd_Object p = parentObject;
			return _visible && (p == null || p.isVisible);
		}
		set { visible = value; }
	}

	public void SetVisible(bool value)
	{
		visible = value;
	}

	public bool isMarkedActive { get { return _markedActive; } }

	// marked active, on an active game object, under GUI objects that are all marked active
	public bool isActuallyActive
	{
		get
		{
			if (!_markedActive || !gameObject.activeInHierarchy)
			{
				return false;
			}

			GUIEd_Object p = parentObject;
			return p == null || p.isActuallyActive;
		}
	}

	public void Activate()
	{
		_markedActive = true;
		UpdateRenderers();
	}

	public void Deactivate()
	{
		_markedActive = false;
		UpdateRenderers();
	}

	private void UpdateRenderers()
	{
		if (_textData != null)
		{
			_textData.EnableRenderer(_visible && _markedActive);
		}
	}

	public void Refresh(bool force = false)
	{
		CheckForTextData(false);

		if (_textData != null)
		{
			_textData.Refresh(force);
		}

		UpdateRenderers();
	}

	#endregion

	#region Geometry

	public float yoffset
	{
		get { return _yoffset; }
		set
		{
			_yoffset = value;
			OnChange(ChangeFlag.Position);
		}
	}

	public float height
	{
		get { return _height; }
		set
		{
			_height = value;
			OnChange(ChangeFlag.Position);
		}
	}

	public float pixelWidth { get { return GetRawScreenBounds().width; } }

	public float pixelHeight { get { return GetRawScreenBounds().height; } }

	// the rectangle from the layout alone, without the transform's offset
	public Rect GetRawScreenBounds()
	{
		GUIEd_Object p = parentObject;
		Rect area = (p != null) ? p.GetRawScreenBounds() : new Rect(0, 0, ScreenWidth, ScreenHeight);

		float w = width * area.width;
		float h = _height * area.height;
		float x = xoffset * area.width + pixelOffsetX + bounds.xoffset;
		float y = _yoffset * area.height + pixelOffsetY + bounds.yoffset;

		x = anchor.right ? area.xMax - x - w : area.x + x;
		y = anchor.bottom ? area.yMax - y - h : area.y + y;

		return new Rect(x, y, w, h);
	}

	public Rect screenBounds { get { return ApplyTransformPosition(GetRawScreenBounds()); } }

	// moves r by the transform's offset from its screen (y up in world, down on screen)
	public Rect ApplyTransformPosition(Rect r)
	{
		Vector3 offset = transform.position;

		if (screen != null)
		{
			offset -= screen.transform.position;
		}

		r.x += offset.x;
		r.y -= offset.y;
		return r;
	}

	// screen bounds in GUI world space: origin at the screen centre, y up, (x, y) the top left corner
	public Rect GetWorldSpaceRect()
	{
		Rect r = screenBounds;
		return new Rect(r.x - ScreenWidth * 0.5f, ScreenHeight * 0.5f - r.y, r.width, r.height);
	}

	public void PollBounds()
	{
		OnChange(ChangeFlag.Position);
	}

	// text nearer the camera the deeper the object sits
	public float inverseDepth
	{
		get
		{
			int depth = 0;

			for (GUIEd_Object p = parentObject; p != null; p = p.parentObject)
			{
				++depth;
			}

			return 100.0f - depth;
		}
	}

	public Camera GuiCamera
	{
		get
		{
			GUIEd_Layout layout = GUIEd_Layout.Instance;
			return (layout != null && layout.guiCamera != null) ? layout.guiCamera.camera : null;
		}
	}

	public static void NormalizeRect(Rect source, ref Rect result, ScreenSpace space)
	{
		float w = ScreenWidth;
		float h = ScreenHeight;

		result = new Rect(source.x / w, source.y / h, source.width / w, source.height / h);
	}

	private static float ScreenWidth
	{
		get { return (Facades<GUILayoutFacade>.Instance != null) ? Facades<GUILayoutFacade>.Instance.ScreenWidth : Screen.width; }
	}

	private static float ScreenHeight
	{
		get { return (Facades<GUILayoutFacade>.Instance != null) ? Facades<GUILayoutFacade>.Instance.ScreenHeight : Screen.height; }
	}

	#endregion

	#region Image

	// null when the object shows no image
	public GUIObjectImageData imageData
	{
		get
		{
			if (_imageData == null && image != null)
			{
				_imageData = new GUIObjectImageData(image);
				_imageData.colorInShader = _uniformColor;
			}

			return _imageData;
		}
	}

	public Color uniformColor
	{
		get { return _uniformColor; }
		set
		{
			_uniformColor = value;
			vertexColours.topLeft = vertexColours.topRight = vertexColours.bottomLeft = vertexColours.bottomRight = value;

			if (imageData != null)
			{
				imageData.colorInShader = value;
			}

			OnChange(ChangeFlag.All);
		}
	}

	public bool HasVertexColours()
	{
		return vertexColours != null;
	}

	#endregion

	#region Text

	// a localisation id under the screen's (or customLocalisationRoot's) node; shown as it is when there is no such id
	public string textid
	{
		get { return _textid; }
		set { SetText(value, false); }
	}

	// raw text, shown as it is
	public string guiText
	{
		get { return _textid; }
		set { SetText(value, true); }
	}

	public string customLocalisationRoot
	{
		get { return _customLocalisationRoot; }
		set
		{
			_customLocalisationRoot = value;

			if (_textData != null)
			{
				_textData._locNode = null;
				_textData.OnChange(ChangeFlag.All);
			}
		}
	}

	public FontPack fontPack
	{
		get
		{
			if (_fontPack == null && GUIEd_Layout.Instance != null && GUIEd_Layout.Instance.fonts != null && GUIEd_Layout.Instance.fonts.Length > 0)
			{
				return GUIEd_Layout.Instance.fonts[0];
			}

			return _fontPack;
		}
	}

	public GUIObjectTextData textData { get { return _textData; } }

	public int textMaxChars
	{
		get { return _textMaxChars; }
		set
		{
			if (_textMaxChars != value)
			{
				_textMaxChars = value;
				OnChange(ChangeFlag.All);
			}
		}
	}

	private void SetText(string text, bool raw)
	{
		_textid = text ?? string.Empty;
		_rawText = raw;

		if (_textData == null)
		{
			CheckForTextData(false);
		}
		else
		{
			_textData.IgnoreLocalisation = raw;
			_textData.OnChange(ChangeFlag.All);
		}
	}

	// Makes the text data once the object has text and a screen and the GUI is up; force rebuilds it now.
	public void CheckForTextData(bool force)
	{
		if (_textData == null)
		{
			if (string.IsNullOrEmpty(_textid) || screen == null || Facades<GUILayoutFacade>.Instance == null)
			{
				return;
			}

			_textData = new GUIObjectTextData(this);
			_textData.IgnoreLocalisation = _rawText;

			_textData.Initialise();
			UpdateRenderers();
		}
		else if (force)
		{
			_textData.Refresh(true);
		}
	}

	public void PollTextProperties()
	{
		if (_textData == null)
		{
			CheckForTextData(false);
		}
		else
		{
			_textData.OnChange(ChangeFlag.All);
		}
	}

	public void OnChange(ChangeFlag changeFlag)
	{
		if (_textData != null)
		{
			_textData.OnChange(changeFlag);
		}
	}

	public GUIEd_Styles.IOutlineList GetOutlineList()
	{
		GUIEd_Layout layout = GUIEd_Layout.Instance;
		return (layout != null && layout.styles != null) ? layout.styles.outlines : null;
	}

	#endregion
}
