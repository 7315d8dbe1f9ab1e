// Stand-in for Unity's UI (UnityEngine.UI): graphics keep their state (nothing is drawn); Button,
// Toggle, ToggleGroup, Slider and ScrollRect do their logic and raise their events.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public abstract class Graphic : UIBehaviour
	{
		[SerializeField] protected Color m_Color = Color.white;
		[SerializeField] private bool m_RaycastTarget = true;

		public virtual Color color { get { return m_Color; } set { m_Color = value; } }
		public virtual bool raycastTarget { get { return m_RaycastTarget; } set { m_RaycastTarget = value; } }

		// A UI object always has a RectTransform; a plain Transform is turned into one.
		public RectTransform rectTransform
		{
			get { return transform as RectTransform ?? (RectTransform)gameObject.AddComponent(typeof(RectTransform)); }
		}
	}

	public abstract class MaskableGraphic : Graphic { }

	public class Image : MaskableGraphic
	{
		[SerializeField] private Sprite m_Sprite;
		[SerializeField] private float m_FillAmount = 1f;
		private Sprite m_OverrideSprite;

		public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
		public Sprite overrideSprite { get { return m_OverrideSprite ?? m_Sprite; } set { m_OverrideSprite = value; } }
		public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }

		// The size becomes the shown sprite's size in pixels.
		public void SetNativeSize()
		{
			Sprite shown = overrideSprite;
			if (shown == null) return;
			RectTransform rt = rectTransform;
			rt.anchorMax = rt.anchorMin;
			rt.sizeDelta = shown.rect.size;
		}
	}

	public class Text : MaskableGraphic
	{
		[SerializeField] private string m_Text = "";
		[SerializeField] private TextAnchor m_Alignment = TextAnchor.UpperLeft;

		public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }
		public TextAnchor alignment { get { return m_Alignment; } set { m_Alignment = value; } }
	}

	public class Selectable : UIBehaviour
	{
		[SerializeField] private bool m_Interactable = true;
		[SerializeField] private Graphic m_TargetGraphic;

		public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
		public Graphic targetGraphic { get { return m_TargetGraphic; } set { m_TargetGraphic = value; } }
	}

	public class Button : Selectable, IPointerClickHandler
	{
		public class ButtonClickedEvent : UnityEvent { }

		[SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

		public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (!interactable) return;
			m_OnClick.Invoke();
		}
	}

	// A click turns the toggle over; onValueChanged tells each change. In a group, a toggle turned
	// on turns the group's other active toggles off, and a click leaves the one that is on as it is.
	public class Toggle : Selectable, IPointerClickHandler
	{
		public class ToggleEvent : UnityEvent<bool> { }

		bool on;
		public ToggleEvent onValueChanged = new ToggleEvent();
		public ToggleGroup group { get; set; }

		public bool isOn
		{
			get { return on; }
			set
			{
				if (on == value) return;
				on = value;
				if (on && group != null)
					foreach (var other in FindObjectsOfType<Toggle>())
						if (other != this && other.group == group) other.isOn = false;
				onValueChanged.Invoke(on);
			}
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (interactable && !(on && group != null)) isOn = !on;
		}
	}

	// Only marks the toggles that belong together (Toggle.group).
	public class ToggleGroup : UIBehaviour { }

	// The value stays within the slider's default range, 0 to 1.
	public class Slider : Selectable
	{
		[SerializeField] private float m_Value;

		public float value { get { return m_Value; } set { m_Value = Mathf.Clamp01(value); } }
	}

	// Scroll position from the content's offset in the scroll rect (content anchored top left).
	public class ScrollRect : UIBehaviour
	{
		[SerializeField] private RectTransform m_Content;
		[SerializeField] private bool m_Horizontal = true;
		[SerializeField] private bool m_Vertical = true;

		public RectTransform content { get { return m_Content; } set { m_Content = value; } }
		public bool horizontal { get { return m_Horizontal; } set { m_Horizontal = value; } }
		public bool vertical { get { return m_Vertical; } set { m_Vertical = value; } }

		Rect ViewRect { get { return ((RectTransform)transform).rect; } }

		// 0 = left edge shown, 1 = right edge shown.
		public float horizontalNormalizedPosition
		{
			get
			{
				float hidden = m_Content.rect.width - ViewRect.width;
				return hidden <= 0f ? 0f : -m_Content.anchoredPosition.x / hidden;
			}
			set
			{
				float hidden = Mathf.Max(0f, m_Content.rect.width - ViewRect.width);
				m_Content.anchoredPosition = new Vector2(-value * hidden, m_Content.anchoredPosition.y);
			}
		}

		// 1 = top edge shown, 0 = bottom edge shown.
		public float verticalNormalizedPosition
		{
			get
			{
				float hidden = m_Content.rect.height - ViewRect.height;
				return hidden <= 0f ? 0f : 1f - m_Content.anchoredPosition.y / hidden;
			}
			set
			{
				float hidden = Mathf.Max(0f, m_Content.rect.height - ViewRect.height);
				m_Content.anchoredPosition = new Vector2(m_Content.anchoredPosition.x, (1f - value) * hidden);
			}
		}
	}
}
