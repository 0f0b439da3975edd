/*
 * Shows a finished housing building's calculated quality, its poison resistance from settings as a
 * signed percentage, and its bed count, refreshed every frame.
 */
using TMPro;

public class HousingSection : DetailDisplaySectionOccupant
{
	public TextMeshProUGUI QualityTotal;
	public TextMeshProUGUI PoisonResistance;
	public TextMeshProUGUI Beds;

	public override bool ShouldBeVisible(World world, FieldOccupant occupant)
	{
		return occupant.HasFunction(BuildingFunction.Housing) && occupant.State == FieldOccupantState.Complete;
	}

	public override unsafe void UpdateUi(World world, FieldOccupant occupant)
	{
		var qualityTotal = occupant.Cold->Housing.CalculatedQuality;
		QualityTotal.text = qualityTotal.ToString();

		var poisonResistance = occupant.Settings.Building.BuildingPoisonResistance;
		// F0 rounds to a whole percent, so 0.25 shows as "+ 25%".
		PoisonResistance.text = "+ " + (poisonResistance * 100f).ToString("F0") + "%";

		var beds = occupant.Settings.Building.Housing.NoOfBeds;
		Beds.text = beds.ToString();
	}
}
