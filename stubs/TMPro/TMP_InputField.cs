// Stand-in for the TextMesh Pro package: TMP_InputField. Text typed by the host (`type PATH TEXT`, through
// UnityEngine.EventSystems.Keyboard) sets the text (onValueChanged), submits it (onSubmit, unless the field takes
// new lines) and ends the edit, as a person typing and pressing Enter would.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
	public class TMP_InputField : Selectable, ISelectHandler, IDeselectHandler
	{
		/// <summary>
		/// TextMesh Pro also has MultiLineSubmit (1), which this stub lacks.
		/// </summary>
		public enum LineType { SingleLine = 0, MultiLineNewline = 2 }
		[Serializable] public class SubmitEvent : UnityEvent<string> { }
		[Serializable] public class OnChangeEvent : UnityEvent<string> { }

		[SerializeField] TMP_Text m_TextComponent;
		[SerializeField] Graphic m_Placeholder;
		[SerializeField] string m_Text = "";
		[SerializeField] LineType m_LineType = LineType.SingleLine;
		[SerializeField] int m_CharacterLimit;
		[SerializeField] int m_LineLimit;
		[SerializeField] float m_GlobalPointSize = 14;
		[SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();
		[SerializeField] SubmitEvent m_OnSubmit = new SubmitEvent();
		bool _focused;

		static TMP_InputField()
		{
			var next = Keyboard.TypeInto;
			Keyboard.TypeInto = (go, typed) => {
				var field = go.GetComponent<TMP_InputField>();
				if (field == null || !field.IsActive() || !field.IsInteractable()) return next?.Invoke(go, typed) ?? false;
				field.type(typed);
				return true;
			};
		}

		public string text
		{
			get => m_Text;
			set {
				var v = value ?? "";
				if (m_CharacterLimit > 0 && v.Length > m_CharacterLimit) v = v.Substring(0, m_CharacterLimit);
				if (v == m_Text) return;
				m_Text = v;
				if (m_TextComponent != null) m_TextComponent.text = v;
				m_OnValueChanged.Invoke(v);
			}
		}
		public TMP_Text textComponent { get => m_TextComponent; }
		public Graphic placeholder { get => m_Placeholder; }
		public LineType lineType { get => m_LineType; set => m_LineType = value; }
		public int characterLimit { get => m_CharacterLimit; set { m_CharacterLimit = value; text = m_Text; } }
		/// <summary>
		/// The line limit is only stored; nothing here enforces it.
		/// </summary>
		public int lineLimit { get => m_LineLimit; set => m_LineLimit = value; }
		public float pointSize { get => m_GlobalPointSize; set { m_GlobalPointSize = value; if (m_TextComponent != null) m_TextComponent.fontSize = value; } }
		public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
		public SubmitEvent onSubmit { get => m_OnSubmit; }
		public bool isFocused => _focused;
		public float preferredHeight => m_TextComponent != null ? m_TextComponent.preferredHeight : TMP_Text.Measure(m_Text, m_GlobalPointSize, 0).y;

		public void ActivateInputField() { if (IsActive() && IsInteractable()) _focused = true; }
		/// <summary>
		/// Ending the edit only clears the focus flag; TextMesh Pro's field also raises onEndEdit,
		/// which this stub does not have.
		/// </summary>
		void deactivate()
		{
			if (!_focused) return;
			_focused = false;
		}
		public virtual void OnSelect(BaseEventData eventData) => ActivateInputField();
		public virtual void OnDeselect(BaseEventData eventData) => deactivate();
		protected override void OnDisable() { _focused = false; base.OnDisable(); }

		void type(string typed)
		{
			Select();
			ActivateInputField();
			text = typed;
			if (m_LineType != LineType.MultiLineNewline) m_OnSubmit.Invoke(m_Text);
			deactivate();
		}
	}
}
