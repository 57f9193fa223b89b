// Stand-in for Unity's UnityEngine.UI controls: Selectable, Button, Toggle, ToggleGroup, Slider, InputField (engine not available here).
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
	public class Selectable : UIBehaviour {
		public bool interactable = true;
	}

	public class Button : Selectable {
		[Serializable]
		public class ButtonClickedEvent : UnityEvent { }

		public ButtonClickedEvent onClick = new ButtonClickedEvent();
	}

	public class Toggle : Selectable {
		[Serializable]
		public class ToggleEvent : UnityEvent<bool> { }

		public ToggleGroup group;
		public ToggleEvent onValueChanged = new ToggleEvent();
		bool on;

		public bool isOn {
			get { return on; }
			set {
				if (on == value) return;
				on = value;
				// Unlike Unity, no group notification or onValueChanged call happens while
				// Engine.building is true.
				if (Engine.building) return;
				if (on && group != null) group.NotifyToggleOn(this);
				onValueChanged.Invoke(on);
			}
		}
	}

	public class ToggleGroup : UIBehaviour {
		public void NotifyToggleOn(Toggle toggle) {
			foreach (Toggle other in FindObjectsOfType<Toggle>())
				if (other != toggle && other.group == this) other.isOn = false;
		}
	}

	public class Slider : Selectable {
		[Serializable]
		public class SliderEvent : UnityEvent<float> { }

		public float minValue;
		public SliderEvent onValueChanged = new SliderEvent();
		float max = 1f;
		float current;

		public float maxValue {
			get { return max; }
			set { max = value; this.value = current; }
		}

		public float value {
			get { return current; }
			set {
				float clamped = Mathf.Clamp(value, minValue, max);
				if (clamped == current) return;
				current = clamped;
				// Unlike Unity, the clamped value is stored but not announced while
				// Engine.building is true.
				if (!Engine.building) onValueChanged.Invoke(current);
			}
		}
	}

	public class InputField : Selectable {
		[Serializable]
		public class SubmitEvent : UnityEvent<string> { }

		public string text = "";
		public SubmitEvent onEndEdit = new SubmitEvent();
	}
}
