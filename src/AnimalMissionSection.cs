/*
 * Lists an animal-mission building's missions as buttons and gives each button the current stock
 * of that mission's required resources. Init rebuilds one button per configured mission, in
 * mission order, and adds each to the section navigator. UpdateUi then walks the missions by the
 * same index, so Init must have rebuilt the buttons for the current occupant first.
 */
using System.Collections.Generic;
using UnityEngine;

public class AnimalMissionSection : DetailDisplaySectionOccupant
{
    public AnimalMissionButton ButtonPrefab;
    public Transform ButtonHolder;

    /// <summary>
    /// Parallel to Missions: entry i is the button for mission i, which UpdateUi depends on.
    /// </summary>
    private List<AnimalMissionButton> _buttons = new List<AnimalMissionButton>();
    
    public override bool ShouldBeVisible(World world, FieldOccupant occupant)
    {
        if (occupant.HasFunction(BuildingFunction.AnimalMissionGiver) && 
            occupant.Settings.Building.Mission.ShowInStrategyView &&
            occupant.State == FieldOccupantState.Complete)
        {
            return true;
        }

        return false;
    }

    public override void Init(World world, FieldOccupant occupant)
    {
        base.Init(world, occupant);
        // Both the list and the navigator are emptied before the old buttons are destroyed, so
        // neither keeps entries from a previous selection.
        _buttons.Clear();
        Navigator.Children.Clear();
        foreach (Transform child in ButtonHolder)
        {
            Destroy(child.gameObject);
        }
        var missions = occupant.Settings.Building.Mission.Missions;
        for (int i = 0; i < missions.Length; i++)
        {
            var button = Instantiate(ButtonPrefab, ButtonHolder);
            button.Init(world, null, occupant.Settings, missions[i], occupant.ID);
            _buttons.Add(button);
            Navigator.Children.Add(button.Button);
        }
        Navigator.Init();
    }

    public override unsafe void UpdateUi(World world, FieldOccupant occupant)
    {
        Navigator.UpdateUI();
        for (int i = 0; i < occupant.Settings.Building.Mission.Missions.Length; i++)
        {
            var resources = occupant.Settings.Building.Mission.Missions[i].RequiredResources;
            // Builds one aggregator per mission, sized to its required-resource list and filled
            // with the amount in each resource's slot at the building's position.
            var agg = new ResourceAggregator(occupant.ID, resources.Length);
            for (var j = 0; j < resources.Length; j++)
            {
                var slot = world.ResourceSlot(resources[j].Resource.ResourceID, occupant.Position);
                agg.Resources[j].amount = slot->Amount;
                agg.Resources[j].resourceID = resources[j].Resource.ResourceID;
            }
            _buttons[i].UpdateUi(world, new[] { agg });
        }
    }
}
