/*
 * Shows one tutorial as a card with title, description, hint, objective rows and status images,
 * and lets it collapse to a minimized panel. Init builds the rows, resets the status images to
 * in-progress, opens the card and minimizes the other cards. UpdateUi refreshes the texts and
 * queues the card with the side holder once the tutorial is failed or cleared; the holder then
 * calls MarkAsCompletedAndClose. Fades run as coroutines on UIRoot, so they can start while this
 * card's GameObject is still inactive, and a fade-out ends by destroying the card.
 */
using I2.Loc;
using System.Collections;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class TutorialUi : MonoBehaviour
{
    public CanvasGroup                  Canvas              = default;
    public TextMeshProUGUI              Title               = default;
    public TextMeshProUGUI              Description         = default;
    public Transform                    ObjectiveHolder     = default;
    public TutorialObjectiveUi          ObjectivePrefab     = default;
    public TextMeshProUGUI              Hint                = default;
    public ExposedButton                GlossaryButton      = default;

    [Space]
    public ExposedButton                MaximizeButton      = default;
    public ExposedButton                MaximizeButton2     = default;
    public ExposedButton                MinimizedButton     = default;
    public GameObject                   MainPanel           = default;
    public GameObject                   MinimizedPanel      = default;
    [Space]
    public float                        FadeTime            = 0.5f;
    public float                        CompletionTimer     = 1.5f;

    [Space]
    public Sprite                       InProgressSprite    = default;
    public Sprite                       CompletedSprite     = default;
    public Sprite                       FailedSprite        = default;
    public System.Collections.Generic.List<Image> StatusImages;

    private TutorialSetting                 _tutorial;
    private System.Collections.Generic.List<TutorialObjectiveUi> _objectives;
    /// <summary>
    /// Applied to the two panels at the end of each UpdateUi.
    /// </summary>
    private bool                            _isMinimized    = false;
    /// <summary>
    /// The running fade, if any; cleared when a fade finishes.
    /// </summary>
    private Coroutine                       _showCoroutine  = null;

    public void Init(World world, TutorialSetting setting)
    {
        _tutorial = setting;

        foreach (Transform child in ObjectiveHolder)
        {
            Destroy(child.gameObject);
        }

        // Setup tutorial and objective info
        _objectives = new System.Collections.Generic.List<TutorialObjectiveUi>();
        foreach (ITutorialObjective tutorialObjective in setting.Objectives)
        {
            // Init objective for real
            tutorialObjective.Init();

            TutorialObjectiveUi objectiveUi = Instantiate(ObjectivePrefab, ObjectiveHolder);
            objectiveUi.Init(world, tutorialObjective);

            _objectives.Add(objectiveUi);
        }

        StatusImages.ForEach(i =>
        {
            i.sprite = InProgressSprite;
            i.SetNativeSize();
        });

        _isMinimized = false;
        MainPanel.gameObject.SetActive(true);
        MinimizedPanel.gameObject.SetActive(false);

        // A newly created card opens expanded and pushes every other card to minimized.
        Game.SceneReferences.UIRoot.SideInformationHolder.MinimizeAllExcept(this);

        UpdateUi(world);
    }

    public void UpdateUi(World world)
    {
        Title.SetLocalizedString(_tutorial.Title.ToString());
        Description.SetLocalizedString(_tutorial.GetDescription());
        
        Hint.SetLocalizedString(_tutorial.GetHint());
        // An empty hint is hidden; nothing in this class shows it again.
        if (string.IsNullOrWhiteSpace(Hint.text)) Hint.gameObject.SetActive(false);

        // The glossary button appears only when an entry exists and the current input is keyboard
        // and mouse.
        GlossaryButton.gameObject.SetActive(_tutorial.GlossaryEntry != null && UISystem.GetCurrentInputDeviceType() == InputDeviceType.KeyboardMouse);

        // Check if state matches tutorial status for objectives
        if (world.Tutorial.IsTutorialFailed(world, _tutorial)) { Game.SceneReferences.UIRoot.SideInformationHolder.ClearTutorial(this); }
        else if (world.Tutorial.IsTutorialCleared(world, _tutorial)) { Game.SceneReferences.UIRoot.SideInformationHolder.ClearTutorial(this); }

        foreach (TutorialObjectiveUi objective in _objectives)
        {
            objective.UpdateUi(world);
        }

        // Open Glossary
        if (GlossaryButton.Pressed() && _tutorial.GlossaryEntry != null)
        {
            Game.SceneReferences.UIRoot.Glossary.DisplayEntry(_tutorial.GlossaryEntry.name, false);
        }

        // Check minimize states
        if (MinimizedButton.Pressed())
        {
            Game.SceneReferences.UIRoot.SideInformationHolder.MinimizeAllExcept(this);
            _isMinimized = false;
            return;
        }
        // Either maximize button collapses this card.
        if (MaximizeButton.Pressed() || MaximizeButton2.Pressed()) { _isMinimized = true; }

        MainPanel.SetActive(!_isMinimized);
        MinimizedPanel.SetActive(_isMinimized);
        // Copies the hover state of the first maximize button onto the second, so both look alike.
        MaximizeButton2.ForceHover(MaximizeButton.IsHover());
    }

    public void Minimize()
    {
        _isMinimized = true;
    }

    /// <summary>
    /// If a fade is already running it is stopped and the new one waits only 0.05 seconds, starting
    /// from the current alpha.
    /// </summary>
    public void StartShowCoroutine(bool show, float waitTime)
    {
        if (_showCoroutine != null)
        {
            Game.SceneReferences.UIRoot.StopCoroutine(_showCoroutine);
            waitTime = 0.050f;
        }

        // Runs on UIRoot because a coroutine cannot be started on an inactive GameObject, and
        // cards are deactivated before a delayed fade-in.
        _showCoroutine = Game.SceneReferences.UIRoot.StartCoroutine(Show(show, waitTime));
    }

    /// <summary>
    /// Waits in real time, then fades alpha toward 0 or 1. Progress grows by unscaledDeltaTime /
    /// FadeTime, so a 0.5-second FadeTime gives 2 units per second; Lerp clamps the overshoot past
    /// 1.
    /// </summary>
    private IEnumerator Show(bool show, float waitTime)
    {
        yield return new WaitForSecondsRealtime(waitTime);

        if (show)
        {
            // A fade-in starts from fully transparent before the card is activated, so it never
            // flashes at its old alpha.
            Canvas.alpha = 0f;
            gameObject.SetActive(true);
        }
        float startAlpha = Canvas.alpha;
        float targetAlpha = show ? 1 : 0;

        float alphaProgress = 0f;
        while (alphaProgress < 1f)
        {
            alphaProgress += Time.unscaledDeltaTime * (1 / FadeTime);
            Canvas.alpha = Mathf.Lerp(startAlpha, targetAlpha, alphaProgress);

            yield return true;
        }

        _showCoroutine = null;
        if (!show) Destroy(gameObject);
    }

    public void MarkAsCompletedAndClose(World world)
    {
        StatusImages.ForEach(i =>
        {
            // The status array is indexed by tutorial ID: true shows the completed sprite,
            // anything else the failed one.
            i.sprite = world.Tutorial.TutorialClearStatus[(int)_tutorial.ID] ? CompletedSprite : FailedSprite;
            i.SetNativeSize();
        });

        StartShowCoroutine(false, CompletionTimer);
    }

    /// <summary>
    /// True only when this card is minimized and the objective is one of its rows.
    /// </summary>
    public bool MinimizedObjectiveFulfilled(ITutorialObjective objective)
    {
        return _isMinimized && _objectives.Any(o => o.Objective == objective);
    }
}
