// Stand-in for Unity's UI pieces (CanvasGroup, UI.Slider) and TextAsset: plain values, nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class CanvasGroup : Behaviour
	{
		public float alpha = 1f;
		public bool blocksRaycasts = true, interactable = true, ignoreParentGroups;
	}

	public class TextAsset : Object
	{
		public TextAsset(string text) { this.text = text; }
		public string text { get; }
	}
}

namespace UnityEngine.UI
{
	public class Slider : MonoBehaviour
	{
		public class SliderEvent
		{
			readonly List<Action<float>> listeners = new List<Action<float>>();
			public void AddListener(Action<float> call) => listeners.Add(call);
			public void RemoveAllListeners() => listeners.Clear();
			public void Invoke(float value) { foreach (var l in listeners.ToArray()) l(value); }
		}

		float _value;
		public float minValue = 0f, maxValue = 1f;
		public SliderEvent onValueChanged { get; set; } = new SliderEvent();

		// Clamped to [minValue, maxValue]; the listeners hear of a change only.
		public float value
		{
			get => _value;
			set
			{
				var v = Mathf.Clamp(value, minValue, maxValue);
				if (v == _value) return;
				_value = v;
				onValueChanged?.Invoke(v);
			}
		}
	}
}
