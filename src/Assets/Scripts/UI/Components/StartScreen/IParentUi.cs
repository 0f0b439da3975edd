/*
 * Interface for a parent UI that selects a navigation object, refreshes itself and shows a loading
 * screen.
 */
using TMPro;
using UnityEngine;

namespace Assets.Scripts.UI.Components.StartScreen
{
    public interface IParentUi
    {
        void SelectNavigationObject();
        void RefreshUi();

        void ShowLoadingScreen();
    }
}
