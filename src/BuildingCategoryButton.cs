/*
 * A toggle button for one building category. Init caches the category's buildings sorted by
 * OrderInCategory, and GetUnlockedBuildings filters that cache by research. UpdateUI toggles the
 * button on for the selected category and marks categories that still have unseen buildings.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class BuildingCategoryButton : MonoBehaviour
{
	public BuildingCategory Category;

	public ExposedButton Button;

	public Image NewlyResearchedBackground;

	private OccupantSettings[] _categoryBuildings;

	public void Init()
	{
		Button.Toggle(false);
		UITooltip tooltip = Button.GetTooltip();
		if (tooltip != null)
		{
			tooltip.TooltipRequested = delegate
			{
				tooltip.SetTooltip(Category.ToLocalizedString());
			};
		}
		// The sorted list is built only on the first Init. OrderBy is stable, so buildings with
		// equal order keep their settings order.
		if (_categoryBuildings == null)
		{
			_categoryBuildings = GetOccupantSettingsSorted(from o in Game.Settings.OccupantSettings
				where o.Type == OccupantType.Building && o.Building.BuildCategory == Category
				select o).ToArray();
		}
	}

	private IEnumerable<OccupantSettings> GetOccupantSettingsSorted(IEnumerable<OccupantSettings> buildings)
	{
		return buildings.OrderBy((OccupantSettings a) => a.Building.OrderInCategory);
	}

	public OccupantSettings[] GetUnlockedBuildings(World world)
	{
		return (from b in _categoryBuildings
			where world.Research.IsUnlocked(b)
			select b).ToArray();
	}

	public void UpdateUI(World world, BuildingCategory selectedCategory)
	{
		Button.Toggle(selectedCategory == Category);
		// Counts every building in the category, locked or not, that Research has not recorded as
		// hovered.
		NewlyResearchedBackground.gameObject.SetActive(_categoryBuildings.Count((OccupantSettings b) => !world.Research.IsHovered(b)) > 0);
	}
}
