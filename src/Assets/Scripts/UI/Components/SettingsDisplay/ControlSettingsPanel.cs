/*
 * Lists the keybinds of GameSettings.Instance.Keybinds as one row per entry, built once in Init
 * from BindingsContainerPrefab under BindingsParent, and hands this panel to both the rows and the
 * prompt. Each UpdateUi on a shown panel goes either to the prompt alone or to every row. Revert
 * and reset change the keybind data first and then only refresh the existing rows, so the row
 * count stays as built. The _wasChanged flag is set from outside through SetWasChanged and by
 * reset, and cleared by ResetWasChanged.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.UI.Components.SettingsDisplay
{
    /// <summary>
    /// Keyboard controls tab: one BindingsContainer row per assignable action and the prompt that
    /// captures a new key. Apply writes the bindings through GameSettings, revert reloads them.
    /// </summary>
    public class ControlSettingsPanel : SubSettingsPanel
    {
        public BindingsContainer BindingsContainerPrefab;
        public Transform BindingsParent;
        public BindingPromptPanel BindingPrompt;

        /// <summary>
        /// Rows created by BuildRows, in the order of Keybinds.KeyBinds.
        /// </summary>
        private readonly List<BindingsContainer> _containers = new List<BindingsContainer>();
        private bool _wasChanged;

        public override void Init()
        {
            BindingPrompt.Init(this);
            BindingPrompt.Show(false);
            BuildRows();
        }

        private void BuildRows()
        {
            // Destroys rows from an earlier build so a second call does not stack duplicates; the
            // null check skips rows the engine already destroyed.
            foreach (var container in _containers)
            {
                if (container != null)
                {
                    Destroy(container.gameObject);
                }
            }
            _containers.Clear();

            var keybinds = GameSettings.Instance.Keybinds;
            // KeyBinds is filled on first use, since the foreach below would throw on a null list.
            if (keybinds.KeyBinds == null)
            {
                keybinds.InitKeybinds();
            }

            foreach (var keybind in keybinds.KeyBinds)
            {
                var row = Instantiate(BindingsContainerPrefab, BindingsParent);
                row.name = keybind.ActionName;
                row.Init(keybind, this);
                _containers.Add(row);
            }
        }

        public void SetWasChanged(bool changed)
        {
            _wasChanged = changed;
        }

        public override void UpdateUi(World world)
        {
            if (!IsShown())
            {
                return;
            }

            base.UpdateUi(world);

            // While the prompt waits for a key, the rows take no input.
            if (BindingPrompt.gameObject.activeSelf)
            {
                BindingPrompt.UpdateUI();
                return;
            }

            foreach (var container in _containers)
            {
                container.UpdateUI();
            }
        }

        public override bool CanClose()
        {
            return !BindingPrompt.gameObject.activeSelf;
        }

        public override void ApplySettings()
        {
            GameSettings.Instance.ApplyKeybindSettings();
        }

        public override void RevertSettings()
        {
            GameSettings.Instance.Keybinds.LoadSettings();
            // UpdateElementMaps lets each row pick up the reloaded keys without being
            // re-instantiated.
            RefreshRows();
        }

        public override void ResetToDefaultSettings()
        {
            GameSettings.Instance.Keybinds.ResetToDefault();
            RefreshRows();
            // Reset counts as an unapplied change, while revert leaves the flag as it was.
            _wasChanged = true;
        }

        private void RefreshRows()
        {
            foreach (var container in _containers)
            {
                container.UpdateElementMaps();
            }
        }

        public override bool WasChanged()
        {
            return _wasChanged;
        }

        public override void ResetWasChanged()
        {
            _wasChanged = false;
        }
    }
}
