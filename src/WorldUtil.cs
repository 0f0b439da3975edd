using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lookups and grid bookkeeping shared by the systems: finding occupants and workers, creating and
/// deleting occupants, claiming cells, checking and searching free regions.
/// A cell is "usable" for a region when it is inside the grid, enabled, not blocked and part of
/// the region's mask. Occupants in the Delete state no longer count as standing on their cells.
/// </summary>
public static unsafe class WorldUtil
{
	#region Lookups

	public static bool GetFieldOccupant(World world, FieldOccupantID id, out FieldOccupant occupant)
	{
		return world.FieldOccupants.TryGet(id, out occupant);
	}

	public static bool GetFieldOccupant(World world, EntityID id, out FieldOccupant occupant)
	{
		return world.GetFieldOccupant(id, out occupant);
	}

	/// <summary>
	/// The occupant whose id the cell holds.
	/// </summary>
	public static bool GetFieldOccupant(World world, GridPosition position, out FieldOccupant occupant)
	{
		return world.GetFieldOccupant(position, out occupant);
	}

	/// <summary>
	/// The occupant of the given type on the cell. For buildings a construction site placed on the
	/// cell counts as well (e.g. a road site over soil).
	/// </summary>
	public static bool GetFieldOccupant(World world, GridPosition position, OccupantType type, out FieldOccupant occupant)
	{
		if (world.GetFieldOccupant(position, out occupant) && occupant.Type == type)
		{
			return true;
		}

		if (type == OccupantType.Building && world.InBounds(position)
			&& world.FieldOccupants.TryGet(world.Field(position)->ConstructionSiteID, out occupant)
			&& occupant.Type == type)
		{
			return true;
		}

		occupant = default;
		return false;
	}

	public static bool GetWorker(World world, WorkerID id, out Worker worker)
	{
		return world.GetWorker(id, out worker);
	}

	public static bool GetWorker(World world, EntityID id, out Worker worker)
	{
		return world.GetWorker(id, out worker);
	}

	/// <summary>
	/// True when the occupant on the cell, or a construction site on it, matches the predicate.
	/// </summary>
	public static bool CheckOccupant(World world, GridPosition position, Func<FieldOccupant, bool> predicate)
	{
		if (!world.InBounds(position))
		{
			return false;
		}

		var field = world.Field(position);
		if (IsLiveOccupant(world, field->OccupantID, out var occupant) && predicate(occupant))
		{
			return true;
		}

		return IsLiveOccupant(world, field->ConstructionSiteID, out var site) && predicate(site);
	}

	public static int GetFieldOccupantCount(World world, Func<FieldOccupant, bool> predicate)
	{
		var count = 0;
		for (var i = 0; i < world.FieldOccupants.Count; i++)
		{
			var occupant = world.FieldOccupants.GetByIndex(i);
			if (occupant.State != FieldOccupantState.Delete && predicate(occupant))
			{
				count++;
			}
		}

		return count;
	}

	public static bool HasCompleteOccupant(World world, OccupantSettings settings)
	{
		if (settings == null)
		{
			return false;
		}

		return GetFieldOccupantCount(world, o => o.Settings == settings && o.State == FieldOccupantState.Complete) > 0;
	}

	/// <summary>
	/// Whether a building with the function exists (not being torn down), whether one of them is
	/// finished (can be interacted with) and whether a finished one is switched on.
	/// </summary>
	public static bool HasOccupant(World world, BuildingFunction function, out bool isInteractable, out bool isActive)
	{
		var exists = false;
		isInteractable = false;
		isActive = false;
		for (var i = 0; i < world.FieldOccupants.Count; i++)
		{
			var occupant = world.FieldOccupants.GetByIndex(i);
			if (!occupant.HasFunction(function) || occupant.State == FieldOccupantState.Delete
				|| occupant.State == FieldOccupantState.Destroyed)
			{
				continue;
			}

			exists = true;
			if (occupant.State == FieldOccupantState.Complete)
			{
				isInteractable = true;
				if (!occupant.Disabled)
				{
					isActive = true;
				}
			}
		}

		return exists;
	}

	public static bool IsConstructionSiteUnderOccupant(World world, FieldOccupant occupant, out FieldOccupantID constructionSiteId)
	{
		return world.IsConstructionSiteUnderOccupant(occupant, out constructionSiteId);
	}

