/*
 * Keeps one selected entry in a list of child components and moves it left or right with two input
 * actions. Update only polls the actions and raises one-shot flags, using a hold timer so that a
 * held button repeats. UpdateUI, which callers must run, consumes the flags, skips children that
 * CanSelectChild rejects and calls Select. Select notifies subclasses only while the cached input
 * device is a gamepad. Enabling, or a switch to gamepad, re-syncs the index from the EventSystem
 * selection or from a toggled or hovered button.
 */
using System;
using System.Collections.Generic;
using Rewired;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using EventSystem = UnityEngine.EventSystems.EventSystem;

public abstract class TNavigator<T> : MonoBehaviour where T : MonoBehaviour
{
    [ActionIdProperty(typeof(GameActions.Action))]
    public int LeftAction = -1;
    [ActionIdProperty(typeof(GameActions.Action))]
    public int RightAction = -1;
    public Image LeftActionImage;
    public Image RightActionImage;
    public GameObject ImageContainer;

    public bool TriggerOnSelect;
    public bool ChildrenSelectable = true;
    public bool LoopSelection = true;
    public bool KeepSelectedOnInit;

    /// <summary>
    /// Seconds the current press has been held; a pressed frame raises a step only while this is 0.
    /// </summary>
    private double _buttonHoldTime;
    /// <summary>
    /// Set once a hold outlasts ButtonHeldFastResetTime; from then on the timer wraps to 0 after
    /// each ButtonHeldResetTime, so steps repeat until release.
    /// </summary>
    private bool _fastButtonResetMode;

    public T FirstSelected;
    public List<T> Children;

    /// <summary>
    /// Index into Children, or -1 when nothing is selected.
    /// </summary>
    private int _selected = -1;

    private int _firstselectedId = -1;

    [HideInInspector]
    public Action<T> OnSelectedAction;
    [HideInInspector]
    public Action OnDisabledAction;
    private InputDeviceType _inputDeviceType;
    private bool _leftTriggered;
    private bool _rightTriggered;

    public TNavigator()
    {
        if (Children == null) Children = new List<T>();
    }

    protected abstract void OnSelected(T toSelect);
    protected abstract void OnDeselected(T todeselect);
    protected abstract void OnTrigger(T toTrigger);
    public abstract bool CanSelectChild(T child);

    public int GetSelectedIndex()
    {
        return _selected;
    }

    public T GetSelectedChild()
    {
        if (_selected < 0) return null;
        return Children[_selected];
    }

    public virtual bool CanSelectAnyChild()
    {
        if (Children.Count == 0) return false;
        int i = 0;
        bool canSelect = false;
        while (i < Children.Count && canSelect == false)
        {
            canSelect = CanSelectChild(Children[i]);
            i++;
        }
        return canSelect;
    }

