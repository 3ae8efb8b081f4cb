/*
 * Places an actor and eases only its z toward a target over two seconds with an ease-out curve.
 * SetPosition cancels any running transition, and the base actor update runs after the z step each
 * frame.
 */
using UnityEngine;

public class SmoothMover : Actor
{
	const	float		_transitionZduration = 2.0f;
	float				_startZ;
	float				_targetZ;

	bool				_transitionZ;
	float				_timer;

	public void SetPosition(Vector3 startPoint)
	{
		transform.position = startPoint;
		_targetZ = transform.position.z;
		_transitionZ = false;
	}

	public void SetZTarget(float z)
	{
		_startZ = transform.position.z;
		_targetZ = z;
		_transitionZ = true;
		_timer = 0.0f;
	}
	
	void UpdateTransitionZ()
	{
		Vector3 p = transform.position;
		_timer += Time.deltaTime;
		if(_timer >= _transitionZduration)
		{
			_transitionZ = false;
			p.z = _targetZ;
			transform.position = p;
			return;
		}
		p.z = Easing.Ease(Easing.EaseType.Out, _timer, _transitionZduration, _startZ, _targetZ);
		transform.position = p;
	}

	protected override void Update()
	{
		if(_transitionZ)
			UpdateTransitionZ();
		
		base.Update();
	}
}
