using System.Collections.Generic;
using System.IO;
using Assets.Scripts.Components.StartScreen;
using Assets.Scripts.UI.Components.SettingsDisplay;
using Assets.Scripts.UI.Components.SettingsDisplay.Twitch;
using UnityEngine;

namespace Player
{
    /// <summary>
    /// The list entries the settings and credits panels hold in the scenes: one sub-panel per
    /// settings tab, and the credits' text files (data/Credits/&lt;name&gt;.txt).
    /// </summary>
    public static class Panels
    {
        /// <summary>The credits files in the order the panel lists them; the names pick the titles.</summary>
        private static readonly string[] CreditsFiles = { "credits" };

        /// <summary>A settings panel below parent, with its tabs and its dialog hidden as the scene keeps it.</summary>
        public static SettingsPanel BuildSettingsPanel(Transform parent)
        {
            SettingsPanel panel = Child<SettingsPanel>(parent, "SettingsPanel");
            panel.SubSettingPanels = new List<SubSettingsPanel>();
            AddSubPanel<GeneralSettingsPanel>(panel, ESettingsCategory.General);
            AddSubPanel<AudioSettingsPanel>(panel, ESettingsCategory.Audio);
            AddSubPanel<GraphicSettingsPanel>(panel, ESettingsCategory.Graphics);
            BuildBindingPrompt(AddSubPanel<ControlSettingsPanel>(panel, ESettingsCategory.Controls));
            AddSubPanel<GamepadControlSettingsPanel>(panel, ESettingsCategory.Gamepad);
            AddSubPanel<TwitchSettingsPanel>(panel, ESettingsCategory.Twitch);
            ConfirmationDialog dialog = Child<ConfirmationDialog>(panel.transform, "ConfirmationDialog");
            dialog.gameObject.SetActive(false);
            EngineHost.SetField(panel, "ConfirmationDialog", dialog);
            return panel;
        }

        /// <summary>A credits panel below parent, listing the credits files.</summary>
        public static BackersPanel BuildCreditsPanel(Transform parent)
        {
            BackersPanel panel = Child<BackersPanel>(parent, "CreditsPanel");
            panel.Texts = new List<TextAsset>();
            foreach (string name in CreditsFiles)
            {
                string path = Path.Combine(EngineHost.DataPath ?? "data", "Credits", name + ".txt");
                panel.Texts.Add(new TextAsset(File.ReadAllText(path)) { name = name });
            }
            return panel;
        }

        private static T AddSubPanel<T>(SettingsPanel panel, ESettingsCategory category) where T : SubSettingsPanel
        {
            T subPanel = Child<T>(panel.transform, typeof(T).Name);
            subPanel.SettingsCategory = category;
            panel.SubSettingPanels.Add(subPanel);
            return subPanel;
        }

        /// <summary>The key prompt: its overwrite and cancel buttons sit in the Buttons group it shows on a conflict.</summary>
        private static void BuildBindingPrompt(ControlSettingsPanel controls)
        {
            BindingPromptPanel prompt = Child<BindingPromptPanel>(controls.transform, "BindingPrompt");
            prompt.Buttons = Child<Transform>(prompt.transform, "Buttons");
            prompt.CancelButton = Child<ExposedButton>(prompt.Buttons, "CancelButton");
            prompt.OverwriteButton = Child<ExposedButton>(prompt.Buttons, "OverwriteButton");
            prompt.PressAnyKeyTerm = new TranslationTerm("StartScene/Settings/Controls/PressAnyKey");
            prompt.OverwriteTerm = new TranslationTerm("StartScene/Settings/Controls/Overwrite");
            prompt.NotMappableTerm = new TranslationTerm("StartScene/Settings/Controls/NotMappable");
            controls.BindingPrompt = prompt;
        }

        private static T Child<T>(Transform parent, string name) where T : Component
        {
            GameObject gameObject = new GameObject(name);
            gameObject.transform.SetParent(parent, false);
            return gameObject.GetComponent<T>() ?? gameObject.AddComponent<T>();
        }
    }
}
