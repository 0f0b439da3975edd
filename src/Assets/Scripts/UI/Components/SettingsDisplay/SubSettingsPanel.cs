/*
 * Abstract base for the settings pages. It fixes the cycle each page implements: init from stored
 * settings, apply, revert, reset to defaults, and track changes. Show(true) reruns Init and
 * scrolls to the top on every opening, so a page always rereads the current settings. UpdateUi
 * keeps the gamepad selection in view inside the page's scroll rect.
 */
using System;
using Assets.Scripts.HelperStructs;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Components.SettingsDisplay
{
    public abstract class SubSettingsPanel : PanelBase
    {
        public ESettingsCategory SettingsCategory;
        public ScrollRect SubPanelScrollRect;

        public abstract void Init();

        public abstract void ApplySettings();

        public abstract void RevertSettings();

        public abstract void ResetToDefaultSettings();

        public abstract bool WasChanged();

        public abstract void ResetWasChanged();

        /// <summary>
        /// Remembers the object last scrolled to, so each newly selected object is scrolled to once
        /// rather than on every UpdateUi call.
        /// </summary>
        private GameObject _lastSelected;

        private void MoveScrollbar()
        {
            if (SubPanelScrollRect != null)
            {
                // In a ScrollRect, a vertical normalized position of 1 is the top of the content.
                SubPanelScrollRect.verticalNormalizedPosition = 1;
            }
        }

        public override void Init(World world)
        {
        }

        public override void UpdateUi(World world)
        {
            //Scroll with elements when using gamepad
            if (UISystem.GetCurrentInputDeviceType() == InputDeviceType.Gamepad)
            {
                if (SubPanelScrollRect != null)
                {
                    //Find current selected Game Object
                    GameObject currentSelected = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
                    // A null selection, or the same one as before, leaves the scroll position
                    // alone.
                    if (currentSelected != null && currentSelected != _lastSelected)
                    {
                        _lastSelected = currentSelected;
                        SubPanelScrollRect.ScrollToCenter(_lastSelected.GetComponent<RectTransform>());
                    }
                }
            }
        }

        public override void Show(bool show)
        {
            if (show)
            {
                // Init runs before base.Show, so the page shows freshly reread values.
                Init();
                MoveScrollbar();
            }
            base.Show(show);
        }

        /// <summary>
        /// The base allows closing at any time; a subclass can override this to block it.
        /// </summary>
        public virtual bool CanClose()
        {
            return true;
        }
    }
}
