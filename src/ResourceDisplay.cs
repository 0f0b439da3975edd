/*
 * Builds one ResourceBox per configured resource, ordered by SortOrder. A gamepad navigator moves
 * through their tooltips only while focus is given through SetFocus. Init destroys any existing
 * boxes first. UpdateUi hides the bar in animal camera mode or when the UI is hidden, handles
 * cancel while focused and refreshes every box.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;

public class ResourceDisplay : UIComponent
{
    private const int CancelActionId = GameActions.Action.Reset;

    public ResourceBox ResourceBoxPrefab;

    private List<ResourceBox> _resourceList;

    public SelectableNavigator ResourceNavigator;

    public override void Init(World world)
    {
        foreach (var child in GetComponentsInChildren<ResourceBox>())
            Destroy(child.gameObject);

        _resourceList = new List<ResourceBox>();

        var settings = Game.Settings.Resources.ToArray();
        // Array.Sort is not stable, so resources with equal SortOrder can appear in either order.
        Array.Sort(settings, (i, o) => i.SortOrder.CompareTo(o.SortOrder));
        
        for (byte i = 0; i < settings.Length; ++i)
        {
            var resource = Instantiate(ResourceBoxPrefab, transform);
            resource.InitFromGlobalResource(world, settings[i].ResourceID);
            _resourceList.Add(resource);

            // Only boxes that have a gamepad tooltip join the navigation.
            if (resource.GamepadTooltip != null)
                ResourceNavigator.Children.Add(resource.GamepadTooltip);
			
        }

        ResourceNavigator.Init();
        // The display starts without focus.
        ResourceNavigator.enabled = false;
    }

    /// <summary>
    /// The action maps and the navigator are switched together; HasFocus reads only the navigator,
    /// so the two must stay in step.
    /// </summary>
    public void SetFocus(World world, bool enable)
    {
        UISystem.EnableSettingsActionMaps(world, enable);
        ResourceNavigator.enabled = enable;
    }

    public bool HasFocus()
    {
        return ResourceNavigator.enabled;
    }

    public override void UpdateUi(World world)
    {
        if (ResourceNavigator.enabled)
        {
            ResourceNavigator.UpdateUI();
            // Releasing the cancel action gives focus back.
            if (UISystem.GetButton(CancelActionId).ReleasedThisFrame())
                SetFocus(world, false);
        }


        // The boxes below are still updated even when the bar is deactivated here.
        gameObject.SetActive(world.CameraMovement.CameraMode != CameraMode.Animal &&
                             !Game.SceneReferences.UIRoot.UIHidden);

        foreach (var resourceBox in _resourceList)
            resourceBox.UpdateUiGlobal(world);
    }
}
