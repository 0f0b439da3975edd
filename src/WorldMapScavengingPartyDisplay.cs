/*
 * Keeps one party button per scavenging building while in overview mode, and shows the distance
 * travelled. The buttons are rebuilt whenever the list is empty or its count differs from the
 * building count, and every button is updated each frame.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class WorldMapScavengingPartyDisplay : UIComponent
{
    public Image ListBackground;
    public TextMeshProUGUI TravelText;

    public Transform PartyButtonContainer;
    public ScavengingPartyButton PartyButtonPrefab;

    private List<ScavengingPartyButton> _partyButtons;

    public override void Init(World world)
    {
        _partyButtons = new List<ScavengingPartyButton>();
    }

    public override void UpdateUi(World world)
    {
        if (world.CameraMovement.CameraMode != CameraMode.Overview)
        {
            // Clearing the list outside overview forces a full rebuild when overview resumes.
            _partyButtons.Clear();
            return;
        }

        // An empty list also triggers a rebuild, so with zero buildings the buttons are rebuilt
        // every frame.
        if (_partyButtons.Count <= 0 ||
            _partyButtons.Count != FieldOccupantSystem.GetNumberOfScavengingBuildings(world))
        {
            FillUpPartyButtons(world);
        }

        foreach (ScavengingPartyButton partyButton in _partyButtons)
        {
            partyButton.UpdateUI(world);
        }

        string distanceString = WorldMapSystem.GetDistanceString(world.WorldMap.DistanceTravelled);
        HelperMethods.SetLocalizedString(TravelText, distanceString);
    }

    public void FillUpPartyButtons(World world)
    {
        _partyButtons.Clear();
        // Only children that carry a ScavengingPartyButton are destroyed, so other children of the
        // container are kept.
        foreach (Transform child in PartyButtonContainer)
        {
            if (child.gameObject.GetComponent<ScavengingPartyButton>() != null)
            {
                Destroy(child.gameObject);
            }
        }

        List<FieldOccupant> squads = FieldOccupantSystem.GetScavengingBuildings(world);
        ListBackground.enabled = squads.Count > 0;
        foreach (FieldOccupant squad in squads)
        {
            ScavengingPartyButton button = Instantiate(PartyButtonPrefab, PartyButtonContainer);
            button.Init(squad.ID);
            _partyButtons.Add(button);
        }
    }
}