	/// <summary>
	/// Living workers that could take an employment and have none (nor are on the way to one).
	/// </summary>
	public static int GetUnemployedWorkerCount(World world)
	{
		var count = 0;
		foreach (var worker in world.Workers.Values)
		{
			if (!worker.IsDead && worker.Setting != null && worker.Setting.CanBeEmployed
				&& WorkerSystem.IsUnemployed(worker, world))
			{
				count++;
			}
		}

		return count;
	}

	/// <summary>
	/// The needs of the highest need level the population has reached; null when no level applies.
	/// </summary>
	public static NeedFulfillmentDictionary GetCurrentNeedDictionary(World world)
	{
		var levels = Game.Settings.UpkeepSettings.NeedLevels;
		if (levels == null)
		{
			return null;
		}

		NeedFulfillmentDictionary current = null;
		for (var i = 0; i < levels.Length; i++)
		{
			if (levels[i].Population <= world.LastTotalWorkerCount)
			{
				current = levels[i].Needs;
			}
		}

		return current;
	}

	/// <summary>
	/// Resources of the cost whose free amount in stock does not cover it.
	/// </summary>
	public static ResourceID[] GetMissingResourceIDs(World world, ResourceAmount[] cost)
	{
		var missing = new List<ResourceID>();
		if (cost == null)
		{
			return missing.ToArray();
		}

		foreach (var resourceAmount in cost)
		{
			if (resourceAmount.Resource == null)
			{
				continue;
			}

			var id = resourceAmount.Resource.ResourceID;
			if (ResourceSystem.GetAvailableResourceAmount(world, id) < resourceAmount.Amount && !missing.Contains(id))
			{
				missing.Add(id);
			}
		}

		return missing.ToArray();
	}

	/// <summary>
	/// The ground colour of a cell: the base field colour blended with the weighted colours of the
	/// other field types, as the ground is drawn.
	/// </summary>
	public static Color GetFieldColour(World world, GridPosition position)
	{
		var fields = Game.Settings.Fields;
		if (!world.InBounds(position) || fields == null || fields.Length == 0)
		{
			return Color.clear;
		}

		if (world.FieldTypeWeights == null)
		{
			var type = world.Field(position)->Type;
			return type < fields.Length ? fields[type].TextureColor : fields[0].TextureColor;
		}

		var fieldCount = fields.Length - 1;
		var weights = world.FieldTypeWeights + world.FieldIndex(position) * fieldCount;
		var colour = fields[0].TextureColor;
		for (var i = 0; i < fieldCount; i++)
		{
			var weight = weights[i];
			colour = Color.Lerp(colour, fields[i + 1].TextureColor, Mathf.Clamp01((weight.x + weight.y + weight.z + weight.w) * 0.25f));
		}

		return colour;
	}

	/// <summary>
	/// Share (0..1) of the cells around a building that hold an occupant the predicate accepts. A
	/// building with a plot counts only the cells of its plot. matchingFields is the number of
	/// cells that matched.
	/// </summary>
	public static float GetGatheringEfficiencyInRadius(World world, FieldOccupant occupant, int radius, Func<FieldOccupant, bool> predicate, out int matchingFields)
	{
		var plotId = occupant.Cold->HasPlot ? occupant.ID : FieldOccupantID.None;
		return CalculateGatheringEfficiency(world, occupant.Position, occupant.Settings.Size, radius, predicate, plotId, out matchingFields);
	}

	/// <summary>
	/// The gathering share for a building of the given settings at a position (e.g. before it is
	/// placed).
	/// </summary>
	public static float GetPlainGatheringEfficiencyInRadius(World world, GridPosition position, OccupantSettings settings, int radius, Func<FieldOccupant, bool> predicate)
	{
		return CalculateGatheringEfficiency(world, position, settings.Size, radius, predicate, FieldOccupantID.None, out _);
	}

