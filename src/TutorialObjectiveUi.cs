/*
 * Displays one tutorial objective row and refreshes its text, cleared icon and optional amount
 * text from the objective each frame.
 */
using TMPro;
using UnityEngine;

public class TutorialObjectiveUi : MonoBehaviour
{
    public GameObject       ClearedIcon     = default;
    public TextMeshProUGUI  ObjectiveText   = default;
    public TextMeshProUGUI  AmountText      = default;

    public ITutorialObjective Objective { get; private set; }

    public void Init(World world, ITutorialObjective objective)
    {
        Objective = objective;
        ClearedIcon.SetActive(false);
        // Plain text is set here; UpdateUi later replaces it through SetLocalizedString.
        ObjectiveText.text = Objective.GetObjectiveText(world);
    }

    public void UpdateUi(World world)
    {
        bool fullfilled = Objective.WasFulfilled(world);
        ClearedIcon.SetActive(fullfilled);
        AmountText.gameObject.SetActive(false);

        ObjectiveText.SetLocalizedString(Objective.GetObjectiveText(world));

        // A fulfilled objective shows only its icon; the amount text is blanked and stays hidden.
        if (fullfilled)
        {
            AmountText.text = "";
            return;
        }

        string amountText = Objective.GetAmountText(world);
        // Whitespace or empty amount text leaves the amount label hidden.
        if (!string.IsNullOrWhiteSpace(amountText))
        {
            AmountText.gameObject.SetActive(true);
            AmountText.SetLocalizedString(amountText);
        }
        else
        {
            AmountText.gameObject.SetActive(false);
        }
    }
}
