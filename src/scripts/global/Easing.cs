/*
 * Static easing curves map progress x from 0 to 1 onto an eased value, and each curve returns 0 at
 * x = 0 and 1 at x = 1.
 */
using Godot;

public static class Easing
{
	public static float EaseInOutSine(float x)
	{
		return -(Mathf.Cos(Mathf.Pi * x) - 1.0f) / 2.0f;
	}

	public static float EaseOutElastic(float x)
	{
		float c4 = (2.0f * Mathf.Pi) / 3.0f;

		// x = 1 is pinned because the formula alone gives about 1.0005 there.
		return x == 0
		  ? 0
		  : x == 1
		  ? 1
		  : Mathf.Pow(2.0f, -10.0f * x) * Mathf.Sin((x * 10.0f - 0.75f) * c4) + 1.0f;
	}

	public static float EaseOutBack(float x)
	{
		float c1 = 1.70158f;
		float c3 = c1 + 1f;

		return 1.0f + c3 * Mathf.Pow(x - 1.0f, 3.0f) + c1 *  Mathf.Pow(x - 1.0f, 2.0f);
	}

	public static float EaseInOutCubic(float x)
	{
		return x < 0.5 ? 4 * x * x * x : 1 - Mathf.Pow(-2 * x + 2, 3) / 2;
	}
}