	private static float CalculateGatheringEfficiency(World world, GridPosition position, GridPosition size, int radius, Func<FieldOccupant, bool> predicate,
		FieldOccupantID plotId, out int matchingFields)
	{
		matchingFields = 0;
		var total = 0;
		foreach (var cell in WorldIterators.GridCircle(world, position, size, radius, true))
		{
			if (plotId != FieldOccupantID.None && world.Field(cell)->PlotID != plotId)
			{
				continue;
			}

			total++;
			if (IsLiveOccupant(world, world.Field(cell)->OccupantID, out var fieldOccupant) && predicate(fieldOccupant))
			{
				matchingFields++;
			}
		}

		return total > 0 ? (float) matchingFields / total : 0f;
	}

	#endregion

	#region Positions

	/// <summary>
	/// Grid coordinates (x, y) to a world position on the ground (x, 0, y).
	/// </summary>
	public static Vector3 ToWorldPosition(Vector2 position)
	{
		return new Vector3(position.x, 0f, position.y);
	}

	/// <summary>
	/// The road tile sets hold the 47 distinct neighbour masks (a diagonal counts only when both
	/// sides next to it are connected) in ascending mask order; this gives the mask's index.
	/// </summary>
	public static int CalculateRoadSpriteIndex(byte roadMask)
	{
		var index = Array.BinarySearch(RoadMasks, NormalizeRoadMask(roadMask));
		return index < 0 ? 0 : index;
	}

	private static readonly byte[] RoadMasks = CreateRoadMasks();

	private static byte[] CreateRoadMasks()
	{
		var masks = new List<byte>();
		for (var mask = 0; mask < 256; mask++)
		{
			if (NormalizeRoadMask((byte) mask) == mask)
			{
				masks.Add((byte) mask);
			}
		}

		return masks.ToArray();
	}

	// Bits: NorthWest 1, North 2, NorthEast 4, West 8, East 16, SouthWest 32, South 64, SouthEast 128.
	private static byte NormalizeRoadMask(byte mask)
	{
		bool north = (mask & 2) != 0, west = (mask & 8) != 0, east = (mask & 16) != 0, south = (mask & 64) != 0;
		var result = mask & (2 | 8 | 16 | 64);
		if (north && west) result |= mask & 1;
		if (north && east) result |= mask & 4;
		if (south && west) result |= mask & 32;
		if (south && east) result |= mask & 128;
		return (byte) result;
	}

	#endregion

	#region Grid cells

	public static void SetOccupantIDInGridRegion(World world, GridPosition position, GridPosition size, FieldOccupantID id)
	{
		foreach (var cell in WorldIterators.GridRect(world, position, size))
		{
			world.Field(cell)->OccupantID = id;
		}
	}

	/// <summary>
	/// Frees the cells that still hold the id; cells taken over by another occupant are kept.
	/// </summary>
	public static void ResetOccupantIDInGridRegionIfMatch(World world, GridPosition position, GridPosition size, FieldOccupantID id)
	{
		foreach (var cell in WorldIterators.GridRect(world, position, size))
		{
			var field = world.Field(cell);
			if (field->OccupantID == id)
			{
				field->OccupantID = FieldOccupantID.None;
			}
		}
	}

	public static void SetConstructionIDInGridRegion(World world, GridPosition position, GridPosition size, FieldOccupantID id)
	{
		foreach (var cell in WorldIterators.GridRect(world, position, size))
		{
			world.Field(cell)->ConstructionSiteID = id;
		}
	}

	public static void ClearConstructionIDInGridRegion(World world, GridPosition position, GridPosition size)
	{
		SetConstructionIDInGridRegion(world, position, size, FieldOccupantID.None);
	}

	public static void ClearConstructionIDInGridRegionIfMatch(World world, GridPosition position, GridPosition size, FieldOccupantID id)
	{
		foreach (var cell in WorldIterators.GridRect(world, position, size))
		{
			var field = world.Field(cell);
			if (field->ConstructionSiteID == id)
			{
				field->ConstructionSiteID = FieldOccupantID.None;
			}
		}
	}

	public static void ClearPlotIDInGridRegion(World world, GridPosition position, GridPosition size)
	{
		foreach (var cell in WorldIterators.GridRect(world, position, size))
		{
			world.Field(cell)->PlotID = FieldOccupantID.None;
		}
	}

