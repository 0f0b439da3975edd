/*
 * Worker detail section that shows either the current task or the death details, plus status icons
 * for hunger, poisoning, homelessness and unmet needs, and a camera follow button. Init registers
 * the status buttons once, enables the section and fills it. UpdateUi does nothing while the
 * object is inactive in the hierarchy. On gamepad the selected status button shows its hover
 * object; on other input devices all status toggles are cleared. Once the camera has followed the
 * worker for a quarter day, a notification is shown.
 */
using System;
using System.Collections.Generic;
using I2.Loc;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class WorkerStatusSection : DetailDisplaySectionWorker
{
    public TextMeshProUGUI CurrentTaskText;
    public FlatHoverButton Happy;
    public FlatHoverButton Poisoned;
    public FlatHoverButton BadlyPoisoned;
    public FlatHoverButton Hungry;
    public FlatHoverButton Starving;
    public FlatHoverButton Homeless;
    public FlatHoverButton FoodQuality;
    public FlatHoverButton FoodVariety;
    public FlatHoverButton HousingQuality;
    public ExposedButton FollowWorkerButton;

    public Transform DeathSection;
    public TextMeshProUGUI DeathTimeLabel;
    public TextMeshProUGUI DeathReasonLabel;
    public TextMeshProUGUI LastActivityLabel;

    /// <summary>
    /// This list is filled only by InitStates. Init runs InitStates only while the list is empty,
    /// so the buttons are added and initialized just once.
    /// </summary>
    private List<FlatHoverButton> _stati = new List<FlatHoverButton>();

    private void InitStates() {
        _stati.Add(Happy);
        _stati.Add(Poisoned);
        _stati.Add(BadlyPoisoned);
        _stati.Add(Hungry);
        _stati.Add(Starving);
        _stati.Add(Homeless);
        _stati.Add(HousingQuality);
        _stati.Add(FoodQuality);
        _stati.Add(FoodVariety);
        FollowWorkerButton.interactable = true;
        foreach (var stati in _stati) {
            stati.Init();
        }
    }

    public override void Init(World world,  Worker worker) {
        if (_stati.Count == 0) {
            InitStates();
        }

        Enable(true);
        UpdateUi(world, worker);
        base.Init(world, worker);
    }

    public override bool ShouldBeVisible(World world, Worker worker) {
        return true;
    }

    public override void UpdateUi(World world,  Worker worker) {
        if (!gameObject.activeInHierarchy) {
            return;
        }

        DeathSection.gameObject.SetActive(worker.IsDead);
        if (worker.IsDead) {
            CurrentTaskText.SetLocalizedString(
                I2.Loc.LocalizationManager.GetTranslation("MainScene/DetailDisplay/TaskDescriptions/Dead"));
            // A reason without a case leaves DeathReasonLabel holding its previous text. None and
            // Scavenging share the generic dead text.
            switch (worker.DeathReason) {
                case EWorkerDeathReason.None:
                    DeathReasonLabel.SetLocalizedString(I2.Loc.LocalizationManager.GetTranslation("MainScene/DetailDisplay/TaskDescriptions/Dead"));
                    break;
                case EWorkerDeathReason.Starved:
                    DeathReasonLabel.SetLocalizedString(I2.Loc.LocalizationManager.GetTranslation("MainScene/DetailDisplay/TaskDescriptions/DeadStarved"));
                    break;
                case EWorkerDeathReason.Poisoned:
                    DeathReasonLabel.SetLocalizedString(I2.Loc.LocalizationManager.GetTranslation("MainScene/DetailDisplay/TaskDescriptions/DeadPoison"));
                    break;
                case EWorkerDeathReason.Scavenging:
                    DeathReasonLabel.SetLocalizedString(I2.Loc.LocalizationManager.GetTranslation("MainScene/DetailDisplay/TaskDescriptions/Dead"));
                    break;
            }
            DeathTimeLabel.SetLocalizedString(TimeSystem.GetDateString(worker.DeathTime));
            LastActivityLabel.SetLocalizedString(worker.LastTaskBeforeDeath);
        }
        else {
            // A living worker with an existing service worker shows the wait-for-doctor text ahead
            // of any task.
            if (worker.ServiceWorker != WorkerID.None && world.GetWorker(worker.ServiceWorker, out var waitOnDoctorWorker)) {
                CurrentTaskText.SetLocalizedString(I2.Loc.LocalizationManager.GetTranslation("MainScene/DetailDisplay/TaskDescriptions/WaitForDoctor"));
            }
            else if (worker.Task == null || worker.IdleTask) {
                CurrentTaskText.SetLocalizedString(I2.Loc.LocalizationManager.GetTranslation("MainScene/TopBar/PopulationDetails/Idle"));
            }
            else {
                // This shows the current subtask's description, so SubTaskIndex must be a valid
                // index into Task.
                CurrentTaskText.SetLocalizedString(worker.Task[worker.SubTaskIndex].GetDescription(world));
            }
        }

        Homeless.gameObject.SetActive(!worker.IsDead && worker.IsHomeless);
        // Hunger and poison are graded: 1 shows the mild icon, 2 or more shows the severe one, and
        // 0 shows neither.
        Hungry.gameObject.SetActive(!worker.IsDead && worker.Hunger == 1);
        Starving.gameObject.SetActive(!worker.IsDead && worker.Hunger >= 2);
        Poisoned.gameObject.SetActive(!worker.IsDead && worker.Poison == 1);
        BadlyPoisoned.gameObject.SetActive(!worker.IsDead && worker.Poison >= 2);

        //Get a list of all needs, that are currently there to fulfill, only display their stati.
        var all = world.GetCurrentNeedDictionary();
        var arr = (NeedType[]) Enum.GetValues(typeof(NeedType));
        var allNeedsFulfilled = true;
        foreach (var need in arr) {
            // A need counts as fulfilled when the dictionary is null or lacks that need, so only
            // needs currently in effect can clear allNeedsFulfilled. Need types without a case
            // here still affect Happy.
            var fulFilled = all == null || !all.ContainsKey(need) || WorkerSystem.IsNeedFulfilled(world, worker, need, all[need].ThresholdToFulfill);
            switch (need) {
                case NeedType.FoodQuality: 
                    FoodQuality.gameObject.SetActive(!worker.IsDead && !fulFilled);
                    break;
                case NeedType.FoodVariety: 
                    FoodVariety.gameObject.SetActive(!worker.IsDead && !fulFilled);
                    break; 
                case NeedType.HousingQuality: 
                    // Housing quality is not flagged for homeless workers, because the Homeless
                    // icon already covers them.
                    HousingQuality.gameObject.SetActive(!worker.IsDead && !worker.IsHomeless && !fulFilled);
                    break;
            }

            if (!fulFilled) {
                allNeedsFulfilled = false;
            }
        }
        // Happy needs zero hunger, zero poison and every active need met; Hunger 1 hides it even
        // when all needs are met.
        Happy.gameObject.SetActive(!worker.IsDead && worker.Hunger < 1 && worker.Poison < 1 && allNeedsFulfilled);

        var device = UISystem.GetCurrentInputDeviceType();
        if (device == InputDeviceType.Gamepad) {
            Navigator.UpdateUI();
            // If there is no current EventSystem, id stays null, no button matches it and every
            // toggle turns off.
            var id = EventSystem.current?.currentSelectedGameObject;
            foreach (var stati in _stati) {
                stati.Button.Toggle(id == stati.Button.gameObject);
                // A disabled button is forced off even if it holds the selection.
                if (!stati.Button.enabled) {
                    stati.Button.Toggle(false);
                }
            }
        }

        foreach (var stati in _stati) {
            if (device == InputDeviceType.Gamepad) {
                stati.HoverObject.SetActive(stati.Button.IsToggled());
            }
            else {
                stati.Button.Toggle(false);
            }
        }
        
        FollowWorkerButton.Toggle(world.CameraMovement.ForcedMovingID == (EntityID) worker.ID);
        // After a follow lasts more than a quarter of SecondsPerDay, the notification shows and
        // the start time is set to double.MaxValue. The elapsed time is then negative, so the
        // notification fires once per follow.
        if (FollowWorkerButton.IsToggled() && world.Time.Time - world.CameraMovement.ForcedMovingStartTime > Game.Settings.SecondsPerDay/4) {
            world.CameraMovement.ForcedMovingStartTime = double.MaxValue;
            UISystem.ShowNotification(world, Game.Settings.Notifications.Followed,
                "WorkerName", UISystem.GetWorkerLink(worker));
        }

        // The toggled state comes from ForcedMovingID. A press while not toggled moves the camera
        // toward this worker; a press while toggled removes the forced movement.
        if (FollowWorkerButton.Pressed()) {
            if (!FollowWorkerButton.IsToggled()) {
                world.MoveCameraTowardsOccupantPosition(worker.Position, (EntityID)worker.ID);
            } else {
                world.RemoveForcedMoving();
            }
        }
    }
}
