/*
 * Shows a pop-up with one slider per staffed building type, or one per job type for
 * worker-management buildings, and writes slider changes back into the matching buildings.
 * InitializeLayout builds a WorkerManagementData record and UI entry for each row, and UpdateUi
 * rebuilds them whenever the language code changes. Show seeds every slider from the buildings'
 * current targets. Each UpdateUi then compares each slider with the value stored on its record,
 * spreads the difference across the matching buildings, and refreshes the missing and unemployed
 * totals.
 */
using System.Collections.Generic;
using Assets.Scripts;
using TMPro;
using System.Linq;
using Assets.Scripts.HelperStructs;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class WorkerManagementDisplay : PopUpComponent
{
	public Transform BuildingEntryParent;

	public WorkerManagementUi BuildingEntryPrefab;

	public ExposedButton BackButton;

	public TextMeshProUGUI MissingAmountLabel;

	public TextMeshProUGUI UnemployedAmountLabel;

	public GameObject Disclaimer;

	public Color RegularColor;

	public Color WarningColor;

	public ScrollRect Scroll;

	/// <summary>
	/// One record per UI row, in creation order; InitializeLayout clears it before rebuilding.
	/// </summary>
	private List<WorkerManagementData> _entries = new List<WorkerManagementData>();

	/// <summary>
	/// Language the rows were built with; UpdateUi rebuilds the layout when LocalizationManager
	/// reports another code.
	/// </summary>
	private string _currentLanguage;

	public override void Init(World world)
	{
		InitPopUp(71, PopUpWindowOption.AutoPause | PopUpWindowOption.AutoCloseOther);
		base.Init(world);

		InitializeLayout(world);
		gameObject.SetActive(false);
	}

	public override void Show(World world, bool show)
	{
		base.Show(world, show);
	    if (show)
		{
            
			InitSliders(world);
			Navigator.Init();
			Scroll.content.localPosition = Vector3.zero;
		}
	}
	

	/// <summary>
	/// Seeds each slider with the summed target and capacity of matching buildings not on a
	/// mission, and stores the same sums as the baseline UpdateUi diffs against. Example: two idle
	/// buildings with targets 2 and 1 and capacity 3 each give a slider at 3 of 6.
	/// </summary>
	private unsafe void InitSliders(World world)
	{
		foreach (var data in _entries)
		{
			EntityArrayIterator raw = world.FieldOccupants.GetIterator(o => OccupantFilter(world, o, data));
			
			int targetWorkers = 0;
			int maxWorkers = 0;
			while (raw.Next())
			{
				if (!raw.Current.IsOnMission())
				{
					targetWorkers += raw.Current.Cold->TargetWorkerCount;
					maxWorkers += raw.Current.Settings.Building.MaxWorkerCount;
				}
			}

			data.Ui.SetSlideValues(targetWorkers, maxWorkers);

			data.PreviousTargetWorkers = targetWorkers;
			data.PreviousTotalWorkers = maxWorkers;
		}
	}

	/// <summary>
	/// Selects the occupants a row controls: same settings, enabled, fully built and resolvable
	/// through the world. Rows made per job type also require the occupant's current job type to
	/// equal the row's.
	/// </summary>
	private unsafe bool OccupantFilter(World world, FieldOccupant_Hot o, WorkerManagementData data)
	{
		if (o.Settings != data.Setting)
		{
			return false;
		}
		if (o.Disabled)
		{
			return false;
		}
		if (o.State != FieldOccupantState.Complete)
		{
			return false;
		}
		if (!world.GetFieldOccupant(o.ID, out FieldOccupant occupant))
		{
			return false;
		}
		return !data.IsWorkerManagementBuilding || data.JobType == occupant.Cold->WorkerJobType;
	}
	
	public override unsafe void UpdateUi(World world)
	{
		if (!IsShown()) return;

		base.UpdateUi(world);

		if (_currentLanguage != LocalizationManager.CurrentLanguageCode)
		{
			InitializeLayout(world);
		}

		if (BackButton.Pressed())
		{
			Show(world, false);
		}

		int totalTargetWorkers = 0;
		int totalWorkingWorkers = 0;
		bool anyAlive = false;

		foreach (var data in _entries)
		{
			// The slider's current value; subtracting PreviousTargetWorkers below gives how far it
			// moved since the last frame.
			data.Ui.UpdateUi(out int targetWorkers);

			EntityArrayIterator relevantEntries = world.FieldOccupants.GetIterator(o => OccupantFilter(world, o, data));
			
			int aliveCount = 0;
			while (relevantEntries.Next())
			{
				if (relevantEntries.Current.IsOnMission())
				{
					totalWorkingWorkers += relevantEntries.Current.WorkerCount;
					continue;
				}

				aliveCount++;
			}

			// A row is visible only when its type is unlocked and at least one matching building
			// is not on a mission; the disclaimer shows while no row qualifies.
			bool aliveAndResearched = world.Research.IsUnlocked(data.Setting) && aliveCount > 0;
			data.Ui.gameObject.SetActive(aliveAndResearched);
			anyAlive |= aliveAndResearched;
			totalTargetWorkers += targetWorkers;

			int diff = targetWorkers - data.PreviousTargetWorkers;
			data.PreviousTargetWorkers = targetWorkers;

			// The difference is handed out in iteration order. Raising: each building takes up to
			// its free capacity, e.g. diff 3 with buildings at 1 of 2 and 0 of 2 gives +1, then
			// +2, and diff reaches 0. Lowering: each building gives up to its whole target, e.g.
			// diff -3 with targets 2 then 4 leaves 0 and 3, stopping once diff is no longer
			// negative.
			if (diff != 0)
			{
				// The counting pass above consumed the iterator, so it is rewound first.
				relevantEntries.Reset();
				{
					while (relevantEntries.Next())
					{
						if (diff > 0)
						{
							if (relevantEntries.Current.TargetWorkerCount >= relevantEntries.Current.Settings.Building.MaxWorkerCount) continue;

							var maxExtra = relevantEntries.Current.Settings.Building.MaxWorkerCount - relevantEntries.Current.Cold->TargetWorkerCount;

							relevantEntries.Current.Cold->TargetWorkerCount += (byte)Mathf.Min(maxExtra, diff);
							diff -= maxExtra;

							if (diff > 0) continue;
							break; // Done distributing.
						}

						if (diff >= 0) continue;
						int actualDiff = -relevantEntries.Current.Cold->TargetWorkerCount;
						relevantEntries.Current.Cold->TargetWorkerCount += (byte)Mathf.Max(actualDiff, diff);
						diff -= actualDiff;

						if (diff >= 0) break; // Done distributing.
					}
				}
			}

			Disclaimer.SetActive(!anyAlive);
		}

		// Positive means workers without a slot, negative means slots no worker can fill. Example:
		// 20 workers, targets totalling 15 and 8 away on missions give -3, so Missing shows 3 in
		// the warning colour and Unemployed shows 0.
		int unemployedWorkers = world.LastTotalWorkerCount - totalTargetWorkers - totalWorkingWorkers;

		MissingAmountLabel.text = (unemployedWorkers < 0) ? Mathf.Abs(unemployedWorkers).ToString() : "0";
		MissingAmountLabel.color = (unemployedWorkers < 0) ? WarningColor : RegularColor;
		UnemployedAmountLabel.text = (unemployedWorkers > 0) ? unemployedWorkers.ToString() : "0";
		UnemployedAmountLabel.color = (unemployedWorkers > 0) ? WarningColor : RegularColor;
	}

	/// <summary>
	/// Only building settings with a build category and at least one worker slot get rows, ordered
	/// by category and then by position inside it; the selected navigator child's children are
	/// replaced by the new rows in that order.
	/// </summary>
	private void InitializeLayout(World world)
	{
		_currentLanguage = LocalizationManager.CurrentLanguageCode;
		_entries.Clear();
		BuildingEntryParent.DestroyAllChildren();

		var occupants =
			Game.Settings.OccupantSettings
				.Where(o => o.Type == OccupantType.Building && o.Building.BuildCategory != BuildingCategory.None && o.Building.MaxWorkerCount > 0)
				.OrderBy(b => (ushort)b.Building.BuildCategory)
				.ThenBy(b => b.Building.OrderInCategory).ToList();

		var navigator = Navigator?.GetSelectedChild();
		if (navigator != null) navigator.Children.Clear();
		
		for (int i = 0; i < occupants.Count; i++)
		{
			var occupantSettings = occupants[i];

			if (occupantSettings.Building.HasFunction(BuildingFunction.WorkerManagement))
			{
				foreach (WorkerJobType jobType in System.Enum.GetValues(typeof(WorkerJobType)))
				{
					WorkerManagementData data = new WorkerManagementData
					{
						Setting = occupantSettings,
						IsWorkerManagementBuilding = true,
						JobType = jobType
					};

					WorkerManagementUi entry = CreateEntry(world, data);
					if (navigator != null) navigator.Children.Add(entry);
				}
			}
			else
			{
				WorkerManagementData data = new WorkerManagementData
				{
					Setting = occupantSettings
				};

				WorkerManagementUi entry = CreateEntry(world, data);
				if (navigator != null) navigator.Children.Add(entry);
			}
		}
		if (navigator != null) navigator.Init();
	}

	private unsafe WorkerManagementUi CreateEntry(World world, WorkerManagementData data)
	{
		WorkerManagementUi instance = Instantiate(BuildingEntryPrefab, BuildingEntryParent);
		data.Ui = instance;

		// Initial baseline counts all matching buildings, including those on a mission;
		// InitSliders replaces it with idle-only sums when the pop-up opens.
		EntityArrayIterator raw = world.FieldOccupants.GetIterator(o => OccupantFilter(world, o, data));
		while (raw.Next())
		{
			data.PreviousTargetWorkers += raw.Current.Cold->TargetWorkerCount;
			data.PreviousTotalWorkers += raw.Current.Settings.Building.MaxWorkerCount;
		}

		instance.Init(world, data, ScrollToView);
		_entries.Add(data);
		return instance;
	}

	private void ScrollToView(RectTransform transfrom)
	{
		if (transform != null) 
			Scroll.ScrollToCenter(transfrom);
	}
}

public class WorkerManagementData
{
	public OccupantSettings Setting;
	public bool IsWorkerManagementBuilding;
	public WorkerJobType JobType;
	public int PreviousTargetWorkers;
	public int PreviousTotalWorkers;
	public WorkerManagementUi Ui;
}
