// Stand-in for the Unity engine: UnityEngine.UI Selectable, Button, Toggle, ToggleGroup and Slider. They answer
// pointer clicks from the EventSystem stand-in (PointerInput) as Unity's do, a slider a press or drag along its length;
// nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	/// <summary>
	/// No transitions: unlike Unity's, the target graphic's color or sprite does not change on
	/// highlight or press, and there is no navigation between selectables.
	/// </summary>
	public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler
	{
		[SerializeField] bool m_Interactable = true;
		[SerializeField] Graphic m_TargetGraphic;

		public bool interactable { get => m_Interactable; set => m_Interactable = value; }
		public Image image { get => m_TargetGraphic as Image; }
		public virtual bool IsInteractable() => m_Interactable && CanvasGroup.allowsInteraction(gameObject);
		public virtual void Select() => EventSystem.current?.SetSelectedGameObject(gameObject);
		public virtual void OnPointerDown(PointerEventData eventData) { if (IsInteractable()) Select(); }
		public virtual void OnPointerUp(PointerEventData eventData) { }
		protected override void Awake() { if (m_TargetGraphic == null) m_TargetGraphic = GetComponent<Graphic>(); }
	}

	public class Button : Selectable, IPointerClickHandler
	{
		[Serializable] public class ButtonClickedEvent : UnityEvent { }

		[SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
		public ButtonClickedEvent onClick { get => m_OnClick; }

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable()) m_OnClick.Invoke();
		}
	}

	public class Toggle : Selectable, IPointerClickHandler
	{
		[Serializable] public class ToggleEvent : UnityEvent<bool> { }

		[SerializeField] bool m_IsOn;
		[SerializeField] ToggleGroup m_Group;
		public ToggleEvent onValueChanged = new ToggleEvent();

		public bool isOn { get => m_IsOn; set => set(value, true); }
		public void SetIsOnWithoutNotify(bool value) => set(value, false);

		void set(bool value, bool notify)
		{
			if (m_IsOn == value) return;
			if (m_Group != null && IsActive() && m_Group.isActiveAndEnabled) {
				if (!value && !m_Group.m_AllowSwitchOff && !m_Group.anyOtherOn(this)) return;
				m_IsOn = value;
				if (value) m_Group.NotifyToggleOn(this, notify);
			} else m_IsOn = value;
			if (notify) onValueChanged.Invoke(m_IsOn);
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			if (m_Group != null) m_Group.RegisterToggle(this);
		}
		protected override void OnDisable()
		{
			m_Group?.UnregisterToggle(this);
			base.OnDisable();
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable()) isOn = !isOn;
		}
	}

	public class ToggleGroup : UIBehaviour
	{
		[SerializeField] internal bool m_AllowSwitchOff;
		readonly List<Toggle> _toggles = new List<Toggle>();

		internal void RegisterToggle(Toggle toggle) { if (!_toggles.Contains(toggle)) _toggles.Add(toggle); }
		internal void UnregisterToggle(Toggle toggle) => _toggles.Remove(toggle);
		internal bool anyOtherOn(Toggle toggle) => _toggles.Exists(t => t != toggle && t.isOn);

		/// <summary>Turns the group's other toggles off.</summary>
		internal void NotifyToggleOn(Toggle toggle, bool sendCallback)
		{
			foreach (var t in _toggles.ToArray()) {
				if (t == toggle) continue;
				if (sendCallback) t.isOn = false; else t.SetIsOnWithoutNotify(false);
			}
		}
	}

	public class Slider : Selectable, IDragHandler
	{
		[Serializable] public class SliderEvent : UnityEvent<float> { }

		[SerializeField] float m_MinValue;
		[SerializeField] float m_MaxValue = 1f;
		[SerializeField] bool m_WholeNumbers;
		[SerializeField] float m_Value;
		public SliderEvent onValueChanged = new SliderEvent();

		public float value { get => m_Value; set => set(value, true); }
		public void SetValueWithoutNotify(float input) => set(input, false);

		void set(float input, bool notify)
		{
			float v = Mathf.Clamp(input, m_MinValue, m_MaxValue);
			if (m_WholeNumbers) v = Mathf.Round(v);
			if (m_Value == v) return;
			m_Value = v;
			if (notify) onValueChanged.Invoke(v);
		}

		/// <summary>
		/// Any mouse button moves the value here; Unity's Slider reacts only to the left button.
		/// </summary>
		public override void OnPointerDown(PointerEventData eventData)
		{
			base.OnPointerDown(eventData);
			if (IsInteractable()) setFromPointer(eventData);
		}
		public void OnDrag(PointerEventData eventData) { if (IsInteractable()) setFromPointer(eventData); }

		// the value at the pointer's place along the slider's length (its longer side), rising to the right or upwards
		void setFromPointer(PointerEventData eventData)
		{
			var rt = (RectTransform)transform;
			if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(rt, eventData.position, eventData.pressEventCamera, out var local)) return;
			Rect r = rt.rect;
			// Unity's Slider maps the pointer through its direction setting and handle area, not
			// the longer side, so reversed sliders differ.
			float t = r.width >= r.height ? (local.x - r.xMin) / r.width : (local.y - r.yMin) / r.height;
			value = Mathf.Lerp(m_MinValue, m_MaxValue, Mathf.Clamp01(t));
		}
	}
}
