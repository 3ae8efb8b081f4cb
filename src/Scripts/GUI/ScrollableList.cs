using UnityEngine;

// A list of rows of itemHeight pixels in a drag area's scrollParent: dragging scrolls the rows,
// letting go snaps to a row, and index is the row at the top (0 to maxIndex).
public class ScrollableList
{
	private GUIEd_DragArea _dragArea;
	private float _itemHeight;
	private int _maxIndex;

	private Vector3 _basePosition;
	private float _scroll;
	private float _dragStartScroll;

	public ScrollableList(GUIEd_DragArea dragArea, float itemHeight, int maxIndex)
	{
		_dragArea = dragArea;
		_itemHeight = Mathf.Max(1.0f, itemHeight);
		_maxIndex = Mathf.Max(0, maxIndex);
		_basePosition = dragArea.scrollParent.transform.localPosition;

		dragArea.onStartMotion += OnStartMotion;
		dragArea.onUpdateMotion += OnUpdateMotion;
		dragArea.onEndMotion += OnEndMotion;
	}

	public int index
	{
		get { return Mathf.Clamp((int)System.Math.Round(_scroll / _itemHeight), 0, _maxIndex); }
	}

	private void OnStartMotion()
	{
		_dragStartScroll = _scroll;
	}

	private void OnUpdateMotion()
	{
		if (_dragArea.isActive)
		{
			SetScroll(_dragStartScroll + _dragArea.delta.y);
		}
	}

	private void OnEndMotion(Vector2 lastStep, Vector2 mouseDelta)
	{
		if (!_dragArea.isActive)
		{
			SetScroll(_scroll + lastStep.y);	// a touch: the last step of it
		}

		SetScroll(index * _itemHeight);
		Debug.Log("ScrollableList: [" + _dragArea.name + "] at row " + index);
	}

	// rows move up (world y up) as the scroll grows
	private void SetScroll(float scroll)
	{
		_scroll = Mathf.Clamp(scroll, 0, _maxIndex * _itemHeight);
		_dragArea.scrollParent.transform.localPosition = _basePosition + new Vector3(0, _scroll, 0);
	}
}