	/// <summary>
	/// Frees the plot cells of a building within its radius that still belong to it.
	/// </summary>
	public static void ResetPlotIDInGridRadiusIfMatch(World world, GridPosition position, GridPosition size, int radius, FieldOccupantID id)
	{
		foreach (var cell in WorldIterators.GridCircle(world, position, size, radius, false))
		{
			var field = world.Field(cell);
			if (field->PlotID == id)
			{
				field->PlotID = FieldOccupantID.None;
			}
		}
	}

	#endregion

	#region Free checks

	private static bool IsLiveOccupant(World world, FieldOccupantID id, out FieldOccupant occupant)
	{
		return world.FieldOccupants.TryGet(id, out occupant) && occupant.State != FieldOccupantState.Delete;
	}

	/// <summary>
	/// A cell id blocks the cell when it names a live occupant or an id reserved for an occupant
	/// still to be created (its entry does not exist yet).
	/// </summary>
	private static bool IsTaken(World world, FieldOccupantID id, out FieldOccupant occupant)
	{
		occupant = default;
		if (id == FieldOccupantID.None)
		{
			return false;
		}

		if (world.FieldOccupants.TryGet(id, out occupant))
		{
			return occupant.State != FieldOccupantState.Delete;
		}

		return true;
	}

	private static bool IsUsable(World world, GridPosition position, bool[,] mask)
	{
		if (!world.InBounds(position))
		{
			return false;
		}

		var field = world.Field(position);
		return field->Enabled && !field->Blocked && (mask == null || mask[position.X, position.Y]);
	}

	private static bool[,] RegionMask(World world, AnimalRegionType region)
	{
		var index = (int) region;
		return world.AnimalRegions != null && index < world.AnimalRegions.Length && world.AnimalRegions[index] != null
			? world.AnimalRegions[index].Mask
			: null;
	}

	/// <summary>
	/// An occupant that a building placed on top of it replaces (it is collected or torn down).
	/// </summary>
	private static bool IsReplaceable(FieldOccupant occupant)
	{
		return occupant.Settings.RemoveWhenPlacingBuildingOnTop;
	}

	/// <summary>
	/// A usable cell with nothing on it and no construction site. With ignoreReplaceable, an
	/// occupant that a building would replace does not count.
	/// </summary>
	public static bool IsFieldFree(World world, GridPosition position, bool[,] mask, bool ignoreReplaceable)
	{
		return IsCellFree(world, position, mask, ignoreReplaceable, true);
	}

	private static bool IsCellFree(World world, GridPosition position, bool[,] mask, bool ignoreReplaceable, bool checkConstructionSite)
	{
		if (!IsUsable(world, position, mask))
		{
			return false;
		}

		var field = world.Field(position);
		if (checkConstructionSite && IsTaken(world, field->ConstructionSiteID, out _))
		{
			return false;
		}

		return !IsTaken(world, field->OccupantID, out var occupant)
			|| (ignoreReplaceable && occupant.Hot != null && IsReplaceable(occupant));
	}

	/// <summary>
	/// IsFieldFree on the whole creature's back.
	/// </summary>
	public static bool IsFieldFree(World world, GridPosition position, bool ignoreReplaceable)
	{
		return IsFieldFree(world, position, RegionMask(world, AnimalRegionType.FullAnimal), ignoreReplaceable);
	}

	/// <summary>
	/// A building may go on the cell: it is usable, has no construction site and whatever stands
	/// on it would be replaced.
	/// </summary>
	public static bool IsFieldFreeForBuildingPlacement(World world, GridPosition position, bool[,] mask)
	{
		return IsFieldFree(world, position, mask, true);
	}

	public static bool IsFieldFreeForBuildingPlacement(World world, GridPosition position, AnimalRegionType region)
	{
		return IsFieldFree(world, position, RegionMask(world, region), true);
	}

	/// <summary>
	/// Every cell of the region is usable and holds no occupant. Construction sites on the cells
	/// are not looked at, so a site can check that its own cells have been cleared.
	/// </summary>
	public static bool IsGridRegionFree(World world, GridPosition position, GridPosition size, AnimalRegionType region, bool ignoreReplaceable = false)
	{
		return IsRegionFree(world, position, size, region, ignoreReplaceable, false);
	}

