/*
 * Shows one movement-state requirement as an icon and a label, and hides itself while the
 * requirement is met. Init stores the full list of allowed states, shows the icon for the given
 * state, and labels it with the matching horn command's name. UpdateCondition then re-checks that
 * list against the world each time it is called.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class AnimalMovementStateBox : MonoBehaviour
{
    public Image ConditionImage;
    public TextMeshProUGUI ConditionText;

    private List<AnimalMovementState> _allAllowedStates;

    internal void InitFromMovementCondition(World world, AnimalMovementState[] allAllowed, AnimalMovementState currentState)
    {
        // A copy is kept because the same full list is checked on every update, not just the
        // single state this box shows.
        _allAllowedStates = allAllowed.ToList();

        // The enum's byte value is used directly as the index into the icon array, so the icon
        // array must follow the enum's order.
        ConditionImage.sprite = Game.Settings.IconSettings.MovementStateIcons[(byte)currentState].Sprite;
        ConditionImage.gameObject.SetActive(true);
        // If no horn command targets this state, the enum name is used as the label instead.
        AnimalHornCommand settings = Game.Settings.HornCommands.FirstOrDefault(hc => hc.DesiredMovementState == currentState);
        HelperMethods.SetLocalizedString(ConditionText, (settings != null) ? settings.Name.ToString() : currentState.ToString());
        UpdateCondition(world);
    }

    public void UpdateCondition(World world)
    {
        // The box is visible only while the allowed states are not valid.
        gameObject.SetActive(!ConditionHelper.AreValid(_allAllowedStates, world));
    }
}
