// Stand-in for TextMesh Pro (TMPro): text components, input field, font and sprite assets; nothing is drawn, the text shows on the host's screen listing.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_FontAsset : ScriptableObject
    {
        public List<TMP_FontAsset> fallbackFontAssetTable = new List<TMP_FontAsset>();
    }

    public class TMP_SpriteAsset : ScriptableObject { }

    public class TMP_Text : MaskableGraphic, IScreenText
    {
        static readonly Regex RichTextTag = new Regex("</?[A-Za-z][A-Za-z-]*(?:[= ][^<>]*)?>");

        [SerializeField] protected string m_text = "";
        [SerializeField] TMP_FontAsset m_fontAsset;
        [SerializeField] float m_fontSize = 36f;
        [SerializeField] float m_fontSizeMin = 18f;
        [SerializeField] float m_fontSizeMax = 72f;
        [SerializeField] bool m_enableAutoSizing;
        [SerializeField] bool m_isRightToLeft;

        public virtual string text { get => m_text; set => m_text = value ?? ""; }
        public TMP_FontAsset font { get => m_fontAsset; set => m_fontAsset = value; }
        public float fontSize { get => m_fontSize; set => m_fontSize = value; }
        public float fontSizeMin { get => m_fontSizeMin; set => m_fontSizeMin = value; }
        public float fontSizeMax { get => m_fontSizeMax; set => m_fontSizeMax = value; }
        public bool enableAutoSizing { get => m_enableAutoSizing; set => m_enableAutoSizing = value; }
        public bool isRightToLeftText { get => m_isRightToLeft; set => m_isRightToLeft = value; }

        /// <summary>The text as displayed: rich-text tags are not shown.</summary>
        string IScreenText.ScreenText => RichTextTag.Replace(m_text ?? "", "");
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Selectable, IPointerClickHandler, ISubmitHandler, IScreenText, ITextInput
    {
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SelectionEvent : UnityEvent<string> { }

        [SerializeField] string m_Text = "";
        [SerializeField] int m_CharacterLimit;
        // Not serialized here, so no blank child is made for them: the field shows its own text.
        TMP_Text m_TextComponent;
        Graphic m_Placeholder;
        [SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] SubmitEvent m_OnSubmit = new SubmitEvent();
        [SerializeField] SelectionEvent m_OnSelect = new SelectionEvent();
        [SerializeField] SelectionEvent m_OnDeselect = new SelectionEvent();
        [SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        bool m_Focused;

        public string text { get => m_Text; set => SetText(value, true); }
        public int characterLimit { get => m_CharacterLimit; set => m_CharacterLimit = value; }
        public TMP_Text textComponent { get => m_TextComponent; set => m_TextComponent = value; }
        public Graphic placeholder { get => m_Placeholder; set => m_Placeholder = value; }
        public SubmitEvent onEndEdit { get => m_OnEndEdit; set => m_OnEndEdit = value; }
        public SubmitEvent onSubmit { get => m_OnSubmit; set => m_OnSubmit = value; }
        public SelectionEvent onSelect { get => m_OnSelect; set => m_OnSelect = value; }
        public SelectionEvent onDeselect { get => m_OnDeselect; set => m_OnDeselect = value; }
        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public bool isFocused => m_Focused;
        string IScreenText.ScreenText => m_Text;

        void SetText(string value, bool send)
        {
            value ??= "";
            if (m_CharacterLimit > 0 && value.Length > m_CharacterLimit) value = value.Substring(0, m_CharacterLimit);
            if (m_Text == value) return;
            m_Text = value;
            if (m_TextComponent != null) m_TextComponent.text = value;
            if (m_Placeholder != null) m_Placeholder.enabled = value.Length == 0;
            if (send) m_OnValueChanged.Invoke(value);
        }

        public void ActivateInputField()
        {
            if (!IsActive() || !IsInteractable()) return;
            m_Focused = true;
            EngineHost.FocusedInput = this;
        }

        public void DeactivateInputField()
        {
            if (!m_Focused) return;
            m_Focused = false;
            if (EngineHost.FocusedInput == (ITextInput)this) EngineHost.FocusedInput = null;
            m_OnEndEdit.Invoke(m_Text);
        }

        /// <summary>Typed text from the host: printable characters are appended, backspace removes, return submits and ends the edit.</summary>
        void ITextInput.Type(string s)
        {
            foreach (char ch in s)
            {
                if (ch == '\b') { if (m_Text.Length > 0) SetText(m_Text.Substring(0, m_Text.Length - 1), true); }
                else if (ch == '\n' || ch == '\r')
                {
                    m_OnSubmit.Invoke(m_Text);
                    DeactivateInputField();
                    return;
                }
                else if (!char.IsControl(ch)) SetText(m_Text + ch, true);
            }
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            m_OnSelect.Invoke(m_Text);
            ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            m_OnDeselect.Invoke(m_Text);
            base.OnDeselect(eventData);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left) ActivateInputField();
        }

        public virtual void OnSubmit(BaseEventData eventData) => ActivateInputField();

        protected override void OnDisable()
        {
            DeactivateInputField();
            base.OnDisable();
        }
    }
}
