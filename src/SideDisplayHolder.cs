/*
 * Runs the side column that holds tutorial cards and decision timers, and keeps their buttons
 * registered with the shared Navigator. Init clears the holders and, once the tutorial choice is
 * made and enabled, builds the currently active tutorials. Each UpdateUi turns the tutorial holder
 * on or off to match the world flags and handles leaving navigation mode. It then syncs timers
 * with postponable decision events, updates each card, retires cards queued through ClearTutorial,
 * and spawns cards for settings the world says are due. Every add or removal of a card or timer
 * also adds or removes its buttons in Navigator.Children, followed by Navigator.Init.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SideDisplayHolder : UIComponent
{
    public Transform TutorialHolderTransfrom = default;
    public Transform DecisionHolderTransfrom = default;

    public TutorialUi TutorialPrefab = default;
    public DecisionTimer DecisionPrefab = default;

    public ExposedButtonListNavigator Navigator;

    /// <summary>
    /// Cards currently in the holder.
    /// </summary>
    private List<TutorialUi>      _activeTutorials  = default;
    /// <summary>
    /// Cards queued by ClearTutorial; they are retired in UpdateUi after the card update loop.
    /// </summary>
    private List<TutorialUi>      _clearedTutorials = default;
    /// <summary>
    /// Indexed by tutorial ID, both in SetupTutorial and in TutorialUi's status lookup.
    /// </summary>
    private TutorialSetting[]     _allTutorials     = default;
    /// <summary>
    /// One timer per tracked decision event.
    /// </summary>
    private List<DecisionTimer>   _activeTimers     = default;


    public override void Init(World world)
    {
        _activeTutorials  = new List<TutorialUi>();
        _clearedTutorials = new List<TutorialUi>();
        _activeTimers     = new List<DecisionTimer>();
        _allTutorials     = Game.Settings.TutorialSettings;

        gameObject.SetActive(true);

        // Removes anything left in both holders from a previous Init before new content is built.
        foreach (Transform child in TutorialHolderTransfrom) { Destroy(child.gameObject); }
        foreach (Transform child in DecisionHolderTransfrom) { Destroy(child.gameObject); }

        if (world.Tutorial.TutorialEnabled && world.Tutorial.TutorialDecided) SetupTutorial(world);
        else CleanUpTutorial(world);

        // Navigation starts off; SetNavigation or ToggleNavigation turns it on.
        Navigator.enabled = false;
        Navigator.Init();
    }

    private void CleanUpTutorial(World world)
    {
        // Destroys every card and unregisters its buttons. Clearing _clearedTutorials drops queued
        // cards without running their completion fade.
        foreach (TutorialUi ui in _activeTutorials.ToArray())
        {
            Navigator.Children.Remove(ui.MinimizedButton);
            Navigator.Children.Remove(ui.MaximizeButton);

            Destroy(ui.gameObject);
        }

        _activeTutorials .Clear();
        _clearedTutorials.Clear();

        // The holder's active state is what UpdateUi checks to decide whether to set tutorials up
        // or clean them up again.
        TutorialHolderTransfrom.gameObject.SetActive(false);
        Navigator.Init();
    }

    public void SetupTutorial(World world)
    {
        if (world.Tutorial.TutorialEnabled)
        {
            CleanUpTutorial(world);
            TutorialHolderTransfrom.gameObject.SetActive(true);

            foreach (short tutorialID in world.Tutorial.CurrentActiveTutorials)
            {
                // IDs outside the settings array are skipped.
                if (tutorialID >= _allTutorials.Length) continue;

                // Restored tutorials appear at once, without the delayed fade.
                ShowTutorial(world, _allTutorials[tutorialID], true);
            }
        }
        else
        {
            CleanUpTutorial(world);
        }
    }

    public override void UpdateUi(World world)
    {
        // Turn tutorial on or off
        if (world.Tutorial.TutorialDecided)
        {
            // Only after the player has decided: the holder's active state is compared with the
            // enabled flag and corrected when they disagree.
            if (world.Tutorial.TutorialEnabled && !TutorialHolderTransfrom.gameObject.activeInHierarchy)
            {
                Game.SceneReferences.UIRoot.SideInformationHolder.SetupTutorial(world);
            }
            else if (!world.Tutorial.TutorialEnabled && TutorialHolderTransfrom.gameObject.activeInHierarchy)
            {
                Game.SceneReferences.UIRoot.SideInformationHolder.CleanUpTutorial(world);
            }
        }

        // Releasing the rotate-information button leaves navigation mode. A mouse use release also
        // leaves it, but only when there is nothing to navigate.
        if (Navigator.enabled && UISystem.GetButton(UIButton.UIRotateInformation).ReleasedThisFrame(false))
        {
            SetNavigation(world, false);
        }
        else if (Navigator.enabled && Navigator.Children.Count == 0 && UISystem.GetButton(UIButton.MouseUseAction).ReleasedThisFrame(true))
        {
            SetNavigation(world, false);
        }

        UpdateDecisionTimers(world);
        Navigator.UpdateUI();

        // With tutorials disabled, or every clear status true, the cards are cleaned up each frame
        // and the tutorial logic below is skipped.
        if (!world.Tutorial.TutorialEnabled || world.Tutorial.TutorialClearStatus.All(s => s))
        {
            CleanUpTutorial(world);
            // Generic tutorial system not in use -> return
            return;
        }

        foreach (TutorialUi activeTutorial in _activeTutorials)
        {
            // A card's UpdateUi may call ClearTutorial, which only queues it, so this list is not
            // changed while it is being iterated.
            activeTutorial.UpdateUi(world);
        }

        // Queued cards are removed here, after the loop above, because removing from a List during
        // its own foreach throws.
        foreach (TutorialUi clearedTutorial in _clearedTutorials)
        {
            _activeTutorials.Remove(clearedTutorial);
            Navigator.Children.Remove(clearedTutorial.MinimizedButton);
            Navigator.Children.Remove(clearedTutorial.MaximizeButton);

            // The card shows its completed or failed sprite, then fades out and destroys itself.
            clearedTutorial.MarkAsCompletedAndClose(world);
        }
        // The navigator is rebuilt only when buttons were actually removed.
        if (_clearedTutorials.Count > 0) Navigator.Init();
        _clearedTutorials.Clear();


        foreach (TutorialSetting setting in _allTutorials)
        {
            // Every setting for which the world reports ShowTutorial gets a new card with a
            // delayed fade.
            if (!world.Tutorial.ShowTutorial(world, setting)) continue;

            ShowTutorial(world, setting, false);
        }
    }

    /// <summary>
    /// Only sets the minimized flag on the other cards; their panels switch on each card's next
    /// UpdateUi.
    /// </summary>
    internal void MinimizeAllExcept(TutorialUi tutorial)
    {
        foreach (TutorialUi otherTutorial in _activeTutorials)
        {
            if (otherTutorial == tutorial) continue;

            otherTutorial.Minimize();
        }
    }

    /// <summary>
    /// True whenever any button is registered, whether it belongs to a tutorial card or a decision
    /// timer.
    /// </summary>
    internal bool HasTutorialOrDecisions() => Navigator.Children.Count > 0;

    private void UpdateDecisionTimers(World world)
    {
        bool anyDecisionChange = false;

        // Stale timers are collected first and removed afterwards, since removing from
        // _activeTimers while iterating it would throw.
        List<DecisionTimer> toRemove = new List<DecisionTimer>();
        // Remove outdated ones
        foreach (DecisionTimer timer in _activeTimers)
        {
            if (!world.GlobalEvents.ActiveEvents.Contains(timer.EventData))
            {
                toRemove.Add(timer);
                anyDecisionChange = true;
            }
        }

        foreach (DecisionTimer timer in toRemove)
        {
            _activeTimers.Remove(timer);
            Navigator.Children.Remove(timer.OpenButton);
            Destroy(timer.gameObject);
        }

        // Add new ones
        foreach (GlobalEventData decisionEvent in world.GlobalEvents.ActiveEvents.Where(e => e.Config.Decision.Enabled && e.Config.Decision.Postponable))
        {
            if (_activeTimers.All(t => t.EventData != decisionEvent))
            {
                DecisionTimer newTimer = Instantiate(DecisionPrefab, DecisionHolderTransfrom);
                newTimer.Init(world, decisionEvent);

                _activeTimers.Add(newTimer);
                Navigator.Children.Add(newTimer.OpenButton);
                anyDecisionChange = true;

            }
        }

        // Update ui
        foreach (DecisionTimer timer in _activeTimers)
        {
            timer.UpdateUi(world);
        }

        // Update controls if changed
        if (anyDecisionChange) Navigator.Init();
    }

    /// <summary>
    /// Creates and registers a card. The instant path is used for restored tutorials, while the
    /// delayed path fades the card in after a wait.
    /// </summary>
    public void ShowTutorial(World world, TutorialSetting tutorial, bool instantly)
    {
        TutorialUi ui = Instantiate(TutorialPrefab, TutorialHolderTransfrom);
        ui.Init(world, tutorial);

        if (instantly)
        {
            ui.gameObject.SetActive(true);
            ui.Canvas.alpha = 1f;
        }
        else
        {
            // Fade in
            ui.gameObject.SetActive(false);

            // With the field defaults in TutorialUi, the wait is 1.5 + 0.5 + 0.05 = 2.05 seconds.
            float totalWaitTime = ui.CompletionTimer + ui.FadeTime + 0.05f;

            if (tutorial.Requirements == null || tutorial.Requirements.Length == 0)
            {
                // Don't wait at all for requirements, since none exist. 
                totalWaitTime = 0.5f;
            }

            ui.StartShowCoroutine(true, totalWaitTime);
        }

        _activeTutorials.Add(ui);

        Navigator.Children.Add(ui.MinimizedButton);
        Navigator.Children.Add(ui.MaximizeButton);

        // Rebuilds navigation so the new card's buttons can be reached.
        Navigator.Init();
    }

    public void ClearTutorial(TutorialUi tutorial)
    {
        // Cards that are not active, or are already queued, are ignored, so a card that reports
        // clear on many frames is retired once.
        if (!_activeTutorials.Contains(tutorial) || _clearedTutorials.Contains(tutorial)) return;

        _clearedTutorials.Add(tutorial);
    }

    public void SetNavigation(World world, bool enable)
    {
        // Navigation and the settings action maps are switched together.
        Navigator.enabled = enable;
        UISystem.EnableSettingsActionMaps(world, enable);
    }

    public void ToggleNavigation(World world)
    {
        SetNavigation(world, !Navigator.enabled);
    }
}
