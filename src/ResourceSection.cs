/*
 * Shows an occupant's resource grid with an Inventory or Resource title. ShouldBeVisible accepts
 * several independent cases, and the first that matches returns true. UpdateUi refreshes the grid
 * each call and hides the title when the grid has nothing to show.
 */
using I2.Loc;
using TMPro;
using UnityEngine;

public class ResourceSection : DetailDisplaySectionOccupant
{
    public TextMeshProUGUI Title;
    public ResourceGrid ResourceGrid;

    public override void Init(World world, FieldOccupant occupant)
    {
        base.Init(world, occupant);
        // The harvested flag is handed to the grid so it can build itself differently for
        // harvested plants.
        var isharvested = occupant.HasFunction(PlantFunction.Harvested);
        ResourceGrid.InitFromOccupant(world, occupant, isharvested);
    }

    public override bool ShouldBeVisible(World world, FieldOccupant occupant)
    {
        if (occupant.Settings.Type == OccupantType.Building)
        {
            if (occupant.State == FieldOccupantState.Complete || occupant.State == FieldOccupantState.Damaged)
            {
                // A storage building only qualifies here while disabled; StorageSection accepts
                // the same building only while enabled, so the two sections take turns.
                if (
                    occupant.HasFunction(BuildingFunction.Collection) ||
                    occupant.HasFunction(BuildingFunction.Plantation) ||
                    occupant.HasFunction(BuildingFunction.Production) ||
                    occupant.HasFunction(BuildingFunction.Scavenging) ||
                    occupant.HasFunction(BuildingFunction.Gathering) ||
                    occupant.HasFunction(BuildingFunction.Mining) ||
                    occupant.HasFunction(BuildingFunction.AnimalMissionGiver) ||
                    occupant.Settings.Building.CanUseTool() ||
                    (occupant.HasFunction(BuildingFunction.Storage) && occupant.Disabled) ||
                    occupant.HasLimitedCharges())
                {
                    return true;
                }
            }
        }

        // This check has no occupant type condition, so any occupant whose plant settings carry
        // the Tool function is accepted, whatever its state.
        if (occupant.Settings.Plant.HasFunction(PlantFunction.Tool))
        {
            return true;
        }

        if (occupant.Settings.Type == OccupantType.Plant)
        {
            if (occupant.State == FieldOccupantState.Complete || occupant.State == FieldOccupantState.Deconstruction)
            {
                // A harvested plant without collectable resources stays hidden, since its grid
                // would be empty.
                if (occupant.HasFunction(PlantFunction.Harvested) && occupant.Settings.Plant.Collectable.Resources.Length > 0)
                {
                    return true;
                }
            }
        }
        
        if (occupant.Settings.Type == OccupantType.ResourceStack)
        {
            return true;
        }

        return false;
    }

    public override void UpdateUi(World world, FieldOccupant occupant)
    {
        HelperMethods.SetLocalizedString(Title, occupant.Type == OccupantType.Building ? LocalizationManager.GetTermTranslation("MainScene/DetailDisplay/Inventory") : LocalizationManager.GetTermTranslation("MainScene/DetailDisplay/Resource"));
        // The building flag and the Input selector tell the grid which amounts to read for each
        // resource.
        ResourceGrid.UpdateUi(world, occupant.Type == OccupantType.Building, r => r.Input);

        // The title is hidden when the grid has nothing to show.
        Title.gameObject.SetActive(!ResourceGrid.IsEmpty());
    }
}
