using UnityEngine;

// A GUI object whose content scrolls up and down by moving its transform, dragged through dragArea.
public class ScrollableGUIObject : MonoBehaviour
{
	public GUIEd_DragArea dragArea;

	private bool _scrolling = false;
	private Vector3 _dragStartPosition;
	private float _baseLocalY;

	public bool _pScrolling { get { return _scrolling; } }

	void Awake()
	{
		_baseLocalY = transform.localPosition.y;

		if (dragArea == null)
		{
			Debug.LogWarning("ScrollableGUIObject: [" + name + "] has no drag area");
			return;
		}

		dragArea.onStartMotion += OnStartMotion;
		dragArea.onUpdateMotion += OnUpdateMotion;
		dragArea.onEndMotion += OnEndMotion;
	}

	// up no further than the content reaches below the drag area, and down no further than where it started
	public void SetScroll(Vector3 position)
	{
		transform.position = position;

		if (dragArea != null)
		{
			float overflow = Mathf.Max(0.0f, GetComponent<GUIEd_Object>().pixelHeight - dragArea.GetComponent<GUIEd_Object>().pixelHeight);
			Vector3 local = transform.localPosition;
			local.y = Mathf.Clamp(local.y, _baseLocalY, _baseLocalY + overflow);
			transform.localPosition = local;
		}
	}

	// entirely above, below or beside the drag area
	public bool IsOutsideDragArea(GUIEd_Object guiObject)
	{
		if (dragArea == null || dragArea.gui == null)
		{
			return false;
		}

		Rect area = dragArea.gui.screenBounds;
		Rect r = guiObject.screenBounds;

		return r.yMax < area.yMin || r.yMin > area.yMax || r.xMax < area.xMin || r.xMin > area.xMax;
	}

	#region Drag

	private void OnStartMotion()
	{
		_scrolling = true;
		_dragStartPosition = transform.position;
	}

	// a mouse drag moves the content with the pointer
	private void OnUpdateMotion()
	{
		if (_scrolling && dragArea.isActive)
		{
			SetScroll(_dragStartPosition + new Vector3(0, dragArea.delta.y, 0));
		}
	}

	// a touch drag moves it by the last step of the touch
	private void OnEndMotion(Vector2 lastStep, Vector2 mouseDelta)
	{
		if (_scrolling && !dragArea.isActive)
		{
			SetScroll(transform.position + new Vector3(0, lastStep.y, 0));
		}

		_scrolling = false;
	}

	#endregion
}