    /// <summary>
    /// Out-of-range indexes wrap only with LoopSelection: any negative index goes to the last child
    /// and a high one to index % Count, e.g. 5 with 4 children gives 1; otherwise the call returns
    /// false. The old child gets no OnDeselected call here.
    /// </summary>
    public bool SelectChild(int index, bool ignoreRestrictions = false)
    {
        if (index < 0 || index >= Children.Count)
        {
            if (LoopSelection)
            {
                if (index < 0)
                {
                    index = Children.Count - 1;
                }
                else
                {
                    index = index % Children.Count;
                }
            }
            else
            {
                return false;
            }
        }

        if (ignoreRestrictions || CanSelectChild(Children[index]))
        {
            _selected = index;
            Select();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Start choice: the current index if KeepSelectedOnInit is set and that index is still in
    /// range and selectable, else FirstSelected (its last match in Children), else the first
    /// selectable child, else 0 even when that child is not selectable.
    /// </summary>
    public virtual void Init()
    {
        _firstselectedId = -1;
        if (FirstSelected != null)
        {
            for (int i = 0; i < Children.Count; i++)
            {
                if (Children[i].Equals(FirstSelected))
                {
                    _firstselectedId = i;
                }
            }
        }

        _inputDeviceType = UISystem.GetCurrentInputDeviceType();

        SetSpriteOfAction(LeftActionImage, LeftAction);
        SetSpriteOfAction(RightActionImage, RightAction);

        if (ImageContainer != null)
        {
            ImageContainer.SetActive(Children.Count > 1);
        }

        if (!KeepSelectedOnInit || _selected < 0 || _selected >= Children.Count || !CanSelectChild(Children[_selected]))
        {
            _selected = _firstselectedId < 0 ? GetNextSelectableChildIndex(false, -1) : _firstselectedId;
        }

        if (_selected < 0 && Children.Count > 0)
        {
            _selected = 0;
        }

        if (enabled)
        {
            Select();
        }
    }

    /// <summary>
    /// Left is checked first, so it wins when both are pressed, and the actual move waits for
    /// UpdateUI. With one child or none, nothing is polled.
    /// </summary>
    private void Update()
    {
        if (Children.Count > 1)
        {
            if (LeftAction != -1 && UISystem.GetButton(LeftAction).Pressed())
            {
                if (_buttonHoldTime == 0)
                {
                    _leftTriggered = true;
                }
                SetButtonTime(false);
            }
            else if (RightAction != -1 && UISystem.GetButton(RightAction).Pressed())
            {
                if (_buttonHoldTime == 0)
                {
                    _rightTriggered = true;
                }
                SetButtonTime(false);
            }
            else
            {
                SetButtonTime(true);
            }
        }
    }

    /// <summary>
    /// Example with a fast-reset time of 0.5 s and a reset time of 0.1 s: a held button steps once,
    /// then past 0.5 s fast mode starts and the timer drops to 0 every 0.1 s, each drop giving
    /// another step. A frame without a press clears both the timer and fast mode.
    /// </summary>
    private void SetButtonTime(bool reset)
    {
        if (_buttonHoldTime > Game.Settings.DeviceInputSettings.ButtonHeldFastResetTime)
        {
            _fastButtonResetMode = true;
        }
        if (reset || (_fastButtonResetMode && _buttonHoldTime > Game.Settings.DeviceInputSettings.ButtonHeldResetTime))
        {
            _buttonHoldTime = 0;
            if (reset)
            {
                _fastButtonResetMode = false;
            }
        }
        else
        {
            _buttonHoldTime += Time.unscaledDeltaTime;
        }
    }

    public virtual void UpdateUI()
    {
        int navdir = 0;

        if (_leftTriggered)
        {
            navdir = -1;
        }
        if (_rightTriggered)
        {
            navdir = 1;
        }
        // Both flags are cleared even when no move follows.
        _leftTriggered = false;
        _rightTriggered = false;

        InputDeviceType inputDevice = UISystem.GetCurrentInputDeviceType();
        if (_inputDeviceType != inputDevice)
        {
            _inputDeviceType = inputDevice;

            SetSpriteOfAction(LeftActionImage, LeftAction);
            SetSpriteOfAction(RightActionImage, RightAction);

            if (ImageContainer != null)
            {
                ImageContainer.SetActive(Children.Count > 1);
            }
        }

        if (Children.Count > 0 && enabled && _selected >= 0)
        {
            // With no direction the current child is only re-checked, and if it became
            // unselectable the search moves right. A result of -1 or the same index changes
            // nothing, so OnDeselected runs only on a real move.
            if (navdir != 0 || !CanSelectChild(Children[_selected]))
            {
                var next = GetNextSelectableChildIndex(navdir < 0, _selected);
                if (next != _selected && next >= 0)
                {
                    if (ChildrenSelectable)
                    {
                        OnDeselected(Children[_selected]);
                    }
                    _selected = next;
                    Select();
                }
            }
        }
    }

    /// <summary>
    /// Removes the subscription added in Enabled, hides the prompts and raises OnDisabledAction.
    /// </summary>
    protected virtual void Disabled()
    {
        UISystem.InputDeviceChanged -= OnInputDeviceChanged;
        LeftActionImage?.gameObject.SetActive(false);
        RightActionImage?.gameObject.SetActive(false);
        if (ImageContainer != null)
        {
            ImageContainer.SetActive(false);
        }
        if(OnDisabledAction != null)
        {
            OnDisabledAction();
        }
    }

    protected virtual void Enabled()
    {
        UISystem.InputDeviceChanged += OnInputDeviceChanged;

        UpdateSelectedChild();

        SetSpriteOfAction(LeftActionImage, LeftAction);
        SetSpriteOfAction(RightActionImage, RightAction);

        if (ImageContainer != null)
        {
            ImageContainer.SetActive(Children.Count > 1);
        }
    }

   
    private void OnInputDeviceChanged(InputDeviceType device)
    {
        if (device == InputDeviceType.Gamepad)
        {
            UpdateSelectedChild();
        }
    }

    /// <summary>
    /// First match wins: the EventSystem's selected object, or a child whose ExposedButton is
    /// toggled or hovered. Without a match, _selected is kept.
    /// </summary>
    private void UpdateSelectedChild()
    {
        for (int i = 0; i < Children.Count; i++)
        {
            if (Children[i] == null || Children[i].gameObject == null) continue;
            if (EventSystem.current.currentSelectedGameObject == Children[i].gameObject)
            {
                _selected = i;
                break;
            }
            else
            {
                ExposedButton button = Children[i].GetComponent<ExposedButton>();
                if(button != null)
                {
                    if(button.IsToggled() || button.IsHover())
                    {
                        _selected = i;
                        break;
                    }
                }
            }
        }
    }

    private void OnEnable()
    {
        Enabled();
    }

    private void OnDisable()
    {
        Disabled();
    }


    /// <summary>
    /// Uses the device cached by Init or UpdateUI, so with mouse or keyboard the index changes
    /// without notifying the child.
    /// </summary>
    protected void Select()
    {
        if (Children.Count == 0 || _selected < 0) return;

        if (Children[_selected] != null && _inputDeviceType == InputDeviceType.Gamepad)
        {
            if (ChildrenSelectable)
            {
                OnSelected(Children[_selected]);
            }

            if (TriggerOnSelect)
            {
                OnTrigger(Children[_selected]);
            }
        }
    }

    /// <summary>
    /// The image is shown only when a glyph exists for the action, there are two or more children
    /// and the navigator is enabled. A missing glyph hides the image but keeps its old sprite.
    /// </summary>
    private void SetSpriteOfAction(Image image, int inputAction)
    {
        if (image == null) return;
        var sprite = UISystem.GetDeivceInputGlyph(inputAction);
        bool mayBeActiv = false;
        if (sprite != null)
        {
            image.sprite = sprite;
            mayBeActiv = true;
        }
        mayBeActiv = mayBeActiv && Children.Count > 1;
        image.gameObject.SetActive(mayBeActiv && enabled);
    }

    /// <summary>
    /// Returns the next selectable index in that direction, else the current one if it is still
    /// selectable, else -1. Looping steps left by adding Count-1 so the modulo stays non-negative:
    /// with 4 children, left from 0 gives (0+3)%4 = 3. loopCount reaches Count only after Count+1
    /// checks fail. Without looping it walks one step at a time until it leaves the list.
    /// </summary>
    public int GetNextSelectableChildIndex(bool leftDirection, int currentIndex)
    {
        if (Children.Count == 0 || currentIndex >= Children.Count) return -1;

        int temp = currentIndex;
        if (LoopSelection == true)
        {
            int dir = leftDirection ? Children.Count - 1 : 1;
            int loopCount = -1;
            do
            {
                temp = (temp + dir) % Children.Count;
                loopCount++;
            } while (loopCount < Children.Count && !CanSelectChild(Children[temp]));
            if (loopCount == Children.Count)
            {
                temp = currentIndex >= 0 && CanSelectChild(Children[currentIndex]) ? currentIndex : -1;
            }
        }
        else
        {
            int dir = leftDirection ? -1 : 1;
            do
            {
                temp += dir;
            } while (temp >= 0 && temp < Children.Count && !CanSelectChild(Children[temp]));
            if (temp < 0 || temp == Children.Count)
            {
                temp = currentIndex >= 0 && CanSelectChild(Children[currentIndex]) ? currentIndex : -1;
            }
        }

        return temp;
    }
}
