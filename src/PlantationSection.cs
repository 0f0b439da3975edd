/*
 * Lets the player choose which seed a finished plantation grows, and shows that seed's temperature
 * display and seed cost. Init builds the chooser list from the plantation's plant settings and
 * selects the entry that matches the occupant's stored seed index. UpdateUi reads the chooser
 * every frame. When the choice differs from the stored index, it switches the seed and rebuilds
 * the temperature display.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PlantationSection : DetailDisplaySectionOccupant
{
	public ValueChooser SeedChooser;
	public GameObject SeedDisplay;
	public ResourceBox SeedResourceBox;
	public PlantTemperatureDisplay TemperatureDisplay;
	/// <summary>
	/// Set in Init and returned by UseNavigator; false until the first Init.
	/// </summary>
	private bool visible;

	public override unsafe void Init(World world, FieldOccupant occupant)
	{
		base.Init(world, occupant);
		var seeds = new List<SeedInfo>();
		var selectSeed = -1;
		// The position in the chooser list, which falls behind i when seeds are skipped: if seeds
		// 0 and 2 are kept and 1 is skipped, seed 2 sits at chooser index 1.
		var counter = 0;
		var plantSettings = occupant.Settings.Building.Plantation.PlantSettings;
		for (var i = 0; i < plantSettings.Length; i++)
		{
			var settings = plantSettings[i];
			// Seeds locked behind unfinished research are left out unless currently planted, so chooser
			// indices differ from PlantSettings indices; SeedIndex keeps the mapping.
			if (settings.NeedsResearch && world.Research.IsUnlocked(settings.RequiredResearch) == false
				&& occupant.Cold->Plantation_SeedIndex != i) continue;
			var seedInfo = new SeedInfo(settings.Occupant.Name.ToString(), (byte) i);
			seeds.Add(seedInfo);
			if (occupant.Cold->Plantation_SeedIndex == seedInfo.SeedIndex)
				selectSeed = counter;
			++counter;
		}

		SeedChooser.Init("MainScene/DetailDisplay/Plantation/Plant", seeds.ToList());
		// Stays -1 only if the current seed is not in PlantSettings.
		SeedChooser.SetSelectedIndex(selectSeed);
		visible = true;

		SeedChooser.gameObject.SetActive(visible);

		// Maps the selected chooser entry back to its PlantSettings index to get that plant's
		// occupant settings.
		var seedSettings = plantSettings[seeds[selectSeed].SeedIndex].Occupant;
		TemperatureDisplay.Init(world, seedSettings);
	}

	public override bool UseNavigator()
	{
		return visible;
	}

	public override unsafe void UpdateUi(World world, FieldOccupant occupant)
	{
		if (SeedChooser.gameObject.activeInHierarchy)
		{
			SeedChooser.UpdateUi();
			if (SeedChooser.GetSelectedValue() is SeedInfo selectSeedInfo)
			{
				var settings = occupant.Settings.Building.Plantation.PlantSettings[selectSeedInfo.SeedIndex];
				var seedSettings = settings.Occupant;
				// Comparing with the stored index means SwitchSeed runs once per change, not every
				// frame.
				var selectedNewSeed = occupant.Cold->Plantation_SeedIndex != selectSeedInfo.SeedIndex;
				if (selectedNewSeed)
				{
					FieldOccupantSystem.SwitchSeed(world, occupant, selectSeedInfo.SeedIndex);
					TemperatureDisplay.Init(world, seedSettings);
				}

				TemperatureDisplay.UpdateUi(world, seedSettings);

				if (settings.RequireSeedResource)
				{
					SeedDisplay.SetActive(true);
					// The seed box is re-initialised every frame with the required seed resource
					// and amount.
					SeedResourceBox.InitCustomAmount(world, settings.Seed.Resource.ResourceID, settings.Seed.Amount);
				}
				else
				{
					SeedDisplay.SetActive(false);
				}
			}
		}
	}

	public override bool ShouldBeVisible(World world, FieldOccupant occupant)
	{
		return occupant.Settings.Type == OccupantType.Building && occupant.State == FieldOccupantState.Complete
			&& occupant.HasFunction(BuildingFunction.Plantation);
	}

	private class SeedInfo
	{
		public byte SeedIndex;
		public string SeedName;

		public SeedInfo(string name, byte seed)
		{
			SeedName = name;
			SeedIndex = seed;
		}
		
		public override string ToString() => SeedName;
	}
}
