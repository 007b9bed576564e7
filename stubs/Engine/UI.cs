// Stand-in for the game engine's UI (outside code): plain components holding what the game's
// scripts set and read; nothing is drawn.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
	public class Graphic : MonoBehaviour {
		public Color color = Color.white;

		public RectTransform rectTransform { get { return (RectTransform)transform; } }
	}

	public class Image : Graphic {
		public enum Type { Simple, Sliced, Tiled, Filled }

		public Sprite sprite;
		public bool preserveAspect;
		public Type type;
	}

	public class Text : Graphic {
		public string text = "";
	}

	public class Selectable : MonoBehaviour {
		public Image image { get { return GetComponent<Image>(); } }
	}

	public class Button : Selectable {
		public class ButtonClickedEvent : UnityEvent {
		}

		public ButtonClickedEvent onClick = new ButtonClickedEvent();
	}

	/// <summary>
	/// The value stays within minValue and maxValue. A drag, move or press only reaches the
	/// overriding class: the host sets the value itself before it calls them.
	/// </summary>
	public class Slider : Selectable {
		[SerializeField] float m_MinValue;
		[SerializeField] float m_MaxValue = 1;
		[SerializeField] float m_Value;

		public float minValue { get { return m_MinValue; } set { m_MinValue = value; this.value = m_Value; } }
		public float maxValue { get { return m_MaxValue; } set { m_MaxValue = value; this.value = m_Value; } }
		public float value { get { return m_Value; } set { m_Value = Mathf.Clamp(value, m_MinValue, m_MaxValue); } }

		public virtual void OnDrag(PointerEventData eventData) {
		}

		public virtual void OnMove(AxisEventData eventData) {
		}

		public virtual void OnPointerDown(PointerEventData eventData) {
		}
	}

	/// <summary>
	/// onValueChanged fires when normalizedPosition is set to a new value, and in LateUpdate when
	/// the content's size changed since the last frame.
	/// </summary>
	public class ScrollRect : MonoBehaviour {
		public class ScrollRectEvent : UnityEvent<Vector2> {
		}

		public RectTransform content;
		public Vector2 velocity;
		public ScrollRectEvent onValueChanged = new ScrollRectEvent();
		[SerializeField] Vector2 m_NormalizedPosition;
		Vector2 lastContentSize;

		public Vector2 normalizedPosition {
			get { return m_NormalizedPosition; }
			set {
				if (value != m_NormalizedPosition) {
					m_NormalizedPosition = value;
					onValueChanged.Invoke(value);
				}
			}
		}

		void LateUpdate() {
			if (content != null && content.sizeDelta != lastContentSize) {
				lastContentSize = content.sizeDelta;
				onValueChanged.Invoke(m_NormalizedPosition);
			}
		}
	}

	public class LayoutElement : MonoBehaviour {
		public float preferredWidth, preferredHeight;
	}

	public class RectOffset {
		public int left, right, top, bottom;
	}

	public class VerticalLayoutGroup : MonoBehaviour {
		public RectOffset padding = new RectOffset();
		public float spacing;
	}
}
