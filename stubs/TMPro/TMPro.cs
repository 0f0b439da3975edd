// Stand-in for TextMesh Pro (TMPro): text components, input field, font and sprite assets; nothing is drawn, the text shows on the host's screen listing.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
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
        [SerializeField] float m_fontSizeMin = 18f;
        [SerializeField] float m_fontSizeMax = 72f;
        [SerializeField] bool m_enableAutoSizing;
        [SerializeField] bool m_isRightToLeft;

        public virtual string text { get => m_text; set => m_text = value ?? ""; }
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
        [SerializeField] string m_Text = "";
        [SerializeField] int m_CharacterLimit;
        // Not serialized here, so no blank child is made for it: the field shows its own text.
        Graphic m_Placeholder;
        bool m_Focused;

        public string text { get => m_Text; set => SetText(value); }
        public int characterLimit { get => m_CharacterLimit; set => m_CharacterLimit = value; }
        public Graphic placeholder { get => m_Placeholder; set => m_Placeholder = value; }
        public bool isFocused => m_Focused;
        string IScreenText.ScreenText => m_Text;

        void SetText(string value)
        {
            value ??= "";
            if (m_CharacterLimit > 0 && value.Length > m_CharacterLimit) value = value.Substring(0, m_CharacterLimit);
            if (m_Text == value) return;
            m_Text = value;
            // Changing the text raises no value-changed event here, since this stub has no
            // onValueChanged.
            if (m_Placeholder != null) m_Placeholder.enabled = value.Length == 0;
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
        }

        /// <summary>Typed text from the host: printable characters are appended, backspace removes, return submits and ends the edit.</summary>
        void ITextInput.Type(string s)
        {
            foreach (char ch in s)
            {
                if (ch == '\b') { if (m_Text.Length > 0) SetText(m_Text.Substring(0, m_Text.Length - 1)); }
                else if (ch == '\n' || ch == '\r')
                {
                    // Ending the edit on return raises no event, whereas TMP_InputField fires
                    // onSubmit and onEndEdit.
                    DeactivateInputField();
                    return;
                }
                else if (!char.IsControl(ch)) SetText(m_Text + ch);
            }
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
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
