/*
 * Acts as one entry in the building menu. Init shows a building's name, icon and whether it is
 * newly researched. UpdateUI reports hover or gamepad selection to the parent BuildingDisplay and
 * clears the new marker the first time the entry gets attention. It also flags missing
 * construction resources and starts placement when the button is pressed. Hover comes from the
 * pointer callbacks, selection from the EventSystem.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class BuildingButton : MonoBehaviour, IPointerEnterHandler, IEventSystemHandler, IPointerExitHandler
{
	public TextMeshProUGUI BuildingName;

	public Image BuildingIcon;

	public ExposedButton BuildButton;

	public Image MissingResourcesBackground;

	public Image NewResearchedBackground;

	private OccupantSettings _buildingSettings;

	private bool _isHover;

	private bool _hoverAfterResearch;

	private BuildingDisplay _parentDisplay;

	public void Init(World world, OccupantSettings occupantSettings, BuildingDisplay parent)
	{
		_buildingSettings = occupantSettings;
		_parentDisplay = parent;
		BuildingName.SetLocalizedString(_buildingSettings.Name.ToString());
		BuildingIcon.sprite = _buildingSettings.Icon;
		_isHover = false;
		// The new marker stays visible until Research reports this building as hovered.
		_hoverAfterResearch = world.Research.IsHovered(occupantSettings);
		NewResearchedBackground.gameObject.SetActive(!_hoverAfterResearch);
	}

	public void UpdateUI(World world)
	{
		bool flag = EventSystem.current.currentSelectedGameObject == BuildButton.gameObject;
		BuildingName.SetLocalizedString(_buildingSettings.Name.ToString());
		_parentDisplay.HoverBuilding(world, _buildingSettings, base.gameObject.transform.position, _isHover || flag);
		// The first hover or selection records the building in Research, and _hoverAfterResearch
		// stops this from repeating.
		if (!_hoverAfterResearch && (_isHover || flag))
		{
			world.Research.SetHoveredStatus(_buildingSettings, true);
			NewResearchedBackground.gameObject.SetActive(false);
			_hoverAfterResearch = true;
		}
		if (WorldUtil.GetMissingResourceIDs(world, _buildingSettings.Building.ConstructionCost).Length != 0)
		{
			MissingResourcesBackground.gameObject.SetActive(true);
		}
		else
		{
			MissingResourcesBackground.gameObject.SetActive(false);
		}
		if (BuildButton.Pressed())
		{
			world.Input.Reset();
			world.Input.SelectedBuildableOccupant = _buildingSettings;
			// Road buildings enter road placement and any other building enters normal placement.
			// The panel then closes unless it is pinned.
			world.StateManager.ChangeInteractionMode(world, (world.Input.SelectedBuildableOccupant.Building.HasFunction(BuildingFunction.Road) ? InteractionMode.PlacingRoad : InteractionMode.PlacingBuilding));
			if (!Game.SceneReferences.UIRoot.BuildingDisplay.GetPinned())
			{
				UISystem.ShowBuildingPanel(world, show: false);
			}
		}
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		_isHover = true;
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		_isHover = false;
	}
}
