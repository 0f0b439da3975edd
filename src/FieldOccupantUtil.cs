using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Derived values of one occupant: what it produces and how fast, how long it grows, what a
/// repair costs, its tool, charges, missions, priority and staffing rules.
/// </summary>
public static unsafe class FieldOccupantUtil
{
	#region Production

	/// <summary>
	/// The recipe the production building has selected; false without one.
	/// </summary>
	public static bool GetCurrentProductionItem(FieldOccupant occupant, out BuildingProductionSettings.ProductionItem item)
	{
		item = null;
		if (!occupant.HasFunction(BuildingFunction.Production))
		{
			return false;
		}

		var products = occupant.Settings.Building.Production.Products;
		var index = occupant.Cold->Production_ProductionIndex;
		if (products == null || index == byte.MaxValue || index >= products.Length)
		{
			return false;
		}

		item = products[index];
		return item != null;
	}

	/// <summary>
	/// Speed factor of the current recipe: its humidity factor for the current biome (a table that
	/// does not cover the humidity counts as 1) and, for recipes worked by employees, the village's
	/// productivity. 0 without a recipe.
	/// </summary>
	public static float GetProductionWorkSpeedMultiplier(FieldOccupant occupant, World world)
	{
		if (!GetCurrentProductionItem(occupant, out var item))
		{
			return 0f;
		}

		var multiplier = 1f;
		if (item.HasWorkSpeedMultiplierType(BuildingProductionSettings.WorkSpeedMultiplierType.Humidity))
		{
			var biome = BiomeSystem.GetCurrentBiome(world);
			var humidity = biome != null ? (int) biome.Humidity : 0;
			if (item.HumidityWorkSpeedMultiplier != null && humidity < item.HumidityWorkSpeedMultiplier.Length)
			{
				multiplier *= item.HumidityWorkSpeedMultiplier[humidity];
			}
		}

		if (!item.ProductionAutomatic)
		{
			multiplier *= world.Productivity.EffectiveProductivity;
		}

		return multiplier;
	}

	#endregion

	#region Plants

	/// <summary>
	/// A random growth time from the plant's range, shortened by a positive growth modifier
	/// (modifier 1 halves it). Work counted in steps rather than time is whole steps, at least 1.
	/// </summary>
	public static float GetGrowthDuration(FieldOccupant occupant, out WorkUpdateType updateType)
	{
		var growth = occupant.Settings.Plant.LifeCycle.Growth;
		updateType = growth.UpdateType;
		var duration = growth.GrowthDuration.Random();
		var modifier = occupant.Cold->GrowthModifier;
		if (modifier > -1f)
		{
			duration /= 1f + modifier;
		}

		if (updateType != WorkUpdateType.Time)
		{
			duration = Mathf.Max(1, Mathf.FloorToInt(duration));
		}

		return duration;
	}

	#endregion

	#region Buildings

	/// <summary>
	/// Repair cost: each construction resource times the environment's rebuild cost multiplier,
	/// rounded up; resources that come to 0 are left out.
	/// </summary>
	public static ResourceAmount[] GetRebuildCost(FieldOccupant occupant)
	{
		var multiplier = Game.Settings.Environment.RebuildCostMultiplier;
		var cost = new List<ResourceAmount>();
		foreach (var resourceAmount in occupant.Settings.Building.ConstructionCost)
		{
			var amount = Mathf.CeilToInt(resourceAmount.Amount * multiplier);
			if (resourceAmount.Resource != null && amount > 0)
			{
				cost.Add(new ResourceAmount(resourceAmount.Resource, amount));
			}
		}

		return cost.ToArray();
	}

