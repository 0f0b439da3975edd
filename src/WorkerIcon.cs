/*
 * Shows one worker slot as an icon, picking one of four icon objects and a tooltip text from the
 * slot and worker state every frame. Init makes the tooltip read _tooltip when requested, so it
 * shows the text from the latest UpdateUi. Pressing an enabled slot selects its worker and moves
 * the camera to it.
 */
using UnityEngine;

public class WorkerIcon : MonoBehaviour
{
	public GameObject EnabledIcon;
	public GameObject EmptySlotIcon;
	public GameObject DisabledIcon;
	public GameObject PartialEmployedIcon;
	public TranslationTerm EnabledToolTip;
	public TranslationTerm EmptyToolTip;
	public TranslationTerm EmptyDisabledToolTip;
	public TranslationTerm DisabledToolTip;
	public TranslationTerm PartialToolTip;
	public TranslationTerm PoisonedToolTip;
	public TranslationTerm BadlyPoisonedToolTip;
	public ExposedButton Button;
	public global::UnityEngine.Color PoisonStateColor;
	public global::UnityEngine.Color BadPoisonStateColor;

	private string _tooltip;

	public void Init()
	{
		var tooltip = Button.GetTooltip();
		if (tooltip != null)
		{
			tooltip.TooltipRequested = (t => { t.SetTooltip(_tooltip); });
		}
		else
		{
			Debug.LogWarning("WorkerIcon has no tooltip");
		}
	}

	public void UpdateUi(World world, Worker worker, bool slotEnabled, bool workerAssigned,
		bool buildingDisabled)
	{
		var color = Button.colors;
		// The normal colour is reset to white every frame, so a poison tint goes away once the
		// worker recovers.
		color.normalColor = Color.white;
		Button.colors = color;

		if (slotEnabled)
		{
			if (Button.Pressed())
			{
				world.Input.SelectedEntity = worker.ID.ToEntityID;
				CameraMovementSystem.MoveCameraTowardsOccupantPosition(world, worker.Position, worker.ID.ToEntityID);
				// Returning here skips the icon, tooltip and interactable updates, so they keep
				// last frame's values for this frame.
				return;
			}

			var hasEmployer = worker != null && worker.Employer != FieldOccupantID.None;
			if (workerAssigned && hasEmployer)
			{
				EnabledIcon.SetActive(true);
				EmptySlotIcon.SetActive(false);
				DisabledIcon.SetActive(false);
				PartialEmployedIcon.SetActive(false);
				var txt = EnabledToolTip.ToString();
				var poison = worker.Poison;
				if (poison > 0)
				{
					color = Button.colors;
					// Poison 1 uses PoisonStateColor and the poisoned text; poison 2 or more uses
					// the bad colour and the badly poisoned text.
					color.normalColor = poison >= 2 ? BadPoisonStateColor : PoisonStateColor;
					Button.colors = color;
					txt += "\n" + (poison >= 2 ? BadlyPoisonedToolTip.ToString() : PoisonedToolTip.ToString());
				}

				_tooltip = txt;
			}
			else if (workerAssigned)
			{
				EnabledIcon.SetActive(false);
				EmptySlotIcon.SetActive(false);
				DisabledIcon.SetActive(false);
				PartialEmployedIcon.SetActive(true);
				_tooltip = PartialToolTip.ToString();
			}
			else
			{
				EnabledIcon.SetActive(false);
				EmptySlotIcon.SetActive(true);
				DisabledIcon.SetActive(false);
				PartialEmployedIcon.SetActive(false);
				_tooltip = buildingDisabled ? EmptyDisabledToolTip.ToString() : EmptyToolTip.ToString();
			}
		}
		else
		{
			EnabledIcon.SetActive(false);
			EmptySlotIcon.SetActive(false);
			DisabledIcon.SetActive(true);
			PartialEmployedIcon.SetActive(false);
			_tooltip = DisabledToolTip.ToString();
		}

		// Only a slot with an assigned worker, in a building that is not disabled, can be clicked.
		Button.interactable = slotEnabled && !buildingDisabled && workerAssigned;
	}
}
