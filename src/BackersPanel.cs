/*
 * Builds and scrolls the backer credits shown from the start screen. Show(true) restarts the
 * FillCredits coroutine, which deletes the previous entries. It then walks the Texts assets in
 * list order, adding a localized heading per asset and two-column containers of names, and yields
 * after each line so the build is spread over frames. While shown, UpdateUi moves the content
 * upward on its own until vertical or gamepad input switches to manual scrolling, which reveals
 * the play button and scrollbar; pressing play returns to automatic scrolling. Show(false) brings
 * the start screen back and Reset rewinds the content and hides those controls.
 */
using DG.Tweening;
using Rewired;
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using Assets.Scripts.Components.StartScreen;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class BackersContainer : MonoBehaviour
{
    public TextMeshProUGUI BackersRectLeft;
    public TextMeshProUGUI BackersRectRight;
}
public class BackersPanel : PanelBase
{
    public ExposedButton BackButton;
    public ExposedButton PlayButton;

    public CanvasGroup BackersCanvas;
    public CanvasGroup StartScreenCanvas;

    public ScrollRect ScrollRect;
    public Transform BackersParent;

    public BackersContainer BackersContainerPrefab;
    public BackersTitle BackersTitlePrefab;
    public List<TextAsset> Texts;

    /// <summary>
    /// True while the content scrolls by itself; user input sets it false, and the play button,
    /// Show and Reset set it back to true.
    /// </summary>
    private bool _cinematicScroll;
    /// <summary>
    /// Set to the localization language code each time the credits are rebuilt.
    /// </summary>
    private string _currentLanguage;

    /// <summary>
    /// Starts the panel hidden and in automatic mode; the play button and scrollbar are hidden by
    /// scaling them to zero, on top of deactivating the button.
    /// </summary>
    public void Init(StartScreenUi startScreenUi)
    {
        _cinematicScroll = true;
        BackersCanvas.alpha = 0f;
        _parentUi = startScreenUi;
        PlayButton.transform.localScale = new Vector3(0f, 0f, 0f);
        PlayButton.SetActive(false);
        ScrollRect.verticalScrollbar.transform.localScale = new Vector3(0f, 0f, 0f);
    }

    private System.Collections.IEnumerator FillCredits()
    {
        _currentLanguage = LocalizationManager.CurrentLanguageCode;

        ScrollRect.verticalScrollbar.transform.localScale = new Vector3(0f, 0f, 0f);

        // Destroy only takes effect after the current frame's update, so enumerating the transform
        // while destroying its children is fine. Children that are neither containers nor titles
        // are kept.
        foreach (Transform child in BackersParent.transform)
        {
            if (child.GetComponent<BackersContainer>() != null)
            {
                Destroy(child.gameObject);
            }

            if (child.GetComponent<BackersTitle>() != null)
            {
                Destroy(child.gameObject);
            }
        }

        // Yielding a nested enumerator makes Unity run it to completion first, so the assets are
        // laid out one after another in list order.
        foreach (TextAsset text in Texts)
        {
            yield return FillContainers(text);
        }

    }

    private System.Collections.IEnumerator FillContainers(TextAsset textAsset)
    {
        var title = Instantiate(BackersTitlePrefab, BackersParent);
        // The heading comes from the asset name; a name GetBackerTier does not know gives an empty
        // heading.
        title.Title.text = GetBackerTier(textAsset.name);

        // Splits only on "\r\n", so a text with bare "\n" breaks stays a single element. A
        // trailing line break yields a final empty element.
        string[] text = Regex.Split(textAsset.text, "\r\n");

        StringBuilder left  = new StringBuilder();
        StringBuilder right = new StringBuilder();

        int i = 0;

        for (i = 0; i < text.Length - 20; i += 20)
        {
            for (int j = 0; j < 10; j++)
            {
                left.AppendLine(text[i+j]);
                right.AppendLine(text[i+j+10]);

                // One left/right line pair per frame keeps long lists from stalling a single
                // frame.
                yield return true;
            }
            var container = Instantiate(BackersContainerPrefab, BackersParent);
            container.BackersRectLeft.text  = left.ToString();
            container.BackersRectRight.text = right.ToString();

            left.Clear();
            right.Clear();
            yield return true;

        }
        // At most 20 lines remain here. The first 10 fill the left column and any rest the right
        // one, so the final container always holds at least one line.
        int iOld = i;
        while (i < text.Length)
        {
            if (i < iOld + 10)
            {
                left.AppendLine(text[i]);
            }
            else 
            {
                right.AppendLine(text[i]);
            }
            yield return true;
            i++;
        }

        var container2 = Instantiate(BackersContainerPrefab, BackersParent);
        container2.BackersRectLeft.text  = left.ToString();
        container2.BackersRectRight.text = right.ToString();

        left.Clear();
        right.Clear();
    }

