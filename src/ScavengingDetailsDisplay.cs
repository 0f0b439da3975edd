using TMPro;

/// <summary>
/// Top-bar drop-down with the scavenging parties: buildings that send them and how many are free.
/// </summary>
public class ScavengingDetailsDisplay : CloseableUIComponent
{
    public TextMeshProUGUI BuildingsLabel;
    public TextMeshProUGUI AvailableLabel;
    public TextMeshProUGUI DistanceLabel;

    public override void Init(World world)
    {
        Show(false);
    }

    public override void UpdateUi(World world)
    {
        if (!IsShown())
        {
            return;
        }

        BuildingsLabel.text = FieldOccupantSystem.GetNumberOfScavengingBuildings(world).ToString();
        AvailableLabel.text = FieldOccupantSystem.GetNumberOfAvailableScavengingSquads(world).ToString();
        HelperMethods.SetLocalizedString(DistanceLabel, WorldMapSystem.GetDistanceString(world.WorldMap.DistanceTravelled));
    }
}
