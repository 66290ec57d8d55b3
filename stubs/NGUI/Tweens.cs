// Replacement for NGUI (Tasharen's UI library): UITweener, TweenAlpha and TweenPosition. A tween runs in Update from its
// start value to its target over its duration (in unscaled time when ignoreTimeScale), then disables itself and calls
// its finished callback. Begin reuses the object's tween of that type or adds one, and restarts it from the current value.
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
	public enum Method
	{
		Linear,
		EaseInOut
	}

	public Method method = Method.Linear;
	public bool ignoreTimeScale = true;
	public float duration = 1.0f;

	private float factor = 0.0f;
	private System.Action onFinished;

	public void SetOnFinished(System.Action del)
	{
		onFinished = del;
	}

	protected void Update()
	{
		float delta = ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
		factor = (duration > 0.0f) ? Mathf.Clamp01(factor + delta / duration) : 1.0f;

		float value = factor;
		if (method == Method.EaseInOut)
		{
			value = 0.5f - 0.5f * Mathf.Cos(factor * Mathf.PI);
		}
		OnUpdate(value);

		if (factor >= 1.0f)
		{
			//Disabled first, so the callback may start this tween again
			enabled = false;
			if (onFinished != null)
			{
				onFinished();
			}
		}
	}

	protected abstract void OnUpdate(float value);

	protected static T Begin<T>(GameObject go, float duration) where T : UITweener
	{
		T tween = go.GetComponent<T>();
		if (tween == null)
		{
			tween = go.AddComponent<T>();
		}
		tween.duration = duration;
		tween.factor = 0.0f;
		tween.enabled = true;
		return tween;
	}
}

public class TweenAlpha : UITweener
{
	private float from;
	private float to;

	protected override void OnUpdate(float value)
	{
		GetComponent<UIRect>().alpha = Mathf.Lerp(from, to, value);
	}

	public static TweenAlpha Begin(GameObject go, float duration, float alpha)
	{
		TweenAlpha tween = Begin<TweenAlpha>(go, duration);
		tween.from = go.GetComponent<UIRect>().alpha;
		tween.to = alpha;
		return tween;
	}
}

public class TweenPosition : UITweener
{
	private Vector3 from;
	private Vector3 to;
	private bool worldSpace;

	protected override void OnUpdate(float value)
	{
		Vector3 position = Vector3.Lerp(from, to, value);
		if (worldSpace)
		{
			transform.position = position;
		}
		else
		{
			transform.localPosition = position;
		}
	}

	public static TweenPosition Begin(GameObject go, float duration, Vector3 pos, bool worldSpace)
	{
		TweenPosition tween = Begin<TweenPosition>(go, duration);
		tween.worldSpace = worldSpace;
		tween.from = worldSpace ? go.transform.position : go.transform.localPosition;
		tween.to = pos;
		return tween;
	}
}
