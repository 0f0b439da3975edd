/*
 * Fills the tooltip for a building button. Init sets the description, durability, construction
 * cost and position once. UpdateUI refreshes which cost resources are missing and shows the
 * missing-resources label when there are any.
 */
using I2.Loc;
using TMPro;
using UnityEngine;

public class BuildingButtonTooltip : MonoBehaviour
{
	public TextMeshProUGUI BuildingDescription;

	public TextMeshProUGUI DurabilityLabel;

	public TextMeshProUGUI CostLabel;

	public ResourceGrid BuildingCostGrid;

	public TextMeshProUGUI MissingResourcesLabel;

	private OccupantSettings _buildingSettings;

	public void Init(World world, OccupantSettings occupantSettings, Vector2 position)
	{
		_buildingSettings = occupantSettings;
		BuildingDescription.SetLocalizedString(_buildingSettings.GetDescription());
		// Indestructable buildings show a translated term in place of a durability number.
		DurabilityLabel.text = (occupantSettings.Building.Indestructable ? LocalizationManager.GetTranslation("MainScene/BuildingMenu/Indestructable") : occupantSettings.Building.Durability.ToLocalizedString());
		// The cost caption is hidden for buildings with no construction cost.
		CostLabel.gameObject.SetActive(_buildingSettings.Building.ConstructionCost.Length != 0);
		BuildingCostGrid.InitFromCost(world, _buildingSettings.Building.ConstructionCost);
		base.gameObject.transform.position = position;
	}

	public void UpdateUI(World world)
	{
		// Skips work while the tooltip is hidden or before Init has supplied a building.
		if (!base.gameObject.activeInHierarchy)
		{
			return;
		}
		if (_buildingSettings == null)
		{
			return;
		}
		ResourceID[] missingResourceIDs = WorldUtil.GetMissingResourceIDs(world, _buildingSettings.Building.ConstructionCost);
		BuildingCostGrid.UpdateUiResourceAmount(world, missingResourceIDs);
		if (missingResourceIDs.Length != 0)
		{
			MissingResourcesLabel.gameObject.SetActive(true);
		}
		else
		{
			MissingResourcesLabel.gameObject.SetActive(false);
		}
	}
}