	private static bool IsRegionFree(World world, GridPosition position, GridPosition size, AnimalRegionType region, bool ignoreReplaceable, bool checkConstructionSites)
	{
		var mask = RegionMask(world, region);
		for (var x = 0; x < size.X; x++)
		{
			for (var y = 0; y < size.Y; y++)
			{
				if (!IsCellFree(world, new GridPosition(position.X + x, position.Y + y), mask, ignoreReplaceable, checkConstructionSites))
				{
					return false;
				}
			}
		}

		return true;
	}

	/// <summary>
	/// IsGridRegionFree, and no cell belongs to a building's plot.
	/// </summary>
	public static bool IsGridRegionFreeAndNoPlot(World world, GridPosition position, GridPosition size, AnimalRegionType region, bool ignoreReplaceable)
	{
		if (!IsRegionFree(world, position, size, region, ignoreReplaceable, true))
		{
			return false;
		}

		foreach (var cell in WorldIterators.GridRect(world, position, size))
		{
			if (world.Field(cell)->PlotID != FieldOccupantID.None)
			{
				return false;
			}
		}

		return true;
	}

	public static bool IsGridRegionFreeForBuildingPlacement(World world, GridPosition position, GridPosition size, AnimalRegionType region)
	{
		return IsRegionFree(world, position, size, region, true, true);
	}

