// Stand-in for Unity's UI (UnityEngine.UI) and events (UnityEngine.Events): the members the game's code calls.
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	public abstract class UnityEventBase
	{
		internal abstract UnityEventBase Copy();
	}

	public class UnityEvent : UnityEventBase
	{
		List<UnityAction> calls = new List<UnityAction>();
		public void AddListener(UnityAction call) { calls.Add(call); }
		public void Invoke() { foreach (UnityAction call in calls.ToArray()) call(); }
		internal override UnityEventBase Copy()
		{
			UnityEvent copy = (UnityEvent)MemberwiseClone();
			copy.calls = new List<UnityAction>(calls);
			return copy;
		}
	}

	public class UnityEvent<T0> : UnityEventBase
	{
		List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
		public void AddListener(UnityAction<T0> call) { calls.Add(call); }
		public void Invoke(T0 arg0) { foreach (UnityAction<T0> call in calls.ToArray()) call(arg0); }
		internal override UnityEventBase Copy()
		{
			UnityEvent<T0> copy = (UnityEvent<T0>)MemberwiseClone();
			copy.calls = new List<UnityAction<T0>>(calls);
			return copy;
		}
	}
}

namespace UnityEngine.UI
{
	using UnityEngine.Events;

	public class Graphic : MonoBehaviour
	{
		public Color color = Color.white;
	}

	public class Text : Graphic
	{
		public string text = string.Empty;
		public int fontSize = 14;
		public Font font;
	}

	public class Image : Graphic
	{
		public Sprite sprite;
	}

	public class Selectable : MonoBehaviour
	{
		public bool interactable = true;
	}

	public class Button : Selectable
	{
		public class ButtonClickedEvent : UnityEvent { }
		public ButtonClickedEvent onClick = new ButtonClickedEvent();
	}

	public class Slider : Selectable
	{
		public class SliderEvent : UnityEvent<float> { }
		public SliderEvent onValueChanged = new SliderEvent();
		/// <summary>
		/// Unlike Unity's Slider, setting minValue or maxValue here does not re-clamp value or fire
		/// onValueChanged.
		/// </summary>
		public float minValue = 0f;
		public float maxValue = 1f;
		float current;

		/// <summary>Clamped to the range; a change calls onValueChanged.</summary>
		public float value
		{
			get { return current; }
			set
			{
				float v = System.Math.Clamp(value, minValue, maxValue);
				if (v == current) return;
				current = v;
				onValueChanged.Invoke(v);
			}
		}
	}
}
