// Stand-in for the LeanTween tweening library: the tweens the game starts, run by the engine's frame loop on a
// hidden object kept across scenes. Tweens whose target is destroyed are dropped.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The descriptor offers only delay, start and complete callbacks, ping-pong looping and three
/// eases (in-back, out-back, in-cubic). That is far fewer setters than LeanTween's LTDescr, which
/// also has, for example, setEase, setOnUpdate and setIgnoreTimeScale.
/// </summary>
public class LTDescr
{
	public int id { get; internal set; }
	internal UnityEngine.Object target;
	internal bool hasTarget, cancelled;
	internal float delay, time, passed;
	internal Func<Action<float>> begin;
	internal Func<float, float> ease = t => t;
	internal Action onComplete, onStart;
	internal int legs;
	Action<float> apply;
	bool started, backward;

	public LTDescr setOnComplete(Action onComplete) { this.onComplete = onComplete; return this; }
	public LTDescr setOnStart(Action onStart) { this.onStart = onStart; return this; }
	public LTDescr setDelay(float delay) { this.delay = delay; return this; }
	public LTDescr setEaseOutBack() { ease = t => 1f + 2.70158f * (t - 1f) * (t - 1f) * (t - 1f) + 1.70158f * (t - 1f) * (t - 1f); return this; }
	public LTDescr setEaseInBack() { ease = t => 2.70158f * t * t * t - 1.70158f * t * t; return this; }
	public LTDescr setEaseInCubic() { ease = t => t * t * t; return this; }
	/// <summary>Goes there and back; each way counts as one loop, and no count loops for ever.</summary>
	public LTDescr setLoopPingPong(int loops = -1) { legs = loops; return this; }

	/// <summary>Advances by dt; true when the tween is over.</summary>
	internal bool Update(float dt)
	{
		if (hasTarget && target == null) return true;
		if (0f < delay) { delay -= dt; return false; }
		if (!started)
		{
			started = true;
			apply = begin == null ? null : begin();
			if (onStart != null) onStart();
		}
		passed += dt;
		float ratio = time <= 0f ? 1f : Math.Min(passed / time, 1f);
		if (apply != null) apply(ease(backward ? 1f - ratio : ratio));
		if (ratio < 1f) return false;
		if (legs < 0 || 1 < legs--)
		{
			backward = !backward;
			passed = 0f;
			return false;
		}
		return true;
	}
}

public class LeanTween : MonoBehaviour
{
	static LeanTween driver;
	static readonly List<LTDescr> tweens = new List<LTDescr>();
	static int lastId;

	void Update()
	{
		foreach (LTDescr tween in tweens.ToArray())
		{
			if (tween.cancelled || !tween.Update(Time.deltaTime)) continue;
			tween.cancelled = true;
			tweens.Remove(tween);
			if (tween.onComplete != null && !(tween.hasTarget && tween.target == null)) tween.onComplete();
		}
	}

	static LTDescr Add(UnityEngine.Object target, float time, Func<Action<float>> begin)
	{
		if (driver == null)
		{
			tweens.Clear();
			GameObject go = new GameObject("~LeanTween");
			DontDestroyOnLoad(go);
			driver = go.AddComponent<LeanTween>();
		}
		LTDescr tween = new LTDescr { id = ++lastId, target = target, hasTarget = target is object, time = time, begin = begin };
		tweens.Add(tween);
		return tween;
	}

	static Func<Action<float>> Lerp(Func<float> from, float to, Action<float> set)
	{
		return () => { float start = from(); return r => set(start + (to - start) * r); };
	}

	static Func<Action<float>> Lerp(Func<Vector3> from, Vector3 to, Action<Vector3> set)
	{
		return () => { Vector3 start = from(); return r => set(Vector3.Lerp(start, to, r)); };
	}

	public static LTDescr alphaCanvas(CanvasGroup canvasGroup, float to, float time)
	{
		return Add(canvasGroup, time, Lerp(() => canvasGroup.alpha, to, a => canvasGroup.alpha = a));
	}

	public static LTDescr scale(GameObject gameObject, Vector3 to, float time) { return scale(gameObject.transform, to, time); }

	public static LTDescr scale(Transform transform, Vector3 to, float time)
	{
		return Add(transform, time, Lerp(() => transform.localScale, to, s => transform.localScale = s));
	}

	public static LTDescr move(GameObject gameObject, Vector3 to, float time)
	{
		Transform t = gameObject.transform;
		return Add(t, time, Lerp(() => t.position, to, p => t.position = p));
	}

	public static LTDescr moveX(RectTransform rect, float to, float time)
	{
		return Add(rect, time, Lerp(() => rect.anchoredPosition.x, to, x => rect.anchoredPosition = new Vector2(x, rect.anchoredPosition.y)));
	}

	public static LTDescr moveY(RectTransform rect, float to, float time)
	{
		return Add(rect, time, Lerp(() => rect.anchoredPosition.y, to, y => rect.anchoredPosition = new Vector2(rect.anchoredPosition.x, y)));
	}

	public static LTDescr delayedCall(float delayTime, Action callback)
	{
		return Add(null, delayTime, null).setOnComplete(callback);
	}

	public static void cancel(int uniqueId)
	{
		foreach (LTDescr tween in tweens) if (tween.id == uniqueId) tween.cancelled = true;
		tweens.RemoveAll(t => t.cancelled);
	}

	public static void cancelAll()
	{
		foreach (LTDescr tween in tweens) tween.cancelled = true;
		tweens.Clear();
	}
}
