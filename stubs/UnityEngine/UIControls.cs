// Stand-in for Unity's UI controls (Selectable, Button, Slider, Scrollbar, ScrollRect, InputField):
// keep their values and fire their events as Unity does when a value changes; draw nothing.
using System.Text;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Selectable : UIBehaviour
	{
		public bool interactable { get; set; } = true;

		public virtual void Select()
		{
			if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject);
		}
	}

	public class Button : Selectable
	{
		public class ButtonClickedEvent : UnityEvent { }

		public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
	}

	public class Slider : Selectable
	{
		public class SliderEvent : UnityEvent<float> { }

		private float m_MinValue = 0f;
		private float m_MaxValue = 1f;
		private bool m_WholeNumbers;
		private float m_Value;

		public SliderEvent onValueChanged { get; set; } = new SliderEvent();
		public float minValue { get { return m_MinValue; } set { m_MinValue = value; Set(m_Value); } }
		public float maxValue { get { return m_MaxValue; } set { m_MaxValue = value; Set(m_Value); } }
		public bool wholeNumbers { get { return m_WholeNumbers; } set { m_WholeNumbers = value; Set(m_Value); } }
		public float value { get { return m_Value; } set { Set(value); } }

		// Clamped to min..max (rounded when whole numbers); onValueChanged fires only on a change.
		private void Set(float input)
		{
			float v = Mathf.Clamp(input, m_MinValue, m_MaxValue);
			if (m_WholeNumbers) v = Mathf.Round(v);
			if (m_Value == v) return;
			m_Value = v;
			onValueChanged.Invoke(v);
		}
	}

	public class Scrollbar : Selectable
	{
		public class ScrollEvent : UnityEvent<float> { }

		private float m_Value;

		public ScrollEvent onValueChanged { get; set; } = new ScrollEvent();

		public float value
		{
			get { return m_Value; }
			set
			{
				float v = Mathf.Clamp01(value);
				if (m_Value == v) return;
				m_Value = v;
				onValueChanged.Invoke(v);
			}
		}
	}

	public class ScrollRect : UIBehaviour
	{
		public class ScrollRectEvent : UnityEvent<Vector2> { }

		private Vector2 m_Position;
		private Scrollbar m_HorizontalScrollbar;
		private Scrollbar m_VerticalScrollbar;

		public RectTransform content { get; set; }
		public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();

		// A scrollbar set here (or present when enabled) moves the view when its value changes, and
		// follows the view.
		public Scrollbar horizontalScrollbar
		{
			get { return m_HorizontalScrollbar; }
			set { Listen(false); m_HorizontalScrollbar = value; Listen(true); }
		}

		public Scrollbar verticalScrollbar
		{
			get { return m_VerticalScrollbar; }
			set { Listen(false); m_VerticalScrollbar = value; Listen(true); }
		}

		public Vector2 normalizedPosition
		{
			get { return m_Position; }
			set
			{
				if (m_Position.x == value.x && m_Position.y == value.y) return;
				m_Position = value;
				if (m_HorizontalScrollbar != null) m_HorizontalScrollbar.value = value.x;
				if (m_VerticalScrollbar != null) m_VerticalScrollbar.value = value.y;
				onValueChanged.Invoke(m_Position);
			}
		}

		public float horizontalNormalizedPosition { get { return m_Position.x; } set { SetHorizontal(value); } }
		public float verticalNormalizedPosition { get { return m_Position.y; } set { SetVertical(value); } }

		private void SetHorizontal(float v) { normalizedPosition = new Vector2(v, m_Position.y); }
		private void SetVertical(float v) { normalizedPosition = new Vector2(m_Position.x, v); }

		protected virtual void OnEnable() { Listen(true); }
		protected virtual void OnDisable() { Listen(false); }

		private void Listen(bool on)
		{
			if (m_HorizontalScrollbar != null)
			{
				m_HorizontalScrollbar.onValueChanged.RemoveListener(SetHorizontal);
				if (on) m_HorizontalScrollbar.onValueChanged.AddListener(SetHorizontal);
			}
			if (m_VerticalScrollbar != null)
			{
				m_VerticalScrollbar.onValueChanged.RemoveListener(SetVertical);
				if (on) m_VerticalScrollbar.onValueChanged.AddListener(SetVertical);
			}
		}
	}

	public class InputField : Selectable
	{
		public delegate char OnValidateInput(string text, int charIndex, char addedChar);
		public class SubmitEvent : UnityEvent<string> { }
		public class OnChangeEvent : UnityEvent<string> { }

		private string m_Text = string.Empty;

		public int characterLimit { get; set; }
		public OnValidateInput onValidateInput { get; set; }
		public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
		public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();

		// As in Unity: each character passes the validator ('\0' drops it), the character limit
		// applies, and onValueChanged fires when the text changed.
		public string text
		{
			get { return m_Text; }
			set
			{
				string val = value ?? string.Empty;
				if (onValidateInput != null)
				{
					StringBuilder sb = new StringBuilder();
					foreach (char ch in val)
					{
						char c = onValidateInput(sb.ToString(), sb.Length, ch);
						if (c != '\0') sb.Append(c);
					}
					val = sb.ToString();
				}
				if (characterLimit > 0 && val.Length > characterLimit) val = val.Substring(0, characterLimit);
				if (m_Text == val) return;
				m_Text = val;
				onValueChanged.Invoke(m_Text);
			}
		}
	}
}
