/*
 * Lets the player pick the worker job type focus of a completed building that has the worker
 * management function. Init fills the chooser with every WorkerJobType value and selects the
 * occupant's current one. While the chooser is active in the hierarchy, UpdateUi applies the
 * chooser's selection to the occupant on each call.
 */
using System.Linq;
using UnityEngine;

public class WorkerManagementSection : DetailDisplaySectionOccupant
{
    public ValueChooser JobTypeChooser;

    public override unsafe void Init(World world,  FieldOccupant occupant) {
        base.Init(world, occupant);
        JobTypeChooser.Init(I2.Loc.LocalizationManager.GetTermTranslation("MainScene/DetailDisplay/WorkerManagement/Focus"),((WorkerJobType[])System.Enum.GetValues(typeof(WorkerJobType))).OfType<WorkerJobType>().ToList());
        JobTypeChooser.SetSelectedValue(occupant.Cold->WorkerJobType);
        JobTypeChooser.gameObject.SetActive(true);
    }

    public override bool UseNavigator() {
        return JobTypeChooser.IsActive();
    }

    public override void UpdateUi(World world,  FieldOccupant occupant) {
        if (JobTypeChooser.gameObject.activeInHierarchy) {
            JobTypeChooser.UpdateUi();
            // The pattern match skips the switch when the selected value is null or not a
            // WorkerJobType.
            if (JobTypeChooser.GetSelectedValue() is WorkerJobType type) {
                occupant.SwitchWorkerJobType(world, type);
            }
        }
    }

    public override bool ShouldBeVisible(World world, FieldOccupant occupant) {
        return occupant.Settings.Type == OccupantType.Building && occupant.State == FieldOccupantState.Complete && occupant.HasFunction(BuildingFunction.WorkerManagement);
    }
}
