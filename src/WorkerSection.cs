/*
 * Lets the player set how many workers a completed building should have, and shows one icon per
 * worker slot. Init rebuilds the icons to match MaxWorkerCount and shows a warning when full staff
 * is required. UpdateUi works out which changes are allowed and drives the plus and minus controls
 * by mouse or gamepad. It also cycles the camera through assigned workers and refreshes each icon
 * with its slot state.
 */
using System.Collections.Generic;
using UnityEngine;

public class WorkerSection : DetailDisplaySectionOccupant
{
    public Transform WorkerIconContainer;
    public WorkerIcon WorkerIconPrefab;
    public ExposedButton PlusButton;
    public ExposedButton MinusButton;
    public ExposedButton FocusWorkerButton;
    public GameObject FullStaffRequiredWarning;
    public GameObject LeftImage;
    public GameObject RightImage;

    private int _focusWorkedIndex;

    private List<WorkerIcon> _workerIcons = new List<WorkerIcon>();

    public override void Init(World world,  FieldOccupant occupant) {
        base.Init(world, occupant);

        // Object.Destroy takes effect after the current update, so each repeated
        // GetComponentsInChildren call returns the same old icons and the loop removes every one.
        for (int i = 0; i < WorkerIconContainer.GetComponentsInChildren<WorkerIcon>().Length; i++) {
            var toDestroy = WorkerIconContainer.GetComponentsInChildren<WorkerIcon>()[i];
            UnityEngine.Object.Destroy(toDestroy.gameObject);
        }

        _workerIcons = new List<WorkerIcon>();
        var maxWorker = occupant.Settings.Building.MaxWorkerCount;
        for (int i = 0; i < maxWorker; i++) {
            var obj = UnityEngine.Object.Instantiate(WorkerIconPrefab, WorkerIconContainer);
            obj.Init();
            _workerIcons.Add(obj);
        }

        FullStaffRequiredWarning.SetActive(FieldOccupantUtil.FullStaffRequired(occupant));

        _focusWorkedIndex = 0;
    }

    public override bool ShouldBeVisible(World world, FieldOccupant occupant) {
        return occupant.Settings.Type == OccupantType.Building && occupant.State == FieldOccupantState.Complete && occupant.Settings.Building.MaxWorkerCount > 0;
    }

    public override unsafe void UpdateUi(World world, FieldOccupant occupant) {
        var maxWorkerCount = occupant.Settings.Building.MaxWorkerCount;
        var minWorkerCount = occupant.Settings.Building.MinWorkerCount;
        var fullStaff = FieldOccupantUtil.FullStaffRequired(occupant);
        var allowScheduling = !FieldOccupantUtil.IsOnMission(occupant);
        // Adding is allowed when not on a mission and either below the maximum without a
        // full-staff rule, or at zero; under full staff only 0 can grow. Removing is allowed above
        // the minimum without full staff, or at the maximum.
        var canAdd = allowScheduling && ((!fullStaff && occupant.TargetWorkerCount < maxWorkerCount) || occupant.TargetWorkerCount <= 0);
        var canRemove = allowScheduling && ((!fullStaff && occupant.TargetWorkerCount > minWorkerCount) || occupant.TargetWorkerCount == maxWorkerCount);

        var plusButtonIsInteractable = canAdd;
        var minusButtonIsInteractable = canRemove;

        PlusButton.interactable = plusButtonIsInteractable;
        MinusButton.interactable = minusButtonIsInteractable;

        // With a gamepad and an enabled navigator, the on-screen buttons are hidden and the
        // Plus/Minus inputs act instead. Arrow images appear only where a change is allowed.
        var activateGamePad = UISystem.GetCurrentInputDeviceType() == InputDeviceType.Gamepad && Navigator.enabled;
        LeftImage.SetActive(activateGamePad && canRemove);
        RightImage.SetActive(activateGamePad && canAdd);
        MinusButton.SetActive(!activateGamePad);
        PlusButton.SetActive(!activateGamePad);

        // Full-staff buildings step by the whole crew; with a maximum of 4, plus goes 0→4 and
        // minus goes 4→0. Other buildings step by 1. Both are clamped to 0..max before the byte
        // cast.
        var addNumber = fullStaff ? maxWorkerCount : 1;
        if (PlusButton.Pressed() || (activateGamePad && plusButtonIsInteractable && UISystem.GetButton(UIButton.Plus).ReleasedThisFrame())) {
            occupant.TargetWorkerCount = (byte) Mathf.Min(occupant.TargetWorkerCount + addNumber, maxWorkerCount);
        }

        if (MinusButton.Pressed() || (activateGamePad && minusButtonIsInteractable && UISystem.GetButton(UIButton.Minus).ReleasedThisFrame())) {
            occupant.TargetWorkerCount = (byte)  Mathf.Max(occupant.TargetWorkerCount - addNumber, 0);
        }

        if (FocusWorkerButton.Pressed() && occupant.WorkerCount > 0) {
            if (world.GetWorker(occupant.Workers[_focusWorkedIndex], out var worker)) {
                world.MoveCameraTowardsOccupantPosition(worker.Position, (EntityID) worker.ID);
            }
            // Each press focuses the next assigned worker; with 3 workers the index runs 0, 1, 2,
            // 0.
            _focusWorkedIndex = (_focusWorkedIndex + 1) % occupant.WorkerCount;
        }

        // Icon i gets whether slot i is within the target and whether it has a worker. With target
        // 3 and 2 workers, slots 0 and 1 get true/true, slot 2 true/false, and later slots
        // false/false.
        for (int i = 0; i < _workerIcons.Count; i++) {
            Worker worker = null;
            if (occupant.WorkerCount > i && world.GetWorker(occupant.Workers[i], out var tmpWorker)) {
                worker = tmpWorker;
            }
            _workerIcons[i].UpdateUi(world, worker, occupant.TargetWorkerCount > i, occupant.WorkerCount > i, occupant.Disabled);
        }
    }
}