	/// <summary>
	/// For buildings that sit on another occupant (mines): an occupant of those settings must
	/// start exactly at the position, with no construction site on its cells.
	/// </summary>
	public static bool IsGridRegionFreeForBuildingPlacement(World world, GridPosition position, OccupantSettings requiredOccupant)
	{
		if (requiredOccupant == null || !world.GetFieldOccupant(position, out var occupant)
			|| occupant.State == FieldOccupantState.Delete || occupant.Settings != requiredOccupant || occupant.Position != position)
		{
			return false;
		}

		foreach (var cell in WorldIterators.GridRect(world, position, requiredOccupant.Size))
		{
			if (world.Field(cell)->ConstructionSiteID != FieldOccupantID.None)
			{
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Cells (true) covered by an occupant of the given settings: where a building that needs to
	/// sit on such an occupant can go.
	/// </summary>
	public static bool[,] CreateNeighborMask(World world, OccupantSettings requiredOccupant)
	{
		var mask = new bool[world.GridWidth, world.GridHeight];
		if (requiredOccupant == null)
		{
			return mask;
		}

		for (var i = 0; i < world.FieldOccupants.Count; i++)
		{
			var occupant = world.FieldOccupants.GetByIndex(i);
			if (occupant.Settings != requiredOccupant || occupant.State == FieldOccupantState.Delete)
			{
				continue;
			}

			foreach (var cell in WorldIterators.GridRect(world, occupant.Position, occupant.Settings.Size))
			{
				mask[cell.X, cell.Y] = true;
			}
		}

		return mask;
	}

	/// <summary>
	/// Poison can go where every cell is usable, has no construction site and holds nothing or an
	/// infectable plant (which the poison infects instead).
	/// </summary>
	public static bool IsGridRegionFreeForPoison(World world, GridPosition position, GridPosition size, AnimalRegionType region)
	{
		var mask = RegionMask(world, region);
		for (var x = 0; x < size.X; x++)
		{
			for (var y = 0; y < size.Y; y++)
			{
				var cell = new GridPosition(position.X + x, position.Y + y);
				if (!IsUsable(world, cell, mask))
				{
					return false;
				}

				var field = world.Field(cell);
				if (IsTaken(world, field->ConstructionSiteID, out _))
				{
					return false;
				}

				if (IsTaken(world, field->OccupantID, out var occupant) && (occupant.Hot == null || !occupant.HasFunction(PlantFunction.Infectable)))
				{
					return false;
				}
			}
		}

		return true;
	}

	/// <summary>
	/// A random position within radius of the footprint where a region of targetSize is free.
	/// </summary>
	public static bool FindRegionInRadius(World world, GridPosition position, GridPosition size, int radius, GridPosition targetSize, AnimalRegionType region, out GridPosition result)
	{
		return FindRandomCell(world, position, size, radius, cell => IsRegionFree(world, cell, targetSize, region, false, true), out result);
	}

	public static bool FindRegionInRadiusForPoison(World world, GridPosition position, GridPosition size, int radius, GridPosition targetSize, AnimalRegionType region, out GridPosition result)
	{
		return FindRandomCell(world, position, size, radius, cell => IsGridRegionFreeForPoison(world, cell, targetSize, region), out result);
	}

	private static bool FindRandomCell(World world, GridPosition position, GridPosition size, int radius, Func<GridPosition, bool> fits, out GridPosition result)
	{
		var candidates = new List<GridPosition>();
		foreach (var cell in WorldIterators.GridCircle(world, position, size, radius, true))
		{
			if (fits(cell))
			{
				candidates.Add(cell);
			}
		}

		if (candidates.Count == 0)
		{
			result = position;
			return false;
		}

		result = candidates[UnityEngine.Random.Range(0, candidates.Count)];
		return true;
	}

	/// <summary>
	/// The nearest free cell on the creature's back, searched in growing squares around the
	/// position (the position itself first).
	/// </summary>
	public static bool FindNearestFreeField(World world, GridPosition position, out GridPosition result)
	{
		return FindNearestFreeRegion(world, position, new GridPosition(1, 1), out result);
	}

	private static bool FindNearestFreeRegion(World world, GridPosition position, GridPosition size, out GridPosition result)
	{
		var maxRing = Mathf.Max(world.GridWidth, world.GridHeight);
		for (var ring = 0; ring <= maxRing; ring++)
		{
			var found = false;
			var bestDistance = int.MaxValue;
			result = position;
			for (var x = position.X - ring; x <= position.X + ring; x++)
			{
				for (var y = position.Y - ring; y <= position.Y + ring; y++)
				{
					// Only the border of the square is new in this ring.
					if (Mathf.Abs(x - position.X) != ring && Mathf.Abs(y - position.Y) != ring)
					{
						continue;
					}

					var cell = new GridPosition(x, y);
					var distance = (cell - position).SqrDistance;
					if (distance < bestDistance && IsRegionFree(world, cell, size, AnimalRegionType.FullAnimal, false, true))
					{
						bestDistance = distance;
						result = cell;
						found = true;
					}
				}
			}

			if (found)
			{
				return true;
			}
		}

		result = position;
		return false;
	}

	#endregion

	#region Creation and deletion

	/// <summary>
	/// Marks the occupant for deletion; CreateAndDeleteFieldOccupants removes it on the next
	/// update and frees its cells where they still hold its id.
	/// </summary>
	public static void DeleteOccupant(World world, FieldOccupant occupant)
	{
		if (occupant.State == FieldOccupantState.Delete)
		{
			return;
		}

		FieldOccupantSystem.ApplyState(world, occupant, FieldOccupantState.Delete);
	}

	public static FieldOccupantID CreateFieldOccupant(World world, OccupantSettings settings, GridPosition position, FieldOccupantState state, bool seedFromId = true, int seed = 0)
	{
		return CreateFieldOccupant(world, new FieldOccupantCreation
		{
			Settings = settings,
			Position = position,
			State = state,
			SeedFromId = seedFromId,
			Seed = seed
		});
	}

	/// <summary>
	/// Reserves an id, claims the cells for it and queues the creation; the occupant itself is
	/// made by CreateReservedFieldOccupant at the start of the next occupant update.
	/// </summary>
	public static FieldOccupantID CreateFieldOccupant(World world, FieldOccupantCreation creation)
	{
		if (creation.Settings == null)
		{
			return FieldOccupantID.None;
		}

		if (creation.ID == FieldOccupantID.None)
		{
			creation.ID = world.FieldOccupants.ReserveEntityID();
		}

		SetOccupantIDInGridRegion(world, creation.Position, creation.Settings.Size, creation.ID);
		world.CreateFieldOccupantQueue.Add(creation);
		return creation.ID;
	}

	public static void CreateReservedFieldOccupant(World world, FieldOccupantCreation creation)
	{
		if (creation.Settings == null)
		{
			if (creation.ID != FieldOccupantID.None)
			{
				world.FieldOccupants.FreeEntityID(creation.ID);
			}

			return;
		}

		CreateFieldOccupantInstantly(world, creation);
	}

	/// <summary>
	/// Creates the occupant now (under its reserved id if it has one), claims its cells and
	/// applies its start state.
	/// </summary>
	public static FieldOccupant CreateFieldOccupantInstantly(World world, FieldOccupantCreation creation)
	{
		var id = creation.ID != FieldOccupantID.None ? creation.ID : world.FieldOccupants.ReserveEntityID();
		var occupant = CreateOccupant(world, id, creation.Settings, creation.Position, creation);
		SetOccupantIDInGridRegion(world, creation.Position, creation.Settings.Size, id);
		ApplyStartState(world, occupant, creation.State);
		return occupant;
	}

	/// <summary>
	/// Places a building as a construction site: it marks its cells as a site (their occupants stay
	/// until they are cleared) and starts by cleaning the site. Plants and stacks that nobody
	/// would clear away but that a building replaces are removed at once.
	/// </summary>
	public static FieldOccupant CreateConstructionSite(World world, OccupantSettings settings, GridPosition position)
	{
		foreach (var existing in WorldIterators.OccupantRect(world, position, settings.Size))
		{
			if (settings.RegionDependingOnOccupant() && existing.Settings == settings.Building.Mining.MiningOccupant)
			{
				// The deposit stays (it holds the stock to mine) but gives its cells to the site.
				ResetOccupantIDInGridRegionIfMatch(world, existing.Position, existing.Settings.Size, existing.ID);
			}
			else if (existing.Type == OccupantType.Plant && existing.Settings.RemoveWhenPlacingBuildingOnTop
				&& !existing.HasFunction(PlantFunction.Collectable))
			{
				DeleteOccupant(world, existing);
			}
		}

		var id = world.FieldOccupants.ReserveEntityID();
		var occupant = CreateOccupant(world, id, settings, position, null);
		SetConstructionIDInGridRegion(world, position, settings.Size, id);
		FieldOccupantSystem.ApplyState(world, occupant, FieldOccupantState.CleanConstructionSite);
		return occupant;
	}

	/// <summary>
	/// Puts the amount down as a resource stack on the position, or on the nearest free cell when
	/// the position is taken. Stacks carry the given slot priority and job priority.
	/// </summary>
	public static void CreateResourceStacks(World world, GridPosition position, ResourceID resource, int amount, Priority priority, byte occupantPriority = 0)
	{
		if (amount <= 0)
		{
			return;
		}

		var stackSettings = Game.Settings.Resources[resource].ResourceStackOccupant;
		if (stackSettings == null)
		{
			Debug.LogError($"Resource {resource} has no resource stack occupant; {amount} lost");
			return;
		}

		var target = position;
		if (!IsRegionFree(world, position, stackSettings.Size, AnimalRegionType.FullAnimal, false, true)
			&& !FindNearestFreeRegion(world, position, stackSettings.Size, out target))
		{
			Debug.LogError($"No free cell for a resource stack near {position}; {amount} lost");
			return;
		}

		// Queued like other creations: the stack (and its slot) is made at the next occupant
		// update, after the caller has cleared the slots of what stood here.
		CreateFieldOccupant(world, new FieldOccupantCreation
		{
			Settings = stackSettings,
			Position = target,
			State = FieldOccupantState.Complete,
			SeedFromId = true,
			Priority = occupantPriority,
			StackedResource = resource,
			StackAmount = amount,
			StackPriority = priority,
		});
	}

	/// <summary>
	/// A new worker of the setting at the position, named and added to the world.
	/// </summary>
	public static Worker CreateWorker(World world, WorkerSetting setting, Vector2 position, BiomeSetting biome)
	{
		var skinColors = Game.Settings.Level != null ? Game.Settings.Level.StartWorkerSkinColors : null;
		var worker = new Worker
		{
			ID = world.CreateWorkerID(),
			Setting = setting,
			Position = position,
			Name = NameSystem.GetRandomName(world),
			SkinColor = skinColors != null ? skinColors.Evaluate(UnityEngine.Random.value) : (Color32) Color.white,
			LastMealTime = world.Time.Time,
			InitialSpeechBubbleDelay = UnityEngine.Random.Range(0f, 5f),
			PoisonResistance = Game.Settings.UpkeepSettings != null ? Game.Settings.UpkeepSettings.PoisonResistanceRange.Random() : 0f,
		};
		world.Workers.Add(worker.ID, worker);
		return worker;
	}

	/// <summary>
	/// Fills a new store entry under the id from the settings and, if given, the creation values.
	/// The state is left at None for ApplyState.
	/// </summary>
	private static FieldOccupant CreateOccupant(World world, FieldOccupantID id, OccupantSettings settings, GridPosition position, FieldOccupantCreation creation)
	{
		var occupant = world.FieldOccupants.CreateEntity(id);
		var hot = occupant.Hot;
		var cold = occupant.Cold;

		var seed = creation != null ? creation.Seed : 0;
		if (creation == null || creation.SeedFromId)
		{
			var random = PCG.CreateState(id.ID, PCG.Stream.OccupantID);
			seed = (int) PCG.Next(ref random);
		}

		hot->Position = position;
		hot->SettingsId = (ushort) settings.ID;
		hot->SpriteDataIndex = settings.SpriteDataIndex;
		hot->Seed = seed;
		hot->Type = settings.Type;
		hot->State = FieldOccupantState.None;
		hot->Scale = 1f;
		hot->OutlineColor = new Color32(255, 255, 255, 255);
		hot->Variant = PickVariant(settings, creation, seed);
		hot->SpriteState.SetVariant(hot->Variant);
		if (world.InBounds(position))
		{
			hot->SpriteState.SetField(world.Field(position)->Type);
		}

		cold->LastUpdate = world.Time.Time;
		cold->LastStateChangeTime = world.Time.Time;
		cold->Production_ProductionIndex = byte.MaxValue;
		cold->ScavengingMissionId = -1;
		if (creation != null)
		{
			cold->MarkedForCollection = creation.MarkedForCollection;
			cold->CollectionJobTaken = creation.CollectionJobTaken;
			cold->Priority = creation.Priority;
			cold->GrowthModifier = creation.GrowthModifier;
			cold->PeerAmount = creation.PeerAmount;
			cold->StackedResource = creation.StackedResource;
			cold->InitialResourceStackAmount = creation.StackAmount;
			cold->ResourceStackPriority = creation.StackPriority;
		}

		return occupant;
	}

	private static ushort PickVariant(OccupantSettings settings, FieldOccupantCreation creation, int seed)
	{
		var random = (uint) seed;
		if (creation != null && creation.HasVariants && creation.Variants != null && creation.Variants.Length > 0)
		{
			return creation.Variants[random % (uint) creation.Variants.Length];
		}

		return settings.VariantCount > 1 ? (ushort) (random % settings.VariantCount) : (ushort) 0;
	}

	/// <summary>
	/// Natural growth (AsNature) is a finished occupant.
	/// </summary>
	private static void ApplyStartState(World world, FieldOccupant occupant, FieldOccupantState state)
	{
		if (state == FieldOccupantState.AsNature)
		{
			state = FieldOccupantState.Complete;
		}

		if (state != FieldOccupantState.None)
		{
			FieldOccupantSystem.ApplyState(world, occupant, state);
		}
	}

	#endregion

	#region Occupant checks

	/// <summary>
	/// A pending mark can be taken back: a plant marked for (or under) collection, or a building
	/// being built or torn down.
	/// </summary>
	public static bool CanBeCancelled(FieldOccupant occupant)
	{
		switch (occupant.Type)
		{
			case OccupantType.Plant:
				return occupant.Cold->MarkedForCollection || occupant.State == FieldOccupantState.Deconstruction;
			case OccupantType.Building:
				return occupant.State == FieldOccupantState.Deconstruction
					|| occupant.State == FieldOccupantState.Construction
					|| occupant.State == FieldOccupantState.MaterialGather
					|| occupant.State == FieldOccupantState.CleanConstructionSite;
			default:
				return false;
		}
	}

	public static bool CanBeHarvested(FieldOccupant occupant)
	{
		return occupant.Type == OccupantType.Plant && occupant.HasFunction(PlantFunction.Collectable)
			&& (occupant.State == FieldOccupantState.Complete || occupant.State == FieldOccupantState.Deconstruction);
	}

	/// <summary>
	/// Buildings that exist (finished, damaged or still being built) can be torn down or cancelled.
	/// </summary>
	public static bool CanBeDeconstructed(FieldOccupant occupant)
	{
		if (occupant.Type != OccupantType.Building)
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
			case FieldOccupantState.Deconstruction:
				return true;
			default:
				return false;
		}
	}

	#endregion
}
