/*
 * Runs the lifecycle of field occupants (plants, resource stacks, buildings and parasites) that
 * sit on the world grid. CreateAndDeleteFieldOccupants flushes occupants in the Delete state and
 * queued creations. UpdateFieldOccupants advances each occupant's automated work by its own
 * elapsed time, then hands it to a per-type update that checks whether work has finished and moves
 * it on through ApplyState. ApplyState runs the per-type entry logic while occupant.State still
 * holds the old state, then notifies custom behaviours and stores the new state. Buildings rebuild
 * the resource slots in their cell through UpdateBuildingResourceSlots, and plants grow, decay,
 * reproduce, infect and get collected, often by deleting themselves and queuing a replacement at
 * the same position. The round-robin cursor and the scratch slot array are static, so every world
 * and every call shares them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.HelperStructs;
using MSLib.Linq;
using Lean.Pool;
using UnityEngine;
using Utilities;

public static unsafe partial class FieldOccupantSystem
{
	/// <summary>
	/// Round-robin cursor into world.FieldOccupants that carries over between calls when occupant
	/// updates are limited. It wraps to 0 whenever it reaches Count, so a collection that shrank
	/// between frames only causes an early wrap, never an out-of-range read.
	/// </summary>
	private static int _occupantUpdateIndex;
	/// <summary>
	/// Scratch buffer indexed by resource ID that holds the desired type and priority of each slot.
	/// It is allocated on first use with world.ResourceSlots.Length entries and cleared at the
	/// start of every UpdateBuildingResourceSlots call, so no result survives between calls.
	/// </summary>
	private static ResourceSlotPrototype[] _tmpSlots;

	/// <summary>
	/// Deletions are processed before queued creations. An occupant that replaces another at the
	/// same position (a grown plant or an infected one) is therefore created only after the old one
	/// has released its grid cells.
	/// </summary>
	public static void CreateAndDeleteFieldOccupants(World world)
	{
		for (int i = 0; i < world.FieldOccupants.Count; i++)
		{
			var occupant = world.FieldOccupants.GetByIndex(i);
			if (occupant.State == FieldOccupantState.Delete)
			{
				if (world.Input.SelectedEntity == occupant.ID)
				{
					world.Input.SelectedEntity = EntityID.None;
				}

				// Each grid reset applies only where the cell still holds this occupant's ID, so a
				// newer occupant already written over part of the footprint keeps its cells.
				WorldUtil.ResetOccupantIDInGridRegionIfMatch(world, occupant.Position, occupant.Settings.Size, occupant.ID);
				WorldUtil.ClearConstructionIDInGridRegionIfMatch(world, occupant.Position, occupant.Settings.Size, occupant.ID);
				if(occupant.Cold->HasPlot)
					WorldUtil.ResetPlotIDInGridRadiusIfMatch(world, occupant.Position, occupant.Settings.Size, occupant.Settings.Building.Radius, occupant.ID);

				// The settings are read before DeleteEntity, so the achievement callback still
				// gets them after the entity has left the collection.
				var settings = occupant.Settings;
				world.RemoveOccupantParticles(occupant.ID);
				world.FieldOccupants.DeleteEntity(occupant.ID);
				AchievementSystem.OnFieldOccupantDestroyed(world, settings);
				// Deletion shrinks the collection. Stepping i back re-checks the same index, so
				// the element that is read from it next is not skipped.
				i--;
			}
		}

		// Count is read on every pass, so a creation that enqueues a further creation is also
		// handled in this call, before the queue is cleared.
		for (int i = 0; i < world.CreateFieldOccupantQueue.Count; i++)
		{
			var occupantCreation = world.CreateFieldOccupantQueue[i];
			WorldUtil.CreateReservedFieldOccupant(world, occupantCreation);
		}

		world.CreateFieldOccupantQueue.Clear();
	}

	/// <summary>
	/// With the limit on, each call updates min(MaxNumberOfOccupantUpdates, Count) occupants,
	/// starting at the cursor. Example: Count 10, max 4, cursor 8 updates 8 and 9, wraps, updates 0
	/// and 1, and leaves the cursor at 2. An occupant skipped this frame loses no time, because
	/// UpdateOccupant measures time from the occupant's own LastUpdate.
	/// </summary>
	public static void UpdateFieldOccupants(World world)
	{
		if (Game.Settings.LimitNumberOfOccupantUpdates)
		{
			int numberOfUpdates = Mathf.Min(Game.Settings.MaxNumberOfOccupantUpdates, world.FieldOccupants.Count);
			for (int i = 0; i < numberOfUpdates; i++)
			{
				if (_occupantUpdateIndex >= world.FieldOccupants.Count)
				{
					_occupantUpdateIndex = 0;
				}

				UpdateOccupant(world, _occupantUpdateIndex);
				_occupantUpdateIndex++;
			}
		}
		else
		{
			for (int i = 0; i < world.FieldOccupants.Count; i++)
			{
				UpdateOccupant(world, i);
			}
		}
	}

	/// <summary>
	/// Elapsed time comes from the occupant's stored LastUpdate rather than the frame delta.
	/// Round-robin updates that visit an occupant only every few frames therefore apply the whole
	/// gap at once.
	/// </summary>
	private static void UpdateOccupant(World world, int index)
	{
		var occupant = world.FieldOccupants.GetByIndex(index);

		var timeSinceLastUpdate = (float)(world.Time.Time - occupant.Cold->LastUpdate);

		// A negative gap means the world clock is behind the stored timestamp. It is logged and
		// replaced by one frame's delta, so work never runs backwards.
		if (timeSinceLastUpdate < 0)
		{
			Debug.LogError($"World Time:{world.Time.Time} vs last update time:{occupant.Cold->LastUpdate}");
			timeSinceLastUpdate = world.Time.DeltaTime;
		}
		
		// Only work whose EmploymentType is Automated advances here. While time is paused or the
		// occupant is disabled, Required stays as it is, but LastUpdate still moves forward at the
		// end of the method, so that span is never made up later.
		if (world.Time.IsPaused == false && occupant.Disabled == false)
		{
			var cold = occupant.Cold;
			var settings = occupant.Settings;
			if (cold->Work.EmploymentType == EmploymentType.Automated)
			{
				var time = timeSinceLastUpdate;

				if (occupant.Type == OccupantType.Plant && occupant.Settings.Plant.LifeCycle.TemperatureDependent)
				{
					// Only Growth & Decomposition have to be influenced from the temperature
					if (cold->Work.Type == WorkType.Growth || cold->Work.Type == WorkType.Decomposition)
					{
						var tempDependentSettings = occupant.Settings.Plant.LifeCycle;
						var temperature = GetOccupantTemperature(world, occupant.Position, occupant.Settings.Size);
						// The temperature is a TemperatureType clamped to 0..4 and indexes the
						// plant's condition table; the condition then indexes the environment
						// multiplier table. Example: a 2-second step under a growth multiplier of
						// 0.5 removes 1 from Required.
						var plantCondition = tempDependentSettings.PlantConditionAtTemperature[(int)temperature];
						time *= (cold->Work.Type == WorkType.Growth) ? Game.Settings.Environment.PlantConditionSettings[(int)plantCondition].GrowthMultiplier : Game.Settings.Environment.PlantConditionSettings[(int)plantCondition].DecompositionMultiplier;
					}
				}

				if (cold->Work.Type == WorkType.Production)
				{
					time *= FieldOccupantUtil.GetProductionWorkSpeedMultiplier(occupant, world);
				}
				
				// MoveTowards lowers Required by at most the scaled time and stops at 0. Example:
				// Required 3 with a scaled step of 5 ends at exactly 0, which the state updates
				// treat as finished work.
				cold->Work.Required = Mathf.MoveTowards(cold->Work.Required, 0, time);
			}
		}

		// Effects are handled before the type dispatch and run even while time is paused or the
		// occupant is disabled.
		UpdateParticleEffects(world, occupant);
		UpdateSoundEffects(world, occupant);

		// The per-type update may delete the occupant or apply new states. The custom behaviours
		// and the LastUpdate stamp below still run on the same handle afterwards.
		switch (occupant.Type)
		{
			case OccupantType.Plant:
				UpdatePlant(world, occupant);
				break;
			case OccupantType.ResourceStack:
				UpdateResourceStack(world, occupant);
				break;
			case OccupantType.Building:
				UpdateBuilding(world, occupant);
				break;
			case OccupantType.Parasite:
				UpdateParasite(world, occupant);
				break;
		}

		foreach (var behaviour in occupant.Settings.CustomBehaviours)
		{
			behaviour.OnUpdate(world, occupant);
		}

		occupant.Cold->LastUpdate = world.Time.Time;
	}

	/// <summary>
	/// Spawns one pooled sound object per always-active effect, once per occupant; the
	/// SoundEffectSpawned flag in cold data stops any second spawn. Nothing here despawns them.
	/// </summary>
	private static void UpdateSoundEffects(World world, FieldOccupant occupant)
	{
		//Early exit
		if (occupant.Settings.AlwaysActiveEffects.Length == 0)
			return;

		if (!occupant.Cold->SoundEffectSpawned)
		{
			foreach (var sound in occupant.Settings.AlwaysActiveEffects)
			{
				LeanPool.Spawn(Game.Settings.AudioSettings.OccupantSoundEffectPrefab, Game.SceneReferences.SoundEffectParent).Init(occupant, sound);
			}
			occupant.Cold->SoundEffectSpawned = true;
		}
	}

	/// <summary>
	/// On the first call, this spawns the occupant's particle effects, plus a building's
	/// construction effects, and returns without updating them. HasParticleEffects ends true only
	/// if at least one effect was added, and later calls update effects only when that flag is set.
	/// </summary>
	private static void UpdateParticleEffects(World world, FieldOccupant occupant)
	{
		if (occupant.Cold->ParticleSystemSpawned == false)
		{
			occupant.Cold->HasParticleEffects = false;
			foreach (var effectSetting in occupant.Settings.ParticleEffects)
			{
				world.AddOccupantParticleEffect(occupant, effectSetting);
				occupant.Cold->HasParticleEffects = true;
			}

			if (occupant.Settings.Type == OccupantType.Building)
			{
				foreach (var effectSetting in occupant.Settings.Building.ConstructionSettings.ParticleEffects)
				{
					world.AddOccupantParticleEffect(occupant, effectSetting);
					occupant.Cold->HasParticleEffects = true;
				}
			}

			occupant.Cold->ParticleSystemSpawned = true;
			return;
		}

		//Update particles on the fly if some settings has effects attached.
		if (occupant.Cold->HasParticleEffects)
		{
			world.UpdateOccupantParticleEffect(world, occupant);
		}
	}

	/// <summary>
	/// Disabled is written before the dispatch because EnableBuilding ignores its enable argument
	/// in the Complete state and rebuilds the slots from occupant.Disabled instead. Non-building
	/// types only get the flag.
	/// </summary>
	public static void EnableOccupant(World world, FieldOccupant occupant, bool enable)
	{
		occupant.Disabled = !enable;
		switch (occupant.Type)
		{
			case OccupantType.Building:
				EnableBuilding(world, occupant, enable);
				break;
		}
	}

	/// <summary>
	/// The per-type handler runs while occupant.State still holds the previous state, and several
	/// handlers branch on it (for example Complete skips first-time setup when coming from
	/// Deconstruction). Behaviours get both old and new state; then the sprite, the state and the
	/// state-change time are stored.
	/// </summary>
	public static void ApplyState(World world, FieldOccupant occupant, FieldOccupantState state)
	{
		switch (occupant.Type)
		{
			case OccupantType.Building:
				ApplyState_Buildings(world, occupant, state);
				break;
			case OccupantType.Plant:
				ApplyState_Plants(world, occupant, state);
				break;
			case OccupantType.ResourceStack:
				ApplyState_ResourceStack(world, occupant, state);
				break;
			case OccupantType.Parasite:
				ApplyState_Parasite(world, occupant, state);
				break;
		}

		foreach (var behaviour in occupant.Settings.CustomBehaviours)
		{
			behaviour.OnStateChange(world, occupant, occupant.State, state);
		}

		occupant.Hot->SpriteState.SetState(state);
		occupant.State = state;
		occupant.Cold->LastStateChangeTime = world.Time.Time;
	}

	/// <summary>
	/// Returns false when settings are null or the footprint is not free. Occupants whose region
	/// depends on a mining target are checked against that target occupant instead of their own
	/// size and region. Non-buildings, and any occupant while debug free building is on, clear the
	/// footprint and appear already Complete; other buildings start as construction sites.
	/// </summary>
	public static bool TryPlacingOccupant(World world, OccupantSettings settings, GridPosition position)
	{
		if (settings == null)
		{
			return false;
		}

		if (settings.RegionDependingOnOccupant())
		{
			if (!WorldUtil.IsGridRegionFreeForBuildingPlacement(world, position, settings.Building.Mining.MiningOccupant))
			{
				return false;
			}
		}
		else if (!WorldUtil.IsGridRegionFreeForBuildingPlacement(world, position, settings.Size, settings.Region))
		{
			return false;
		}

		if (Game.Data.DebugData.FreeBuilding || settings.Type != OccupantType.Building)
		{
			var occupants = WorldIterators.OccupantRect(world, position, settings.Size);
			foreach (var occupant in occupants)
			{
				WorldUtil.DeleteOccupant(world, occupant);
			}

			WorldUtil.CreateFieldOccupant(world, settings, position, FieldOccupantState.Complete, true);
		}
		else
		{
			WorldUtil.CreateConstructionSite(world, settings, position);
		}

		// Delete all existing plots under the placement area if. When building a new plot, we
		// basically unregister all the existing plots under that area.
		if (settings.Type == OccupantType.Building)
		{
			WorldUtil.ClearPlotIDInGridRegion(world, position, settings.Size);
		}

		return true;
	}

	/// <summary>
	/// The result is the biome's base temperature plus the single largest-magnitude
	/// TemperatureChange in the footprint, clamped to 0..4. Example: base 2 with cells of +1 and -2
	/// picks -2 and returns 0; base 3 with a +3 cell gives 6, clamped to 4. On equal magnitudes the
	/// first cell found wins, because the test is strict.
	/// </summary>
	public static TemperatureType GetOccupantTemperature(World world, GridPosition position, GridPosition size)
	{
		var baseTemperature = (int)BiomeSystem.GetBiomeTemperature(world);
		var maxDifference = 0;
		var gridRectangle = WorldIterators.GridRect(world, position, size);
		foreach (var gridPosition in gridRectangle)
		{
			var diff = world.Field(gridPosition)->TemperatureChange;
			if (Mathf.Abs(diff) > Mathf.Abs(maxDifference))
			{
				maxDifference = diff;
			}
		}

		return (TemperatureType)Mathf.Clamp(baseTemperature + maxDifference, 0, 4);
	}

	/// <summary>
	/// Replaces an infectable plant or building with a random entry of its InfectionOccupants list,
	/// at the same position and with the same seed. Occupants already in the Delete state are left
	/// alone.
	/// </summary>
	public static void InfectOccupant(this FieldOccupant occupant, World world, FieldOccupantID infectorId)
	{
		if((occupant.Type != OccupantType.Plant && occupant.Type != OccupantType.Building) || (!occupant.HasFunction(PlantFunction.Infectable) && !occupant.HasFunction(BuildingFunction.Infectable)))
			return;

		if(occupant.State == FieldOccupantState.Delete)
			return;
		
		var infectable = occupant.Type == OccupantType.Plant ? occupant.Settings.Plant.Infectable : occupant.Settings.Building.Infectable;

		if (infectable.PlayParticleEffect)
		{
			var position = WorldUtil.ToWorldPosition(occupant.CalculateCenterPosition());
			var trashParticles = LeanPool.Spawn(infectable.EffectPrefab, position, Quaternion.identity);
			LeanPool.Despawn(trashParticles, infectable.EffectDuration);
		}

		// Read before the delete, because the selected ID belongs to the occupant that is about to
		// go.
		var keepSelection = world.Input.SelectedEntity == occupant.ID;

		var settings = infectable.InfectionOccupants.RandomElement();
		var hasInfector = WorldUtil.GetFieldOccupant(world, infectorId, out var infector);

		// Take on mark and priority, of the one that is higher
		var markedForCollection = occupant.Cold->MarkedForCollection || (hasInfector && infector.Cold->MarkedForCollection);
		var priority = markedForCollection ? occupant.Cold->Priority : (byte)0;
		priority = hasInfector ? (byte)Mathf.Max(infector.Cold->Priority, priority) : priority;

		var creation = new FieldOccupantCreation
		{
			Settings = settings,
			Position = occupant.Position,
			State = FieldOccupantState.Complete,
			SeedFromId = false,
			Seed = occupant.Seed,
			HasVariants = false,
			Variants = null,
			GrowthModifier = 0,
			MarkedForCollection = markedForCollection,
			CollectionJobTaken = markedForCollection && occupant.Cold->CollectionJobTaken,
			Priority = priority,
			PeerAmount = occupant.Cold->PeerAmount
		};

		// The old occupant is deleted first, so the replacement does not overlap a live occupant
		// on the same cells.
		WorldUtil.DeleteOccupant(world, occupant);

		// A selected occupant is replaced at once, so the selection can move to the new ID.
		// Otherwise a reservation is queued and created in the next CreateAndDeleteFieldOccupants
		// pass.
		if (keepSelection)
		{
			var newOccupant = WorldUtil.CreateFieldOccupantInstantly(world, creation);
			world.Input.SelectedEntity = newOccupant.ID;
		}
		else
		{
			// Create reservation and put it on the queue
			WorldUtil.CreateFieldOccupant(world, creation);
		}
	}

	/// <summary>
	/// Entry logic for each building state. Inside it, occupant.State is still the state being
	/// left, and several cases depend on that.
	/// </summary>
	private static void ApplyState_Buildings(World world, FieldOccupant occupant, FieldOccupantState state)
	{
		switch (state)
		{
			// Every other occupant in the footprint is marked for collection and destruction. If
			// there was nothing to clear, the footprint's occupant IDs are set to None at once.
			case FieldOccupantState.CleanConstructionSite:
				var iterator = WorldIterators.OccupantRect(world, occupant.Position, occupant.Settings.Size);
				var cleared = false;
				foreach (var fieldOccupant in iterator)
				{
					if (fieldOccupant.ID != occupant.ID)
					{
						MarkForCollection(world, fieldOccupant, true);
						MarkForDestruction(world, fieldOccupant, true);
						cleared = true;
					}
				}

				if (cleared == false)
				{
					WorldUtil.SetOccupantIDInGridRegion(world, occupant.Position, occupant.Settings.Size, FieldOccupantID.None);
				}
				break;
			case FieldOccupantState.MaterialGather:

				// The building's ID is written into every footprint cell. The reset first drops
				// cells that still held it from an earlier state.
				WorldUtil.ResetOccupantIDInGridRegionIfMatch(world, occupant.Position, occupant.Settings.Size, occupant.ID);
				WorldUtil.SetOccupantIDInGridRegion(world, occupant.Position, occupant.Settings.Size, occupant.ID);

				//Early exit: remove to reestablish resource stacks
				if (occupant.State == FieldOccupantState.Damaged)
				{
					// Coming from Damaged means a repair. The existing slots are reused, each
					// given the rebuild cost as its capacity while keeping what they already
					// store.
					var rebuildCost = FieldOccupantUtil.GetRebuildCost(occupant);

					foreach (var resourceAmount in rebuildCost)
					{
						var slot = ResourceSystem.GetResourceSlot(world, occupant.Position, resourceAmount.Resource.ResourceID);
						slot->ChangeProperties(world, SlotType.Input, Priority.High, resourceAmount.Amount, slot->Amount);
					}
					break;
				}

				// A new build adds one high-priority input slot per construction cost entry, with
				// the cost as capacity and nothing stored. UpdateState_Building waits until every
				// one of these slots is full.
				foreach (var resourceAmount in occupant.Settings.Building.ConstructionCost)
				{
					ResourceSystem.AddResourceSlot(world, occupant.Position, resourceAmount.Resource.ResourceID,
						SlotType.Input, Priority.High, resourceAmount.Amount, 0);
				}

				break;
			case FieldOccupantState.Construction:

				// A ConstructionWorkerCount of 0 in settings falls back to 3 workers.
				var maxNoOfConstructionWorkers = occupant.Settings.Building.ConstructionSettings.ConstructionWorkerCount > 0 ? occupant.Settings.Building.ConstructionSettings.ConstructionWorkerCount : (byte)3;
				var constructionTime = occupant.Settings.Building.ConstructionDuration;
				var workType = WorkType.Construction;

				if (occupant.Cold->WasDamaged)
				{
					workType = WorkType.Repairing;
					constructionTime = occupant.Settings.Building.RepairDuration;
				}

				occupant.AddContractWork(workType, constructionTime, maxNoOfConstructionWorkers, WorkUpdateType.Time);
				// Constructed marks that materials were consumed. The Destroyed handler refunds
				// materials only while this is set, and clears it after refunding.
				occupant.Cold->Constructed = true;
				occupant.Cold->ConstructionCanceled = false;

				//Early exit
				if (occupant.Cold->WasDamaged)
				{
					break;
				}

				// Delivered construction materials are consumed here. For a repair the slots are
				// kept, because Complete still subtracts the rebuild cost from them. Only the
				// material slots go: a mine's cell keeps its deposit's stock.
				foreach (var resourceAmount in occupant.Settings.Building.ConstructionCost)
				{
					ResourceSystem.GetResourceSlot(world, occupant.Position, resourceAmount.Resource.ResourceID)->Clear(world);
				}

				break;
			// Runs both on first completion and after a repair or a cancelled deconstruction.
			// wasDamaged and the previous state tell these cases apart.
			case FieldOccupantState.Complete:
				world.Statistics.IncreaseBuildingCountEver(world, occupant.Settings);
				AchievementSystem.OnBuildingConstructed(world, occupant.Settings);
				occupant.Cold->Priority = 0;

				//Reset "disabled" flag
				occupant.Hot->Disabled = false;
				if (occupant.Settings.Building.CanBeDisabled == false)
				{
					occupant.Hot->Disabled = false;
				}

				if (occupant.HasFunction(BuildingFunction.Production))
				{
					// The default production index is set only on first completion, so a repaired
					// building keeps the recipe it had.
					if (occupant.Cold->WasDamaged == false)
					{
						occupant.SetDefaultProductionIndex();
					}

					if (FieldOccupantUtil.GetCurrentProductionItem(occupant, out var item))
					{
						occupant.Cold->Work.UpdateType = item.UpdateType;
					}
				}

				if (occupant.HasFunction(BuildingFunction.WorkerManagement) && occupant.Cold->WasDamaged == false)
				{
					occupant.Cold->WorkerJobType = occupant.Settings.Building.WorkerManagement.DefaultJobType;
				}

				if (occupant.HasFunction(BuildingFunction.Road))
				{
					world.Field(occupant.Position)->MovementSpeed = occupant.Settings.Building.Road.MovementSpeed;
					occupant.Hot->RoadIndex = CalculateRoadTileIndex(world, occupant);
				}

				// Captured before WasDamaged is cleared below, because the click-sound check at
				// the end still needs it.
				var wasDamaged = occupant.Cold->WasDamaged;
				if (occupant.Cold->WasDamaged)
				{
					var rebuildCost = FieldOccupantUtil.GetRebuildCost(occupant);
					foreach (var resourceAmount in rebuildCost)
					{
						var slot = ResourceSystem.GetResourceSlot(world, occupant.Position, resourceAmount.Resource.ResourceID);
						// Repair completion subtracts the rebuild cost from what the slots hold
						// and switches them off. UpdateBuildingResourceSlots then rebuilds them;
						// it needs ignoreStateCheck because State only becomes Complete after this
						// handler returns.
						slot->ChangeProperties(world, SlotType.None, Priority.Low, 0, slot->Amount - resourceAmount.Amount);
					}

					occupant.Cold->WasDamaged = false;
					occupant.Hot->SpriteState.SetDamaged(false);

					// Restores the disabled flag saved when the building was damaged, then
					// re-enables it, which rebuilds its slots from that flag.
					occupant.Disabled = occupant.Cold->WasDisabled;
					EnableBuilding(world, occupant, true);

					UpdateBuildingResourceSlots(world, occupant, true);
				}
				else if (occupant.State != FieldOccupantState.Deconstruction)
				{
					occupant.TargetWorkerCount = occupant.Settings.Building.DefaultWorkerCount;
					occupant.Cold->PlantationEnabled = true;
					occupant.Cold->CollectionEnabled = true;
					occupant.Cold->ServiceEnabled = true;
					occupant.Cold->GatheringEnabled = true;
					occupant.Cold->MiningEnabled = true;
					occupant.Cold->ToolUsageEnabled = occupant.Settings.Building.Tool.UseTool && world.DiscoveredResources[occupant.Settings.Building.Tool.Tool.ID].Collected;
					occupant.Cold->FoodThrowInitiated = false;

					UpdateBuildingResourceSlots(world, occupant, true);
				}
				else
				{
					// Coming back from a cancelled deconstruction keeps the player's toggles and
					// only rebuilds the slots.
					UpdateBuildingResourceSlots(world, occupant, true); //Validate to switch off possible unselected recipes
				}

				if (occupant.HasFunction(BuildingFunction.Housing))
				{
					// Beds are added to the world housing total here. Deconstruction, Destroyed
					// and Damaged subtract the stored Positions and zero it, so the total is never
					// subtracted twice.
					var noOfBeds = (int)occupant.Settings.Building.Housing.NoOfBeds;
					occupant.Cold->Housing.Positions = (byte)noOfBeds;
					world.Productivity.CalculateTotalHousing(world, noOfBeds);
				}

				if (world.Research.CurrentResearch == null && occupant.Cold->Work.Type == WorkType.Research)
				{
					occupant.ClearWork();
				}

				if (occupant.HasFunction(BuildingFunction.Research))
				{
					world.Research.ShouldShowPopup = true;
				}

				if (occupant.HasFunction(BuildingFunction.Scavenging))
				{
					occupant.Cold->ScavengingMissionId = -1;
				}

				//Building was not damaged, not deconstructed
				if (occupant.State != FieldOccupantState.Deconstruction && wasDamaged == false)
				{
					foreach (var clickSoundEffect in occupant.Settings.ClickSoundEffects)
					{
						if (clickSoundEffect.ConditionSetting.HasCondition(SpriteConditionType.State) && clickSoundEffect.ConditionSetting.State == SpriteConditionFieldOccupantState.Complete)
						{
							AudioSystem.PlayClickSoundEffect(clickSoundEffect.SoundEffect, occupant.Position.ToWorldPosition);
						}
					}
				}
				break;
			case FieldOccupantState.Deconstruction:

				// The same worker fallback of 3 as Construction. Setting TargetWorkerCount to 0
				// lets the building's own workers go.
				var maxNoOfDeconstructionWorkers = occupant.Settings.Building.ConstructionSettings.ConstructionWorkerCount > 0 ? occupant.Settings.Building.ConstructionSettings.ConstructionWorkerCount : (byte)3;
				var deconstructionTime = occupant.Settings.Building.DeconstructionDuration;
				occupant.AddContractWork(WorkType.Deconstruction, deconstructionTime, maxNoOfDeconstructionWorkers, WorkUpdateType.Time);
				occupant.TargetWorkerCount = 0;
				occupant.Disabled = false;

				if (occupant.HasFunction(BuildingFunction.Road))
				{
					world.Field(occupant.Position)->MovementSpeed = occupant.Settings.Building.Road.MovementSpeed;
					occupant.Hot->RoadIndex = CalculateRoadTileIndex(world, occupant);
				}

				if (occupant.HasFunction(BuildingFunction.Housing))
				{
					var currentHousing = occupant.Cold->Housing.Positions;
					occupant.Cold->Housing.Positions = 0;
					world.Productivity.CalculateTotalHousing(world, -currentHousing);
				}

				break;
			// Road speed is reset to 1 only if the cell still belongs to this occupant, so a newer
			// road on the same cell keeps its speed.
			case FieldOccupantState.Destroyed:
				if (world.Field(occupant.Position)->OccupantID == occupant.ID)
				{
					if (occupant.HasFunction(BuildingFunction.Road))
					{
						world.Field(occupant.Position)->MovementSpeed = 1;
					}
				}

				// Called with neighbour checks on, so the surrounding road tiles are also
				// recomputed around the gap.
				occupant.Hot->RoadIndex = CalculateRoadTileIndex(world, occupant);

				if (occupant.HasFunction(BuildingFunction.Housing))
				{
					var currentHousing = occupant.Cold->Housing.Positions;
					occupant.Cold->Housing.Positions = 0;
					world.Productivity.CalculateTotalHousing(world, -currentHousing);
				}

				occupant.TargetWorkerCount = 0;
				occupant.ClearWork();
				WorldUtil.ResetOccupantIDInGridRegionIfMatch(world, occupant.Position, occupant.Settings.Size, occupant.ID);

				// The stock still held in the cell's slots is dropped as high-priority stacks at
				// the building's centre. This applies to finished buildings and to sites that were
				// still gathering materials.
				if (occupant.Cold->Constructed || occupant.State == FieldOccupantState.MaterialGather)
				{
					ResourceSystem.ForeachResources(world, occupant.Position, (World w, ResourceSlot* s) => WorldUtil.CreateResourceStacks(world,
						new GridPosition(occupant.CalculateCenterPosition()), s->ResourceID, s->Amount, Priority.High));
				}

				if (occupant.Cold->Constructed)
				{
					foreach (var resourceAmount in occupant.Settings.Building.ConstructionCost)
					{
						// The refund comes on top of the dropped slot stock: half the cost with
						// integer division, at least 1, or the full cost when construction was
						// cancelled. Example: a cost of 5 refunds 2, a cost of 1 refunds 1, and a
						// cancelled cost of 5 refunds 5.
						var halfResource = Mathf.Max(1, resourceAmount.Amount / 2);

						if (occupant.Cold->ConstructionCanceled)
						{
							halfResource = resourceAmount.Amount;
						}

						WorldUtil.CreateResourceStacks(
							world,
							new GridPosition(occupant.CalculateCenterPosition()),
							resourceAmount.Resource.ResourceID,
							halfResource,
							Priority.High);
					}

					// Cleared so that a second Destroyed entry cannot refund the materials again.
					occupant.Cold->Constructed = false;
				}

				// A site that goes straight from CleanConstructionSite to Destroyed keeps the
				// cell's slots.
				if (occupant.State != FieldOccupantState.CleanConstructionSite)
				{
					ResourceSystem.ClearResourceSlots(world, occupant.Position);
				}

				CleanMissionCooldown(occupant, world);
				break;
			case FieldOccupantState.Damaged:
				// Damaged remembers the disabled flag in WasDisabled and then clears it.
				// EnableBuilding, running while State is still the old one, sees WasDamaged and
				// rebuilds the slots at Manual priority.
				occupant.Cold->WasDamaged = true;
				occupant.Cold->WasDisabled = occupant.Disabled;
				occupant.Disabled = false;
				occupant.Hot->SpriteState.SetDamaged(true);
				EnableBuilding(world, occupant, false);
				if (world.Field(occupant.Position)->OccupantID == occupant.ID)
				{
					if (occupant.HasFunction(BuildingFunction.Road))
					{
						world.Field(occupant.Position)->MovementSpeed = 1;
					}
				}

				if (occupant.HasFunction(BuildingFunction.Housing))
				{
					var currentHousing = occupant.Cold->Housing.Positions;
					occupant.Cold->Housing.Positions = 0;
					world.Productivity.CalculateTotalHousing(world, -currentHousing);
				}

				CleanMissionCooldown(occupant, world);
				occupant.ClearWork();
				break;
			case FieldOccupantState.Delete:
				if (world.Field(occupant.Position)->OccupantID == occupant.ID)
				{
					if (occupant.HasFunction(BuildingFunction.Road))
					{
						world.Field(occupant.Position)->MovementSpeed = 1;
					}
				}
				CleanMissionCooldown(occupant, world);
				break;
			default:
				// Any state value not handled above throws, including values outside the enum.
				throw new ArgumentOutOfRangeException(nameof(state), state, null);
		}
	}

	/// <summary>
	/// Clears the worker's tasks. If the worker has an employer, it schedules a walk back and an
	/// end-of-employment subtask, or an instant end with no delay when the settings ask for it. The
	/// worker is removed from the occupant in every case.
	/// </summary>
	private static void EndEmployment(World world, FieldOccupant occupant, Worker worker)
	{
		WorkerSystem.ClearAllTasks(worker, world);
		if (worker.Employer != FieldOccupantID.None)
		{
			var instant = occupant.Settings.Building.InstantUnemployment;
			var subTasks = new List<SubTask>();
			if (instant == false)
			{
				subTasks.Add(SubTask.Move(worker, occupant));
			}
			// A non-instant end waits a random 0.5 to 1 before taking effect.
			subTasks.Add(SubTask.EndEmployment(occupant, instant ? 0 : UnityEngine.Random.Range(0.5f, 1f), !instant));
			WorkerSystem.ScheduleTask(worker, world, subTasks.ToArray());
		}

		occupant.RemoveWorker(worker.ID);
	}

	/// <summary>
	/// One bit per neighbour of a road tile in the 3x3 ring; the combined byte is stored as the
	/// tile's RoadIndex. Within this method y+1 counts as North and x+1 as East.
	/// </summary>
	[Flags]
	private enum RoadIndexMask : uint
	{
		NorthWest = 1,
		North = 2,
		NorthEast = 4,
		West = 8,
		East = 16,
		SouthWest = 32,
		South = 64,
		SouthEast = 128
	}

	private static void SetFlag(ref byte value, RoadIndexMask mask)
	{
		value |= (byte)mask;
	}

	private static bool GetFlag(byte value, RoadIndexMask mask)
	{
		return (value & (byte)mask) == (byte)mask;
	}

	/// <summary>
	/// A neighbour counts as road when its MovementSpeed is above 1. Diagonal bits are set only
	/// when both orthogonal bits next to them are already set. Example: roads to the north, east
	/// and north-east give 2 | 16 | 4 = 22; a north-east road without a north road adds nothing.
	/// </summary>
	private static byte CalculateRoadTileIndex(World world, FieldOccupant occupant, bool checkNeighbours = true)
	{
		var x = occupant.Position.X;
		var y = occupant.Position.Y;

		// Recalculate neighbouring roads
		if (checkNeighbours)
		{
			for (var xN = -1; xN <= 1; xN++)
			{
				for (var yN = -1; yN <= 1; yN++)
				{
					if (world.InBounds(new GridPosition(x + xN, y + yN)))
					{
						var fieldN = world.Field(x + xN, y + yN);
						if (WorldUtil.GetFieldOccupant(world, fieldN->OccupantID, out var occN))
						{
							if (occN.HasFunction(BuildingFunction.Road))
							{
								CalculateRoadTileIndex(world, occN, false);
							}
						}
					}
				}
			}
		}

		byte roadIndex = 0;
		if (y < world.GridHeight - 1)
		{
			var field = world.Field(x, y + 1);
			if (field->MovementSpeed > 1)
			{
				SetFlag(ref roadIndex, RoadIndexMask.North);
			}
		}

		if (y > 0)
		{
			var field = world.Field(x, y - 1);
			if (field->MovementSpeed > 1)
			{
				SetFlag(ref roadIndex, RoadIndexMask.South);
			}
		}

		if (x < world.GridWidth - 1)
		{
			var field = world.Field(x + 1, y);
			if (field->MovementSpeed > 1)
			{
				SetFlag(ref roadIndex, RoadIndexMask.East);
			}
		}

		if (x > 0)
		{
			var field = world.Field(x - 1, y);
			if (field->MovementSpeed > 1)
			{
				SetFlag(ref roadIndex, RoadIndexMask.West);
			}
		}

		if (y < world.GridHeight - 1 && x > 0)
		{
			if (GetFlag(roadIndex, RoadIndexMask.North) && GetFlag(roadIndex, RoadIndexMask.West))
			{
				var field = world.Field(x - 1, y + 1);
				if (field->MovementSpeed > 1)
				{
					SetFlag(ref roadIndex, RoadIndexMask.NorthWest);
				}
			}
		}

		if (y < world.GridHeight - 1 && x < world.GridWidth - 1)
		{
			if (GetFlag(roadIndex, RoadIndexMask.North) && GetFlag(roadIndex, RoadIndexMask.East))
			{
				var field = world.Field(x + 1, y + 1);
				if (field->MovementSpeed > 1)
				{
					SetFlag(ref roadIndex, RoadIndexMask.NorthEast);
				}
			}
		}

		if (x > 0 && y > 0)
		{
			if (GetFlag(roadIndex, RoadIndexMask.South) && GetFlag(roadIndex, RoadIndexMask.West))
			{
				var field = world.Field(x - 1, y - 1);
				if (field->MovementSpeed > 1)
				{
					SetFlag(ref roadIndex, RoadIndexMask.SouthWest);
				}
			}
		}

		if (y > 0 && x < world.GridWidth - 1)
		{
			if (GetFlag(roadIndex, RoadIndexMask.South) && GetFlag(roadIndex, RoadIndexMask.East))
			{
				var field = world.Field(x + 1, y - 1);
				if (field->MovementSpeed > 1)
				{
					SetFlag(ref roadIndex, RoadIndexMask.SouthEast);
				}
			}
		}

		return roadIndex;
	}

	/// <summary>
	/// During MaterialGather, enabling turns the cell's slots into high-priority inputs and
	/// disabling turns them into low-priority outputs. A Complete building instead rebuilds its
	/// slots, which reads occupant.Disabled, so callers set that flag first. Other states are not
	/// affected.
	/// </summary>
	public static void EnableBuilding(World world, FieldOccupant occupant, bool enable)
	{
		if (occupant.State == FieldOccupantState.MaterialGather)
		{
			ResourceSystem.ForeachResources(world, occupant.Position,
				(World w, ResourceSlot* s) =>
				{
					if (enable)
						s->ChangeProperties(world, SlotType.Input, Priority.High);
					else
						s->ChangeProperties(world, SlotType.Output, Priority.Low);
				});
		}
		else if (occupant.State == FieldOccupantState.Complete)
		{
			UpdateBuildingResourceSlots(world, occupant, true);
		}
	}

	/// <summary>
	/// Desired type and priority of one resource slot, collected in _tmpSlots before the slots in
	/// the cell are changed.
	/// </summary>
	private struct ResourceSlotPrototype
	{
		public SlotType Type;
		public Priority Priority;
	}

	/// <summary>
	/// Fixed order: workers, then state, then climate, then scavenging. The state update may finish
	/// work or change state before the climate and scavenging steps read it.
	/// </summary>
	public static void UpdateBuilding(World world, FieldOccupant occupant)
	{
		UpdateBuildingWorkers(world, occupant);
		UpdateState_Building(world, occupant);
		UpdateBuildingClimateControl(world, occupant);
		UpdateScavenging(world, occupant);
	}

	public static void UpdateState_Building(World world, FieldOccupant occupant)
	{
		// Cleared on each update so that only errors found in this update stay visible.
		occupant.Cold->UpdateError = ErrorMessage.None;

		switch (occupant.State)
		{
			case FieldOccupantState.CleanConstructionSite:
				// The site moves on only once the footprint is free by the FullAnimal region test.
				// It then drops its construction IDs, cancels the clearing work and starts
				// gathering materials.
				if (WorldUtil.IsGridRegionFree(world, occupant.Position, occupant.Settings.Size, AnimalRegionType.FullAnimal))
				{
					WorldUtil.ClearConstructionIDInGridRegion(world, occupant.Position, occupant.Settings.Size);
					occupant.ClearWorkAndCancelTasks(world);
					ApplyState(world, occupant, FieldOccupantState.MaterialGather);
				}

				break;
			case FieldOccupantState.MaterialGather:
				bool allResourcesAvailable = true;
				foreach (var resource in occupant.Settings.Building.ConstructionCost)
				{
					var slot = world.ResourceSlot(resource.Resource.ResourceID, occupant.Position);
					// The slot capacities were set to the cost amounts on entering MaterialGather,
					// so a full slot means that resource is fully delivered. Example: a wood cost
					// of 4 with 3 delivered keeps the site waiting.
					if (slot->Amount < slot->Capacity)
					{
						allResourcesAvailable = false;
						break;
					}
				}

				if (allResourcesAvailable)
				{
					ApplyState(world, occupant, FieldOccupantState.Construction);
				}

				break;
			case FieldOccupantState.Construction:
				if (occupant.Cold->Work.Finished)
				{
					occupant.ClearWork();
					// No notification for roads or for finished repairs.
					if (occupant.HasFunction(BuildingFunction.Road) == false && occupant.Cold->WasDamaged == false)
					{
						UISystem.ShowNotification(world, Game.Settings.Notifications.BuildingConstructed, "BuildingName", UISystem.GetOccupantLink(occupant));
					}
					ApplyState(world, occupant, FieldOccupantState.Complete);
				}

				break;
			case FieldOccupantState.Complete:
				// Building has production functionality
				if (occupant.HasFunction(BuildingFunction.Production))
				{
					if (occupant.Cold->Work.Type == WorkType.Production)
					{
						UpdateProductionWork(world, occupant);
					}

					// Building is idling, so try to start production automatically
					if (occupant.Cold->Work.Type == WorkType.None)
					{
						StartProductionIfConditionsAreMet(world, occupant);
					}
				}

				if (occupant.HasFunction(BuildingFunction.HornTower))
				{
					// The horn-blow sprite condition stays on for 5 time units after LastHornBlow.
					if (occupant.Cold->LastHornBlow + 5 < world.Time.Time)
					{
						occupant.Hot->SpriteState.SetCustomCondition(ECustomCondition.HornBlow, false);
					}
					else
					{
						occupant.Hot->SpriteState.SetCustomCondition(ECustomCondition.HornBlow, true);
					}
				}

				// Both mission conditions are reset on each update, and only the current mission
				// sets one of them again.
				occupant.Hot->SpriteState.SetCustomCondition(ECustomCondition.CatapultThrow, false);
				occupant.Hot->SpriteState.SetCustomCondition(ECustomCondition.MissionInProgress, false);

				if (occupant.Cold->Work.Type == WorkType.AnimalMission)
				{
					var mission = Game.Settings.AnimalMissions[occupant.Cold->AnimalMissionId];

					if (mission.HasWorldInteractionSetting && mission.InteractionSetting is OnbuFoodThrowSetting == false)
					{
						occupant.Hot->SpriteState.SetCustomCondition(ECustomCondition.MissionInProgress,
							occupant.Cold->Work.Started &&
							occupant.Cold->Work.Finished == false);
					}
					else
					{
						// The catapult condition needs work progress and at least
						// FoodThrowStartDelay since the world's food throw time.
						var started = occupant.Cold->Work.Percentage > 0 && world.Time.Time - world.Animal.FoodThrowTime >= Game.Settings.AnimalStatSettings.FoodThrowStartDelay;
						occupant.Hot->SpriteState.SetCustomCondition(ECustomCondition.CatapultThrow, world.Animal.FoodThrowStarted && started);
					}

					// The animation is requested on every update while progress is between the
					// trigger and the trigger plus 0.05, so it can be requested more than once.
					if (mission.ShowAnimation && occupant.Cold->Work.Percentage >= mission.AnimationMissionProgressTrigger &&
						occupant.Cold->Work.Percentage < mission.AnimationMissionProgressTrigger + 0.05f) //duration depends on the speed.
					{
						AnimalSystem.RequestAnimalAnimation(world, mission.AnimationName);
					}

					if (occupant.Cold->Work.Finished)
					{
						CompleteAnimalMission(world, occupant);
					}
				}

				if (occupant.Cold->Work.Type == WorkType.Mining)
				{
					if (occupant.Cold->Work.Finished)
					{
						FieldOccupantUtil.CompleteMining(world, occupant);
					}
				}

				if (occupant.HasFunction(BuildingFunction.Road))
				{
					occupant.Hot->RoadIndex = CalculateRoadTileIndex(world, occupant, false);
				}
				
				if (occupant.HasFunction(BuildingFunction.Housing))
				{
					occupant.Cold->Housing.CalculatedQuality = FieldOccupantUtil.CalculateHousingQuality(occupant, world);
				}

				if (occupant.HasFunction(BuildingFunction.Plantation) && occupant.Cold->PlantationEnabled)
				{
					var seedPlant = occupant.Settings.Building.Plantation.PlantSettings[occupant.Cold->Plantation_SeedIndex].Occupant;
					if (seedPlant.Plant.HasFunction(PlantFunction.LifeCycle) &&
						seedPlant.Plant.LifeCycle.TemperatureDependent &&
						seedPlant.Plant.LifeCycle.PlantConditionAtTemperature[(int) BiomeSystem.GetBiomeTemperature(world)] == PlantConditionType.Deadly)
					{
						occupant.Cold->UpdateError = ErrorMessage.NoPlantGrowth;
					}
				}

				break;
			case FieldOccupantState.Deconstruction:
				//Keep road index UpToDate
				if (occupant.HasFunction(BuildingFunction.Road))
				{
					occupant.Hot->RoadIndex = CalculateRoadTileIndex(world, occupant);
				}
				
				// Deconstruction ends when Required reaches 0, and the building then enters
				// Destroyed.
				if (occupant.Cold->Work.Required <= 0)
				{
					occupant.ClearWork();
					ApplyState(world, occupant, FieldOccupantState.Destroyed);
				}
				break;

			// Destroyed is a one-update stop before deletion: work is cleared, construction IDs
			// are dropped and the occupant is deleted.
			case FieldOccupantState.Destroyed:
				occupant.ClearWork();
				WorldUtil.ClearConstructionIDInGridRegion(world, occupant.Position, occupant.Settings.Size);
				WorldUtil.DeleteOccupant(world, occupant);
				break;
			case FieldOccupantState.Delete:
			case FieldOccupantState.Damaged:
				break;
			default:
				throw new ArgumentOutOfRangeException();
		}
	}

	/// <summary>
	/// For each mission this building can give, this resets a cooldown that the building requested
	/// and that is still delayed. It also cleans up the building's world interaction, ending the
	/// world's food throw flag first if that interaction is an OnbuFoodThrow.
	/// </summary>
	public static void CleanMissionCooldown(FieldOccupant occupant, World world)
	{
		//Clear occupant id in mission cooldowns, if building cancelled during delay time.
		if (occupant.HasFunction(BuildingFunction.AnimalMissionGiver))
		{
			foreach (var mission in occupant.Settings.Building.Mission.Missions)
			{
				var cooldown = world.Animal.AnimalMissionCooldowns[mission.ID];
				if (cooldown.Requester == occupant.ID && cooldown.Delayed)
				{
					cooldown.Delayed = false;
					cooldown.StartTime = 0;
					cooldown.Cooldown = 0;
					cooldown.Requester = FieldOccupantID.None;
				}

				var interaction = world.Animal.AnimalWorldInteractions.Where(i => i.OccupantId == occupant.ID).FirstOrDefault();
				if (interaction != null)
				{
					if(interaction is OnbuFoodThrow)
						world.Animal.FoodThrowStarted = false;
					interaction.CleanUp();
				}
			}
		}
	}

	/// <summary>
	/// The toggles and SwitchSeed only change cold data and rebuild the slots. The rebuild does
	/// nothing unless the building is Complete.
	/// </summary>
	public static void TogglePlantation(World world, FieldOccupant occupant, bool activate)
	{
		occupant.Cold->PlantationEnabled = activate;
		UpdateBuildingResourceSlots(world, occupant);
	}

	public static void SwitchSeed(World world, FieldOccupant occupant, byte newSeedIndex)
	{
		occupant.Cold->Plantation_SeedIndex = newSeedIndex;
		UpdateBuildingResourceSlots(world, occupant);
	}

	public static void ToggleCollection(World world, FieldOccupant occupant, bool activate)
	{
		occupant.Cold->CollectionEnabled = activate;
		UpdateBuildingResourceSlots(world, occupant);
	}

	public static void ToggleService(World world, FieldOccupant occupant, bool activate)
	{
		occupant.Cold->ServiceEnabled = activate;
		UpdateBuildingResourceSlots(world, occupant);
	}

	public static void ToggleToolUsage(World world, FieldOccupant occupant, bool activate)
	{
		occupant.Cold->ToolUsageEnabled = activate;
		UpdateBuildingResourceSlots(world, occupant);
	}

	/// <summary>
	/// Types are combined with |=, so a resource that is both an ingredient and an output of
	/// different functions gets both flags. Priority is always reset to Medium.
	/// </summary>
	private static void SetTmpSlot(ResourceSetting resource, SlotType type)
	{
		_tmpSlots[resource.ID].Type |= type;
		_tmpSlots[resource.ID].Priority = Priority.Medium;
	}

	/// <summary>
	/// Builds the desired slot of every resource from the building's enabled functions, applies the
	/// disabled and damaged overrides, then changes only the cell slots whose type or priority
	/// differs. validatePostLoad forces every slot to be rewritten. Non-Complete buildings are
	/// skipped unless ignoreStateCheck is set.
	/// </summary>
	public static void UpdateBuildingResourceSlots(World world, FieldOccupant occupant, bool ignoreStateCheck = false, bool validatePostLoad = false)
	{
		if (occupant.State != FieldOccupantState.Complete && ignoreStateCheck == false)
		{
			return;
		}

		if (_tmpSlots == null)
		{
			_tmpSlots = new ResourceSlotPrototype[world.ResourceSlots.Length];
		}

		ArrayUtil.Clear(_tmpSlots);

		var settings = occupant.Settings.Building;
		if (occupant.HasFunction(BuildingFunction.Collection) && occupant.Cold->CollectionEnabled)
		{
			//if we have a seed, we take plants with the same seed resource id into account
			var seed = new ResourceAmount();
			// With plantation on, the current seed resource is left out of the collection outputs,
			// because the plantation already claims it as an input.
			if (occupant.HasFunction(BuildingFunction.Plantation) && occupant.Cold->PlantationEnabled)
			{
				seed = settings.Plantation.PlantSettings[occupant.Cold->Plantation_SeedIndex].Seed;
			}

			var collectableTargets = settings.Collection.CollectTargets;
			for (int i = 0; i < collectableTargets.Length; i++)
			{
				if (collectableTargets[i].Plant.Function.Has(PlantFunction.Collectable))
				{
					var resources = collectableTargets[i].Plant.Collectable.Resources;

					for (int j = 0; j < resources.Length; j++)
					{
						var take = true;
						if (seed.Resource != null)
						{
							take = seed.Resource.ID != resources[j].Resource.ID;
						}

						if (take)
						{
							SetTmpSlot(resources[j].Resource, SlotType.Output);
						}
					}
				}
			}
		}

		if (occupant.HasFunction(BuildingFunction.Gathering))
		{
			if (occupant.Cold->GatheringEnabled)
			{
				var gatheringResources = settings.Gathering.GatherResources;
				for (int i = 0; i < gatheringResources.Length; i++)
				{
					SetTmpSlot(gatheringResources[i].Resource, SlotType.Output);
				}
			}
		}
		
		if (occupant.HasFunction(BuildingFunction.Plantation))
		{
			if (occupant.Cold->PlantationEnabled)
			{
				var currentPlantation = settings.Plantation.PlantSettings[occupant.Cold->Plantation_SeedIndex];
				if (currentPlantation.RequireSeedResource)
				{
					SetTmpSlot(currentPlantation.Seed.Resource, SlotType.Input);
				}
			}
		}

		if (occupant.HasFunction(BuildingFunction.Production))
		{
			if (occupant.Cold->Production_ProductionIndex != byte.MaxValue)
			{
				var production = settings.Production.Products[occupant.Cold->Production_ProductionIndex];

				for (int i = 0; i < production.Ingredients.Length; i++)
				{
					SetTmpSlot(production.Ingredients[i].Resource, SlotType.Input);
				}

				if (production.HasProductionType(BuildingProductionSettings.ProductionType.Resource))
				{
					SetTmpSlot(production.Product, SlotType.Output);
				}
			}
		}

		if(occupant.HasFunction(BuildingFunction.Storage))
		{
			// Storage writes whole prototypes, replacing anything the earlier functions set for
			// those resources.
			var resources = settings.Storage.StoreEverything ? Game.Settings.Resources : settings.Storage.Resources;

			for (int i = 0; i < resources.Length; i++)
			{
				var slot = world.ResourceSlot(resources[i].ResourceID, occupant.Position);
				slot->OutputToEatOnly = settings.Storage.UseStoredRessourcesToEatOnly;

				//Only disable for storage case. Because of output to eat only, set input only will break in case of last amount but reservations.
				if (slot->DisableForStorage)
				{
					// A slot flagged DisableForStorage becomes output only at Medium priority, so
					// it is drained and takes no new deliveries.
					_tmpSlots[resources[i].ID] = new ResourceSlotPrototype() {Type = SlotType.Output, Priority = Priority.Medium};
				}
				else
				{
					// Storage slots take Low priority, so the final loop keeps them and they take
					// deliveries; a filled storage ranks its fuller slots first.
					_tmpSlots[resources[i].ID] = new ResourceSlotPrototype() {Type = SlotType.InputOutput, Priority = Priority.Low};
				}
			}
		}

		// Buildings with limited charges take their recharge resource as input, or every resource
		// in the recharge group.
		if (FieldOccupantUtil.HasLimitedCharges(occupant))
		{
			var recharge = occupant.Settings.Building.WorkerRecharge;
			if (recharge.Type == ResourceType.Resource)
			{
				SetTmpSlot(recharge.Resource, SlotType.Input);
			}
			else
			{
				foreach (var resource in Game.Settings.Resources)
				{
					if (resource.IsInGroup(recharge.ResourceGroup.ID))
					{
						SetTmpSlot(resource, SlotType.Input);
					}
				}
			}
		}

		if (occupant.HasFunction(BuildingFunction.Mining) && occupant.Cold->MiningEnabled)
		{
			// The mined resource is always an output at Medium priority, overwriting any earlier
			// entry.
			_tmpSlots[occupant.Settings.Building.Mining.MiningOccupant.Plant.Mining.MiningResource.ResourceID] = new ResourceSlotPrototype() { Type = SlotType.Output, Priority = Priority.Medium };
		}

		if (occupant.HasFunction(BuildingFunction.AnimalMissionGiver))
		{
			foreach (var mission in occupant.Settings.Building.Mission.Missions)
			{
				if (mission.RequiredResources != null)
				{
					foreach (ResourceAmount resourceAmount in mission.RequiredResources)
					{
						SetTmpSlot(resourceAmount.Resource, SlotType.Input);
					}
				}
			}
		}
		
		if (FieldOccupantUtil.UsesTool(occupant))
		{
			// The tool slot is an input at Manual priority.
			_tmpSlots[occupant.Settings.Building.Tool.Tool.ResourceID] = new ResourceSlotPrototype() {Type = SlotType.Input, Priority = Priority.Manual};
		}

		// If Building is disabled
		if (occupant.Disabled)
		{
			for (var i = 0; i < _tmpSlots.Length; i++)
			{
				if (_tmpSlots[i].Priority > Priority.No)
				{
					_tmpSlots[i].Type = SlotType.Output;
					_tmpSlots[i].Priority = Priority.No;
				}
			}

			// Put all resource stacks that are collectable for this plot to high (like an auto gathering queue)
			if (occupant.Cold->HasPlot && occupant.HasFunction(BuildingFunction.Collection))
			{
				var circleIterator = WorldIterators.GridCircle(world, occupant.Position, occupant.Settings.Size, occupant.Settings.Building.Radius, false);
				foreach (var position in circleIterator)
				{
					if (world.Field(position)->PlotID == occupant.ID)
					{
						if (WorldUtil.GetFieldOccupant(world, position, out var occupantHere) && occupantHere.Type == OccupantType.ResourceStack)
						{
							var resourceSlot = ResourceSystem.GetResourceSlot(world, occupantHere.Position, occupantHere.Cold->StackedResource);
							resourceSlot->SetPriority(world, Priority.High);
						}
					}
				}
			}
		}

		// While damaged, each active slot drops to Manual priority.
		if (occupant.Cold->WasDamaged)
		{
			for (var i = 0; i < _tmpSlots.Length; i++)
			{
				if (_tmpSlots[i].Priority > Priority.No)
				{
					_tmpSlots[i].Priority = Priority.Manual;
				}
			}
		}

		for (int i = 0; i < world.ResourceSlots.Length; i++)
		{
			var templateSlot = world.ResourceSlot(new ResourceID(i), occupant.Position);
			var proto = _tmpSlots[i];

			if (proto.Type != templateSlot->Type || proto.Priority != templateSlot->Priority || validatePostLoad)
			{
				// A slot whose desired priority is No is cleared when it is empty. If it still
				// holds stock, it becomes a high-priority output instead of being cleared.
				if (proto.Priority == Priority.No)
				{
					if (templateSlot->Amount == 0)
					{
						templateSlot->Clear(world);
					}
					else
					{
						templateSlot->ChangeToOutput(world, Priority.High);
					}
				}
				else
				{
					// Capacity is the building's ResourceSlotSize, except the tool resource, which
					// uses ToolCapacity.
					var capacity = settings.ResourceSlotSize;
					if (occupant.Settings.Building.Tool.Tool != null && i == occupant.Settings.Building.Tool.Tool.ResourceID)
					{
						capacity = occupant.Settings.Building.Tool.ToolCapacity;
					}
					
					templateSlot->ChangeProperties(world, proto.Type, proto.Priority, capacity, templateSlot->Amount);
				}
			}
		}

		// A mine's output is its deposit's slot, where the stone still in the ground is held back.
		if (occupant.HasFunction(BuildingFunction.Mining))
		{
			FieldOccupantUtil.HoldUnminedStock(world, occupant);
		}
	}

	/// <summary>
	/// A Complete building becomes Damaged, with an optional collapse notification. A building
	/// under deconstruction is destroyed outright. After the first branch the state is Damaged, so
	/// the second branch cannot also fire.
	/// </summary>
	public static void DamageBuilding(World world, FieldOccupant occupant, bool sendNotification = true)
	{
		if (occupant.Type == OccupantType.Building && occupant.State == FieldOccupantState.Complete)
		{
			ApplyState(world, occupant, FieldOccupantState.Damaged);
			if (sendNotification)
			{
				UISystem.ShowNotification(world, Game.Settings.Notifications.BuildingCollapsed, "BuildingName", occupant.Settings.Name.ToStringNoRTL()); 
			}
		}

		if (occupant.Type == OccupantType.Building && occupant.State == FieldOccupantState.Deconstruction)
		{
			ApplyState(world, occupant, FieldOccupantState.Destroyed);
		}
	}

	/// <summary>
	/// Only Complete or Damaged buildings start deconstruction; other states are ignored.
	/// </summary>
	public static void DestroyBuilding(World world, FieldOccupant occupant)
	{
		if (occupant.Type == OccupantType.Building)
		{
			if (occupant.State == FieldOccupantState.Complete || occupant.State == FieldOccupantState.Damaged)
			{
				ApplyState(world, occupant, FieldOccupantState.Deconstruction);
			}
		}
	}
	/// <summary>
	/// Any building still under construction is cancelled whatever the value. Deconstruction is
	/// cancelled only when value is false. Complete starts deconstruction only when value is true,
	/// and Damaged always does. Non-buildings are ignored.
	/// </summary>
	public static void MarkForDestruction(World world, FieldOccupant occupant, bool value)
	{
		if (occupant.Type != OccupantType.Building)
		{
			return;
		}

		if ((value == false && occupant.State == FieldOccupantState.Deconstruction)
			|| occupant.State == FieldOccupantState.Construction || occupant.State == FieldOccupantState.MaterialGather
			|| occupant.State == FieldOccupantState.CleanConstructionSite)
		{
			CancelConstruction(world, occupant);
		}
		else if ((value && occupant.State == FieldOccupantState.Complete) || occupant.State == FieldOccupantState.Damaged)
		{
			DestroyBuilding(world, occupant);
		}
	}

	/// <summary>
	/// Each construction phase is undone differently. A damaged building always returns to Damaged,
	/// which drops the repair. An unbuilt building is destroyed.
	/// </summary>
	public static void CancelConstruction(World world, FieldOccupant occupant)
	{
		if (occupant.State == FieldOccupantState.CleanConstructionSite)
		{
			occupant.ClearWorkAndCancelTasks(world);
			ApplyState(world, occupant, FieldOccupantState.Destroyed);

			// After the clearing site is destroyed, the occupants it had marked in its footprint
			// are unmarked.
			var iterator = WorldIterators.OccupantRect(world, occupant.Position, occupant.Settings.Size);
			foreach (var fieldOccupant in iterator)
			{
				if (fieldOccupant.ID != occupant.ID)
				{
					MarkForCollection(world, fieldOccupant, false);
					MarkForDestruction(world, fieldOccupant, false);
				}
			}
		}
		else if (occupant.State == FieldOccupantState.MaterialGather)
		{
			occupant.ClearWorkAndCancelTasks(world);
			if (occupant.Cold->WasDamaged)
			{
				ApplyState(world, occupant, FieldOccupantState.Damaged);
			}
			else
			{
				ApplyState(world, occupant, FieldOccupantState.Destroyed);
			}
		}
		else if (occupant.State == FieldOccupantState.Construction)
		{
			occupant.ClearWorkAndCancelTasks(world);
			if (occupant.Cold->WasDamaged)
			{
				ApplyState(world, occupant, FieldOccupantState.Damaged);
			}
			else
			{
				// ConstructionCanceled makes the Destroyed handler refund the full cost instead of
				// half.
				occupant.Cold->ConstructionCanceled = true;
				ApplyState(world, occupant, FieldOccupantState.Destroyed);
			}
		}
		else if (occupant.State == FieldOccupantState.Deconstruction)
		{
			occupant.ClearWorkAndCancelTasks(world);
			if (occupant.Cold->WasDamaged)
			{
				ApplyState(world, occupant, FieldOccupantState.Damaged);
			}
			else
			{
				// A cancelled deconstruction returns to Complete with the default worker count.
				// Because the previous state is Deconstruction, the Complete handler keeps the
				// existing toggles.
				occupant.TargetWorkerCount = occupant.Settings.Building.DefaultWorkerCount;
				ApplyState(world, occupant, FieldOccupantState.Complete);
			}
		}
	}

	public static void UpdateBuildingClimateControl(World world, FieldOccupant occupant)
	{
		if (occupant.Type != OccupantType.Building || occupant.HasFunction(BuildingFunction.ClimateControl) == false)
		{
			return;
		}

		// Only the change since the last applied setting is added to each cell in the radius, so
		// repeated updates do not stack. Example: going from 0 to 2 adds +2, and then going to -1
		// adds -3.
		if (occupant.Cold->ClimateControlTemperature != occupant.Cold->PreviousClimateControlTemperature)
		{
			var circleIterator = WorldIterators.GridCircle(world, occupant.Position, occupant.Settings.Size, occupant.Settings.Building.Radius, false);
			foreach (var position in circleIterator)
			{
				world.Field(position)->TemperatureChange += (sbyte)(occupant.Cold->ClimateControlTemperature - occupant.Cold->PreviousClimateControlTemperature);
			}

			occupant.Cold->PreviousClimateControlTemperature = occupant.Cold->ClimateControlTemperature;
		}
	}

	/// <summary>
	/// Returns the first occupant that passes the filter and is ready, or None. The mission
	/// argument is not read.
	/// </summary>
	public static FieldOccupantID GetAvailableAnimalMissionSquad(World world, AnimalMission mission, Func<FieldOccupant_Hot, bool> filter)
	{
		var iterator = world.FieldOccupants.GetIterator(filter);
		while (iterator.Next())
		{
			var occupant = iterator.Current;
			if (IsReadyForAnimalMission(world, occupant))
			{
				return occupant.ID;
			}
		}

		return FieldOccupantID.None;
	}

	public static bool IsReadyForAnimalMission(World world, FieldOccupant occupant)
	{
		// Ready means Complete, enabled, wanting workers, without work, and fully staffed: at
		// least MinWorkerCount workers, at least one, all of them employed.
		if (occupant.State == FieldOccupantState.Complete &&
			occupant.Disabled == false &&
			occupant.TargetWorkerCount > 0 &&
			occupant.Cold->Work.Type == WorkType.None &&
			occupant.WorkerCount >= occupant.Settings.Building.MinWorkerCount &&
			occupant.WorkerCount > 0 &&
			occupant.AreAllWorkersEmployed(world))
		{
			return true;
		}

		return false;
	}

	public static float GetAnimalMissionProgress(World world, FieldOccupantID occupantId)
	{
		return GetMissionProgress(world, occupantId, WorkType.AnimalMission);
	}

	public static void SendWorkersOnAnimalMission(World world, FieldOccupant occupant, AnimalMission mission)
	{
		if(IsReadyForAnimalMission(world, occupant) == false || occupant.Disabled)
			return;

		// TargetWorkerCount is locked to the current staff for the mission. The required resources
		// are then removed from the building's slots, unreserved stock only.
		occupant.TargetWorkerCount = occupant.WorkerCount;
		occupant.Cold->AnimalMissionId = mission.ID;
		occupant.AddEmploymentWork(WorkType.AnimalMission, mission.Duration.Random(), occupant.WorkerCount, WorkUpdateType.Time, false);

		for (int i = 0; i < mission.RequiredResources.Length; i++)
		{
			var resource = mission.RequiredResources[i];
			var resourceSlot = ResourceSystem.GetResourceSlot(world, occupant.Position, resource.Resource.ResourceID);
			resourceSlot->TryRemoveUnreservedResources(world, resource.Amount);
		}

		if (mission.HasWorldInteractionSetting)
		{
			if(mission.InteractionSetting is OnbuFoodThrowSetting)
				AnimalSystem.ThrowFood(world, occupant);
			if (mission.InteractionSetting is OnbuDoctorBalloonSetting balloonSetting)
				AnimalSystem.SendDoctorBalloon(world, balloonSetting.Location, mission.Duration.Random(), occupant);
		}
	}

	/// <summary>
	/// Clears the mission work, then reports the achievement and schedules the mission's global
	/// event.
	/// </summary>
	public static void CompleteAnimalMission(World world, FieldOccupant occupant)
	{
		var mission = Game.Settings.AnimalMissions[occupant.Cold->AnimalMissionId];
		
		occupant.ClearWork();
		AchievementSystem.OnAnimalMissionCompleted(world, mission);
		GlobalEventSystem.ScheduleEvent(world, mission);
	}

	/// <summary>
	/// Releases the storage reservation on the product slot and the ingredient reservations that
	/// ExecuteStartProduction made, then clears the work. The product slot is matched by the stored
	/// reservation version.
	/// </summary>
	public static void AbortProductionWork(World world, FieldOccupant occupant)
	{
		var production = occupant.Settings.Building.Production.Products[occupant.Cold->Production_ProductionIndex];
		if (production.HasProductionType(BuildingProductionSettings.ProductionType.Resource))
		{
			var productionSlot = ResourceSystem.GetResourceSlot(world, occupant.Position, production.Product.ResourceID);
			productionSlot->TryRemoveStorageReservation(world, occupant.ID, production.ProductCount, occupant.CurrentProductionReservationVersion);
		}

		for (int i = 0; i < production.Ingredients.Length; i++)
		{
			var ingredient = production.Ingredients[i];
			var ingredientSlot = ResourceSystem.GetResourceSlot(world, occupant.Position, ingredient.Resource.ResourceID);
			ingredientSlot->TryRemoveResourceReservation(world, occupant.ID, ingredient.Amount, ingredientSlot->Version);
		}

		occupant.ClearWork();
	}

	public static void UpdateProductionWork(World world, FieldOccupant occupant)
	{
		var production = occupant.Settings.Building.Production.Products[occupant.Cold->Production_ProductionIndex];

		// A product slot at No priority (left from a disabled state, for example) triggers a slot
		// rebuild before the work is checked.
		if (production.HasProductionType(BuildingProductionSettings.ProductionType.Resource) &&
		    ResourceSystem.GetResourceSlot(world, occupant.Position, production.Product.ResourceID)->Priority == Priority.No)
		{
			UpdateBuildingResourceSlots(world, occupant);
		}

		if (occupant.Cold->Work.Finished)
		{
			var success = false;

			if (production.HasProductionType(BuildingProductionSettings.ProductionType.Resource))
			{
				var productionSlot = ResourceSystem.GetResourceSlot(world, occupant.Position, production.Product.ResourceID);
				// Success depends on the reserved product fitting into its slot. Worker and
				// AnimalStatChange productions always succeed.
				success = productionSlot->TryAddReservedResources(world, occupant.ID, production.ProductCount, occupant.CurrentProductionReservationVersion);

				AchievementSystem.OnResourceProduced(world, production.Product);
				if (production.Product.IsInGroup(Game.Settings.UpkeepSettings.FoodResource.ID))
				{
					world.Statistics.FoodProductionStat.Add(production.ProductCount, world.Time.Time);
				}
			}
			if (production.HasProductionType(BuildingProductionSettings.ProductionType.Worker))
			{
				WorkerSystem.TryAssignRandomMoveTask(
					WorldUtil.CreateWorker(
						world,
						production.Worker,
						occupant.Position.ToVector2,
						world.BiomeTrack.CurrentBiome),
					world,
					2f);
				success = true;
			}

			if (production.HasProductionType(BuildingProductionSettings.ProductionType.AnimalStatChange))
			{
				foreach (var change in production.StatChanges)
				{
					change.Apply(world);
				}

				success = true;
			}

			//Remove ingredients and attach effects, because the work is finished here.
			if (success)
			{
				// On success the reserved ingredients are consumed. On failure only their
				// reservations are released. Both paths subtract food ingredients from the food
				// statistic.
				for (int i = 0; i < production.Ingredients.Length; i++)
				{
					var ingredient = production.Ingredients[i];
					var ingredientSlot = ResourceSystem.GetResourceSlot(world, occupant.Position, ingredient.Resource.ResourceID);
					ingredientSlot->TryRemoveReservedResources(world, occupant.ID, ingredient.Amount, ingredientSlot->Version);
					if (ingredient.Resource.IsInGroup(Game.Settings.UpkeepSettings.FoodResource.ID))
					{
						world.Statistics.FoodProductionStat.Add(-ingredient.Amount, world.Time.Time);
					}
				}
			}
			//Remove reservations, due to the handover (target product is full)
			else
			{
				for (int i = 0; i < production.Ingredients.Length; i++)
				{
					var ingredient = production.Ingredients[i];
					var ingredientSlot = ResourceSystem.GetResourceSlot(world, occupant.Position, ingredient.Resource.ResourceID);
					ingredientSlot->TryRemoveResourceReservation(world, occupant.ID, ingredient.Amount, ingredientSlot->Version);
					if (ingredient.Resource.IsInGroup(Game.Settings.UpkeepSettings.FoodResource.ID))
					{
						world.Statistics.FoodProductionStat.Add(-ingredient.Amount, world.Time.Time);
					}
				}
			}

			occupant.ClearWork();
		}
		else
		{
			var workSpeedMultiplier = FieldOccupantUtil.GetProductionWorkSpeedMultiplier(occupant, world);
			// A multiplier of 0 or below stops progress, so the building reports LowProductivity.
			if (workSpeedMultiplier <= 0)
				occupant.Cold->UpdateError = ErrorMessage.LowProductivity;
		}
	}

	/// <summary>
	/// Automatic path: no worker and no job; only the error is recorded.
	/// </summary>
	public static void StartProductionIfConditionsAreMet(World world, FieldOccupant occupant)
	{
		var error = ErrorMessage.None;
		ExecuteStartProduction(world, occupant, false, null, ref error);
		occupant.Cold->UpdateError = error;
	}

	public static SubTask[] StartProductionOrCreateJob(World world, FieldOccupant occupant, Worker worker, ref ErrorMessage errorMessage)
	{
		return ExecuteStartProduction(world, occupant, true, worker, ref errorMessage);
	}

	/// <summary>
	/// A chain of checks, each of which can stop the start: recipe, speed, disabled, event timing,
	/// existing work, storage space, ingredients, stat conditions. Only when all pass are the
	/// resources reserved and the work added. Tasks are returned only when createJob is set;
	/// otherwise the result is always null.
	/// </summary>
	private static SubTask[] ExecuteStartProduction(World world, FieldOccupant occupant, bool createJob, Worker worker, ref ErrorMessage errorMessage)
	{
		if (FieldOccupantUtil.GetCurrentProductionItem(occupant, out var production) == false)
		{
			return null;
		}

		var workSpeedMultiplier = FieldOccupantUtil.GetProductionWorkSpeedMultiplier(occupant, world);
		if (workSpeedMultiplier <= 0)
		{
			errorMessage = ErrorMessage.LowProductivity;
			return null;
		}

		var buildingSettings = occupant.Settings.Building;
		if (occupant.Disabled && occupant.Cold->Work.UpdateType != WorkUpdateType.Time)
		{
			return null;
		}

		// Heartbeat and Poop productions start only within 0.05 time units after the matching
		// animal event. Outside that window a worker is given a removal job from the product slot,
		// or a move-and-wait.
		if ((occupant.Cold->Work.UpdateType == WorkUpdateType.Heartbeat && world.Time.Time - world.Animal.LastHeartbeatTime > 0.05f) ||
			(occupant.Cold->Work.UpdateType == WorkUpdateType.Poop && world.Time.Time - world.Animal.LastPoopTime > 0.05f))
		{
			if (createJob)
			{
				if (production.HasProductionType(BuildingProductionSettings.ProductionType.Resource))
				{
					//Need resource slot anyway, because the barrier resource has already been reserved there
					var productionSlot = ResourceSystem.GetResourceSlot(world, occupant.Position, production.Product.ResourceID);
					var jobs = JobSystem.CreateRemoveResourceTask(world, worker, productionSlot, occupant.Position);

					if (jobs != null)
					{
						return jobs;
					}
				}

				//Worker has no task so far, or the task is not already a wait task
				if (worker.Task == null || worker.Task.Any(t=>t.Type == SubTaskType.Wait) == false)
				{
					var subTask = new[]
					{
						SubTask.MoveHiddenIfNecessary(worker, occupant),
						SubTask.Wait(production.ProductionDuration, true)
					};

					return subTask;
				}
			}

			return null;
		}

		if (occupant.Cold->Work.Type != WorkType.None)
		{
			// When work already runs and needs workers, this worker joins it.
			if (createJob && occupant.Cold->Work.EmploymentType != EmploymentType.Automated)
			{
				var tasks = new[]
				{
					SubTask.MoveHiddenIfNecessary(worker, occupant),
					SubTask.Work(occupant.ID, WorkType.Production)
				};

				return tasks;
			}

			return null;
		}

		if (production.HasProductionType(BuildingProductionSettings.ProductionType.Resource))
		{
			var productionSlot = ResourceSystem.GetResourceSlot(world, occupant.Position, production.Product.ResourceID);
			// Not enough free storage for one batch: the automatic path reports StorageFull, and
			// the job path tries to have the product carried out first.
			if (productionSlot->FreeStorageAmount < production.ProductCount)
			{
				if (createJob == false)
				{
					errorMessage = ErrorMessage.StorageFull;
					return null;
				}
				else
				{
					var jobs = JobSystem.CreateRemoveResourceTask(world, worker, productionSlot, occupant.Position);
					if (jobs == null)
					{
						errorMessage = ErrorMessage.StorageFull;
					}

					return jobs;
				}
			}
		}

		var resources = production.Ingredients;
		for (int i = 0; i < resources.Length; i++)
		{
			var ingredient = resources[i];
			var ingredientSlot = ResourceSystem.GetResourceSlot(world, occupant.Position, ingredient.Resource.ResourceID);

			// The first ingredient that lacks unreserved stock stops the start; the job path sends
			// the worker to fetch that ingredient.
			if (ingredientSlot->FreeResourceAmount < ingredient.Amount)
			{
				if (createJob == false)
				{
					return null;
				}
				else
				{
					var jobs = JobSystem.CreateFetchResourceTask(world, worker, ingredientSlot, occupant.Position);
					if (jobs == null)
					{
						errorMessage = ErrorMessage.NoResourceAvailable;
					}

					return jobs;
				}
			}
		}

		//Stat changes can also be temporary, so not in all cases has to be checked. In addition it can also be querried within the production
		if (ConditionHelper.AreValid(production.StatConditions, world) == false)
		{
			return null;
		}

		for (int i = 0; i < resources.Length; i++)
		{
			var ingredient = resources[i];
			var ingredientSlot = ResourceSystem.GetResourceSlot(world, occupant.Position, ingredient.Resource.ResourceID);
			// Ingredients are reserved only after every check has passed, so a failed start leaves
			// no reservations behind.
			ingredientSlot->ReserveResources(world, occupant.ID, ingredient.Amount);
		}

		if (production.HasProductionType(BuildingProductionSettings.ProductionType.Resource))
		{
			var productionSlot = ResourceSystem.GetResourceSlot(world, occupant.Position, production.Product.ResourceID);
			productionSlot->ReserveStorage(world, occupant.ID, production.ProductCount);
			// The slot version is stored so that completion and abort address this reservation.
			occupant.CurrentProductionReservationVersion = productionSlot->Version;
		}

		var tool = buildingSettings.Tool;
		var toolProductivity = 0f;
		// Tool Productivity Gain, e.g. to harvest faster
		if (FieldOccupantUtil.UsesTool(occupant) && FieldOccupantUtil.UseTool(occupant, world, tool.ToolConsumptionPerAction))
		{
			toolProductivity = tool.ToolProductivityGain;
		}

		// The tool gain shortens the duration proportionally. Example: 10 with a gain of 0.2 gives
		// 8. Update types other than Time count whole events, so 8.5 is floored to 8.
		var productionDuration = (production.ProductionDuration - production.ProductionDuration * toolProductivity);
		var updateType = production.UpdateType;

		if (updateType != WorkUpdateType.Time)
		{
			productionDuration = Mathf.FloorToInt(productionDuration);
		}

		// Automatic productions run on their own. Otherwise employment work capped at
		// MaxWorkerCount is added, and a worker on the job path is sent to it.
		if (production.ProductionAutomatic)
		{
			occupant.AddAutomatedWork(WorkType.Production, productionDuration, updateType);
		}
		else
		{
			occupant.AddEmploymentWork(WorkType.Production, productionDuration, buildingSettings.MaxWorkerCount, updateType);

			if (createJob == false)
			{
				return null;
			}
			else
			{
				var tasks = new[]
				{
					SubTask.MoveHiddenIfNecessary(worker, occupant),
					SubTask.Work(occupant.ID, WorkType.Production)
				};

				return tasks;
			}
		}

		return null;
	}

	/// <summary>
	/// Running production is aborted first, so its reservations are released against the old recipe
	/// before the index changes.
	/// </summary>
	public static void SwitchProduction(World world, FieldOccupant occupant, byte newActiveProductionIndex)
	{
		if (occupant.Cold->Work.Type == WorkType.Production)
		{
			AbortProductionWork(world, occupant);
		}
		occupant.Cold->Production_ProductionIndex = newActiveProductionIndex;
		UpdateBuildingResourceSlots(world, occupant);
	}

	/// <summary>
	/// Returns the first ready scavenging building, or None.
	/// </summary>
	public static FieldOccupantID GetAvailableScavengingSquad(World world, ScavengingMission mission)
	{
		var iterator = world.FieldOccupants.GetIterator(o => o.HasFunction(BuildingFunction.Scavenging));
		while (iterator.Next())
		{
			var occupant = iterator.Current;
			if (IsReadyToScavenge(world, occupant))
			{
				return occupant.ID;
			}
		}

		return FieldOccupantID.None;
	}
	
	public static int GetNumberOfAvailableScavengingSquads(World world)
	{
		var num = 0;

		var iterator = world.FieldOccupants.GetIterator(o => o.HasFunction(BuildingFunction.Scavenging));
		while (iterator.Next())
		{
			var occupant = iterator.Current;
			if (IsReadyToScavenge(world, occupant))
			{
				num++;
			}
		}

		return num;
	}
	
	
	/// <summary>
	/// Unlike animal missions, this check ignores the disabled flag and TargetWorkerCount.
	/// </summary>
	public static bool IsReadyToScavenge(World world, FieldOccupant occupant)
	{
		if (occupant.State == FieldOccupantState.Complete &&
			occupant.Cold->Work.Type == WorkType.None &&
			occupant.WorkerCount >= occupant.Settings.Building.MinWorkerCount &&
			occupant.AreAllWorkersEmployed(world))
		{
			return true;
		}

		return false;
	}

	public static List<FieldOccupant> GetStorageBuildings(World world)
	{
		return GetBuildings(world, o => o.HasFunction(BuildingFunction.Storage));
	}

	public static List<FieldOccupant> GetScavengingBuildings(World world)
	{
		return GetBuildings(world, o => o.HasFunction(BuildingFunction.Scavenging));
	}

	public static int GetNumberOfScavengingBuildings(World world)
	{
		return GetNumberOfBuilding(world, (o => o.HasFunction(BuildingFunction.Scavenging)));
	}

	/// <summary>
	/// Counts matching occupants by walking the filtered iterator.
	/// </summary>
	public static int GetNumberOfBuilding(World world, Func<FieldOccupant_Hot, bool> filter)
	{
		var num = 0;
		
		var iterator = world.FieldOccupants.GetIterator(filter);
		while (iterator.Next())
		{
			num++;
		}

		return num;
	}

	public static List<FieldOccupant> GetBuildings(this World world, Func<FieldOccupant_Hot, bool> filter)
	{
		var list = new List<FieldOccupant>();
		var iterator = world.FieldOccupants.GetIterator(filter);
		while (iterator.Next())
		{
			var occupant = iterator.Current;
			list.Add(occupant);
		}

		return list;
	}

	/// <summary>
	/// Returns progress only for a Complete occupant whose current work is of the requested type;
	/// otherwise -1.
	/// </summary>
	public static float GetMissionProgress(World world, FieldOccupantID occupantId, WorkType work)
	{
		if (WorldUtil.GetFieldOccupant(world, occupantId, out var building) &&
			building.State == FieldOccupantState.Complete &&
			building.Cold->Work.Type == work)
		{
			return building.Cold->Work.Percentage;
		}

		return -1;
	}

	public static float GetScavengingProgress(World world, FieldOccupantID occupantId)
	{
		return GetMissionProgress(world, occupantId, WorkType.Scavenging);
	}

	/// <summary>
	/// The distance from the player's map position is divided by ViewRadius and read from a curve,
	/// and the result scales the base duration. Example: distance 50 with radius 100 reads the
	/// curve at 0.5.
	/// </summary>
	public static float CalculateMissionDuration(World world, ScavengingMission mission, Vector3 locationPosition)
	{
		var distance = Vector3.Distance(locationPosition, world.WorldMap.PlayerPosition);
		var factor = Game.Settings.WorldMapSettings.MissionTimeDistanceFactor.Evaluate(distance / Game.Settings.WorldMapSettings.ViewRadius);
		return (mission.CustomDuration ? mission.Duration : Game.Settings.WorldMapSettings.DefaultMissionDuration) * factor;
	}

	public static bool SendWorkersOnScavengingMission(World world, FieldOccupant occupant, ScavengingMission mission, int seed, float duration)
	{
		if (IsReadyToScavenge(world, occupant) == false)
		{
			return false;
		}

		// Staff are locked as for animal missions; the seed is kept for the event scheduled when
		// the mission finishes.
		occupant.TargetWorkerCount = occupant.WorkerCount;
		occupant.Cold->ScavengingMissionId = mission.ID;
		occupant.Cold->ScavengingMissionSeed = seed;
		occupant.AddEmploymentWork(WorkType.Scavenging, duration, occupant.WorkerCount, WorkUpdateType.Time);

		return true;
	}

	public static void CompleteScavenging(World world, FieldOccupant occupant)
	{
		occupant.ClearWork();
		occupant.Cold->ScavengingMissionId = -1;
		occupant.Cold->ScavengingMissionSeed = 0;
	}

	/// <summary>
	/// The active event is looked up before any scheduling, so a newly scheduled event is seen only
	/// on a later update.
	/// </summary>
	private static void UpdateScavenging(World world, FieldOccupant occupant)
	{
		var globalEvent = world.GlobalEvents.ActiveEvents.FirstOrDefault(e => e.ScavengingBuildingId == occupant.ID);

		if (occupant.Cold->Work.Type == WorkType.Scavenging && occupant.Cold->Work.Finished)
		{
			var mission = Game.Settings.ScavengingMissions[occupant.Cold->ScavengingMissionId];
			// Missions without a decision schedule their event and finish at once.
			if (mission.Outcome.Decision.Enabled == false)
			{
				GlobalEventSystem.ScheduleEvent(world, mission, occupant.ID);
				CompleteScavenging(world, occupant);
			}
			else if (globalEvent == null)
			{
				GlobalEventSystem.ScheduleEvent(world, mission, occupant.ID, occupant.Cold->ScavengingMissionSeed);
			}
		}

		//the global event has been concluded, and the scavenging can be completed
		if (globalEvent != null && globalEvent.DecisionMade)
		{
			CompleteScavenging(world, occupant);
		}
	}

	/// <summary>
	/// Parasites have no update or entry logic.
	/// </summary>
	public static void UpdateParasite(World world, FieldOccupant occupant)
	{
		UpdateState_Parasite(world, occupant);
	}

	public static void UpdateState_Parasite(World world, FieldOccupant occupant)
	{
	}

	private static void ApplyState_Parasite(World world, FieldOccupant occupant, FieldOccupantState state)
	{
	}

	/// <summary>
	/// The steps run in a fixed order. An earlier step may delete or replace the occupant, and the
	/// later steps still run on the same handle.
	/// </summary>
	public static void UpdatePlant(World world, FieldOccupant occupant)
	{
		if (occupant.HasFunction(PlantFunction.LifeCycle))
		{
			UpdatePlantLifeCycle(world, occupant);
		}

		if (occupant.HasFunction(PlantFunction.Reproducible))
		{
			UpdatePlantReproduction(world, occupant);
		}

		if (occupant.HasFunction(PlantFunction.Collectable))
		{
			UpdatePlantCollection(world, occupant);
		}

		if (occupant.HasFunction(PlantFunction.Infector))
		{
			UpdatePlantInfection(world, occupant);
		}

		if (occupant.HasFunction(PlantFunction.Mining))
		{
			UpdatePlantMining(world, occupant);
		}

		UpdateState_Plant(world, occupant);
	}

	public static void UpdateState_Plant(World world, FieldOccupant occupant)
	{
		switch (occupant.State)
		{
			case FieldOccupantState.CleanConstructionSite:
			case FieldOccupantState.MaterialGather:
				break;
			case FieldOccupantState.Construction:
				if (occupant.Cold->Work.Type == WorkType.Plantation && occupant.Cold->Work.Finished)
				{
					occupant.ClearWork();
					ApplyState(world, occupant, FieldOccupantState.Complete);
				}

				break;
			case FieldOccupantState.Complete:
			case FieldOccupantState.Delete:
				break;
			case FieldOccupantState.Deconstruction:
				// Uncollectable plants in Deconstruction are destroyed here; collectable ones are
				// finished by UpdatePlantCollection first.
				if (occupant.Cold->Work.Required <= 0)
				{
					ApplyState(world, occupant, FieldOccupantState.Destroyed);
				}

				return;
			case FieldOccupantState.Destroyed:

				WorldUtil.DeleteOccupant(world, occupant);
				break;
			case FieldOccupantState.Damaged:
				break;
			default:
				throw new ArgumentOutOfRangeException();
		}
	}

	/// <summary>
	/// On Complete, one automated work is chosen by precedence: life cycle, then reproduction (with
	/// infection tried first), then a mining slot, then infection alone.
	/// </summary>
	private static void ApplyState_Plants(World world, FieldOccupant occupant, FieldOccupantState state)
	{
		switch (state)
		{
			case FieldOccupantState.Complete:
				occupant.Cold->Priority = 0;

				if (occupant.HasFunction(PlantFunction.LifeCycle))
				{
					StartPlantLifeCycle(world, occupant);
				}
				else if (occupant.HasFunction(PlantFunction.Reproducible))
				{
					//First switch to the infection!
					if (occupant.HasFunction(PlantFunction.Infector) && SwitchToInfection(world, occupant))
					{
						break;
					}
					
					//No reproduction possible, infection neither
					var duration = GetPlantReproductionTime(world, occupant, out var peerAmount);
					occupant.AddAutomatedWork(WorkType.Reproduction, duration);
				}
				else if (occupant.HasFunction(PlantFunction.Mining))
				{
					var mining = occupant.Settings.Plant.Mining;
					// Mining plants hold their whole TotalAmount in one full output slot at Manual
					// priority; UpdatePlantMining deletes the plant once it is empty.
					ResourceSystem.AddResourceSlot(world, occupant.Position, mining.MiningResource.ResourceID, SlotType.Output, Priority.Manual, mining.TotalAmount, mining.TotalAmount);
				}
				//Infection not allowed alone, because it would replace a plant unwanted, solely the destination occupant should be infectable
				else if (occupant.HasFunction(PlantFunction.Infector))
				{
					var infector = occupant.Settings.Plant.Infector;
					occupant.AddAutomatedWork(WorkType.Infection, infector.InfectionTime.Random(), WorkUpdateType.Time);
				}

				break;
			case FieldOccupantState.Destroyed:
				occupant.ClearWork();
				ResourceSystem.ClearResourceSlots(world, occupant.Position);
				WorldUtil.ResetOccupantIDInGridRegionIfMatch(world, occupant.Position, occupant.Settings.Size, occupant.ID);

				break;
			case FieldOccupantState.MaterialGather:
			case FieldOccupantState.Construction:
			case FieldOccupantState.Deconstruction:
			case FieldOccupantState.Delete:
			case FieldOccupantState.CleanConstructionSite:
			case FieldOccupantState.Damaged:
				break;
			default:
				throw new ArgumentOutOfRangeException(nameof(state), state, null);
		}
	}

	/// <summary>
	/// Finishes a collection once deconstruction work reaches 0. The plant is replaced by the first
	/// NextOccupants entry whose condition holds, or removed, and its resources are dropped as
	/// stacks.
	/// </summary>
	private static void UpdatePlantCollection(World world, FieldOccupant occupant)
	{
		if (occupant.State == FieldOccupantState.Deconstruction)
		{
			var settings = occupant.Settings.Plant;
			if (occupant.Cold->Work.Required <= 0)
			{
				var nextOccupant = new PlantCollectableNextOccupantSettings();

				for (var i = 0; i < settings.Collectable.NextOccupants.Length; i++)
				{
					var nextOccupantCandidate = settings.Collectable.NextOccupants[i];

					// An employer condition holds if the collecting worker has no employer, or a
					// WorkerManagement employer, and the entry lists no employers; it also holds
					// if the employer's settings are in the entry's list. Only the first worker in
					// the work's list is checked.
					var conditionFulFilled = !nextOccupantCandidate.HasEmployerCondition;
					if (!conditionFulFilled && WorldUtil.GetWorker(world, occupant.Cold->Work.Workers[0], out var worker))
					{
						var employerFound = WorldUtil.GetFieldOccupant(world, worker.Employer, out var employer);
						if ((employerFound == false || employer.HasFunction(BuildingFunction.WorkerManagement)) && nextOccupantCandidate.Employers.Length == 0 ||
							employerFound && nextOccupantCandidate.Employers.Contains(employer.Settings))
						{
							conditionFulFilled = true;
						}
					}

					if (conditionFulFilled)
					{
						nextOccupant = nextOccupantCandidate;
						break;
					}
				}

				// A candidate equal to the default struct means none qualified.
				if (nextOccupant.Equals(new PlantCollectableNextOccupantSettings()) == false)
				{
					//Create reservation and put it on the queue
					var replacingOccupantCreation = new FieldOccupantCreation
					{
						Settings = nextOccupant.Occupant,
						Position = occupant.Position,
						State = FieldOccupantState.Complete,
						SeedFromId = false,
						Seed = occupant.Seed,
						GrowthModifier = occupant.Cold->GrowthModifier,
						Priority = occupant.Cold->Priority
					};

					WorldUtil.DeleteOccupant(world, occupant);

					if (world.Input.SelectedEntity == occupant.ID)
					{
						var newOccupant = WorldUtil.CreateFieldOccupantInstantly(world, replacingOccupantCreation);
						world.Input.SelectedEntity = newOccupant.ID;
					}
					else
					{
						WorldUtil.CreateFieldOccupant(world, replacingOccupantCreation);
					}
				}
				else
				{
					WorldUtil.DeleteOccupant(world, occupant);
					WorldUtil.ResetOccupantIDInGridRegionIfMatch(world, occupant.Position, occupant.Settings.Size, occupant.ID);
				}

				// Marked plants drop High-priority stacks; otherwise the stacks are Manual.
				var priority = occupant.Cold->MarkedForCollection ? Priority.High : Priority.Manual;

				//Resources
				foreach (var resource in settings.Collectable.Resources)
				{
					WorldUtil.CreateResourceStacks(
						world,
						new GridPosition(occupant.CalculateCenterPosition()),
						resource.Resource.ResourceID,
						resource.GetAmount((int) occupant.Seed),
						priority,
						occupant.Cold->Priority
					);

					if (resource.Resource.IsInGroup(Game.Settings.UpkeepSettings.FoodResource.ID))
					{
						world.Statistics.FoodProductionStat.Add(resource.GetAmount((int)occupant.Seed), world.Time.Time);
						if (resource.Resource == Game.Settings.AchievementSettings.Berry)
						{
							world.Statistics.NumberOfBerriesHarvested += resource.GetAmount((int)occupant.Seed);
						}
					}
				}

				if (settings.Collectable.PlayParticleEffectOnCollect)
				{
					var position = WorldUtil.ToWorldPosition(occupant.CalculateCenterPosition());
					var trashParticles = UnityEngine.Object.Instantiate(settings.Collectable.EffectPrefab, position, Quaternion.identity);
					UnityEngine.Object.Destroy(trashParticles, settings.Collectable.EffectDuration);
				}

				if (settings.Collectable.TriggerEventOnCollect)
				{
					GlobalEventSystem.ScheduleEvent(world, settings.Collectable.Event);
				}

				occupant.ClearWork();
			}
		}
	}

	/// <summary>
	/// Whatever work was running (growth, for example) is saved so that StopCollecting can restore
	/// it. The modifier is clamped to 0..1 and shortens the duration. Example: 10 with 0.3 gives 7.
	/// One worker position is reserved for the collector.
	/// </summary>
	public static void StartCollecting(World world, FieldOccupant occupant, Worker worker, float productivtyModifier = 0f)
	{
		if (occupant.HasFunction(PlantFunction.Collectable) == false)
			return;
		
		if (occupant.State == FieldOccupantState.Complete)
		{
			if (occupant.Cold->Work.Type != WorkType.None)
			{
				occupant.Cold->PreviousWorkRequired = occupant.Cold->Work.Required;
				occupant.Cold->PreviousWorkTotal = occupant.Cold->Work.TotalWork;
			}
			else
			{
				occupant.Cold->PreviousWorkRequired = 0f;
				occupant.Cold->PreviousWorkTotal = 0f;
			}

			ApplyState(world, occupant, FieldOccupantState.Deconstruction);
			var duration = occupant.Settings.Plant.Collectable.CollectDuration;
			productivtyModifier = Mathf.Clamp01(productivtyModifier);
			occupant.AddEmploymentWork(WorkType.Collect, duration - (duration * productivtyModifier), 1, WorkUpdateType.Time);
			occupant.Cold->Work.ReservePosition(worker.ID, out _);
		}
	}

	public static void StopCollecting(World world, FieldOccupant occupant, bool cancelWorkerTask)
	{
		if (occupant.HasFunction(PlantFunction.Collectable) == false)
			return;

		occupant.Cold->CollectionJobTaken = false;

		if (occupant.State == FieldOccupantState.Deconstruction)
		{
			if (cancelWorkerTask)
			{
				occupant.ClearWorkAndCancelTasks(world);
			}
			else
			{	
				//Cancel after work collected resource. Just clear the work and restore old work if exists.
				occupant.ClearWork();
			}
			// Re-entering Complete starts fresh automated work through ApplyState_Plants. If such
			// work exists and progress was saved, the saved amounts overwrite it.
			ApplyState(world, occupant, FieldOccupantState.Complete);
			if (occupant.Cold->Work.Type != WorkType.None && occupant.Cold->PreviousWorkRequired > 0)
			{
				occupant.Cold->Work.Required = occupant.Cold->PreviousWorkRequired;
				occupant.Cold->Work.TotalWork = occupant.Cold->PreviousWorkTotal;
			}
			else
			{
				occupant.Cold->PreviousWorkRequired = 0f;
				occupant.Cold->PreviousWorkTotal = 0f;
			}
		}
		else if (occupant.State == FieldOccupantState.Complete && cancelWorkerTask)
		{
			// For a Complete plant, the first worker found with a current or queued CollectPlant
			// task on this plant has that task cleared, and the search stops there.
			foreach (var worker in world.Workers.Values)
			{
				if (worker.HasTask(SubTaskType.CollectPlant))
				{
					if (worker.Task.Any(t => t.Target == occupant.ID))
					{
						WorkerSystem.ClearCurrentTaskAndAssignNext(worker, world);
						return;
					}
				}

				if (worker.HasFutureTask(SubTaskType.CollectPlant))
				{
					if (worker.NextTask.Any(t => t.Target == occupant.ID))
					{
						WorkerSystem.ClearNextTask(worker, world);
						return;
					}
				}
			}
		}
	}

	/// <summary>
	/// Marks only collectable plants that are not yet marked and have no collection job. Unmarking
	/// applies to marked Complete plants and to any plant in Deconstruction, and also stops
	/// collection.
	/// </summary>
	public static void MarkForCollection(World world, FieldOccupant occupant, bool mark = true)
	{
		if (mark && occupant.Cold->MarkedForCollection == false && occupant.Cold->CollectionJobTaken == false)
		{
			//Plantable plant, grown plants ready to collect
			if (occupant.HasFunction(PlantFunction.Collectable))
			{
				occupant.Cold->MarkedForCollection = true;
			}
		}
		else if (mark == false && (occupant.Cold->MarkedForCollection && occupant.State == FieldOccupantState.Complete || occupant.State == FieldOccupantState.Deconstruction))
		{
			occupant.Cold->MarkedForCollection = false;
			occupant.Cold->CollectionJobTaken = false;
			occupant.Cold->Priority = 0;
			StopCollecting(world, occupant, true);
		}
	}

	private static void StartPlantLifeCycle(World world, FieldOccupant occupant)
	{
		var lifeCycle = occupant.Settings.Plant.LifeCycle;

		// Temperature-independent plants, or plants with exactly one of growth and lifespan, start
		// that phase directly. Plants with both that depend on temperature start decomposing if
		// the current temperature is deadly, and growing otherwise.
		if (lifeCycle.TemperatureDependent == false ||
			lifeCycle.HasGrowth ^ lifeCycle.HasLifespan)
		{
			//Growth
			if (lifeCycle.HasGrowth)
			{
				var duration = FieldOccupantUtil.GetGrowthDuration(occupant, out var updateType);
				occupant.AddAutomatedWork(WorkType.Growth, duration, updateType);
			}
			//Life span
			else if (lifeCycle.HasLifespan)
			{
				var duration = lifeCycle.Lifespan.Lifespan.Random();
				occupant.AddAutomatedWork(WorkType.Decomposition, duration);
			}
		}
		else
		{
			var temperature = GetOccupantTemperature(world, occupant.Position, occupant.Settings.Size);
			//Has growth and lifespan, is temperature dependent (always deadly statement <-> Has growth and lifespan)
			if (lifeCycle.PlantConditionAtTemperature[(int)temperature] == PlantConditionType.Deadly)
			{
				var duration = lifeCycle.Lifespan.Lifespan.Random();
				occupant.AddAutomatedWork(WorkType.Decomposition, duration);
			}
			else //Not deadly at given temperature, has growth and lifespan, but starts with growth.
			{
				var duration = FieldOccupantUtil.GetGrowthDuration(occupant, out var updateType);
				occupant.AddAutomatedWork(WorkType.Growth, duration, updateType);
			}
		}
	}

	/// <summary>
	/// Drives growth and decay from the current work. A deadly temperature interrupts growth by
	/// saving its progress and switching to decomposition, and a survivable one resumes growth from
	/// the saved progress.
	/// </summary>
	private static void UpdatePlantLifeCycle(World world, FieldOccupant occupant)
	{
		var lifeCycle = occupant.Settings.Plant.LifeCycle;
		TemperatureType temperature = GetOccupantTemperature(world, occupant.Position, occupant.Settings.Size);

		if (occupant.State == FieldOccupantState.Delete)
		{
			return;
		}
		
		if (occupant.Cold->Work.Type == WorkType.Growth)
		{
			//Scale down the size, to animate building phase
			if (occupant.State == FieldOccupantState.Construction
				|| occupant.State == FieldOccupantState.MaterialGather
				|| occupant.State == FieldOccupantState.CleanConstructionSite)
			{
				// Plants still being planted are drawn at scale 0.
				occupant.Hot->Scale = 0;
			}
			
			//Is destroyed in moment of growth, growth can run, but is interrupted by it.
			if (lifeCycle.TemperatureDependent && lifeCycle.HasLifespan && lifeCycle.PlantConditionAtTemperature[(int)temperature] == PlantConditionType.Deadly)
			{
				//Slider value << only remember growth time progress (which is inherited from the growth work)
				occupant.Hot->Scale = 1f * lifeCycle.Growth.SizeChange.Lerp(occupant.Cold->Work.Percentage);
				occupant.Cold->PreviousWorkRequired = occupant.Cold->Work.Required;
				occupant.Cold->PreviousWorkTotal = occupant.Cold->Work.TotalWork;
				var duration = lifeCycle.Lifespan.Lifespan.Random();
				occupant.AddAutomatedWork(WorkType.Decomposition, duration);
			}
			//Grow up!
			else if (occupant.Cold->Work.Finished)
			{
				var currentPosition = occupant.Position;
				// The replacement keeps the seed. With specific variants, it uses the target
				// variants mapped from the current variant.
				var seed = occupant.Seed; //New occupant will take over its seed (maybe also specific variants?)

				if (lifeCycle.Growth.PlayParticleEffect)
				{
					var position = WorldUtil.ToWorldPosition(occupant.CalculateCenterPosition());
					var trashParticles = LeanPool.Spawn(lifeCycle.Growth.EffectPrefab, position, Quaternion.identity);
					LeanPool.Despawn(trashParticles, lifeCycle.Growth.EffectDuration);
				}

				if (lifeCycle.Growth.NextOccupant != null)
				{
					//Get variants
					ushort[] variants = null;
					if (lifeCycle.Growth.GrowIntoSpecificVariants)
					{
						variants = lifeCycle.Growth.VariantMappings.FirstOrDefault(v => v.SourceVariant == occupant.Hot->Variant).TargetVariants;
					}

					var keepSelection = world.Input.SelectedEntity == occupant.ID;
					var growthModifier = occupant.Cold->GrowthModifier;

					//Hack delete occupant first, so the old occupant doesn't partially overlaps with the new occupant -> overlap test gets positive -> breaks material gather
					var replacingOccupantCreation = new FieldOccupantCreation
					{
						Settings = lifeCycle.Growth.NextOccupant,
						Position = currentPosition,
						State = FieldOccupantState.Complete,
						SeedFromId = false,
						Seed = seed,
						HasVariants = lifeCycle.Growth.GrowIntoSpecificVariants,
						Variants = variants,
						GrowthModifier = growthModifier,
						MarkedForCollection = occupant.Cold->MarkedForCollection,
						CollectionJobTaken = occupant.Cold->CollectionJobTaken && occupant.Cold->MarkedForCollection,
						Priority = occupant.Cold->Priority,
						PeerAmount = occupant.Cold->PeerAmount,
					};

					// Deleted before the replacement is created, so the two footprints never
					// overlap.
					WorldUtil.DeleteOccupant(world, occupant);

					if (keepSelection)
					{
						var newOccupant = WorldUtil.CreateFieldOccupantInstantly(world, replacingOccupantCreation);
						world.Input.SelectedEntity = newOccupant.ID;
					}
					else
					{
						WorldUtil.CreateFieldOccupant(world, replacingOccupantCreation);
					}
				}

				occupant.Hot->Scale = 1;
			}
			//Is normal growth (no restart of the growth after temperature dependent death)
			else
			{
				occupant.Hot->Scale = 1f * lifeCycle.Growth.SizeChange.Lerp(occupant.Cold->Work.Percentage);
			}
		}
		//Dies
		else if (occupant.Cold->Work.Type == WorkType.Decomposition)
		{
			if (lifeCycle.HasGrowth)
			{
				// During decay the plant keeps the size it had reached when growth stopped.
				occupant.Hot->Scale = lifeCycle.Growth.SizeChange.Lerp(occupant.Cold->PreviousWorkPercentage);

				//Switch back to growth at temperature (resume growth in fact).
				if (lifeCycle.TemperatureDependent && lifeCycle.PlantConditionAtTemperature[(int)temperature] != PlantConditionType.Deadly)
				{
					var duration = FieldOccupantUtil.GetGrowthDuration(occupant, out var updateType);
					occupant.AddAutomatedWork(WorkType.Growth, duration, updateType);

					// Saved progress replaces the fresh growth duration, so growth continues where
					// it stopped instead of restarting.
					if (occupant.Cold->PreviousWorkRequired > 0)
					{
						occupant.Cold->Work.TotalWork = occupant.Cold->PreviousWorkTotal;
						occupant.Cold->Work.Required = occupant.Cold->PreviousWorkRequired;
						occupant.Cold->PreviousWorkRequired = 0;
						occupant.Cold->PreviousWorkTotal = 0;
					}

					return; //Don't destroy the plant here!
				}
			}
			else
			{
				occupant.Hot->Scale = 1;
			}

			if (occupant.Cold->Work.Finished)
			{
				if (lifeCycle.Lifespan.PlayParticleEffectOnDecay)
				{
					var position = WorldUtil.ToWorldPosition(occupant.CalculateCenterPosition());
					var trashParticles = UnityEngine.Object.Instantiate(lifeCycle.Lifespan.EffectPrefab, position, Quaternion.identity);
					UnityEngine.Object.Destroy(trashParticles, lifeCycle.Lifespan.EffectDuration);
				}

				WorldUtil.DeleteOccupant(world, occupant);
			}
		}
	}

	private static void UpdatePlantReproduction(World world, FieldOccupant occupant)
	{
		if (occupant.State == FieldOccupantState.Complete && occupant.Cold->Work.Finished)
		{
			//Try starting the infection instead:
			if (occupant.HasFunction(PlantFunction.Infector))
			{
				// A plant that is already infecting, or that finds an infectable plant in range,
				// skips reproduction this time.
				if(occupant.Cold->Work.Type == WorkType.Infection || SwitchToInfection(world, occupant))
					return;
			}

			var plant = occupant.Settings.Plant;
			var reproduction = plant.Reproducible;

			var offspring = reproduction.OffspringVarations.RandomElement();
			// The duration is computed before any spawning. Computing it also updates PeerAmount,
			// which is passed to the offspring.
			var duration = GetPlantReproductionTime(world, occupant, out var peerAmount);

			if (plant.HasFunction(PlantFilterType.Poison))
			{
				var success = WorldUtil.FindRegionInRadiusForPoison(world, occupant.Position, occupant.Settings.Size, reproduction.Radius,
					offspring.Size, offspring.Region, out var positionForPoison);

				if (success)
				{
					if (plant.Reproducible.PlayParticleEffect)
					{
						var position = WorldUtil.ToWorldPosition(occupant.CalculateCenterPosition());
						var trashParticles = LeanPool.Spawn(plant.Reproducible.EffectPrefab, position, Quaternion.identity);
						LeanPool.Despawn(trashParticles, plant.Reproducible.EffectDuration);
					}

					//create the infector, don't even try to reproduce the plant
					if (WorldUtil.GetFieldOccupant(world, positionForPoison, out var o))
					{
						o.InfectOccupant(world, occupant.ID);
					}
					//continue reproduction with setting "infectable" later, from the next spawn if another infectable plant is reached
					else
					{
						var creation = new FieldOccupantCreation
						{
							Settings = offspring,
							Position = positionForPoison,
							State = FieldOccupantState.Complete,
							SeedFromId = true,
							Seed = 0,
							HasVariants = false,
							Variants = null,
							GrowthModifier = 0,
							MarkedForCollection = occupant.Cold->MarkedForCollection && offspring.Plant.HasFunction(PlantFunction.Collectable),
							CollectionJobTaken = false,
							Priority = occupant.Cold->Priority,
							PeerAmount = peerAmount
						};

						WorldUtil.CreateFieldOccupant(world, creation);
					}
				}
			}
			else
			{
				var success = WorldUtil.FindRegionInRadius(world, occupant.Position, occupant.Settings.Size, reproduction.Radius, offspring.Size,
					offspring.Region, out var positionForOffspring);

				if (success)
				{
					if (plant.Reproducible.PlayParticleEffect)
					{
						var position = WorldUtil.ToWorldPosition(occupant.CalculateCenterPosition());
						var trashParticles = LeanPool.Spawn(plant.Reproducible.EffectPrefab, position, Quaternion.identity);
						LeanPool.Despawn(trashParticles, plant.Reproducible.EffectDuration);
					}

					var creation = new FieldOccupantCreation
					{
						Settings = offspring,
						Position = positionForOffspring,
						State = FieldOccupantState.Complete,
						SeedFromId = true,
						Seed = 0,
						HasVariants = false,
						Variants = null,
						GrowthModifier = 0,
						MarkedForCollection = occupant.Cold->MarkedForCollection && offspring.Plant.HasFunction(PlantFunction.Collectable),
						CollectionJobTaken = false,
						Priority = occupant.Cold->Priority,
						PeerAmount = peerAmount
					};

					WorldUtil.CreateFieldOccupant(world, creation);
				}
			}

			// The reproduction timer restarts whether or not a spot was found.
			occupant.AddAutomatedWork(WorkType.Reproduction, duration);
		}
	}

	/// <summary>
	/// Without adaptive duration, this is a random draw from the duration range. Otherwise the
	/// count of matching Complete plants, minus a baseline, is floored at 1 and may not fall more
	/// than the max increase below the stored PeerAmount. That value becomes the new PeerAmount.
	/// </summary>
	private static float GetPlantReproductionTime(World world, FieldOccupant occupant, out int peerAmount)
	{
		peerAmount = 0;
		
		if (occupant.Type != OccupantType.Plant || !occupant.HasFunction(PlantFunction.Reproducible))
			return 0;
		
		var reproduction = occupant.Settings.Plant.Reproducible;

		if (!reproduction.AdaptiveReproductionDuration)
		{
			return reproduction.ReproductionDuration.Random();
		}

		var occupantAmount = reproduction.SameOccupant ?
			WorldUtil.GetFieldOccupantCount(world, o => o.Settings == occupant.Settings && o.State == FieldOccupantState.Complete) :
			WorldUtil.GetFieldOccupantCount(world, o => o.Settings.Plant.HasFunction(reproduction.FilterType) && o.State == FieldOccupantState.Complete);

		float baseline;
		float decreaseFactor;
		if (reproduction.IsPoisonPlant)
		{
			
			occupantAmount -= Game.Settings.Environment.Baseline;
			occupantAmount = Mathf.Clamp(occupantAmount, 1, int.MaxValue);
			if (occupantAmount < occupant.Cold->PeerAmount - Game.Settings.Environment.MaxReproductionSpeedIncrease)
			{
				occupantAmount = occupant.Cold->PeerAmount - Game.Settings.Environment.MaxReproductionSpeedIncrease;
			}
			baseline = Game.Settings.Environment.BasePoisonPlantReproductionTime.Random();
			decreaseFactor = Game.Settings.Environment.ReproductionSpeedDecrease;
		}
		else
		{
			occupantAmount -= reproduction.Baseline;
			occupantAmount = Mathf.Clamp(occupantAmount, 1, int.MaxValue);
			if (occupantAmount < occupant.Cold->PeerAmount - reproduction.MaxReproductionSpeedIncrease)
			{
				occupantAmount = occupant.Cold->PeerAmount - reproduction.MaxReproductionSpeedIncrease;
			}
			baseline = reproduction.ReproductionDuration.Random();
			decreaseFactor = reproduction.ReproductionSpeedDecrease;
		}
		
		occupant.Cold->PeerAmount = occupantAmount;
		peerAmount = occupantAmount;
		// log2 of the peer count is floored at 1, and the result is baseline times decrease^log
		// divided by log^decrease. Example: 12 plants, baseline 4, previous peers 10, max increase
		// 5, decrease 2: 8 peers, log 3, and 8/9 gives about 0.89 of the drawn duration.
		float occupantAmountFactor = Mathf.Log(occupantAmount, 2);
		occupantAmountFactor = Mathf.Clamp(occupantAmountFactor, 1, int.MaxValue);
		
		return baseline * (Mathf.Pow( decreaseFactor, occupantAmountFactor) / Mathf.Pow(occupantAmountFactor, decreaseFactor));
	}

	/// <summary>
	/// Starts infection work as soon as any infectable plant lies within the infection radius;
	/// otherwise changes nothing and returns false.
	/// </summary>
	private static bool SwitchToInfection(World world, FieldOccupant occupant)
	{
		var infector = occupant.Settings.Plant.Infector;

		var iterator = WorldIterators.PlantCircle(world, occupant.Position, occupant.Settings.Size, infector.InfectionRadius);
		var switched = false;

		foreach (var fieldOccupant in iterator)
		{
			if (fieldOccupant.HasFunction(PlantFunction.Infectable))
			{
				occupant.AddAutomatedWork(WorkType.Infection, infector.InfectionTime.Random(), WorkUpdateType.Time);
				switched = true;
				break;
			}
		}

		return switched;
	}

	private static void UpdatePlantInfection(World world, FieldOccupant occupant)
	{
		if (occupant.State != FieldOccupantState.Complete)
			return;

		if (occupant.Cold->Work.Type == WorkType.Infection && occupant.Cold->Work.Finished)
		{
			var infector = occupant.Settings.Plant.Infector;

			var iterator = WorldIterators.OccupantCircle(world, occupant.Position, occupant.Settings.Size, infector.InfectionRadius);
			var infectableList = new List<FieldOccupant>();
			foreach (var fieldOccupant in iterator)
			{
				if (fieldOccupant.Type == OccupantType.Plant && fieldOccupant.HasFunction(PlantFunction.Infectable))
				{
					infectableList.Add(fieldOccupant);
				}
			}

			// One infectable plant in range is picked at random, weighted by Susceptibility and
			// seeded by the plant's seed, and then infected.
			if (infectableList.Count > 0)
			{
				infectableList.RandomItemProbability(o => o.Settings.Plant.Infectable.Susceptibility, occupant.Seed).InfectOccupant(world, occupant.ID);
			}
			//Switch back to reproduction, after infection and check for infectable plans in radius, again
			else if (occupant.HasFunction(PlantFunction.Reproducible))
			{
				// With nothing to infect, a reproducing plant checks the radius again and
				// otherwise goes back to reproduction. A plant that cannot reproduce simply
				// restarts its infection timer.
				if (SwitchToInfection(world, occupant) == false)
				{
					var duration = GetPlantReproductionTime(world, occupant, out var peerAmount);
					occupant.AddAutomatedWork(WorkType.Reproduction, duration);
				}
				return;
			}

			occupant.AddAutomatedWork(WorkType.Infection, infector.InfectionTime.Random(), WorkUpdateType.Time);
		}
	}

	public static void UpdatePlantMining(World world, FieldOccupant occupant)
	{
		if (occupant.Type != OccupantType.Plant || !occupant.HasFunction(PlantFunction.Mining) || occupant.State != FieldOccupantState.Complete)
		{
			return;
		}

		var resourceSlot = ResourceSystem.GetResourceSlot(world, occupant.Position, occupant.Settings.Plant.Mining.MiningResource.ResourceID);

		// A mined-out deposit clears its slots and removes itself.
		if (resourceSlot->Amount <= 0)
		{
			occupant.ClearWork();
			ResourceSystem.ClearResourceSlots(world, occupant.Position);
			WorldUtil.DeleteOccupant(world, occupant);
			WorldUtil.ResetOccupantIDInGridRegionIfMatch(world, occupant.Position, occupant.Settings.Size, occupant.ID);
		}
	}

	public static void UpdateResourceStack(World world, FieldOccupant occupant)
	{
		UpdateState_ResourceStack(world, occupant);
	}

	/// <summary>
	/// An empty stack is deleted. A stack outside any plot is kept at High priority.
	/// LastStateChangeTime doubles as a timer that bumps every stack back to High after more than
	/// 20 time units.
	/// </summary>
	public static void UpdateState_ResourceStack(World world, FieldOccupant occupant)
	{
		if (occupant.State == FieldOccupantState.Complete)
		{
			var resourceSlot = ResourceSystem.GetResourceSlot(world, occupant.Position, occupant.Cold->StackedResource);
			if (resourceSlot->Amount <= 0)
			{
				WorldUtil.DeleteOccupant(world, occupant);
			}

			if (world.Field(occupant.Position)->PlotID == FieldOccupantID.None && resourceSlot->Priority != Priority.High)
			{
				resourceSlot->SetPriority(world, Priority.High);
			}

			if (world.Time.Time - occupant.Cold->LastStateChangeTime > 20)
			{
				resourceSlot->SetPriority(world, Priority.High);
				occupant.Cold->LastStateChangeTime = world.Time.Time;
			}
		}
	}

	private static void ApplyState_ResourceStack(World world, FieldOccupant occupant, FieldOccupantState state)
	{
		// A new stack creates one full output slot holding its initial amount, at the priority
		// stored for it. Delete and Destroyed clear every slot in the cell.
		if (state == FieldOccupantState.Complete)
		{
			ResourceSystem.AddResourceSlot(world, occupant.Position, occupant.Cold->StackedResource, SlotType.Output, occupant.Cold->ResourceStackPriority, occupant.Cold->InitialResourceStackAmount, occupant.Cold->InitialResourceStackAmount);
		}

		if (state == FieldOccupantState.Delete || state == FieldOccupantState.Destroyed)
		{
			ResourceSystem.ClearResourceSlots(world, occupant.Position);
		}
	}
}
