using UnityEngine;

// An enemy's health bar (Enemy.lifeBar): the bar transform is scaled along x by the health fraction,
// and the renderers under this object are shown only while the bar is enabled.
public class Lifebar : MonoBehaviour
{
	public Transform bar;

	private bool _isEnabled = true;

	public bool _pIsEnabled { get { return _isEnabled; } }

	void Awake()
	{
		SetEnabled(false);
	}

	public void SetHealth(float fraction)
	{
		if (bar != null)
		{
			Vector3 scale = bar.localScale;
			scale.x = Mathf.Clamp01(fraction);
			bar.localScale = scale;
		}
	}

	public void SetEnabled(bool value)
	{
		_isEnabled = value;

		foreach (Renderer r in GetComponentsInChildren<Renderer>(true))
		{
			r.enabled = value;
		}
	}
}
