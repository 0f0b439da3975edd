/*
 * Tracks which achievements were earned in the current game and sends new unlocks to Steam. Init
 * fills a local unlock map. When Steam is running, Init also requests the user's stats and
 * registers three callbacks, and the received-stats callback is what allows sending. Game event
 * handlers and the per-frame Update check conditions and call UnlockAchievement, which marks the
 * map and sets the Steam achievement. Pending Steam writes are flushed once per Update through a
 * flag, and Release flushes them and disposes the callbacks. A difficulty that prevents villager
 * or Onbu deaths turns off every unlock path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Steamworks;
using UnityEngine;

public static class AchievementSystem
{
	/// <summary>
	/// Set when an achievement was sent to Steam since the last store, so several unlocks in one
	/// frame cost a single StoreStats call.
	/// </summary>
	private static bool _storeSteamStats;
	/// <summary>
	/// Becomes true only in OnSteamUserStatsReceived with an OK result; until then
	/// UnlockAchievement records unlocks locally without calling Steam.
	/// </summary>
	private static bool _steamUserStatsReceived;
	/// <summary>
	/// Compared with each callback's game id so that callbacks for other apps are ignored.
	/// </summary>
	private static CGameID _steamGameId;
	private static Callback<UserStatsReceived_t> _userStatsReceivedHandle;
	private static Callback<UserStatsStored_t> _userStatusStoredHandle;
	private static Callback<UserAchievementStored_t> _achievementsStoredHandle;
	/// <summary>
	/// Local record of this session's unlocks, keyed by every enum value; it prevents repeated
	/// SetAchievement calls and answers HasUnlocked.
	/// </summary>
	private static Dictionary<EAchievement, bool> _temporaryUnlockState;
	private static bool _achievementsDisabled;

	public static void Init(World world)
	{
		// Decided once per Init from the world's difficulty; the event handlers,
		// UpdateAchievements and UnlockAchievement all return early while it is set.
		_achievementsDisabled = world.Difficulty.NoVillagerDeath || world.Difficulty.NoOnbuDeath;
		
		_temporaryUnlockState = new Dictionary<EAchievement, bool>();
		// Every enum value gets an entry so that the indexer lookups in HasUnlocked and
		// UnlockAchievement never hit a missing key.
		foreach (var achievement in Enum.GetValues(typeof(EAchievement)))
		{
			_temporaryUnlockState.Add((EAchievement)achievement, false);
		}
		
		_steamUserStatsReceived = false;
		_storeSteamStats = false;
		if (SteamworkManager.Initialized)
		{
			// The stats arrive asynchronously through the UserStatsReceived callback created
			// below.
			SteamUserStats.RequestUserStats(SteamUser.GetSteamID());
			_steamGameId = new CGameID(SteamUtils.GetAppID());
			_userStatsReceivedHandle = Callback<UserStatsReceived_t>.Create(OnSteamUserStatsReceived);
			_userStatusStoredHandle = Callback<UserStatsStored_t>.Create(OnSteamUserStatsStored);
			_achievementsStoredHandle = Callback<UserAchievementStored_t>.Create(OnSteamAchievementStored);
		}
	}

	public static void Update(World world)
	{
		// Storing runs before evaluation, so achievements set by this call's UpdateAchievements
		// reach Steam on the next Update or in Release.
		StoreSteamStatsIfNeeded();
		UpdateAchievements(world);
	}

	public static void OnBuildingConstructed(World world, OccupantSettings building)
	{
		if (_achievementsDisabled)
		{
			return;
		}
		
		if (building == Game.Settings.AchievementSettings.OnbuMonument)
		{
			UnlockAchievement(world, EAchievement.OnbuMonument);
		}
		if (building == Game.Settings.AchievementSettings.SurvivalMonument)
		{
			UnlockAchievement(world, EAchievement.SurvivalMonument);
		}
		if (building == Game.Settings.AchievementSettings.VillagerMonument)
		{
			UnlockAchievement(world, EAchievement.VillageMonument);
		}
	}

	public static void OnResourceProduced(World world, ResourceSetting resource)
	{
		if (_achievementsDisabled)
		{
			return;
		}
		
		if (resource == Game.Settings.AchievementSettings.BlackPudding)
		{
			UnlockAchievement(world, EAchievement.Parasite);
		}
	}

	public static void OnAnimalMissionCompleted(World world, AnimalMission mission)
	{
		// Because of this return, the mission timestamps and the trebuchet counter below are
		// updated only while achievements are enabled.
		if (_achievementsDisabled)
		{
			return;
		}
		
		var anyMission = false;
		if (mission == Game.Settings.AchievementSettings.PetMission)
		{
			world.Statistics.LastPettingTime = world.Time.Time;
			UnlockAchievement(world, EAchievement.PetOnbu);
			anyMission = true;
		}
		if (mission == Game.Settings.AchievementSettings.TrebuchetMission)
		{
			world.Statistics.LastFeedingTime = world.Time.Time;
			world.Statistics.NumberOfTimesTrebuchetUsed++;
			UnlockAchievement(world, EAchievement.FeedingTrebuchet);
			anyMission = true;
		}
		if (mission == Game.Settings.AchievementSettings.HealMission)
		{
			world.Statistics.LastHealingTime = world.Time.Time;
			anyMission = true;
		}
		if (mission == Game.Settings.AchievementSettings.DetoxMission)
		{
			world.Statistics.LastDetoxTime = world.Time.Time;
			anyMission = true;
		}

		// Only worlds created with savefile version 122 or later qualify. SpaDay needs all four
		// missions done at least once (time above 0) and each within the last SecondsPerDay.
		// Example: at time 1000 with 600 seconds per day, every timestamp must be at least 400.
		if (anyMission && world.SavefileVersionOnCreation >= 122)
		{
			if (world.Statistics.LastHealingTime > 0 && 
			    world.Statistics.LastDetoxTime > 0 && 
			    world.Statistics.LastFeedingTime > 0 && 
			    world.Statistics.LastPettingTime > 0)
			{
				var latest = world.Time.Time - Game.Settings.SecondsPerDay;
				if (world.Statistics.LastHealingTime >= latest &&
				    world.Statistics.LastFeedingTime >= latest &&
				    world.Statistics.LastDetoxTime >= latest &&
				    world.Statistics.LastPettingTime >= latest)
				{
					UnlockAchievement(world, EAchievement.SpaDay);
				}
			}
		}
	}

	public static void OnFieldOccupantDestroyed(World world, OccupantSettings setting)
	{
		if (_achievementsDisabled)
		{
			return;
		}
		
		var isTree = false;
		for (var i = 0; i < Game.Settings.AchievementSettings.Trees.Length; i++)
		{
			if (Game.Settings.AchievementSettings.Trees[i] == setting)
			{
				isTree = true;
				break;
			}
		}

		if (isTree)
		{
			// Only whether any tree occupant remains matters, so the loop stops at the first hit;
			// if none is left, FullBodyShave unlocks.
			var iterator = world.FieldOccupants.GetIterator(o => Game.Settings.AchievementSettings.Trees.Contains(o.Settings));
			var iteratorIsEmpty = true;
			while (iterator.Next())
			{
				iteratorIsEmpty = false;
				break;
			}

			if (iteratorIsEmpty)
			{
				UnlockAchievement(world, EAchievement.FullBodyShave);
			}
		}
	}

	private static void UpdateAchievements(World world)
	{
		if (_achievementsDisabled)
		{
			return;
		}
		
		// The thresholds are checked independently, so reaching 500 also unlocks the 200
		// achievement in the same call if it is still locked.
		if (world.LastTotalWorkerCount >= 200)
		{
			UnlockAchievement(world, EAchievement.Villagers200);
		}
		if (world.LastTotalWorkerCount >= 500)
		{
			UnlockAchievement(world, EAchievement.Villagers500);
		}
		if (world.Animal.Stats[(int)AnimalSystem.Heartbeat] >= 6f)
		{
			UnlockAchievement(world, EAchievement.HighHeartRate);
		}

		// From day 100, in worlds created with savefile version 122 or later, these reward never
		// building a farm or air well, never harvesting berries, and using the trebuchet at most
		// three times; they are re-checked on every Update.
		if (world.Time.Days >= 100 && world.SavefileVersionOnCreation >= 122)
		{
			if (world.Statistics.GetTotalBuildingCountEver(world, Game.Settings.AchievementSettings.Farm) <= 0)
			{
				UnlockAchievement(world, EAchievement.NoFarms);
			}
			if (world.Statistics.GetTotalBuildingCountEver(world, Game.Settings.AchievementSettings.AirWell) <= 0)
			{
				UnlockAchievement(world, EAchievement.NoAirWells);
			}
			if (world.Statistics.GetTotalBuildingCountEver(world, Game.Settings.AchievementSettings.AirWell) <= 0)
			{
				UnlockAchievement(world, EAchievement.NoAirWells);
			}
			if (world.Statistics.NumberOfBerriesHarvested <= 0)
			{
				UnlockAchievement(world, EAchievement.ToxicBerries);
			}
			if (world.Statistics.NumberOfTimesTrebuchetUsed <= 3)
			{
				UnlockAchievement(world, EAchievement.ScrictDiet);
			}
		}
	}

	public static bool HasUnlocked(World world, EAchievement achievement)
	{
		// Answers from the local map only, not from Steam; after Release the map is empty, so the
		// lookup throws until Init runs again.
		return _temporaryUnlockState[achievement];
	}
	
	public static void UnlockAchievement(World world, EAchievement achievement)
	{
		if (_achievementsDisabled)
		{
			return;
		}

		// Each achievement is processed at most once per Init, and repeated unlocks return here.
		if (_temporaryUnlockState[achievement])
		{
			return;
		}

		if (SteamworkManager.Initialized && _steamUserStatsReceived)
		{
			// The enum member name is used as the Steam achievement name, so renaming a member
			// changes which Steam achievement is set.
			SteamUserStats.SetAchievement(achievement.ToString());
			_storeSteamStats = true;
		}

		// The achievement is marked even when Steam was not ready, so an unlock made before the
		// stats arrived is not retried in this session.
		_temporaryUnlockState[achievement] = true;
	}

	public static void Release()
	{
		_temporaryUnlockState.Clear();
		// Flushes unlocks set since the last Update before the callbacks are disposed.
		StoreSteamStatsIfNeeded();
		
		_userStatsReceivedHandle?.Dispose();
		_userStatusStoredHandle?.Dispose();
		_achievementsStoredHandle?.Dispose();
	}

	private static void StoreSteamStatsIfNeeded()
	{
		if (SteamworkManager.Initialized && _storeSteamStats)
		{
			SteamUserStats.StoreStats();
			_storeSteamStats = false;
		}
	}

	private static void OnSteamAchievementStored(UserAchievementStored_t param)
	{
		if ((ulong) _steamGameId == param.m_nGameID)
		{
			Debug.Log("Steam Achievement Stored");
		}
	}

	private static void OnSteamUserStatsStored(UserStatsStored_t param)
	{
		if ((ulong) _steamGameId == param.m_nGameID)
		{
			if (param.m_eResult == EResult.k_EResultOK)
			{
				Debug.Log("Steam User Stats Stored");
			}
			else
			{
				Debug.Log("Steam StoreStats with Error " + param.m_eResult);
			}
		}
	}

	private static void OnSteamUserStatsReceived(UserStatsReceived_t param)
	{
		if ((ulong)_steamGameId == param.m_nGameID)
		{
			// Only an OK result enables sending achievements; on an error the flag stays false and
			// the result is logged.
			if (param.m_eResult == EResult.k_EResultOK)
			{
				_steamUserStatsReceived = true;
				Debug.Log("Steam User Stats Received");
			}
			else
			{
				Debug.Log("Steam RequestUserStats with Error " + param.m_eResult);
			}
		}
	}
}
