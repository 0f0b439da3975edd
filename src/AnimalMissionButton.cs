/*
 * Builds and runs one mission button on the animal view. Init fills the labels and a cost text
 * from the mission's required resources. Each update derives the cooldown from the per-mission
 * cooldown kept on the creature, totals the available stock from the given aggregators, and finds
 * a sending building. It shows at most one status and enables the button only when everything
 * allows it. A press records the cooldown, sends the building's workers and redraws the fill at
 * once.
 */
using TMPro;

/// <summary>
/// Starts one creature mission (feed, heal, pet, detox) from a mission building. Without a fixed
/// building the first ready one that offers the mission is sent. Needs the mission's resources at
/// the building and respects the mission's shared cooldown.
/// </summary>
public class AnimalMissionButton : AnimalInteractionButton
{
    public TextMeshProUGUI CostLabel;
    public TextMeshProUGUI StatusLabel;

    public TranslationTerm NotReadyTerm = new TranslationTerm("MainScene/AnimalInteraction/NotReady");
    public TranslationTerm MissingResourcesTerm = new TranslationTerm("MainScene/AnimalInteraction/MissingResources");
    public TranslationTerm RunningTerm = new TranslationTerm("MainScene/AnimalInteraction/Running");

    public AnimalMission Mission { get; private set; }
    public OccupantSettings Building { get; private set; }

    private AnimalInteractionDisplay _parent;
    private FieldOccupantID _occupantId;

    public void Init(World world, AnimalInteractionDisplay parent, OccupantSettings building, AnimalMission mission, FieldOccupantID occupantId)
    {
        _parent = parent;
        Building = building;
        Mission = mission;
        _occupantId = occupantId;
        HelperMethods.SetLocalizedString(NameLabel, mission.Title.ToString());
        HelperMethods.SetLocalizedString(DescriptionLabel, mission.Description.ToString());

        // Builds a cost text such as "2 Wood 1 Stone " from amount and name pairs, trimmed of its
        // trailing space.
        var cost = string.Empty;
        foreach (var resource in mission.RequiredResources)
        {
            cost += $"{resource.Amount} {resource.Resource.Name} ";
        }
        CostLabel.text = cost.Trim();
    }

    /// <summary>
    /// The building this button sends: the fixed one, or the first ready building with the
    /// mission.
    /// </summary>
    public FieldOccupantID GetSquad(World world)
    {
        // A fixed building, set in Init, is always used as it is, without a readiness check here.
        if (_occupantId != FieldOccupantID.None)
        {
            return _occupantId;
        }

        var building = Building;
        // Searches only buildings of the same kind as this button's.
        return FieldOccupantSystem.GetAvailableAnimalMissionSquad(world, Mission, o => o.Settings == building);
    }

    /// <summary>
    /// The aggregators hold the stock at the building for the mission's required resources.
    /// </summary>
    public override void UpdateUi(World world, params ResourceAggregator[] aggregators)
    {
        // The cooldown is looked up by mission ID on the creature, so every button for the same
        // mission shows the same cooldown.
        var cooldown = world.Animal.AnimalMissionCooldowns[Mission.ID];
        if (cooldown.IsActive(world.Time.Time))
        {
            // Without forcing, the fill is redrawn by the base update on the next line.
            SetOnCoolDown(cooldown.StartTime, (float) cooldown.Cooldown, force: false);
        }
        base.UpdateUi(world, aggregators);

        // Totals matching entries over all aggregators; e.g. 3 required and 2 in stock sets the
        // flag to false.
        bool enoughResources = true;
        foreach (var required in Mission.RequiredResources)
        {
            int available = 0;
            foreach (var aggregator in aggregators)
            {
                foreach (var entry in aggregator.Resources)
                {
                    if (entry.resourceID == required.Resource.ResourceID)
                    {
                        available += entry.amount;
                    }
                }
            }
            enoughResources &= available >= required.Amount;
        }

        var squad = GetSquad(world);
        bool ready = squad != FieldOccupantID.None && world.GetFieldOccupant(squad, out var occupant) &&
                     FieldOccupantSystem.IsReadyForAnimalMission(world, occupant);
        bool onCooldown = cooldown.IsActive(world.Time.Time);

        // Only one reason is shown, in priority order: running, then not ready, then missing
        // resources.
        string status = string.Empty;
        if (onCooldown)
            status = RunningTerm.ToString();
        else if (!ready)
            status = NotReadyTerm.ToString();
        else if (!enoughResources)
            status = MissingResourcesTerm.ToString();
        HelperMethods.SetLocalizedString(StatusLabel, status);
        StatusLabel.gameObject.SetActive(!string.IsNullOrEmpty(status));

        Button.interactable = ready && enoughResources && !onCooldown && !world.IsGameOver;
        if (Button.Pressed() && Button.interactable && world.GetFieldOccupant(squad, out var building))
        {
            // Records the start, length and requesting building in the mission's cooldown before
            // the workers are sent.
            cooldown.StartTime = world.Time.Time;
            cooldown.Cooldown = Mission.Cooldown;
            cooldown.Requester = squad;
            FieldOccupantSystem.SendWorkersOnAnimalMission(world, building, Mission);
            SetOnCoolDown(world.Time.Time, Mission.Cooldown, force: true);
        }
    }
}
