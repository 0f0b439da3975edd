/*
 * Fills a decision option with its localized text. For resource requirements it also shows the
 * cost and the currently available amount of that resource. The resource panel is shown only when
 * at least one requirement is a ResourceRequirement.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DecisionOptionUI : MonoBehaviour
{
	public ExposedButton Button;
	public TextMeshProUGUI DescriptionLabel;
	public EventDecision Decision
	{
		get;
		private set;
	}
	public GameObject ResourceParent;
	public ResourceBox ResourceCost;
	public ResourceBox ResourceCurrent;

	public void Init(World world, EventDecision decision)
	{
		Decision = decision;
		HelperMethods.SetLocalizedString(DescriptionLabel, decision.DecisionText.ToString());

		bool hasRequirements = false;

		// The same two boxes are reinitialized for each resource requirement. With several of
		// them, only the last one stays visible.
		foreach (IRequirement requirement in decision.Requirements)
		{
			var resourceR = requirement as ResourceRequirement;
			if (resourceR != null)
			{
				hasRequirements = true;

				ResourceID resourceID = resourceR.Resource.ResourceID;
				int resourceAmount = ResourceSystem.GetAvailableResourceAmount(world, resourceID);

				ResourceCost.InitCustomAmount(world, resourceID, resourceR.Amount);
				ResourceCurrent.InitCustomAmount(world, resourceID, resourceAmount);

				// Checks every requirement of the decision, not only this resource. The cost box
				// gets true when they are not all met; the current box always gets false.
				bool requirementsFullfilled = Decision.AreRequirementsFullfilled(world);
				ResourceCost.UpdateCustomAmount(!requirementsFullfilled);
				ResourceCurrent.UpdateCustomAmount(false);
			}
		}
		ResourceParent.SetActive(hasRequirements);
	}
}