    /// <summary>
    /// Runs every frame while shown; the back button hides the panel and skips everything else for
    /// that frame.
    /// </summary>
    public override void UpdateUi(World world)
    {
        if (!IsShown()) return;

        if (BackButton.Pressed())
        {
            Show(false);
            return;
        }

        if (PlayButton.Pressed())
        {
            PlayButton.transform.localScale = new Vector3(0f, 0f, 0f);
            PlayButton.SetActive(false);
            _cinematicScroll = true;
            ScrollRect.verticalScrollbar.transform.localScale = new Vector3(0f, 0f, 0f);
        }

        float ver = UISystem.GetAxis(UIAxis.MouseWheel);
        // Vertical axis input from any device, or wheel or any controller button while a gamepad
        // is the current device, switches to manual mode.
        if ((UISystem.GetAxis(UIAxis.Vertical) != 0) || (UISystem.GetCurrentInputDeviceType() == InputDeviceType.Gamepad && (ver != 0 || ReInput.controllers.GetAnyButton())))
        {
            _cinematicScroll = false;
            PlayButton.transform.localScale = new Vector3(1.1488f, 1.1488f, 1.1488f);
            PlayButton.SetActive(true);
            ScrollRect.verticalScrollbar.transform.localScale = new Vector3(1f, 1f, 1f);
            // Manual wheel scrolling: a positive wheel value lowers the content's y by deltaTime
            // times GamepadScrollMultiplier, so the sign of the wheel sets the direction.
            if (ver != 0) ScrollRect.content.localPosition = new Vector3(ScrollRect.content.localPosition.x, (ScrollRect.content.localPosition.y + ((Time.deltaTime * -ver) * Game.Settings.DeviceInputSettings.GamepadScrollMultiplier)), ScrollRect.content.localPosition.z);
        }

        if (_cinematicScroll)
        {
           // Automatic mode raises the content's y by deltaTime times DefaultScrollSensitivity
           // every frame; no upper bound is applied here.
           ScrollRect.content.localPosition = new Vector3(ScrollRect.content.localPosition.x, (ScrollRect.content.localPosition.y + (Time.deltaTime * Game.Settings.DeviceInputSettings.DefaultScrollSensitivity)), ScrollRect.content.localPosition.z);
        }
    }

    /// <summary>
    /// Showing stops any running build before starting a new one, so two fills never add containers
    /// to the same parent at once.
    /// </summary>
    public override void Show(bool show)
    {
        base.Show(show);

        if (show)
        {
            StopAllCoroutines();
            StartCoroutine(FillCredits());

            BackersCanvas.alpha = 1f;
            BackersCanvas.blocksRaycasts = true;
            StartScreenCanvas.alpha = 0.0f;
            _cinematicScroll = true;
        }
        else
        {
            BackersCanvas.alpha = 0f;
            BackersCanvas.blocksRaycasts = false;
            StartScreenCanvas.alpha = 1f;
            StartScreenCanvas.blocksRaycasts = true;
            Reset();
        }
    }

    /// <summary>
    /// Puts the content back at y 540 and restores automatic mode. The built containers stay until
    /// FillCredits clears them on the next Show(true).
    /// </summary>
    private void Reset()
    {
        ScrollRect.content.localPosition = new Vector3(ScrollRect.content.localPosition.x, 540f, ScrollRect.content.localPosition.z);
        
        PlayButton.transform.localScale = new Vector3(0f, 0f, 0f);
        PlayButton.SetActive(false);
        
        ScrollRect.verticalScrollbar.transform.localScale = new Vector3(0f, 0f, 0f);
        _cinematicScroll = true;

    }

    /// <summary>
    /// Maps the four known asset names to localized tier headings; any other name returns an empty
    /// string.
    /// </summary>
    private string GetBackerTier(string name)
    {
        switch (name)
        {
            case "honorary_designer":
                return LocalizationManager.GetTermTranslation("StartScene/Credits/HonoraryDesigner");
            case "pillar_of_community":
                return LocalizationManager.GetTermTranslation("StartScene/Credits/PillarOfCommunity");
            case "beta_tester":
                return LocalizationManager.GetTermTranslation("StartScene/Credits/BetaTester");
            case "credits":
                return LocalizationManager.GetTermTranslation("StartScene/Credits/Backers");
        }
        return "";
    }

    /// <summary>
    /// Intentionally empty; this panel is set up through Init(StartScreenUi).
    /// </summary>
    public override void Init(World world)
    {
    }
}