	/// <summary>
	/// Quality of a finished, enabled home: 1 for the home itself plus 1 for each different kind
	/// of finished, enabled building within its radius (other homes and roads do not count).
	/// </summary>
	public static float CalculateHousingQuality(FieldOccupant occupant, World world)
	{
		if (occupant.State != FieldOccupantState.Complete || occupant.Disabled)
		{
			return 0f;
		}

		var kinds = new HashSet<OccupantSettings>();
		var radius = occupant.Settings.Building.Radius;
		foreach (var cell in WorldIterators.GridCircle(world, occupant.Position, occupant.Settings.Size, radius, true))
		{
			if (world.GetFieldOccupant(cell, out var neighbour)
				&& neighbour.ID != occupant.ID
				&& neighbour.Type == OccupantType.Building
				&& neighbour.State == FieldOccupantState.Complete
				&& !neighbour.Disabled
				&& !neighbour.HasFunction(BuildingFunction.Housing)
				&& !neighbour.HasFunction(BuildingFunction.Road))
			{
				kinds.Add(neighbour.Settings);
			}
		}

		return 1 + kinds.Count;
	}

	/// <summary>
	/// The deposit a mine stands on: an occupant of its MiningOccupant settings at the mine's
	/// position, whose slot is also the mine's output.
	/// </summary>
	public static bool FindDeposit(World world, FieldOccupant occupant, out FieldOccupant deposit)
	{
		var depositSettings = occupant.Settings.Building.Mining.MiningOccupant;
		for (var i = 0; i < world.FieldOccupants.Count; i++)
		{
			deposit = world.FieldOccupants.GetByIndex(i);
			if (deposit.Settings == depositSettings && deposit.State != FieldOccupantState.Delete && deposit.Position == occupant.Position)
			{
				return true;
			}
		}

		deposit = default;
		return false;
	}

	/// <summary>
	/// What of a deposit under a mine is still in the ground is the deposit's Mining work
	/// (Required; at first all its slot holds). It is held back in the shared slot as reserved
	/// stock, so transports only take what has been mined.
	/// </summary>
	public static void HoldUnminedStock(World world, FieldOccupant occupant)
	{
		if (!FindDeposit(world, occupant, out var deposit))
		{
			return;
		}

		var slot = world.ResourceSlot(deposit.Settings.Plant.Mining.MiningResource.ResourceID, deposit.Position);
		var ground = &deposit.Cold->Work;
		if (ground->Type != WorkType.Mining)
		{
			ground->Set(WorkType.Mining, EmploymentType.Employed, slot->Amount, 0, WorkUpdateType.Time);
		}

		// Redefining the slot drops its reservations; the hold is taken again.
		var unheld = Mathf.CeilToInt(ground->Required) - slot->ReservedResources;
		if (unheld > 0)
		{
			slot->ReserveResources(world, deposit.ID, unheld);
		}
	}

	/// <summary>
	/// A finished mining cycle brings one unit of the deposit under the building out of the ground
	/// into its output. Without a deposit left, mining stops.
	/// </summary>
	public static void CompleteMining(World world, FieldOccupant occupant)
	{
		occupant.ClearWork();
		if (!FindDeposit(world, occupant, out var deposit))
		{
			occupant.Cold->MiningEnabled = false;
			FieldOccupantSystem.UpdateBuildingResourceSlots(world, occupant);
			return;
		}

		// The hold was taken when the mine's slots were last defined (UpdateBuildingResourceSlots).
		var ground = &deposit.Cold->Work;
		if (ground->Required >= 1f)
		{
			var slot = world.ResourceSlot(deposit.Settings.Plant.Mining.MiningResource.ResourceID, deposit.Position);
			ground->Required -= 1f;
			slot->TryRemoveResourceReservation(world, deposit.ID, 1, slot->Version);
		}
	}

	/// <summary>
	/// Buildings that allow it can be switched off while they exist (being built or finished).
	/// </summary>
	public static bool CanBeDisabled(this FieldOccupant occupant)
	{
		if (occupant.Type != OccupantType.Building || !occupant.Settings.Building.CanBeDisabled)
		{
			return false;
		}

		switch (occupant.State)
		{
			case FieldOccupantState.Complete:
			case FieldOccupantState.Damaged:
			case FieldOccupantState.Construction:
			case FieldOccupantState.MaterialGather:
			case FieldOccupantState.CleanConstructionSite:
				return true;
			default:
				return false;
		}
	}

