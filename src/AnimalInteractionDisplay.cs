/*
 * Builds and refreshes the animal-view panel of creature commands and missions. Init creates one
 * category tab per AnimalMissionCategory value and one horn button per configured horn command.
 * Each UpdateUi then hides the panel outside the animal camera, shows the horn buttons only while
 * a completed horn tower exists, and rebuilds the mission buttons whenever the count of eligible
 * mission buildings changes or the category changes. The navigator's children are rebuilt with the
 * mission buttons, horn buttons first, and focus is dropped on cancel or when the panel hides.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Animal-view panel with what the player can ask of the creature: the horn commands (once a horn
/// tower stands) and the creature missions of the mission buildings that are run from this view,
/// one tab per mission category.
/// </summary>
public class AnimalInteractionDisplay : UIComponent
{
    /// <summary>
    /// Action ID for cancel, which gives the gamepad focus back.
    /// </summary>
    private const int CancelActionId = GameActions.Action.Reset;

    public AnimalHornCommandButton HornCommandPrefab;
    public Transform HornCommandParent;
    public AnimalMissionButton MissionButtonPrefab;
    public Transform MissionButtonParent;
    public ExposedButton CategoryButtonPrefab;
    public Transform CategoryButtonParent;
    public TMPro.TextMeshProUGUI NoHornTowerHint;
    public TranslationTerm NoHornTowerTerm = new TranslationTerm("MainScene/AnimalInteraction/NoHornTower");
    public SelectableNavigator Navigator;

    private readonly List<AnimalHornCommandButton> _hornButtons = new List<AnimalHornCommandButton>();
    private readonly List<AnimalMissionButton> _missionButtons = new List<AnimalMissionButton>();
    private readonly List<ExposedButton> _categoryButtons = new List<ExposedButton>();
    /// <summary>
    /// Starts at the enum default, Feed, and is reset to it in Init.
    /// </summary>
    private AnimalMissionCategory _category;
    private bool _hasHornTower;
    /// <summary>
    /// -1 means "not counted yet": a real count is never negative, so the next UpdateUi always
    /// differs from it and rebuilds the mission buttons.
    /// </summary>
    private int _missionBuildingCount = -1;

    public bool HasFocus => Navigator.enabled;

    public override void Init(World world)
    {
        foreach (var button in _categoryButtons)
        {
            Destroy(button.gameObject);
        }
        _categoryButtons.Clear();

        // The tabs follow the enum's value order, which UpdateUi relies on when it maps tab index
        // i back to a category.
        foreach (AnimalMissionCategory category in Enum.GetValues(typeof(AnimalMissionCategory)))
        {
            var button = Instantiate(CategoryButtonPrefab, CategoryButtonParent);
            button.name = category.ToString();
            var label = button.GetComponentInChildren<TMPro.TextMeshProUGUI>();
            if (label != null)
            {
                HelperMethods.SetLocalizedString(label, category.ToLocalizedString());
            }
            _categoryButtons.Add(button);
        }

        foreach (var command in Game.Settings.HornCommands)
        {
            var button = Instantiate(HornCommandPrefab, HornCommandParent);
            button.name = command.name;
            button.Init(world, command);
            _hornButtons.Add(button);
        }

        // Forces a mission-button rebuild on the first update after Init, and starts the view on
        // the first category, without focus.
        _missionBuildingCount = -1;
        _category = default;
        Navigator.Init();
        Navigator.enabled = false;
    }

    /// <summary>
    /// Without the optional flag the settings action maps are left as they are, e.g. when the
    /// caller is closing every panel at once.
    /// </summary>
    public void SetFocus(World world, bool focus, bool switchActionMaps = true)
    {
        if (switchActionMaps)
        {
            UISystem.EnableSettingsActionMaps(world, focus);
        }
        Navigator.enabled = focus;
    }

    public void SelectCategory(World world, AnimalMissionCategory category)
    {
        if (_category != category)
        {
            _category = category;
            // Invalidating the count makes the next UpdateUi rebuild the buttons for the new
            // category, even though no building changed.
            _missionBuildingCount = -1;
        }
    }

    public override void UpdateUi(World world)
    {
        bool visible = world.CameraMovement.CameraMode == CameraMode.Animal && !Game.SceneReferences.UIRoot.UIHidden;
        if (gameObject.activeSelf != visible)
        {
            gameObject.SetActive(visible);
        }
        if (!visible)
        {
            // Hiding the panel while it has focus also gives the action maps back, so input is not
            // left captured by a hidden panel.
            if (Navigator.enabled)
            {
                SetFocus(world, false);
            }
            return;
        }

        for (var i = 0; i < _categoryButtons.Count; i++)
        {
            // Index i matches the order the tabs were created in Init, so tab i selects the i-th
            // enum value.
            var category = (AnimalMissionCategory) Enum.GetValues(typeof(AnimalMissionCategory)).GetValue(i);
            if (_categoryButtons[i].Pressed())
            {
                SelectCategory(world, category);
            }
            _categoryButtons[i].Toggle(category == _category);
        }

        // Only completed horn towers count; one under construction keeps the hint showing and the
        // horn buttons hidden.
        _hasHornTower = WorldUtil.GetFieldOccupantCount(world,
            o => o.HasFunction(BuildingFunction.HornTower) && o.State == FieldOccupantState.Complete) > 0;
        NoHornTowerHint.gameObject.SetActive(!_hasHornTower);
        if (!_hasHornTower)
        {
            HelperMethods.SetLocalizedString(NoHornTowerHint, NoHornTowerTerm.ToString());
        }
        foreach (var button in _hornButtons)
        {
            button.gameObject.SetActive(_hasHornTower);
            if (_hasHornTower)
            {
                button.UpdateUi(world);
            }
        }

        int buildingCount = WorldUtil.GetFieldOccupantCount(world, o => o.HasFunction(BuildingFunction.AnimalMissionGiver) &&
            o.State == FieldOccupantState.Complete && !o.Settings.Building.Mission.ShowInStrategyView);
        // Rebuilds only when the number of eligible buildings changes, e.g. 1 to 2 when a second
        // feeding building completes; otherwise the existing buttons are just refreshed.
        if (buildingCount != _missionBuildingCount)
        {
            _missionBuildingCount = buildingCount;
            RebuildMissionButtons(world);
        }

        foreach (var button in _missionButtons)
        {
            button.UpdateUi(world, GetAggregator(world, button));
        }

        if (Navigator.enabled)
        {
            Navigator.UpdateUI();
            if (UISystem.GetButton(CancelActionId).ReleasedThisFrame())
            {
                SetFocus(world, false);
            }
        }
    }

    private static bool IsAnimalViewMissionBuilding(FieldOccupant_Hot o)
    {
        return o.HasFunction(BuildingFunction.AnimalMissionGiver) && o.State == FieldOccupantState.Complete &&
               !o.Settings.Building.Mission.ShowInStrategyView;
    }

    /// <summary>
    /// One button per mission of the selected category, for every kind of mission building that
    /// stands; the button sends whichever of those buildings is ready.
    /// </summary>
    private void RebuildMissionButtons(World world)
    {
        foreach (var button in _missionButtons)
        {
            Destroy(button.gameObject);
        }
        _missionButtons.Clear();
        // The navigator's children are rebuilt in full: horn buttons first, then the new mission
        // buttons.
        Navigator.Children.Clear();

        foreach (var button in _hornButtons)
        {
            Navigator.Children.Add(button.Button);
        }

        var buildingKinds = new List<OccupantSettings>();
        var iterator = world.FieldOccupants.GetIterator(IsAnimalViewMissionBuilding);
        while (iterator.Next())
        {
            var settings = iterator.Current.Settings;
            // Keeps one entry per building kind and only the selected category, so two standing
            // buildings of the same kind give one set of mission buttons.
            if (!buildingKinds.Contains(settings) && settings.Building.Mission.Category == _category)
            {
                buildingKinds.Add(settings);
            }
        }

        foreach (var settings in buildingKinds)
        {
            foreach (var mission in settings.Building.Mission.Missions)
            {
                var button = Instantiate(MissionButtonPrefab, MissionButtonParent);
                button.name = mission.name;
                // With FieldOccupantID.None the button is not tied to one building; at each update
                // it picks a ready building of this kind.
                button.Init(world, this, settings, mission, FieldOccupantID.None);
                _missionButtons.Add(button);
                Navigator.Children.Add(button.Button);
            }
        }

        // The rebuild leaves the focus state as it was before re-initialising the navigator.
        bool enabled = Navigator.enabled;
        Navigator.Init();
        Navigator.enabled = enabled;
    }

    /// <summary>
    /// The stock of the mission's resources at the building the button would send.
    /// </summary>
    private unsafe ResourceAggregator GetAggregator(World world, AnimalMissionButton button)
    {
        var resources = button.Mission.RequiredResources;
        var squad = button.GetSquad(world);
        var aggregator = new ResourceAggregator(squad, resources.Length);
        // When no building is found (for instance the squad is None), the aggregator is returned
        // without its stock filled in.
        if (!world.GetFieldOccupant(squad, out var occupant))
        {
            return aggregator;
        }

        for (var j = 0; j < resources.Length; j++)
        {
            // Reads the stock from the resource slot at the building's position, one entry per
            // required resource, in the mission's order.
            var slot = world.ResourceSlot(resources[j].Resource.ResourceID, occupant.Position);
            aggregator.Resources[j].amount = slot->Amount;
            aggregator.Resources[j].resourceID = resources[j].Resource.ResourceID;
        }
        return aggregator;
    }
}
