// Stand-in for Unity's UnityEngine.UI selectables: Selectable, Navigation, ColorBlock, SpriteState, Button, Toggle, Slider, Scrollbar, InputField (the real engine is not available here).
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [Serializable]
    public struct Navigation
    {
        /// <summary>
        /// Horizontal and Vertical modes are missing; Unity's enum has them as 1 and 2, between
        /// None and Automatic.
        /// </summary>
        [Flags] public enum Mode { None = 0, Automatic = 3, Explicit = 4 }
        public Mode mode { get; set; }
        public Selectable selectOnUp { get; set; }
        public Selectable selectOnDown { get; set; }
        public Selectable selectOnLeft { get; set; }
        public Selectable selectOnRight { get; set; }
    }

    [Serializable]
    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }
        public Color pressedColor { get; set; }
        public Color selectedColor { get; set; }
        public Color disabledColor { get; set; }
        public float colorMultiplier { get; set; }
        public float fadeDuration { get; set; }
        public static ColorBlock defaultColorBlock => new ColorBlock
        {
            normalColor = Color.white, highlightedColor = new Color(0.96f, 0.96f, 0.96f, 1f), pressedColor = new Color(0.78f, 0.78f, 0.78f, 1f),
            selectedColor = new Color(0.96f, 0.96f, 0.96f, 1f), disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f), colorMultiplier = 1f, fadeDuration = 0.1f
        };
    }

    [Serializable]
    public struct SpriteState
    {
        public Sprite highlightedSprite { get; set; }
        public Sprite pressedSprite { get; set; }
        public Sprite selectedSprite { get; set; }
        public Sprite disabledSprite { get; set; }
    }

    /// <summary>
    /// Unlike Unity's Selectable, move events are not handled, so the navigation targets are stored
    /// but never followed.
    /// </summary>
    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        /// <summary>
        /// Unity's Animation transition is missing, so only colour tint and sprite swap can be
        /// chosen.
        /// </summary>
        public enum Transition { None = 0, ColorTint = 1, SpriteSwap = 2 }
        protected enum SelectionState { Normal = 0, Highlighted = 1, Pressed = 2, Selected = 3, Disabled = 4 }

        [SerializeField] Navigation m_Navigation = new Navigation { mode = Navigation.Mode.Automatic };
        [SerializeField] Transition m_Transition = Transition.ColorTint;
        [SerializeField] ColorBlock m_Colors = ColorBlock.defaultColorBlock;
        [SerializeField] SpriteState m_SpriteState;
        [SerializeField] bool m_Interactable = true;
        [SerializeField] Graphic m_TargetGraphic;
        bool isPointerInside, isPointerDown, hasSelection;

        public Navigation navigation { get => m_Navigation; set => m_Navigation = value; }
        public Transition transition { get => m_Transition; set => m_Transition = value; }
        public ColorBlock colors { get => m_Colors; set => m_Colors = value; }
        public Image image { get => m_TargetGraphic as Image; set => m_TargetGraphic = value; }
        public bool interactable
        {
            get => m_Interactable;
            set
            {
                if (m_Interactable == value) return;
                m_Interactable = value;
                if (!value && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject) EventSystem.current.SetSelectedGameObject(null);
                DoStateTransition(currentSelectionState, true);
            }
        }

        protected SelectionState currentSelectionState =>
            !IsInteractable() ? SelectionState.Disabled : isPointerDown ? SelectionState.Pressed : hasSelection ? SelectionState.Selected : isPointerInside ? SelectionState.Highlighted : SelectionState.Normal;

        // Interactable unless switched off here or by an enclosing CanvasGroup.
        public virtual bool IsInteractable()
        {
            if (!m_Interactable) return false;
            for (var t = transform; t != null; t = t.parent)
            {
                foreach (var g in t.GetComponents<CanvasGroup>())
                {
                    if (!g.enabled) continue;
                    if (!g.interactable) return false;
                    if (g.ignoreParentGroups) return true;
                }
            }
            return true;
        }

        protected override void Awake() { if (m_TargetGraphic == null) m_TargetGraphic = GetComponent<Graphic>(); }
        protected override void OnEnable()
        {
            if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject) hasSelection = true;
            isPointerDown = false;
            DoStateTransition(currentSelectionState, true);
        }
        protected override void OnDisable()
        {
            isPointerInside = isPointerDown = hasSelection = false;
            DoStateTransition(currentSelectionState, true);
        }

        protected virtual void DoStateTransition(SelectionState state, bool instant)
        {
            if (!gameObject.activeInHierarchy) return;
            switch (m_Transition)
            {
                case Transition.ColorTint:
                    var c = state switch
                    {
                        SelectionState.Highlighted => m_Colors.highlightedColor, SelectionState.Pressed => m_Colors.pressedColor,
                        SelectionState.Selected => m_Colors.selectedColor, SelectionState.Disabled => m_Colors.disabledColor, _ => m_Colors.normalColor
                    };
                    if (m_TargetGraphic != null) m_TargetGraphic.CrossFadeColor(c * m_Colors.colorMultiplier, instant ? 0f : m_Colors.fadeDuration, true, true);
                    break;
                case Transition.SpriteSwap:
                    if (image != null) image.overrideSprite = state switch
                    {
                        SelectionState.Highlighted => m_SpriteState.highlightedSprite, SelectionState.Pressed => m_SpriteState.pressedSprite,
                        SelectionState.Selected => m_SpriteState.selectedSprite, SelectionState.Disabled => m_SpriteState.disabledSprite, _ => null
                    };
                    break;
            }
        }

        void Evaluate() { if (IsActive() && IsInteractable()) DoStateTransition(currentSelectionState, false); }

        public virtual void Select()
        {
            if (EventSystem.current == null || EventSystem.current.alreadySelecting) return;
            EventSystem.current.SetSelectedGameObject(gameObject);
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            if (IsInteractable() && navigation.mode != Navigation.Mode.None && EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject, eventData);
            isPointerDown = true;
            Evaluate();
        }
        public virtual void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            isPointerDown = false;
            Evaluate();
        }
        public virtual void OnPointerEnter(PointerEventData eventData) { isPointerInside = true; Evaluate(); }
        public virtual void OnPointerExit(PointerEventData eventData) { isPointerInside = false; Evaluate(); }
        public virtual void OnSelect(BaseEventData eventData) { hasSelection = true; Evaluate(); }
        public virtual void OnDeselect(BaseEventData eventData) { hasSelection = false; Evaluate(); }
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }

        void Press()
        {
            if (!IsActive() || !IsInteractable()) return;
            m_OnClick.Invoke();
        }
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            Press();
        }
        /// <summary>
        /// Only fires onClick; Unity also shows the pressed state for the fade duration before
        /// returning to the current state.
        /// </summary>
        public virtual void OnSubmit(BaseEventData eventData) => Press();
    }

    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        [SerializeField] bool m_IsOn;
        public ToggleEvent onValueChanged = new ToggleEvent();

        /// <summary>
        /// No toggle group or checkmark graphic exists here, so setting isOn only stores the value
        /// and raises onValueChanged; Unity also shows or hides the checkmark and notifies its
        /// group.
        /// </summary>
        public bool isOn
        {
            get => m_IsOn;
            set
            {
                if (m_IsOn == value) return;
                m_IsOn = value;
                onValueChanged.Invoke(m_IsOn);
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            if (IsActive() && IsInteractable()) isOn = !isOn;
        }
        public virtual void OnSubmit(BaseEventData eventData) { if (IsActive() && IsInteractable()) isOn = !isOn; }
    }

    public class Slider : Selectable, IMoveHandler
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        [SerializeField] float m_MinValue;
        [SerializeField] float m_MaxValue = 1f;
        [SerializeField] bool m_WholeNumbers;
        [SerializeField] float m_Value;
        [SerializeField] SliderEvent m_OnValueChanged = new SliderEvent();

        public float minValue { get => m_MinValue; set { m_MinValue = value; Set(m_Value, true); } }
        public float maxValue { get => m_MaxValue; set { m_MaxValue = value; Set(m_Value, true); } }
        public bool wholeNumbers { get => m_WholeNumbers; set { m_WholeNumbers = value; Set(m_Value, true); } }
        public virtual float value { get => m_WholeNumbers ? Mathf.Round(m_Value) : m_Value; set => Set(value, true); }
        public SliderEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public virtual void SetValueWithoutNotify(float input) => Set(input, false);

        // Left and right step a horizontal slider by one whole number, or a tenth of its range.
        public virtual void OnMove(AxisEventData eventData)
        {
            if (!IsActive() || !IsInteractable()) return;
            float step = m_WholeNumbers ? 1f : (m_MaxValue - m_MinValue) * 0.1f;
            // Up and down do nothing and left always lowers the value; Unity steps vertical
            // sliders with up and down and reverses the step for reversed directions.
            if (eventData.moveDir == MoveDirection.Left) Set(value - step, true);
            else if (eventData.moveDir == MoveDirection.Right) Set(value + step, true);
        }

        protected virtual void Set(float input, bool sendCallback)
        {
            float v = Mathf.Clamp(input, Mathf.Min(m_MinValue, m_MaxValue), Mathf.Max(m_MinValue, m_MaxValue));
            if (m_WholeNumbers) v = Mathf.Round(v);
            if (m_Value == v) return;
            m_Value = v;
            if (sendCallback) m_OnValueChanged.Invoke(v);
        }
    }

    /// <summary>
    /// Only the clamped value is stored: there is no value property, size or onValueChanged as in
    /// Unity, so the bar can't be dragged or read.
    /// </summary>
    public class Scrollbar : Selectable
    {
        [SerializeField] float m_Value;

        public virtual void SetValueWithoutNotify(float input) => m_Value = Mathf.Clamp01(input);
    }

    public class InputField : Selectable, IPointerClickHandler, ISubmitHandler, IScreenText, ITextInput
    {
        [SerializeField] string m_Text = "";
        [SerializeField] int m_CharacterLimit;
        [SerializeField] Text m_TextComponent;
        [SerializeField] Graphic m_Placeholder;
        bool m_Focused;

        public string text { get => m_Text; set => SetText(value); }
        public bool isFocused => m_Focused;
        string IScreenText.ScreenText => m_Text;

        /// <summary>
        /// No change event is raised; Unity's InputField raises onValueChanged whenever the text
        /// changes.
        /// </summary>
        void SetText(string value)
        {
            value ??= "";
            if (m_CharacterLimit > 0 && value.Length > m_CharacterLimit) value = value.Substring(0, m_CharacterLimit);
            if (m_Text == value) return;
            m_Text = value;
            if (m_TextComponent != null) m_TextComponent.text = value;
            if (m_Placeholder != null) m_Placeholder.enabled = value.Length == 0;
        }

        public void ActivateInputField() { if (IsActive() && IsInteractable()) { m_Focused = true; EngineHost.FocusedInput = this; } }
        public void DeactivateInputField()
        {
            if (!m_Focused) return;
            m_Focused = false;
            if (EngineHost.FocusedInput == (ITextInput)this) EngineHost.FocusedInput = null;
        }

        // Typed text from the host: printable characters are appended, backspace removes, return ends the edit.
        void ITextInput.Type(string s)
        {
            foreach (char ch in s)
            {
                if (ch == '\b') { if (m_Text.Length > 0) SetText(m_Text.Substring(0, m_Text.Length - 1)); }
                else if (ch == '\n' || ch == '\r') { DeactivateInputField(); return; }
                else if (!char.IsControl(ch)) SetText(m_Text + ch);
            }
        }

        public override void OnSelect(BaseEventData eventData) { base.OnSelect(eventData); ActivateInputField(); }
        public override void OnDeselect(BaseEventData eventData) { DeactivateInputField(); base.OnDeselect(eventData); }
        public virtual void OnPointerClick(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) ActivateInputField(); }
        public virtual void OnSubmit(BaseEventData eventData) => ActivateInputField();
        protected override void OnDisable() { DeactivateInputField(); base.OnDisable(); }
    }
}
