/*
 * Exit prompt that offers a plain exit or a visit to the store page. Both paths clear
 * FirstSessionStart and load the start screen as a single scene, which unloads the current one.
 * Show ignores requests that do not change visibility and re-enables both buttons on every real
 * change.
 */
using UnityEngine.SceneManagement;
using UnityEngine;
using UnityEngine.UI;

public class ExitWishlistPopup : CloseableUIComponent
{
    public ExposedButton ExitButton;
    public ExposedButton WishlistButton;

    public override void Init(World world)
    {
        gameObject.SetActive(false);
    }

    public override void UpdateUi(World world)
    {
        if (IsShown())
        {
            if (ExitButton.Pressed())
            {
                Game.Data.FirstSessionStart = false;
                SceneManager.LoadScene("Scenes/Startscreen", LoadSceneMode.Single);
            }

            // Opens the store page first, then leaves the same way as ExitButton.
            if (WishlistButton.Pressed())
            {
                SteamworkManager.ShowStorePage();
                Game.Data.FirstSessionStart = false;

                SceneManager.LoadScene("Scenes/Startscreen", LoadSceneMode.Single);
            }
        }
    }

    public override void Show(World world, bool show)
    {
        if (show == IsShown()) return;

        ExitButton.interactable = true;
        WishlistButton.interactable = true;

        base.Show(world, show);
    }

    public void Toggle(World world)
    {
        Show(world, !IsShown());
    }
}