	/// <summary>
	/// The building's workers are away on a creature mission or a scavenging party.
	/// </summary>
	public static bool IsOnMission(this FieldOccupant occupant)
	{
		if (occupant.Type != OccupantType.Building)
		{
			return false;
		}

		var work = occupant.Cold->Work.Type;
		return work == WorkType.AnimalMission || work == WorkType.Scavenging;
	}

	/// <summary>
	/// Whether the occupant's jobs can be prioritised: buildings being built, repaired or torn down,
	/// finished buildings with employees or goods to bring and fetch, plants marked for collection
	/// and resource stacks.
	/// </summary>
	public static bool UsesPriority(FieldOccupant occupant)
	{
		switch (occupant.Type)
		{
			case OccupantType.Building:
				switch (occupant.State)
				{
					case FieldOccupantState.CleanConstructionSite:
					case FieldOccupantState.MaterialGather:
					case FieldOccupantState.Construction:
					case FieldOccupantState.Deconstruction:
					case FieldOccupantState.Damaged:
						return true;
					case FieldOccupantState.Complete:
						var building = occupant.Settings.Building;
						return building.MaxWorkerCount > 0
							|| building.HasFunction(BuildingFunction.Storage)
							|| building.HasFunction(BuildingFunction.Production)
							|| building.HasFunction(BuildingFunction.AnimalMissionGiver);
					default:
						return false;
				}
			case OccupantType.Plant:
				return occupant.Cold->MarkedForCollection || occupant.State == FieldOccupantState.Deconstruction;
			case OccupantType.ResourceStack:
				return occupant.State == FieldOccupantState.Complete;
			default:
				return false;
		}
	}

	/// <summary>
	/// Buildings that only work with their whole crew (minimum equals maximum worker count).
	/// </summary>
	public static bool FullStaffRequired(OccupantSettings settings)
	{
		return settings != null && settings.Type == OccupantType.Building
			&& settings.Building.MaxWorkerCount > 0
			&& settings.Building.MinWorkerCount >= settings.Building.MaxWorkerCount;
	}

	public static bool FullStaffRequired(FieldOccupant occupant)
	{
		return FullStaffRequired(occupant.Settings);
	}

	#endregion

	#region Tools and charges

	/// <summary>
	/// Employees use up charges that are refilled with a resource.
	/// </summary>
	public static bool HasLimitedCharges(this FieldOccupant occupant)
	{
		return occupant.Type == OccupantType.Building && occupant.Settings.Building.CanHaveWorkerRecharge();
	}

	/// <summary>
	/// The building can use a tool and tool usage is switched on.
	/// </summary>
	public static bool UsesTool(FieldOccupant occupant)
	{
		return occupant.Type == OccupantType.Building
			&& occupant.Settings.Building.CanUseTool()
			&& occupant.Settings.Building.Tool.Tool != null
			&& occupant.Cold->ToolUsageEnabled;
	}

	/// <summary>
	/// Wears the tool in use by consumption (a fraction of one tool). When the tool in use is worn
	/// out, the next one is taken from the building's tool slot. False, with nothing used, when no
	/// tool is left.
	/// </summary>
	public static bool UseTool(FieldOccupant occupant, World world, float consumption)
	{
		var cold = occupant.Cold;
		if (cold->ToolWear <= 0f)
		{
			var slot = world.ResourceSlot(occupant.Settings.Building.Tool.Tool.ResourceID, occupant.Position);
			if (!slot->TryRemoveUnreservedResources(world, 1))
			{
				return false;
			}

			cold->ToolWear += 1f;
		}

		cold->ToolWear -= consumption;
		return true;
	}

	#endregion
}
