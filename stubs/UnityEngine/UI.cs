// Stand-in for Unity's UI (UnityEngine.UI): graphics keep their state (nothing is drawn); Button,
// Toggle, ToggleGroup, Slider and ScrollRect do their logic and raise their events.
using System.Collections.Generic;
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

	public class Toggle : Selectable, IPointerClickHandler
	{
		public class ToggleEvent : UnityEvent<bool> { }

		[SerializeField] private bool m_IsOn;
		[SerializeField] private ToggleGroup m_Group;
		public ToggleEvent onValueChanged = new ToggleEvent();

		public bool isOn { get { return m_IsOn; } set { Set(value); } }

		public ToggleGroup group
		{
			get { return m_Group; }
			set
			{
				if (m_Group != null) m_Group.UnregisterToggle(this);
				m_Group = value;
				if (value != null && isActiveAndEnabled)
				{
					value.RegisterToggle(this);
					if (m_IsOn) value.NotifyToggleOn(this);
				}
			}
		}

		void Set(bool value)
		{
			if (m_IsOn == value) return;
			m_IsOn = value;
			// In a group that needs one toggle on, the last one on cannot be switched off.
			if (m_Group != null && m_Group.isActiveAndEnabled && isActiveAndEnabled &&
				(m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff)))
			{
				m_IsOn = true;
				m_Group.NotifyToggleOn(this);
			}
			onValueChanged.Invoke(m_IsOn);
		}

		protected virtual void OnEnable() { if (m_Group != null) m_Group.RegisterToggle(this); }
		protected virtual void OnDisable() { if (m_Group != null) m_Group.UnregisterToggle(this); }

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (!interactable) return;
			isOn = !isOn;
		}
	}

	public class ToggleGroup : UIBehaviour
	{
		[SerializeField] private bool m_AllowSwitchOff;
		readonly List<Toggle> toggles = new List<Toggle>();

		public bool allowSwitchOff { get { return m_AllowSwitchOff; } set { m_AllowSwitchOff = value; } }

		public void RegisterToggle(Toggle toggle) { if (!toggles.Contains(toggle)) toggles.Add(toggle); }
		public void UnregisterToggle(Toggle toggle) { toggles.Remove(toggle); }
		public bool AnyTogglesOn() { return toggles.Exists(t => t.isOn); }

		// Switches every other toggle of the group off.
		public void NotifyToggleOn(Toggle toggle)
		{
			foreach (var t in toggles.ToArray())
				if (t != toggle) t.isOn = false;
		}

		// At start a group that needs one toggle on keeps exactly one on.
		protected virtual void Start()
		{
			Toggle first = toggles.Find(t => t.isOn);
			if (first != null) NotifyToggleOn(first);
			else if (!m_AllowSwitchOff && toggles.Count > 0) toggles[0].isOn = true;
		}
	}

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
