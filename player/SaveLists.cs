using Assets.Scripts.Components.StartScreen;
using Assets.Scripts.UI.Components.StartScreen;
using TMPro;
using UnityEngine;

namespace Player
{
    /// <summary>
    /// The save list entries of the load and save panels as the scenes' prefabs have them: the
    /// marker an incompatible save shows is an icon, listed on the screen as the text mark "incompatible".
    /// </summary>
    public static class SaveLists
    {
        public static void Build(LoadGamePanel panel)
        {
            Mark(EngineHost.Fill(panel).SaveButtonPrefab);
        }

        public static void Build(PauseMenu menu)
        {
            Build(EngineHost.Fill(menu).LoadGamePanel);
            Mark(EngineHost.Fill(menu.SaveGamePanel).SaveButtonPrefab);
        }

        private static void Mark(SavefileListItem item)
        {
            EngineHost.Fill(item).IncompatibleMarker.AddComponent<TextMeshProUGUI>().text = "incompatible";
        }
    }
}
