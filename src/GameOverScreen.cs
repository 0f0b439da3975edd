/*
 * Game-over pop-up that shows the localized reason stored on the world and sends the player back
 * to the start screen on Continue. ShowCoroutine opens it after a real-time wait and sets
 * _shouldShow. UpdateUi keeps retrying the show each frame until the pop-up reports itself shown.
 */
using I2.Loc;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GameOverScreen : PopUpComponent
{
    public ExposedButton ContinueButton;
    public TextMeshProUGUI GameOverReason;

    private bool _shouldShow;

    public override void Init(World world)
    {
        _shouldShow = false;
        InitPopUp(-1, PopUpWindowOption.AutoCloseOther | PopUpWindowOption.Unclosable);
        base.Init(world);
        Show(world, false);
    }

    public override void UpdateUi(World world)
    {
        if (_shouldShow && !IsShown())
        {
            Show(world, true);
            // Stays true if the show request did not take effect, so the next frame tries again.
            _shouldShow = !IsShown();
        }
        if (IsShown() == false) return;
        // Applied every frame, so a changed reason appears while the screen is open.
        HelperMethods.SetLocalizedString(GameOverReason, world.GameOverReason);
        if (ContinueButton.Pressed())
        {
            Game.Data.FirstSessionStart = false;
            SceneManager.LoadScene("Scenes/Startscreen", LoadSceneMode.Single);
        }
    }

    public override void Show(World world, bool show)
    {
        if (show == IsShown()) return;

        base.Show(world, show);
    }

    public void Toggle(World world)
    {
        Show(world, !IsShown());
    }

    public IEnumerator ShowCoroutine(World world, float time)
    {
        // WaitForSecondsRealtime counts real seconds, so the wait still ends while the game is
        // paused.
        yield return new WaitForSecondsRealtime(time);
        _shouldShow = true;
        Show(world, true);
    }
}
