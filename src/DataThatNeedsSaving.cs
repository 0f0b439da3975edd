/*
 * Holds the game state that gets written to and restored from a save: biome lighting, the world
 * map, upkeep, world time, notifications, productivity, quakes and the animal, plus per-occupant
 * particle effect state. Most types pair a Save(BinaryWriter) with a Load(BinaryReader, version,
 * …) that must read exactly the fields Save writes, in the same order, and Load branches on
 * SaveVersion to read older layouts. SettingsIndexLookup maps setting indexes stored in a save to
 * the indexes of the settings loaded now. PreLoadInit methods give fields their starting values,
 * which Load then overwrites with whatever the save holds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets.Scripts.HelperStructs;
using Utilities;
using UnityEngine;

/// <summary>
/// Lighting values for one biome, written as four colors, three floats and a rotation.
/// </summary>
[Serializable]
public struct BiomeLightData {
	public Color PrimaryLightColor;
	public Color AmbientColor;
	public Color SkyColor;
	public Color FogColor;
	public float LightIntensity;
	public float FogStartDistance;
	public float FogEndDistance;
	public Quaternion LightRotation;

	/// <summary>
	/// The write order here must match the read order in Load exactly, because the stream has no
	/// field tags.
	/// </summary>
	public void Save(BinaryWriter writer) {
		writer.Write(this.PrimaryLightColor);
		writer.Write(this.AmbientColor);
		writer.Write(this.SkyColor);
		writer.Write(this.FogColor);
		writer.Write(this.LightIntensity);
		writer.Write(this.FogStartDistance);
		writer.Write(this.FogEndDistance);
		writer.Write(this.LightRotation);
	}

	/// <summary>
	/// Saves older than Version_89 hold no lighting data, so nothing is read and every field keeps
	/// the value it had before the call.
	/// </summary>
	public void Load(BinaryReader reader, uint version, SettingsIndexLookup indexLookup) {
		if (version >= (uint)SaveVersion.Version_89) {
			this.PrimaryLightColor = reader.ReadColor();
			this.AmbientColor = reader.ReadColor();
			this.SkyColor = reader.ReadColor();
			this.FogColor = reader.ReadColor();
			this.LightIntensity = reader.ReadSingle();
			this.FogStartDistance = reader.ReadSingle();
			this.FogEndDistance = reader.ReadSingle();
			this.LightRotation = reader.ReadQuaternion();
		}
	}
	/// <summary>
	/// Blends every field from source to target; time is clamped first, so 1.5 acts as 1 and
	/// returns the target values. With time 0.25, an intensity going from 1 to 3 becomes 1.5.
	/// </summary>
	public static BiomeLightData Lerp(BiomeLightData source, BiomeLightData target, float time) {
		time = Mathf.Clamp01(time);
		BiomeLightData lerped = new BiomeLightData() {
			PrimaryLightColor = Color.Lerp(source.PrimaryLightColor, target.PrimaryLightColor, time),
			AmbientColor = Color.Lerp(source.AmbientColor, target.AmbientColor, time),
			SkyColor = Color.Lerp(source.SkyColor, target.SkyColor, time),
			LightIntensity = Mathf.Lerp(source.LightIntensity, target.LightIntensity, time),
			LightRotation = Quaternion.Lerp(source.LightRotation, target.LightRotation, time),
			FogColor = Color.Lerp(source.FogColor, target.FogColor, time),
			FogStartDistance = Mathf.Lerp(source.FogStartDistance, target.FogStartDistance, time),
			FogEndDistance = Mathf.Lerp(source.FogEndDistance, target.FogEndDistance, time),
		};

		return lerped;
	}
}

[Serializable]
public class WorldMap {
	/// <summary>
	/// Together with the fields below, the distance, seed, positions, path selection and section
	/// indexes are the map values Save writes; the markers, renderers, models and tiles are not
	/// written.
	/// </summary>
	public int Seed;
	public int GlobalMapPositionX;
	public int GlobalMapPositionY;
	public float ViewRadius;
	public float DistanceTravelled;

	public Vector3 PlayerPosition;
	public float BiomeProgress;
	public Vector3 NextTilePosition;
	public Vector3 CurrentTilePosition;
	public Vector3 NextWaypointPosition;
	public Vector3 PreviousWaypointPosition;

	public Vector3 PreviousTilePosition;

	public bool IsFuturePathSelected;
	public bool IsTopPathSelected;
	public int CurrentPathIndex;

	/// <summary>
	/// Columns of sections. Save writes the column count, then for each column its length followed
	/// by each section.
	/// </summary>
	public LinkedList<LinkedList<MapSection>> MapSections;

	public float ModelSwitched;



	public bool IsHoveringPath;
	public bool IsHoveringTopPath;


	public GameObject SelectionMarker;
	public GameObject HoverMarker;
	public GameObject WorldmapQuad;
	public bool IsRebuilding;

	public WorldMapModel PlayerModel;
	public WorldMapModel SelectedObject;
	public WorldMapModel HoveredObject;

	public LineRenderer HighlighterRenderer;
	public LineRenderer EventPathRenderer;

	public MapTile PreviousTile;
	public MapTile CurrentTile;
	public MapTile NextTile;
	public MapTile PreviousWaypoint;
	public MapTile NextWaypoint;

	public MapSection PreviousSection;
	public MapSection CurrentSection;
	public MapSection TargetSection;
	public bool NextWaypointWarningShown;

	/// <summary>
	/// Marked so the serializer skips it; Save and Load do not touch it either.
	/// </summary>
	[NonSerialized]
	public List<MapTile> CurrentPath;

	public List<WorldMapModel> VisibleModels = new List<WorldMapModel>();

	/// <summary>
	/// Dereferences PreviousSection, CurrentSection and TargetSection, so all three must be set
	/// before saving. Only their indexes are written, and Load uses them to find the matching
	/// sections again.
	/// </summary>
	public void Save(BinaryWriter writer) {
		writer.Write(DistanceTravelled);
		writer.Write(Seed);
		writer.Write(NextTilePosition);
		writer.Write(NextWaypointPosition);
		writer.Write(PreviousWaypointPosition);
		writer.Write(PlayerPosition);
		writer.Write(CurrentTilePosition);
		writer.Write(PreviousTilePosition);

		writer.Write(GlobalMapPositionX);
		writer.Write(GlobalMapPositionY);
		writer.Write(BiomeProgress);
		writer.Write(ViewRadius);
		writer.Write(CurrentPathIndex);
		writer.Write(IsFuturePathSelected);
		writer.Write(IsTopPathSelected);
		writer.Write(PreviousSection.IndexX);
		writer.Write(PreviousSection.IndexY);
		writer.Write(CurrentSection.IndexX);
		writer.Write(CurrentSection.IndexY);
		writer.Write(TargetSection.IndexX);
		writer.Write(TargetSection.IndexY);

		writer.Write(MapSections.Count);
		foreach(LinkedList<MapSection> column in MapSections) {
			writer.Write(column.Count);
			foreach(MapSection section in column) {
				section.Save(writer);
			}
		}
		writer.Write(NextWaypointWarningShown);
	}

	/// <summary>
	/// Reads fields in Save's order. The three section references are rebuilt by matching stored
	/// indexes against each loaded section.
	/// </summary>
	public void Load(BinaryReader reader, uint version, SettingsIndexLookup indexLookup) {
		DistanceTravelled = reader.ReadSingle();
		Seed = reader.ReadInt32();
		NextTilePosition = reader.ReadVector3();
		NextWaypointPosition = reader.ReadVector3();
		PreviousWaypointPosition = reader.ReadVector3();
		PlayerPosition = reader.ReadVector3();
		CurrentTilePosition = reader.ReadVector3();
		PreviousTilePosition = reader.ReadVector3();

		GlobalMapPositionX = reader.ReadInt32();
		GlobalMapPositionY = reader.ReadInt32();
		BiomeProgress = reader.ReadSingle();
		ViewRadius = reader.ReadSingle();
		CurrentPathIndex = reader.ReadInt32();
		IsFuturePathSelected = reader.ReadBoolean();
		IsTopPathSelected = reader.ReadBoolean();
		// Each section index is read back as a single byte.
		byte previousX = reader.ReadByte();
		byte previousY = reader.ReadByte();
		byte currentX = reader.ReadByte();
		byte currentY = reader.ReadByte();
		byte targetX = reader.ReadByte();
		byte targetY = reader.ReadByte();


		MapSections = new LinkedList<LinkedList<MapSection>>();
		int xSize = reader.ReadInt32();
		for(int x = 0; x < xSize; x++) {
			LinkedList<MapSection> column = new LinkedList<MapSection>();

			int ySize = reader.ReadInt32();
			for(int y = 0; y < ySize; y++) {
				MapSection section = MapSection.Load(reader, version, indexLookup);
				// A section can match more than one of these checks. If two sections carry the
				// same indexes, the later one wins. If none matches, the field keeps its prior
				// value.
				if(section.IndexX == previousX && section.IndexY == previousY) {
					PreviousSection = section;
				}
				if(section.IndexX == currentX && section.IndexY == currentY) {
					CurrentSection = section;
				}
				if(section.IndexX == targetX && section.IndexY == targetY) {
					TargetSection = section;
				}
				column.AddLast(section);
			}
			MapSections.AddLast(column);
		}
		// Before Version_92 the flag was not stored, so it defaults to false.
		if(version >= (uint)SaveVersion.Version_92) {
			NextWaypointWarningShown = reader.ReadBoolean();
		} else {
			NextWaypointWarningShown = false;
		}
	}
}

/// <summary>
/// Counts of affected villagers and whether their warnings should still be shown.
/// </summary>
[Serializable]
public struct Upkeep {
	public ushort PoisonedVillagerCount;
	public ushort StarvingVillagerCount;
	public bool ShowPoisonedWarning, ShowStarvingWarning;

	/// <summary>
	/// Starts with no affected villagers and both warnings enabled.
	/// </summary>
	public void PreLoadInit() {
		PoisonedVillagerCount = 0;
		StarvingVillagerCount = 0;
		ShowPoisonedWarning = true;
		ShowStarvingWarning = true;
	}

	public void Save(BinaryWriter writer) {
		writer.Write(PoisonedVillagerCount);
		writer.Write(StarvingVillagerCount);
		writer.Write(ShowPoisonedWarning);
		writer.Write(ShowStarvingWarning);
	}
	/// <summary>
	/// Reads a fixed layout whatever the version: two ushorts followed by two bools.
	/// </summary>
	public void Load(uint version, BinaryReader reader) {
		PoisonedVillagerCount = reader.ReadUInt16();
		StarvingVillagerCount = reader.ReadUInt16();
		ShowPoisonedWarning = reader.ReadBoolean();
		ShowStarvingWarning = reader.ReadBoolean();
	}
}

[Serializable]
public struct WorldTime {
	/// <summary>Time since the game has started. Doesn't count time while game was not opened</summary>
	public float DeltaTime;
	/// <summary>Time since the game has started, but unaffected from pausing and time manipulation. Doesn't count time while game was not opened.</summary>
	public float UnscaledDeltaTime;
	/// <summary>Time since the village has been created. Is always in sync.</summary>
	public double Time;
	/// <summary>Time in seconds since the village has been created (floored for consistency)</summary>
	public int TimeInSeconds;
	/// <summary>Days since the start of the game (Based on our own time)</summary>
	public int Days { get { return TimeInSeconds / Game.Settings.SecondsPerDay; } }
	/// <summary>Index of selected time scale</summary>
	public int SelectedTimeScale;

	/// <summary>True when game is paused (either clicked or when in menu)</summary>
	public bool IsPaused;
	/// <summary>
	/// Set separately from IsPaused; neither flag is saved.
	/// </summary>
	public bool IsManuallyPaused;

	/// <summary>For time sync.</summary>
	public int PreviousDays;

	/// <summary>
	/// Starts from the configured start time, with TimeInSeconds as its floor; a start time of 12.7
	/// gives 12. Runs at time scale index 1 and unpaused.
	/// </summary>
	public void PreLoadInit() {
		Time = Game.Settings.StartTime;
		TimeInSeconds = (int)Math.Floor(Time);
		PreviousDays = 0;
		DeltaTime = 0;
		UnscaledDeltaTime = 0;
		SelectedTimeScale = 1;
		IsPaused = false;
		IsManuallyPaused = false;
	}

	/// <summary>
	/// Only the clock and the day counter are stored. Deltas, time scale and pause state are set
	/// again at runtime.
	/// </summary>
	public void Save(BinaryWriter writer) {
		writer.Write(Time);
		writer.Write(TimeInSeconds);
		writer.Write(PreviousDays);
	}
	/// <summary>
	/// Before Version_103 the time was stored as a float, and from then on as a double. The two
	/// checks cover every version, so exactly one of them reads Time.
	/// </summary>
	public void Load(BinaryReader reader, uint version) {
		if(version < (uint)SaveVersion.Version_103) {
			Time = reader.ReadSingle();
		}
		if(version >= (uint)SaveVersion.Version_103) {
			Time = reader.ReadDouble();
		}
		// Saves older than Version_102 hold neither value, so both keep their prior values.
		if(version >= (uint)SaveVersion.Version_102) {
			TimeInSeconds = reader.ReadInt32();
			PreviousDays = reader.ReadInt32();
		}
	}
}

[Serializable]
public class NotificationData {
	//Used as unique ID
	public double Time;

	//The actual string parameters used in localization.
	public NotificationSetting Setting;
	/// <summary>
	/// Written as a count followed by key/value string pairs. A null dictionary is saved as count
	/// zero and comes back as an empty dictionary.
	/// </summary>
	public Dictionary<string, string> LocaParams;
}

[Serializable]
public class Notifications {
	public List<NotificationData> NotificationEntries = new List<NotificationData>();
	public bool NeedsUpdate;

	/// <summary>
	/// NeedsUpdate is only ever set here, never cleared, so leaving forceUpdate false keeps the
	/// flag as it is.
	/// </summary>
	public void AddNotification(NotificationData data, bool forceUpdate = false) {
		NotificationEntries.Add(data);
		if(forceUpdate)
			NeedsUpdate = true;
	}

	/// <summary>
	/// Removes the first matching entry, if any, and sets NeedsUpdate only when forceUpdate is
	/// true.
	/// </summary>
	public void RemoveNotification(NotificationData data, bool forceUpdate = false) {
		NotificationEntries.Remove(data);
		if(forceUpdate)
			NeedsUpdate = true;
	}



	/// <summary>
	/// Per entry it writes the time, the setting ID and then the parameter count and pairs.
	/// </summary>
	public void Save(BinaryWriter writer) {
		writer.Write(NotificationEntries.Count);
		foreach(NotificationData n in NotificationEntries) {
			writer.Write(n.Time);

			writer.WriteSettingID(n.Setting);

			if(n.LocaParams != null) {
				writer.Write(n.LocaParams.Count);
				foreach(KeyValuePair<string, string> pair in n.LocaParams) {
					writer.Write(pair.Key);
					writer.Write(pair.Value);
				}
			} else {
				writer.Write(0);
			}
		}
	}
	/// <summary>
	/// Replaces the list completely. At the end NeedsUpdate is set so the changed entries get
	/// picked up.
	/// </summary>
	public void Load(BinaryReader reader, uint version, SettingsIndexLookup indexLookup) {
		NotificationEntries = new List<NotificationData>();
		int count = reader.ReadInt32();
		for(int i = 0; i < count; i++) {
			// Entries saved before Version_108 are read and thrown away so the reader stays
			// aligned, and none of them is added to the list.
			if(version < (uint)SaveVersion.Version_108) {
				//obsolete
				if(version < (uint)SaveVersion.Version_103) {
					reader.ReadSingle();
				}
				if(version >= (uint)SaveVersion.Version_103) {
					reader.ReadDouble();
				}

				reader.ReadString();
				reader.ReadByte();
				reader.ReadByte();
			} else {
				NotificationData data = new NotificationData();
				data.Time = reader.ReadDouble();

				// The setting stays null when no ID was stored or when the stored setting no
				// longer maps to a current index (a negative new index).
				if(reader.ReadSettingID(out short settingIndex)){
					int newSettingIndex = indexLookup.NotificationSettings.GetNewIndex(settingIndex);
					if(newSettingIndex >= 0) {
						data.Setting = Game.Settings.NotificationSettings[newSettingIndex];
					}
				}
				
				//Info
				data.LocaParams = new Dictionary<string, string>();
				int infoCount = reader.ReadInt32();
				for(int c = 0; c < infoCount; c++) {
					string key = reader.ReadString();
					string value = reader.ReadString();
					data.LocaParams.Add(key, value);
				}

				NotificationEntries.Add(data);
			}
		}
		NeedsUpdate = true;
	}
}

[Serializable]
public class Productivity {
	public float WorkerProductivity;
	public float AmenitiesProductivity;

	/// <summary>
	/// Clamps the sum to at least the configured minimum. For example, worker -0.3 plus amenities
	/// 0.1 is -0.2; with a minimum of 0.1 this gives 0.1, while TrueProductivity below gives 0.
	/// </summary>
	public float EffectiveProductivity => Mathf.Clamp(WorkerProductivity + AmenitiesProductivity, Game.Settings.UpkeepSettings.MinimumProductivity, float.MaxValue);
	public float TrueProductivity => Mathf.Clamp(WorkerProductivity + AmenitiesProductivity, 0, float.MaxValue);

	//Other
	public int TotalHousing;

	/// <summary>
	/// Only recomputes housing; the productivity values come from Load or are set elsewhere.
	/// </summary>
	public void Int(World world) {
		CalculateTotalHousing(world);
	}

	/// <summary>
	/// Adds bedsInChange to the beds of completed housing buildings. Two complete houses with 4 and
	/// 6 beds, one unfinished house and bedsInChange 2 give 12.
	/// </summary>
	public void CalculateTotalHousing(World world, int bedsInChange = 0) {
		List<FieldOccupant> buildings = FieldOccupantSystem.GetBuildings(world, (o) => o.HasFunction(BuildingFunction.Housing));
		TotalHousing = bedsInChange + buildings.Where((o) => o.State == FieldOccupantState.Complete).Sum((o) => o.Settings.Building.Housing.NoOfBeds);
	}

	/// <summary>
	/// TotalHousing is not stored; it is recomputed from the buildings instead.
	/// </summary>
	public void Save(BinaryWriter writer) {
		writer.Write(WorkerProductivity);
		writer.Write(AmenitiesProductivity);
	}
	public void Load(BinaryReader reader, uint version) {
		WorkerProductivity = reader.ReadSingle();
		AmenitiesProductivity = reader.ReadSingle();
	}
}

[Serializable]
public struct QuakeSettings {
	public bool ShouldTriggerQuake;
	public bool ShouldExecuteQuake;
	public double QuakeInitiatedTime;
	public AnimalQuakeType Type;
	public AnimalRegionType[] AffectedRegions;
	public Vector2 EpicentersPerRegion, RadiusPerEpicenter;
	public bool Forced;
	public AnimalQuakeIntensity Intensity;
	public AnimalMovementState PreviousMovementState;
	public float ExecutionDelay; //Delay between picking up and executing the earthquake

	/// <summary>
	/// AffectedRegions must not be null, because its length is written; each region and enum takes
	/// one byte.
	/// </summary>
	public void Save(BinaryWriter writer) {
		writer.Write(ShouldTriggerQuake);
		writer.Write((byte)Type);
		writer.Write(AffectedRegions.Length);
		foreach(AnimalRegionType region in AffectedRegions) {
			writer.Write((byte)region);
		}
		writer.Write(EpicentersPerRegion);
		writer.Write(RadiusPerEpicenter);
		writer.Write(Forced);
		writer.Write((byte)Intensity);
		writer.Write((byte)PreviousMovementState);
		writer.Write(QuakeInitiatedTime);
		writer.Write(ExecutionDelay);
		writer.Write(ShouldExecuteQuake);
	}
	/// <summary>
	/// Older layouts are read step by step. Before Version_116 there is a single region with no
	/// count. Epicenter data exists only from Version_120. Before Version_118 a float is skipped
	/// and the intensity is set to Medium.
	/// </summary>
	public void Load(BinaryReader reader, uint version) {
		ShouldTriggerQuake = reader.ReadBoolean();
		Type = (AnimalQuakeType)reader.ReadByte();
		if(version < (uint)SaveVersion.Version_116) {
			AffectedRegions = new AnimalRegionType[1];
			AffectedRegions[0] = (AnimalRegionType)reader.ReadByte();
		} else {
			AffectedRegions = new AnimalRegionType[reader.ReadInt32()];
			for(int i = 0; i < AffectedRegions.Length; i++) {
				AffectedRegions[i] = (AnimalRegionType)reader.ReadByte();
			}
		}
		if(version >= (uint)SaveVersion.Version_120) {
			EpicentersPerRegion = reader.ReadVector2();
			RadiusPerEpicenter = reader.ReadVector2();
		}
		Forced = reader.ReadBoolean();
		if(version < (uint)SaveVersion.Version_118) {
			reader.ReadSingle();
			Intensity = AnimalQuakeIntensity.Medium;
		} else {
			Intensity = (AnimalQuakeIntensity)reader.ReadByte();
		}
		PreviousMovementState = (AnimalMovementState)reader.ReadByte();
		// Saves before Version_84 lack the timing fields, which then keep their prior values.
		if(version >= (uint)SaveVersion.Version_84) {
			if(version < (uint)SaveVersion.Version_103) {
				QuakeInitiatedTime = reader.ReadSingle();
			}
			if(version >= (uint)SaveVersion.Version_103) {
				QuakeInitiatedTime = reader.ReadDouble();
			}
			ExecutionDelay = reader.ReadSingle();
			ShouldExecuteQuake = reader.ReadBoolean();
		}
	}
}

[Serializable]
public class Animal {
	/// <summary>
	/// One value per animal stat setting, in the order of Game.Settings.AnimalStats, sized by
	/// PreLoadInit.
	/// </summary>
	public float[] Stats;
	public bool HungerOverridden, ForcedEating, ForcedSleeping, EnergyOverridden;

	public float AnimationSpeed;
	public float HurtAnimation;
	public float SittingAnimation;
	public float EmotionAnimation;
	public bool WasSleeping;

	public AnimalMovementState MovementState, TargetMovementState, LastLoggedState, LastHornCommand;
	public bool InMovementTransition;
	public int AnimationStateBaseLayer;
	public float AnimationStateTimeBaseLayer;
	public int AnimationStateCallLayer;
	public float AnimationStateTimeCallLayer;
	public int AnimationStateNeckLayer;
	public float AnimationStateTimeNeckLayer;

	public double LastCommandAcceptedTime, LastCommandRejectedTime, LastCommandDirectionTime;
	public NotificationSetting LastCommandRejectedReason;
	public AnimalMovementState LastAcceptedCommand;
	public int CommandRejectedCounter;
	/// <summary>
	/// One cooldown per animal mission setting, in settings order.
	/// </summary>
	public CooldownRegistration[] AnimalMissionCooldowns;

	public bool RestRequested;
	public double TimeUntilRested;

	public QuakeSettings NextQuake;
	public double LastQuakeTime;
	public double LastHeartbeatTime;
	public double LastPoopTime;
	public double NextLowTrustShakeTime;
	public float ProgressToNextHeartbeat;
	public double //Timers so alarms can't be spammed. Also used for UI warnings.
		NextHealthReactionTime,
		NextHungerReactionTime,
		NextEnergyReactionTime,
		NextPoisonReactionTime,
		NextTrustReactionTime;
	public bool //One time notifications
		NotificationDyingSent,
		NotificationStarvingSent,
		NotificationPoisonedSent,
		NotificationExhaustedSent;

	public double FoodThrowTime;
	public bool FoodThrowStarted;

	public float EmotionValue;
	public double EmotionStartTime;
	public float EmotionDuration;

	public List<AnimalWorldInteraction> AnimalWorldInteractions;
	public double TimeToNextPoisonPlantSpawn;
	public string RequestedAnimation;
	public double LastRequestedAnimationTime;
	public bool PlayRefuseAnimation;
	public bool PlayAcceptAnimation;
	public bool IsDead;

	/// <summary>
	/// Stats and mission cooldowns are written without a count. Load recovers their number from
	/// indexLookup, so the whole field order here must mirror Load.
	/// </summary>
	public void Save(BinaryWriter writer) {
		for(int i = 0; i < Stats.Length; i++) {
			writer.Write(Stats[i]);
		}
		writer.Write(HungerOverridden);
		writer.Write(EnergyOverridden);
		writer.Write((byte)MovementState);
		writer.Write((byte)TargetMovementState);
		writer.Write((byte)LastLoggedState);
		writer.Write((byte)LastHornCommand);
		writer.Write(LastCommandAcceptedTime);
		writer.Write(LastCommandRejectedTime);
		writer.Write(LastCommandDirectionTime);
		for(int i = 0; i < AnimalMissionCooldowns.Length; i++) {
			AnimalMissionCooldowns[i].Write(writer);
		}
		writer.Write(RestRequested);
		writer.Write(TimeUntilRested);
		writer.Write(LastQuakeTime);
		writer.Write(LastHeartbeatTime);
		writer.Write(LastPoopTime);
		writer.Write(NextLowTrustShakeTime);
		writer.Write(ProgressToNextHeartbeat);
		writer.Write(NextHealthReactionTime);
		writer.Write(NextHungerReactionTime);
		writer.Write(NextEnergyReactionTime);
		writer.Write(NextPoisonReactionTime);
		writer.Write(NextTrustReactionTime);
		writer.Write(NotificationDyingSent);
		writer.Write(NotificationStarvingSent);
		writer.Write(NotificationPoisonedSent);
		writer.Write(NotificationExhaustedSent);
		writer.Write(AnimationSpeed);
		writer.Write(TimeToNextPoisonPlantSpawn);
		writer.Write(CommandRejectedCounter);
		writer.Write((byte)LastAcceptedCommand);
		writer.Write(ForcedEating);
		writer.Write(ForcedSleeping);
		writer.WriteSettingID(LastCommandRejectedReason);
		writer.Write(AnimationStateBaseLayer);
		writer.Write(AnimationStateTimeBaseLayer);
		writer.Write(AnimationStateCallLayer);
		writer.Write(AnimationStateTimeCallLayer);
		writer.Write(AnimationStateNeckLayer);
		writer.Write(AnimationStateTimeNeckLayer);
		writer.Write(FoodThrowStarted);
		writer.Write(FoodThrowTime);
		writer.Write(AnimalWorldInteractions.Count);
		for(int i = 0; i < AnimalWorldInteractions.Count; i++) {
			AnimalWorldInteractions[i].Save(writer);
		}
		NextQuake.Save(writer);
		writer.Write(PlayRefuseAnimation);
		writer.Write(PlayAcceptAnimation);
		writer.Write(HurtAnimation);
		writer.Write(EmotionAnimation);
		writer.Write(SittingAnimation);
		writer.Write(EmotionValue);
		writer.Write(EmotionStartTime);
		writer.Write(EmotionDuration);
		writer.Write(IsDead);
	}
	/// <summary>
	/// Needs Stats, AnimalMissionCooldowns and AnimalWorldInteractions to exist already, as
	/// PreLoadInit creates them.
	/// </summary>
	public void Load(BinaryReader reader, uint version, SettingsIndexLookup indexLookup) {
		// Reads one float for each stat present when the save was made and puts it at that stat's
		// current index. If the save held 5 stats and old index 3 maps to -1, that value is read
		// and dropped.
		for(int i = 0; i < indexLookup.AnimalStats.GetLoadedCount(); i++) {
			short newIndex = indexLookup.AnimalStats.GetNewIndex(i);
			float stat = reader.ReadSingle();
			if(newIndex >= 0) {
				Stats[newIndex] = stat;
			}
		}
		HungerOverridden = reader.ReadBoolean();
		EnergyOverridden = reader.ReadBoolean();
		MovementState = (AnimalMovementState)reader.ReadByte();
		TargetMovementState = (AnimalMovementState)reader.ReadByte();
		LastLoggedState = (AnimalMovementState)reader.ReadByte();
		LastHornCommand = (AnimalMovementState)reader.ReadByte();
		if(version < (uint)SaveVersion.Version_103) {
			LastCommandAcceptedTime = reader.ReadSingle();
			LastCommandRejectedTime = reader.ReadSingle();
			LastCommandDirectionTime = reader.ReadSingle();
		}
		if(version >= (uint)SaveVersion.Version_103) {
			LastCommandAcceptedTime = reader.ReadDouble();
			LastCommandRejectedTime = reader.ReadDouble();
			LastCommandDirectionTime = reader.ReadDouble();
		}
		// Cooldowns are remapped the same way as stats, and a cooldown whose mission no longer
		// exists is read and discarded.
		for(int i = 0; i < indexLookup.AnimalMissions.GetLoadedCount(); i++) {
			short newIndex = indexLookup.AnimalMissions.GetNewIndex(i);
			CooldownRegistration reg = CooldownRegistration.Load(reader, version);
			if(newIndex >= 0) {
				AnimalMissionCooldowns[newIndex] = reg;
			}
		}
		RestRequested = reader.ReadBoolean();
		if(version < (uint)SaveVersion.Version_103) {
			TimeUntilRested = reader.ReadSingle();
			LastQuakeTime = reader.ReadSingle();
			LastHeartbeatTime = reader.ReadSingle();
			LastPoopTime = reader.ReadSingle();
			NextLowTrustShakeTime = reader.ReadSingle();
		}
		if(version >= (uint)SaveVersion.Version_103) {
			TimeUntilRested = reader.ReadDouble();
			LastQuakeTime = reader.ReadDouble();
			LastHeartbeatTime = reader.ReadDouble();
			LastPoopTime = reader.ReadDouble();
			NextLowTrustShakeTime = reader.ReadDouble();
		}
		ProgressToNextHeartbeat = reader.ReadSingle();


		if(version < (uint)SaveVersion.Version_103) {
			NextHealthReactionTime = reader.ReadSingle();
			NextHungerReactionTime = reader.ReadSingle();
			NextEnergyReactionTime = reader.ReadSingle();
			NextPoisonReactionTime = reader.ReadSingle();
			NextTrustReactionTime = reader.ReadSingle();
		}
		if(version >= (uint)SaveVersion.Version_103) {
			NextHealthReactionTime = reader.ReadDouble();
			NextHungerReactionTime = reader.ReadDouble();
			NextEnergyReactionTime = reader.ReadDouble();
			NextPoisonReactionTime = reader.ReadDouble();
			NextTrustReactionTime = reader.ReadDouble();
		}
		NotificationDyingSent = reader.ReadBoolean();
		NotificationStarvingSent = reader.ReadBoolean();
		NotificationPoisonedSent = reader.ReadBoolean();
		NotificationExhaustedSent = reader.ReadBoolean();

		AnimationSpeed = reader.ReadSingle();

		if(version < (uint)SaveVersion.Version_103) {
			TimeToNextPoisonPlantSpawn = reader.ReadSingle();
		}
		if(version >= (uint)SaveVersion.Version_103) {
			TimeToNextPoisonPlantSpawn = reader.ReadDouble();
		}
		CommandRejectedCounter = reader.ReadInt32();
		LastAcceptedCommand = (AnimalMovementState)reader.ReadByte();

		ForcedEating = reader.ReadBoolean();
		ForcedSleeping = reader.ReadBoolean();
		// From Version_91 the reason is a setting ID, and it is only assigned when an ID is
		// present. Older saves hold a string, which is skipped.
		if(version >= (uint)SaveVersion.Version_91) {
			if(reader.ReadSettingID(out short settingIndex)){
				LastCommandRejectedReason = Game.Settings.NotificationSettings[indexLookup.NotificationSettings.GetNewIndex(settingIndex)];
			}
		} else {
			reader.ReadString();
		}
		AnimationStateBaseLayer = reader.ReadInt32();
		AnimationStateTimeBaseLayer = reader.ReadSingle();
		AnimationStateCallLayer = reader.ReadInt32();
		AnimationStateTimeCallLayer = reader.ReadSingle();
		// Saves before Version_105 have no neck layer, which is marked with state -1 at time 0.
		if(version >= (uint)SaveVersion.Version_105) {
			AnimationStateNeckLayer = reader.ReadInt32();
			AnimationStateTimeNeckLayer = reader.ReadSingle();
		} else if(version < (uint)SaveVersion.Version_105) {
			AnimationStateNeckLayer = -1;
			AnimationStateTimeNeckLayer = 0f;
		}

		FoodThrowStarted = reader.ReadBoolean();
		if(version < (uint)SaveVersion.Version_103) {
			FoodThrowTime = reader.ReadSingle();
		}	if(version >= (uint)SaveVersion.Version_103) {
			FoodThrowTime = reader.ReadDouble();
		}
		// Interactions are appended to the existing list, not replacing it.
		int count = reader.ReadInt32();
		for(int i = 0; i < count; i++) {
			AnimalWorldInteractions.Add(AnimalWorldInteraction.LoadAndInstantiate(reader, version));
		}
		NextQuake.Load(reader, version);
		PlayRefuseAnimation = reader.ReadBoolean();
		PlayAcceptAnimation = reader.ReadBoolean();
		// Animation and emotion values missing from older versions keep their prior values.
		if(version >= (uint)SaveVersion.Version_82) {
			HurtAnimation = reader.ReadSingle();
		}
		if(version >= (uint)SaveVersion.Version_83) {
			EmotionAnimation = reader.ReadSingle();
			SittingAnimation = reader.ReadSingle();
		}
		if(version >= (uint)SaveVersion.Version_107) {
			EmotionValue = reader.ReadSingle();
			EmotionStartTime = reader.ReadDouble();
			EmotionDuration = reader.ReadSingle();
		}
		if(version >= (uint)SaveVersion.Version_115) {
			IsDead = reader.ReadBoolean();
		}
	}
	/// <summary>
	/// Resets the helper transform and sizes the stat and cooldown arrays from the current
	/// settings, so Load can write into them.
	/// </summary>
	public void PreLoadInit() {
		Transform animal = Game.SceneReferences.Animal, animalZero = Game.SceneReferences.AnimalZero;

		animalZero.position = Vector3.zero;
		animalZero.rotation = Quaternion.identity;
		// Divides 0.01 by the animal's scale on each axis, so an animal scale of 2 gives 0.005.
		animalZero.localScale = new Vector3(0.01f / animal.localScale.x, 0.01f / animal.localScale.y, 0.01f / animal.localScale.z);
		animalZero.transform.localPosition = new Vector3(animalZero.transform.localPosition.x, 0.000218f, animalZero.transform.localPosition.z); //See: given offset to align 2 models to marker

		//Stats
		AnimalStatSetting[] settings = Game.Settings.AnimalStats;
		Stats = new float[settings.Length];
		for(int i = 0; i < settings.Length; i++) {
			AnimalStatSetting setting = settings[i];
			Stats[i] = setting.StartValue;
		}

		AnimalMissionCooldowns = new CooldownRegistration[Game.Settings.AnimalMissions.Length];
		for(int i = 0; i < AnimalMissionCooldowns.Length; i++) {
			AnimalMissionCooldowns[i] = new CooldownRegistration();
		}

		TimeToNextPoisonPlantSpawn = Game.Settings.AnimalStatSettings.PoisonPlantSpawnInterval.Random();
		AnimalWorldInteractions = new List<AnimalWorldInteraction>();
		// An empty array rather than null, so NextQuake.Save can write its length.
		NextQuake.AffectedRegions = new AnimalRegionType[] { };
	}
}

[Serializable]
public class OccupantParticleEffectData {
	public OccupantParticleEffect SpawnedEffect;

	public OccupantParticleEffectSetting Setting;
	public SpriteCondition Mask;
	public SpriteCondition Condition;

	public bool HasPlayed;

	/// <summary>
	/// Builds the mask and target state from the setting's condition. A one-shot effect on an
	/// occupant that is already complete is marked as played, so it will not fire.
	/// </summary>
	public void Init(OccupantParticleEffectSetting setting, FieldOccupant occupant) {
		Setting = setting;
		Mask = SpriteCondition.CreateConditionTypeMask(Setting.ConditionSetting);
		Condition = SpriteCondition.CreateState(Setting.ConditionSetting);
		Condition.ApplyMask(Mask);


		//Check if one shot effect need to be played
		if(Setting.OneShot && occupant.State == FieldOccupantState.Complete) {
			HasPlayed = true;
		}
	}

	/// <summary>
	/// The effect spawns once when the sprite condition becomes true, and HasPlayed stops it from
	/// spawning again on each update. When the condition turns false, the effect is despawned and
	/// HasPlayed is cleared, so it can play the next time the condition holds.
	/// </summary>
	public void UpdateEffect(World world, FieldOccupant occupant) {
		//Continuous
		bool shouldPlay = ShouldPlay(occupant);

		if(shouldPlay && !HasPlayed) {
			Spawn(occupant);

			// One-shot effects are handed back to the pool right after spawning, and Despawn
			// delays that by DestroyDelay.
			if(Setting.OneShot) {
				Despawn();
			}

			HasPlayed = true;
		} else if(!shouldPlay) {
			Despawn();
			HasPlayed = false;
		}
	}

	/// <summary>
	/// Dereferences the occupant's Hot pointer, so that pointer must be valid when this is called.
	/// </summary>
	public unsafe bool ShouldPlay(FieldOccupant occupant) {
		return occupant.Hot->SpriteState.IsValid(Condition, Mask);
	}

	/// <summary>
	/// Overwrites SpawnedEffect without despawning any previous instance.
	/// </summary>
	public void Spawn(FieldOccupant occupant) {
		SpawnedEffect = Lean.Pool.LeanPool.Spawn(Setting.Effect);
		SpawnedEffect.Init(Setting.Position, occupant);
	}

	/// <summary>
	/// Does nothing when no effect is spawned, so repeated calls are harmless. Looping effects are
	/// stopped first, then returned to the Lean Pool after their DestroyDelay.
	/// </summary>
	public void Despawn() {
		if(SpawnedEffect != null) {
			if(!Setting.OneShot) {
				SpawnedEffect.System.Stop(true);
			}
			Lean.Pool.LeanPool.Despawn(SpawnedEffect, SpawnedEffect.DestroyDelay);
			SpawnedEffect = null;
		}
	}
}
