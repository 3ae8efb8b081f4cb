using UnityEngine;

// Tweening curves: Ease goes from 'from' to 'to' over 'duration'; Wave goes there and back 'cycles' times.
public static class Easing
{
	public enum EaseType
	{
		Linear,
		In,
		Out,
		Low,
		InQuad,
		OutQuad,
		InOutQuad,
		StrongEaseInOut,
		StrongEaseOut,
		InBack,
		BackEaseIn,
		BackEaseOut,
		easeOutSine,
	}

	public enum FadeType
	{
		None,	// up and back down in each cycle
		Flash,	// up only, snapping back at the end of each cycle
	}

	private const float BACK_OVERSHOOT = 1.70158f;

	#region Ease

	public static float Ease(EaseType type, float t, float duration, float from, float to)
	{
		return from + (to - from) * Curve(type, Progress(t, duration));
	}

	public static Vector2 Ease(EaseType type, float t, float duration, Vector2 from, Vector2 to)
	{
		return from + (to - from) * Curve(type, Progress(t, duration));
	}

	public static Vector3 Ease(EaseType type, float t, float duration, Vector3 from, Vector3 to)
	{
		return from + (to - from) * Curve(type, Progress(t, duration));
	}

	#endregion

	#region Wave

	public static float Wave(EaseType type, float t, float duration, float from, float to, int cycles, FadeType fade = FadeType.None)
	{
		float phase = Progress(t, duration) * Mathf.Max(1, cycles);
		float p = phase - (float)System.Math.Floor(phase);

		if (phase >= Mathf.Max(1, cycles))
		{
			p = (fade == FadeType.Flash) ? 1.0f : 0.0f;	// finished: a flash ends lit, a wave ends where it began
		}
		else if (fade == FadeType.None)
		{
			p = (p < 0.5f) ? p * 2.0f : (1.0f - p) * 2.0f;
		}

		return from + (to - from) * Curve(type, p);
	}

	#endregion

	#region Curves

	private static float Progress(float t, float duration)
	{
		if (duration <= 0.0f)
		{
			return 1.0f;
		}

		return Mathf.Clamp01(t / duration);
	}

	// p in [0,1] -> eased value, 0 at 0 and 1 at 1
	private static float Curve(EaseType type, float p)
	{
		switch (type)
		{
			case EaseType.In:
			case EaseType.InQuad:
				return p * p;

			case EaseType.Out:
			case EaseType.OutQuad:
				return p * (2.0f - p);

			case EaseType.Low:
			case EaseType.InOutQuad:
				return (p < 0.5f) ? 2.0f * p * p : 1.0f - 2.0f * (1.0f - p) * (1.0f - p);

			case EaseType.StrongEaseInOut:
				return (p < 0.5f) ? 16.0f * p * p * p * p * p : 1.0f - 16.0f * Mathf.Pow(1.0f - p, 5.0f);

			case EaseType.StrongEaseOut:
				return 1.0f - Mathf.Pow(1.0f - p, 5.0f);

			case EaseType.InBack:
			case EaseType.BackEaseIn:
				return p * p * ((BACK_OVERSHOOT + 1.0f) * p - BACK_OVERSHOOT);

			case EaseType.BackEaseOut:
			{
				float q = p - 1.0f;
				return q * q * ((BACK_OVERSHOOT + 1.0f) * q + BACK_OVERSHOOT) + 1.0f;
			}

			case EaseType.easeOutSine:
				return Mathf.Sin(p * Mathf.PI * 0.5f);

			case EaseType.Linear:
			default:
				return p;
		}
	}

	#endregion
}
