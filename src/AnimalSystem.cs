/*
 * Simulates the carried animal each frame. Its stats drift continuously and are charged once per
 * heartbeat, horn commands are accepted or refused against trust, and a movement state is chosen
 * and pushed into the Unity Animator. Update is the frame entry point: it checks for death, runs
 * continuous upkeep, counts heartbeat progress and runs heartbeat upkeep once per beat, then
 * UpdateAnimal decides and applies the state and clamps the stats. TargetMovementState holds the
 * chosen state, while MovementState is read back from the animator, so the two differ during
 * transitions. Quakes are queued in NextQuake by InitiateQuake and fired by ExecuteQuake.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using MSLib.Linq;
using UnityEngine;
using Assets.Scripts.HelperStructs;

public static partial class AnimalSystem
{
    /// <summary>
    /// Each stat accessor reads the ID from Game.Settings on every call instead of caching it. The
    /// IDs index both world.Animal.Stats and the efficiency lookup used by ChangeStat.
    /// </summary>
    public static short Health
    {
        get { return Game.Settings.AnimalStatSettings.HealthStat.ID; }
    }

    public static short Heartbeat
    {
        get { return Game.Settings.AnimalStatSettings.HeartbeatStat.ID; }
    }

    public static short Hunger
    {
        get { return Game.Settings.AnimalStatSettings.HungerStat.ID; }
    }

    public static short Energy
    {
        get { return Game.Settings.AnimalStatSettings.EnergyStat.ID; }
    }

    public static short Poison
    {
        get { return Game.Settings.AnimalStatSettings.PoisonStat.ID; }
    }

    public static short Speed
    {
        get { return Game.Settings.AnimalStatSettings.AnimalSpeed.ID; }
    }

    public static short Trust
    {
        get { return Game.Settings.AnimalStatSettings.TrustStat.ID; }
    }

    public static short Dung
    {
        get { return Game.Settings.AnimalStatSettings.AnimalDung.ID; }
    }

    public static short Sneeze
    {
        get { return Game.Settings.AnimalStatSettings.AnimalSneeze.ID; }
    }

    /// <summary>
    /// Length in seconds of an awake phase, from the stop-sleeping energy down to the
    /// start-sleeping energy at walking heart rate. -1 means InitSleepTimes has not run yet, which
    /// GetEstimatedSleepTimeFromCurrentState checks before using it.
    /// </summary>
    private static float _completeAwakeCycleTime = -1;
    /// <summary>
    /// Length in seconds of a sleep phase back up over the same energy span at sleeping heart rate,
    /// with two sit/stand transitions already added by InitSleepTimes.
    /// </summary>
    private static float _completeSleepCycleTime = -1;
    /// <summary>
    /// Seconds assumed for one transition between sitting and walking, used only by the sleep-time
    /// estimates.
    /// </summary>
    private static float _timeFromSitToWalk = 30;

    /// <summary>
    /// Sets up the animator for the world. A new world starts asleep at normal animation speed. A
    /// loaded world has its saved animator layers, movement state and world interactions restored.
    /// </summary>
    public static void Init(World world, bool hasBeenLoaded)
    {
        // A fresh world has no saved animator data, so the animal is driven straight into the
        // sleeping animation.
        if (!hasBeenLoaded)
        {
            world.Animal.AnimationSpeed = 1f;
            ApplyMovementState(world, AnimalMovementState.Sleeping);
        }
        else
        {
            // -1 marks a layer with no saved state hash. Playing the saved hash at its saved
            // normalized time resumes base layer 0 where it was saved. Exceptions are only logged,
            // so a hash the controller no longer knows does not abort loading.
            if (world.Animal.AnimationStateBaseLayer != -1)
            {
                try
                {
                    Game.SceneReferences.AnimalAnimator.Play(world.Animal.AnimationStateBaseLayer, 0, world.Animal.AnimationStateTimeBaseLayer);
                }
                catch (Exception e)
                {
                    Debug.Log(e);
                }
            }
            // Same restore for layer 1, the call layer, which ApplyMovementState also replays when
            // its normalized time grows large.
            if (world.Animal.AnimationStateCallLayer != -1)
            {
                try
                {
                    Game.SceneReferences.AnimalAnimator.Play(world.Animal.AnimationStateCallLayer, 1, world.Animal.AnimationStateTimeCallLayer);
                }
                catch (Exception e)
                {
                    Debug.Log(e);
                }
            }
            // Same restore for layer 2, the neck layer.
            if (world.Animal.AnimationStateNeckLayer != -1)
            {
                try
                {
                    Game.SceneReferences.AnimalAnimator.Play(world.Animal.AnimationStateNeckLayer, 2, world.Animal.AnimationStateTimeNeckLayer);
                }
                catch (Exception e)
                {
                    Debug.Log(e);
                }
            }

            // ApplyMovementState overwrites TargetMovementState, so the saved target is kept
            // first. Applying the actual state and then the saved target arms triggers from the
            // restored animator state and leaves TargetMovementState as it was saved. Each call
            // also re-snapshots the animator layer fields.
            var savedTargetAnimalState = world.Animal.TargetMovementState;
            ApplyMovementState(world, world.Animal.MovementState);
            ApplyMovementState(world, savedTargetAnimalState);

            // Interactions such as doctor balloons and food throws are re-linked to the world, and
            // only those already started are shown again.
            foreach (AnimalWorldInteraction animalWorldInteraction in world.Animal.AnimalWorldInteractions)
            {
                animalWorldInteraction.InitAfterLoad(world);
                animalWorldInteraction.gameObject.SetActive(animalWorldInteraction.Started);
            }
        }
    }

    /// <summary>
    /// Runs once per frame. On game over only the decision and animation step runs. Otherwise it
    /// handles death, continuous and biome-event upkeep, the heart rate and per-beat upkeep, and
    /// then UpdateAnimal.
    /// </summary>
    public static void Update(World world)
    {
        // After game over DecideMovementState returns only Resting or Dead, and no stat upkeep or
        // heartbeat runs.
        if (world.IsGameOver)
        {
            UpdateAnimal(world);
            return;
        }

        AnimalStatSettings settings = Game.Settings.AnimalStatSettings;
        UpdateAnimalWorldInteractions(world);

        // Skipped entirely on the no-death difficulty. GameOver is called, but the rest of this
        // frame's upkeep still runs afterwards.
        if (world.Animal.Stats[Health] <= 0 && !world.Difficulty.NoOnbuDeath)
        {
            // The array order fixes the mapping to the switch below: 0 poison, 1 hunger, 2
            // exhaustion, 3 health.
            float[] deathReasons =
            {
                world.Statistics.PoisonDamageStat.Sum, world.Statistics.HungerDamageStat.Sum,
                world.Statistics.EnergyDamageStat.Sum, world.Statistics.HealthDamageStat.Sum
            };
            // The strict comparison starting from 0 means that if every damage sum is 0, maxIndex
            // stays -1 and the default text is used. Ties keep the earlier index. Example: sums
            // {2, 5, 5, 1} give index 1, so hunger is reported.
            int maxIndex = -1;
            float max = 0;
            string deathReason = LocalizationManager.GetTranslation("MainScene/GameOver/OnbuDiedDefault");
            for (int i = 0; i < deathReasons.Length; i++)
            {
                if (deathReasons[i] > max)
                {
                    max = deathReasons[i];
                    maxIndex = i;
                }
            }

            switch (maxIndex)
            {
                case 0:
                    deathReason = LocalizationManager.GetTranslation("MainScene/GameOver/OnbuDiedPoison");
                    break;
                case 1:
                    deathReason = LocalizationManager.GetTranslation("MainScene/GameOver/OnbuDiedHunger");
                    break;
                case 2:
                    deathReason = LocalizationManager.GetTranslation("MainScene/GameOver/OnbuDiedExhaustion");
                    break;
                case 3:
                    deathReason = LocalizationManager.GetTranslation("MainScene/GameOver/OnbuDiedHealth");
                    break;
            }

            world.GameOver(deathReason, true);
        }

        // Continuous upkeep scaled by DeltaTime runs every frame, before the heartbeat-driven
        // upkeep.
        if (!Game.Data.DebugData.NoAnimalUpkeep)
        {
            UpdateAnimalUpkeep(world, settings);
        }

        if (!Game.Data.DebugData.NoAnimalUpkeep)
        {
            UpdateBiomeEventBasedUpkeep(world);
        }

        // HeartbeatTrends is indexed by the integer value of the movement state, so it needs one
        // entry per enum value in enum order.
        var trend = settings.HeartbeatTrends[(int) world.Animal.MovementState];
        var targetBpm = trend.TargetBpm + StatusEffectSystem.GetHeartbeatTrendChange(world);
        // The heart rate moves toward the target rate at TrendSpeed bpm per second and never
        // overshoots it. Status effects can shift the target.
        world.Animal.Stats[Heartbeat] =
            Mathf.MoveTowards(world.Animal.Stats[Heartbeat], targetBpm, trend.TrendSpeed * world.Time.DeltaTime);
        // Example: at 60 bpm a beat lasts 1 s, so a frame of 0.02 s adds 0.02 progress and a beat
        // fires about every 50 frames. With a heartbeat stat of 0 the float division gives
        // infinity and progress becomes 0.
        var secondsPerBeat = 60 / world.Animal.Stats[Heartbeat];
        var progress = world.Time.DeltaTime / secondsPerBeat;

        // Status effects scale how fast beats accumulate, so they change both the heartbeat sound
        // rate and the per-beat stat upkeep.
        world.Animal.ProgressToNextHeartbeat += progress * StatusEffectSystem.GetEfficiencyModifier(world, Heartbeat);

        // At most one beat fires per frame. Subtracting 1 instead of resetting keeps the
        // remainder, so 1.3 becomes 0.3. Any surplus above one beat carries into later frames.
        if (world.Animal.ProgressToNextHeartbeat >= 1)
        {
            AudioSystem.PlaySoundEffect(Game.Settings.AudioSettings.Heartbeat, Vector3.zero);
            // Records when the last beat was played.
            world.Animal.LastHeartbeatTime = world.Time.Time;
            if (!Game.Data.DebugData.NoAnimalUpkeep)
            {
                UpdateAnimalUpkeepHeartbeat(world, settings);
            }

            world.Animal.ProgressToNextHeartbeat--;
        }

        UpdateAnimal(world);
    }

    /// <summary>
    /// Feeds stats from the current biome event's resources while the animal is inside the event
    /// area. It also applies the per-second stat changes of every active status effect.
    /// </summary>
    private static void UpdateBiomeEventBasedUpkeep(World world)
    {
        // The event counts only when the animal's current map tile lies inside it. Otherwise ev is
        // null and only the status-effect part below runs.
        BiomeEventSetting ev = WorldMapSystem.IsOnbuInsideEvent(world, world.WorldMap.CurrentTile)
            ? world.BiomeTrack.CurrentBiomeEvent
            : null;
        // ResourceConsumed, once set, stops all further consumption from this event. The event's
        // condition states must also hold.
        if (ev != null && ev.AnimalStatResources.Enabled && !world.BiomeTrack.ResourceConsumed &&
            ConditionHelper.AreValid(ev.AnimalStatResources.ConditionStates, world))
        {
            // resStateChange stays true only if every resource was skipped as exhausted.
            // alreadyFulfilled turns true as soon as any resource's consumed fraction reaches the
            // trigger fraction.
            bool resStateChange = true;
            bool alreadyFulfilled = false;

            foreach (AnimalStatResource statResource in ev.AnimalStatResources.StatResources)
            {
                float consumationAmount = statResource.ConsumationPerSecond * world.Time.DeltaTime;
                // All resources share the single ConsumedResource counter. A resource is skipped
                // once the counter has passed its AvailableResource. Example: available 10 and
                // consumed 10.5 gives -0.5, so it is skipped.
                if (statResource.AvailableResource - world.BiomeTrack.ConsumedResource < 0)
                {
                    continue;
                }

                resStateChange = false;
                // The shared counter grows once per active resource, so two active resources raise
                // it twice in one frame.
                world.BiomeTrack.ConsumedResource += consumationAmount;
                // Example: available 10, consumed 6, trigger fraction 0.5 gives 0.6 >= 0.5, so the
                // trigger is fulfilled.
                alreadyFulfilled |= ((world.BiomeTrack.ConsumedResource / statResource.AvailableResource) >=
                                     ev.AnimalStatResources.NeededConsumationForTrigger);
                // The consumed amount is added to that resource's stat through ChangeStat, so
                // status-effect efficiency applies.
                ChangeStat(world, statResource.Status.ID, consumationAmount);
            }

            // ResourceInEffect makes the consumption event fire only once. It fires either when
            // the trigger fraction is reached or when all resources are exhausted.
            if (ev.AnimalStatResources.EventOnConsumation != null && !world.BiomeTrack.ResourceInEffect && (alreadyFulfilled || resStateChange))
            {
                GlobalEventSystem.ScheduleEvent(world, ev.AnimalStatResources.EventOnConsumation);
                world.BiomeTrack.ResourceInEffect = true;
            }

            // Marks the event as exhausted. DecideMovementState also reads this flag to stop
            // eating and to refuse Eating commands.
            world.BiomeTrack.ResourceConsumed = resStateChange;
        }

        // Status effects with stat changes apply every frame, whether or not a biome event is
        // active.
        foreach (var statusEffect in world.StatusEffects.ActiveEffects)
        {
            if (statusEffect.Setting.ChangeAnimalStats.Enabled)
            {
                foreach (AnimalStatChange animalStatChange in statusEffect.Setting.ChangeAnimalStats.StatChanges)
                {
                    ChangeStat(world, animalStatChange.Status.ID, animalStatChange.ChangePerSecond * world.Time.DeltaTime);
                }
            }
        }
    }

    /// <summary>
    /// Per-frame upkeep that does not wait for a heartbeat: spreading poison plants while poisoned,
    /// low-trust shakes, and sneezes building up from the biome.
    /// </summary>
    private static void UpdateAnimalUpkeep(World world, AnimalStatSettings settings)
    {
        // The poison plant timer only counts down while poison is at or above the infection
        // threshold.
        if (world.Animal.Stats[Poison] >= settings.PoisonThresholdToInfectPlants)
        {
            world.Animal.TimeToNextPoisonPlantSpawn -= world.Time.DeltaTime;

            if (world.Animal.TimeToNextPoisonPlantSpawn <= 0)
            {
                var targetOccupants = new List<FieldOccupant>();

                // A failed roll leaves targetOccupants empty, so a poison plant is placed instead
                // of infecting an existing plant.
                if (UnityEngine.Random.Range(0, 1f) <= settings.InfectProbability)
                {
                    // Walks the field array by pointer: i over width outside, j over height
                    // inside. This visits GridWidth*GridHeight contiguous Field entries in that
                    // order.
                    unsafe
                    {
                        Field* fieldPtr = world.Fields;
                        for (int i = 0; i < world.GridWidth; i++)
                        {
                            for (int j = 0; j < world.GridHeight; j++)
                            {
                                // Only occupants with the Infectable plant function are
                                // candidates.
                                if (WorldUtil.GetFieldOccupant(world, fieldPtr->OccupantID, out FieldOccupant occupant) &&
                                    occupant.HasFunction(PlantFunction.Infectable))
                                {
                                    targetOccupants.Add(occupant);
                                }
                                fieldPtr++;
                            }
                        }
                    }
                }

                if (targetOccupants.Count > 0)
                {
                    // Picks a plant weighted by its susceptibility, using the hash of the current
                    // game time as the seed.
                    FieldOccupantSystem.InfectOccupant(
                        targetOccupants.RandomItemProbability(o => o.Settings.Plant.Infectable.Susceptibility,
                            world.Time.Time.GetHashCode()), world, FieldOccupantID.None);
                }
                else
                {
                    // Spawn positions come from animal region 0.
                    GridPosition[] allPositions = world.AnimalRegions[0].Positions;

                    GridPosition emptyPosition;
                    // A random poison plant type is chosen. The loop tries one random position
                    // plus up to 10 retries to find a free region. If none is free, the last
                    // position tried is still used as the search origin below.
                    OccupantSettings targetOccSett = settings.PoisonPlantOccupants.RandomElement();
                    int tries = 0;
                    do
                    {
                        emptyPosition = allPositions.RandomElement();

                        if (WorldUtil.IsGridRegionFreeForPoison(world, emptyPosition, targetOccSett.Size,
                                targetOccSett.Region))
                        {
                            break;
                        }
                    } while (tries++ < 10);

                    // Searches within radius 20 of that position. If an occupant already stands at
                    // the found position it is infected, otherwise a completed poison plant is
                    // created there.
                    if (WorldUtil.FindRegionInRadiusForPoison(world, emptyPosition,
                        default(GridPosition), 20, targetOccSett.Size, targetOccSett.Region,
                        out GridPosition targetPos))
                    {
                        if (WorldUtil.GetFieldOccupant(world, targetPos, out FieldOccupant existingOccupant))
                        {
                            FieldOccupantSystem.InfectOccupant(existingOccupant, world,
                                FieldOccupantID.None);
                        }
                        else
                        {
                            WorldUtil.CreateFieldOccupant(world, targetOccSett, targetPos,
                                FieldOccupantState.Complete, false, 0);
                        }
                    }
                }

                // The timer is reset to a new random interval whether or not anything was infected
                // or placed.
                world.Animal.TimeToNextPoisonPlantSpawn = settings.PoisonPlantSpawnInterval.Random();
            }
        }

        // The current biome supplies the sneeze rate.
        BiomeSetting biome = BiomeSystem.GetCurrentBiome(world);

        // While trust is below the threshold, a low-trust shake is requested at random intervals.
        if (world.Animal.Stats[Trust] < settings.LowTrustShakeThreshold
            && world.Time.Time >= world.Animal.NextLowTrustShakeTime)
        {
            InitiateQuake(world, AnimalQuakeType.ShakeLowTrust);

            world.Animal.NextLowTrustShakeTime = world.Time.Time + settings.LowTrustShakeInterval.Random();
        }

        // Sneeze builds up every frame. Reaching 1 requests a sneeze quake, and ExecuteQuake
        // resets the stat to 0. Until then the request is retried each frame and refused while a
        // quake is pending.
        ChangeStat(world, Sneeze, biome.SneezinessPerSecond * world.Time.DeltaTime);

        if (world.Animal.Stats[Sneeze] >= 1)
        {
            InitiateQuake(world, AnimalQuakeType.Sneeze);
        }
    }

    /// <summary>
    /// Upkeep charged once per heartbeat: digestion and dung, energy, rate-limited reaction
    /// notifications, and the health and trust changes that follow from the current stat levels.
    /// Stats are not clamped here; UpdateAnimal clamps them later in the same frame.
    /// </summary>
    private static void UpdateAnimalUpkeepHeartbeat(World world, AnimalStatSettings settings)
    {
        // Any other reaction shown on this beat clears highTrust, so the high-trust notification
        // only appears on beats with no other reaction.
        var highTrust = world.Animal.Stats[Trust] >= settings.TrustReactionThresholdHigh;

        // Hunger loss is capped by the hunger left, so dung never exceeds the food digested.
        // Example: hunger 0.02 and damage 0.05 give a loss of 0.02; with FoodProcessedToPoop 0.5,
        // dung rises by 0.04.
        var hungerChange = Mathf.Min(world.Animal.Stats[Hunger], settings.HungerDamagePerHeartbeat);

        ChangeStat(world, Dung, hungerChange / settings.FoodProcessedToPoop);

        // Pooping only happens while awake. Dung keeps accumulating during sleep and is released
        // on the first beat after waking.
        if (world.Animal.Stats[Dung] >= 1 && world.Animal.MovementState != AnimalMovementState.Sleeping)
        {
            world.Animal.Stats[Dung] -= 1;
            world.Animal.LastPoopTime = world.Time.Time;
            UISystem.ShowNotification(world, Game.Settings.Notifications.OnbuReactionPoop);
        }

        // Hunger does not drop while eating or while a catapult food throw is under way. Dung
        // above is still produced.
        if (world.Animal.MovementState != AnimalMovementState.Eating &&
            !world.Animal.FoodThrowStarted)
        {
            ChangeStat(world, Hunger, -hungerChange);
        }

        // Sleep restores energy, running costs the larger amount, and every other state costs the
        // normal amount.
        if (world.Animal.MovementState == AnimalMovementState.Sleeping)
        {
            ChangeStat(world, Energy, settings.EnergyIncreasePerHeartbeatSleeping);
        }
        else if (world.Animal.MovementState == AnimalMovementState.Running)
        {
            ChangeStat(world, Energy, -settings.EnergyRunningDamagePerHeartbeat);
        }
        else
        {
            ChangeStat(world, Energy, -settings.EnergyDamagePerHeartbeat);
        }

        // Each reaction type has its own next-allowed time with a random interval, so a
        // notification repeats at most once per interval while its condition holds.
        if (world.Time.Time >= world.Animal.NextEnergyReactionTime
            && world.Animal.Stats[Energy] <= settings.EnergyReactionThreshold &&
            world.Animal.MovementState != AnimalMovementState.Eating &&
            !world.Animal.FoodThrowStarted)
        {
            UISystem.ShowNotification(world, Game.Settings.Notifications.OnbuReactionSleepy);
            world.Animal.NextEnergyReactionTime = world.Time.Time + settings.EnergyReactionInterval.Random();
            highTrust = false;
        }

        if (world.Time.Time >= world.Animal.NextHungerReactionTime
            && world.Animal.Stats[Hunger] <= settings.HungerReactionThreshold &&
            world.Animal.MovementState != AnimalMovementState.Sleeping)
        {
            UISystem.ShowNotification(world, Game.Settings.Notifications.OnbuReactionHungry);
            world.Animal.NextHungerReactionTime = world.Time.Time + settings.HungerReactionInterval.Random();
            highTrust = false;
        }

        // Poison grows each beat by the biome's poison amount, converted into animal poison gain.
        ChangeStat(world, Poison, BiomeSystem.ConvertToAnimalPoisonGain(world, BiomeSystem.GetPoisonAmount(world)));

        if (world.Time.Time >= world.Animal.NextPoisonReactionTime
            && world.Animal.Stats[Poison] >= settings.PoisonReactionThreshold)
        {
            UISystem.ShowNotification(world, Game.Settings.Notifications.OnbuReactionPoisoned);
            world.Animal.NextPoisonReactionTime = world.Time.Time + settings.PoisonReactionInterval.Random();
            highTrust = false;
        }

        if (world.Time.Time >= world.Animal.NextHealthReactionTime &&
            world.Animal.Stats[Health] <= settings.HealthReactionThreshold)
        {
            UISystem.ShowNotification(world, Game.Settings.Notifications.OnbuReactionLowHealth);
            world.Animal.NextHealthReactionTime = world.Time.Time + settings.HealthReactionInterval.Random();
            highTrust = false;
        }

        // The trust reaction is shown every interval: high trust if no other reaction interrupted
        // this beat, low trust below the low threshold, and nothing in between. The timer advances
        // either way.
        if (world.Time.Time >= world.Animal.NextTrustReactionTime)
        {
            if (highTrust)
            {
                UISystem.ShowNotification(world, Game.Settings.Notifications.OnbuReactionHighTrust);
            }
            else if (
                world.Animal.Stats[Trust] < settings.TrustReactionThresholdLow)
            {
                UISystem.ShowNotification(world, Game.Settings.Notifications.OnbuReactionLowTrust);
            }

            world.Animal.NextTrustReactionTime = world.Time.Time + settings.TrustReactionInterval.Random();
        }

        // Damage is also recorded in statistics, which Update uses to choose the death reason.
        // Trust is lost only while a hunger override from an accepted command is active.
        if (world.Animal.Stats[Hunger] < settings.HungerThresholdToTakeDamage)
        {
            world.Statistics.HungerDamageStat.Add(settings.HungerHealthDamagePerHeartbeat, world.Time.Time);
            ChangeStat(world, Health, -settings.HungerHealthDamagePerHeartbeat);
            if (world.Animal.HungerOverridden)
            {
                ChangeStat(world, Trust, -settings.HungerTrustDamagePerHeartbeat);
            }
        }
        else if (world.Animal.Stats[Hunger] > settings.HungerThresholdPositive)
        {
            // Well fed: trust rises, and health is restored while resting or sleeping.
            ChangeStat(world, Trust, settings.HungerTrustGainPerHeartbeat);
            if (world.Animal.MovementState == AnimalMovementState.Resting)
            {
                ChangeStat(world, Health, settings.HealthGainPerHeartbeatResting);
            }
            else if (world.Animal.MovementState == AnimalMovementState.Sleeping)
            {
                ChangeStat(world, Health, settings.HealthGainPerHeartbeatSleeping);
            }
        }

        // Low energy damages health and is recorded for the death reason. Trust loss applies only
        // under an energy override.
        if (world.Animal.Stats[Energy] < settings.EnergyThresholdToTakeDamage)
        {
            world.Statistics.EnergyDamageStat.Add(settings.EnergyHealthDamagePerHeartbeat, world.Time.Time);
            ChangeStat(world, Health, -settings.EnergyHealthDamagePerHeartbeat);
            if (world.Animal.EnergyOverridden)
            {
                ChangeStat(world, Trust, -settings.EnergyTrustDamagePerHeartbeat);
            }
        }
        else if (world.Animal.Stats[Energy] > settings.EnergyThresholdPositive)
        {
            ChangeStat(world, Trust, settings.EnergyTrustGainPerHeartbeat);
        }

        // Poison above the threshold costs both health and trust on every beat.
        if (world.Animal.Stats[Poison] > settings.PoisonThresholdToTakeDamage)
        {
            world.Statistics.PoisonDamageStat.Add(settings.PoisonHealthDamage, world.Time.Time);
            ChangeStat(world, Health, -settings.PoisonHealthDamage);
            ChangeStat(world, Trust, -settings.PoisonTrustDamage);
        }

        // Health above the positive threshold earns trust, and health below the damage threshold
        // costs trust.
        if (world.Animal.Stats[Health] > settings.HealthThresholdPositive)
        {
            ChangeStat(world, Trust, settings.HealthTrustGainPerHeartbeat);
        }
        else if (world.Animal.Stats[Health] < settings.HealthThresholdToTakeDamage)
        {
            ChangeStat(world, Trust, -settings.HealthTrustDamagePerHeartbeat);
        }

        // An extra trust bonus applies only when all four stats are good at the same time.
        if (world.Animal.Stats[Health] > settings.CombinedHealthThreshold &&
            world.Animal.Stats[Hunger] > settings.CombinedHungerThreshold &&
            world.Animal.Stats[Energy] > settings.CombinedEnergyThreshold &&
            world.Animal.Stats[Poison] < settings.CombinedPoisonThreshold)
        {
            ChangeStat(world, Trust, settings.CombinedTrustGainPerHeartbeat);
        }
    }

    /// <summary>
    /// Decides and applies the movement state for this frame, then clamps every stat. It runs both
    /// during play and after game over.
    /// </summary>
    private static void UpdateAnimal(World world)
    {
        // These per-frame outputs are set by AcceptHornCommand and RefuseHornCommand during
        // DecideMovementState and read by ApplyMovementState in the same call.
        world.Animal.LastCommandRejectedReason = null;
        world.Animal.PlayAcceptAnimation = false;
        world.Animal.PlayRefuseAnimation = false;

        // The decision must run before LastHornCommand is cleared, because it reads the command.
        var targetState = DecideMovementState(world);

        // A horn command is only considered in the frame in which it was set.
        world.Animal.LastHornCommand = AnimalMovementState.None;

        // Once the animal actually reaches the accepted command's state, the command is complete.
        // Clearing the rejected time also lifts the command cooldown.
        if (world.Animal.MovementState == world.Animal.LastAcceptedCommand)
        {
            world.Animal.LastCommandRejectedTime = 0;
            world.Animal.LastAcceptedCommand = AnimalMovementState.None;
        }

        // A debug setting can force the state and bypass the decision.
        if (Game.Data.DebugData.ForceMovementState)
        {
            ApplyMovementState(world, Game.Data.DebugData.ForcedState);
        }
        else
        {
            ApplyMovementState(world, targetState);
        }

        // Settings are indexed by the position i, so Game.Settings.AnimalStats must have at least
        // as many entries as the Stats array, in stat-ID order.
        var statSettings = Game.Settings.AnimalStats;
        for (var i = 0; i < world.Animal.Stats.Length; i++)
        {
            var statSetting = statSettings[i];
            ClampStat(world, statSetting);
        }
    }

    /// <summary>
    /// Records the reason and time only when a horn command was given this frame, so plain state
    /// decisions do not start the command cooldown.
    /// </summary>
    private static void SetRejection(World world, NotificationSetting rejectReason, AnimalMovementState horncommand)
    {
        if (horncommand != AnimalMovementState.None)
        {
            world.Animal.LastCommandRejectedTime = world.Time.Time;
            world.Animal.LastCommandRejectedReason = rejectReason;
        }
    }
    
    /// <summary>
    /// Returns the movement state for this frame from a priority chain of early returns. It handles
    /// game over, the debug bypass, empty energy, horn commands, pending accepted commands, shakes,
    /// waking, sleeping, eating and resting, in that order. It also updates the override and forced
    /// flags.
    /// </summary>
    private static AnimalMovementState DecideMovementState(World world)
    {
        // After game over the animal rests until IsDead is set, and then it dies.
        if (world.IsGameOver)
        {
            if (!world.Animal.IsDead)
            {
                return AnimalMovementState.Resting;
            }

            return AnimalMovementState.Dead;
        }


        // False marks a rejection that is certain whatever the trust roll; such commands are
        // refused outright.
        bool showOsuNotification = true;
        var statS = Game.Settings.AnimalStatSettings;
        var animal = world.Animal;

        // tooTired, tooHungry and tooWeak feed both the command checks and the resting decision at
        // the end.
        var tooTired = animal.Stats[Energy] < statS.EnergyThresholdToStopMoving;
        var tooHungry = animal.Stats[Hunger] < statS.HungerThresholdToLooseTrust;
        // tooWeak never applies on the no-death difficulty.
        var tooWeak = !world.Difficulty.NoOnbuDeath && animal.Stats[Health] < statS.HealthThresholdToStopMoving;
        var hornCommand = animal.LastHornCommand;
        var targetMovement = animal.TargetMovementState;
        NotificationSetting rejectReason = null;

        // With upkeep disabled, needs are ignored: a horn command is obeyed at once, otherwise
        // only shakes and the current target count.
        if (Game.Data.DebugData.NoAnimalUpkeep)
        {
            if (hornCommand != AnimalMovementState.None)
            {
                return hornCommand;
            }

            if (animal.NextQuake.ShouldTriggerQuake && animal.NextQuake.Type == AnimalQuakeType.ShakeLowTrust)
            {
                return AnimalMovementState.Shaking;
            }

            // Once a shake is finished, the animal returns to the state it had when the quake was
            // initiated.
            if (animal.TargetMovementState == AnimalMovementState.Shaking)
            {
                return animal.NextQuake.PreviousMovementState;
            }

            return targetMovement;
        }

        BiomeEventSetting currentEvent = world.BiomeTrack.CurrentBiomeEvent;

        // Only an event whose area contains the animal and which has stat resources enabled
        // counts.
        bool inAreaOfEvent = currentEvent != null && WorldMapSystem.IsOnbuInsideEvent(world, world.WorldMap.CurrentTile)
                             && currentEvent.AnimalStatResources.Enabled;

        BiomeEventSetting ev = inAreaOfEvent ? currentEvent : null;

        bool hasFoodEvent = ev != null && AnimalStatHelper.Has(ev.AnimalStatResources.StatResources, Hunger);
        bool hasEnergyEvent = ev != null && AnimalStatHelper.Has(ev.AnimalStatResources.StatResources, Energy);

        // An event can raise the self-eating threshold to its maximum auto-consumption. Example:
        // base 0.3 and event 0.6 give 0.6, so the animal eats by itself at hunger 0.6 or below.
        // The sleep threshold works the same way.
        var foodThreshold = hasFoodEvent
            ? Mathf.Max(AnimalStatHelper.GetMaxAutoConsumation(ev.AnimalStatResources.StatResources, Hunger),
                statS.HungerThresholdToEatByItself)
            : statS.HungerThresholdToEatByItself;
        var sleepThreshold = hasEnergyEvent
            ? Mathf.Max(AnimalStatHelper.GetMaxAutoConsumation(ev.AnimalStatResources.StatResources, Energy),
                statS.EnergyThresholdToStartSleeping)
            : statS.EnergyThresholdToStartSleeping;

        var needFood = animal.Stats[Hunger] <= foodThreshold;
        var needSleep = animal.Stats[Energy] <= sleepThreshold;

        // Full hunger or full energy ends forced eating or forced sleeping.
        if (animal.Stats[Hunger] >= 1)
        {
            animal.ForcedEating = false;
        }

        if (animal.Stats[Energy] >= 1)
        {
            animal.ForcedSleeping = false;
        }

        // With no energy left, sleep always wins, any override ends, and a horn command this frame
        // is rejected with the no-energy reason.
        if (animal.Stats[Energy] <= 0)
        {
            animal.EnergyOverridden = false;
            SetRejection(world, Game.Settings.Notifications.OnbuRejectionNoEnergy, hornCommand);
            return AnimalMovementState.Sleeping;
        }

        // Overrides expire once CommandListeningTime has passed since the last accepted command.
        if (world.Time.Time - animal.LastCommandAcceptedTime >
            Game.Settings.AnimalStatSettings.CommandListeningTime)
        {
            animal.EnergyOverridden = false;
            animal.HungerOverridden = false;
        }

        // A new horn command clears the previous overrides, then works out the override flags, a
        // rejection reason and whether refusal is certain.
        if (hornCommand != AnimalMovementState.None)
        {
            animal.EnergyOverridden = false;
            animal.HungerOverridden = false;

            // Uses the first horn command setting for this state. If none matches, the trust range
            // is 0 to 0.
            AnimalHornCommand command = Game.Settings.HornCommands.FirstOrDefault(c => c.DesiredMovementState == hornCommand);
            var commandRange = (command != null) ? command.GetTrustCheckRange(world) : new Range { Min = 0, Max = 0 };
            bool lowEnergy = false;
            bool lowFood = false;
            bool forcedEating = false;
            bool forcedSleeping = false;

            // lowEnergy marks a command that overrides tiredness. While asleep, any command but
            // Sleeping overrides it. While awake, Sleeping and Resting do not.
            if (tooTired)
            {
                rejectReason = Game.Settings.Notifications.OnbuRejectionLowEnergy;
                if (targetMovement == AnimalMovementState.Sleeping)
                {
                    lowEnergy = hornCommand != AnimalMovementState.Sleeping;
                }
                else
                {
                    lowEnergy = hornCommand != AnimalMovementState.Sleeping &&
                                hornCommand != AnimalMovementState.Resting;
                }
            }

            // First match wins: already full refuses Eating for certain; above the stop-eating
            // threshold, Eating becomes forced eating; with a food event, leaving it while awake
            // counts as lowFood; with hunger at 0, the no-food reason is set.
            if (animal.Stats[Hunger] >= 1 && hornCommand == AnimalMovementState.Eating)
            {
                rejectReason = Game.Settings.Notifications.OnbuRejectionTooMuchFood;
                showOsuNotification = false;
            }
            else if (animal.Stats[Hunger] >= statS.HungerThresholdToStopEatByItself)
            {
                forcedEating = (hornCommand == AnimalMovementState.Eating);
            }
            else if (hasFoodEvent)
            {
                lowFood = targetMovement != AnimalMovementState.Sleeping && hornCommand != AnimalMovementState.Eating;
                if (tooHungry && lowFood)
                {
                    rejectReason = Game.Settings.Notifications.OnbuRejectionLowFood;
                }
            }
            else if (animal.Stats[Hunger] <= 0)
            {
                rejectReason = Game.Settings.Notifications.OnbuRejectionNoFood;
            }

            // Same pattern for energy. The 0.05 margin lets Sleeping count as forced sleeping
            // slightly before the stop-sleeping threshold.
            if (animal.Stats[Energy] >= 1 && hornCommand == AnimalMovementState.Sleeping)
            {
                rejectReason = Game.Settings.Notifications.OnbuRejectionTooMuchEnergy;
                showOsuNotification = false;
            }
            else if (animal.Stats[Energy] >= (statS.EnergyThresholdToStopSleeping - 0.05f))
            {
                forcedSleeping = (hornCommand == AnimalMovementState.Sleeping);
            }
            else if ((animal.Stats[Energy] < statS.EnergyThresholdToStopSleeping && hasEnergyEvent) ||
                     (animal.Stats[Energy] < statS.EnergyThresholdToStopSleeping &&
                      targetMovement == AnimalMovementState.Sleeping))
            {
                lowEnergy = hornCommand != AnimalMovementState.Sleeping;
            }

            // While an earlier accepted command is still being carried out, repeating it refreshes
            // the acceptance time, and any other command is rejected as already following. Either
            // way the earlier command is kept.
            if (animal.LastAcceptedCommand != AnimalMovementState.None &&
                animal.LastAcceptedCommand != animal.MovementState)
            {
                if (hornCommand == animal.LastAcceptedCommand)
                {
                    animal.LastCommandAcceptedTime = world.Time.Time;
                }
                else
                {
                    SetRejection(world, Game.Settings.Notifications.OnbuRejectionAlreadyFollowing, hornCommand);
                }

                return animal.LastAcceptedCommand;
            }
            
            // Eating can only be reached through an active food event with resource left, so
            // otherwise the refusal is certain. A food throw under way also blocks other commands
            // for certain.
            if (hornCommand == AnimalMovementState.Eating &&
                (!hasFoodEvent || (hasFoodEvent && world.BiomeTrack.ResourceConsumed)))
            {
                showOsuNotification = false;
                rejectReason = Game.Settings.Notifications.OnbuRejectionCannotReachFood;
            }
            else if (animal.FoodThrowStarted)
            {
                showOsuNotification = false;
                rejectReason = Game.Settings.Notifications.OnbuRejectionEating;
            }

            // Too weak to move makes Walking and Running certain refusals.
            if (tooWeak)
            {
                if (hornCommand == AnimalMovementState.Walking || hornCommand == AnimalMovementState.Running)
                {
                    rejectReason = Game.Settings.Notifications.OnbuRejectionLowHealth;
                    showOsuNotification = false;
                }
            }

            // inCooldown is true once the rejection cooldown has passed. The trust roll is only
            // made then, and the command is accepted when the roll is at or below trust. Example:
            // a roll of 0.4 with trust 0.5 is accepted. Force-obey bypasses both the cooldown and
            // the roll, but not certain refusals.
            var inCooldown = Game.Data.DebugData.NoAnimalUpkeep ||
                             animal.LastCommandRejectedTime + statS.CommandRejectedCooldown < world.Time.Time;
            if (showOsuNotification && 
                (inCooldown && commandRange.Random() <= animal.Stats[Trust] || StatusEffectSystem.GetForceObey(world)))
            {
                // The third and fourth arguments fill AcceptHornCommand's hungerOverride and
                // lowFood parameters.
                AcceptHornCommand(world, hornCommand, lowEnergy, lowFood, tooHungry, forcedEating, forcedSleeping);
                return hornCommand;
            }
            
            // After a refusal the decision falls through to the normal checks below.
            RefuseHornCommand(world, hornCommand, rejectReason);

            if (!showOsuNotification)
            {
                forcedEating = false;
                forcedSleeping = false;
                lowEnergy = false;
                lowFood = false;
            }
        }

        // With an accepted command still pending and no new horn command, the current target is
        // kept until the animal reaches it.
        if (animal.LastAcceptedCommand != AnimalMovementState.None && animal.LastAcceptedCommand != animal.MovementState)
        {
            return targetMovement;
        }

        // A pending low-trust quake switches to Shaking so the shake animation can play before the
        // quake executes.
        if (animal.NextQuake.ShouldTriggerQuake && animal.NextQuake.Type == AnimalQuakeType.ShakeLowTrust)
        {
            return AnimalMovementState.Shaking;
        }

        if (animal.TargetMovementState == AnimalMovementState.Shaking)
        {
            return animal.NextQuake.PreviousMovementState;
        }

        // Wakes naturally at the stop-sleeping threshold unless energy is overridden. Forced sleep
        // lasts until energy is full.
        if (targetMovement == AnimalMovementState.Sleeping)
        {
            if ((!animal.ForcedSleeping && !animal.EnergyOverridden &&
                 animal.Stats[Energy] >=
                 statS.EnergyThresholdToStopSleeping)
                || (animal.ForcedSleeping &&
                    animal.Stats[Energy] >= 1))
            {
                animal.ForcedSleeping = false;
                return AnimalMovementState.Walking;
            }
        }

        // Falls asleep when energy is at or below sleepThreshold unless energy is overridden. It
        // stays asleep whenever sleep is already the target and the wake check above did not fire.
        if (!animal.EnergyOverridden && ((needSleep) || (hasEnergyEvent && needSleep))
            || targetMovement == AnimalMovementState.Sleeping)
        {
            return AnimalMovementState.Sleeping;
        }

        // Eating happens only from an active, unexhausted food event: when already eating, hungry
        // enough, or forced to eat.
        if (!animal.HungerOverridden && hasFoodEvent && !world.BiomeTrack.ResourceConsumed)
        {
            if ((targetMovement == AnimalMovementState.Eating) || needFood || animal.ForcedEating)
            {
                return AnimalMovementState.Eating;
            }
        }
        
        // A requested rest ends when its timer runs out. An unrequested rest ends once health is
        // above the stop-moving threshold.
        if (animal.RestRequested && animal.TimeUntilRested < world.Time.Time ||
            !animal.RestRequested && targetMovement == AnimalMovementState.Resting &&
            animal.Stats[Health] > statS.HealthThresholdToStopMoving)
        {
            animal.RestRequested = false;
            return AnimalMovementState.Walking;
        }

        // Eating stops when the event is exhausted or absent, or when the animal is full and not
        // forced. Eating while seated ends in Resting so the animal stays down.
        if (targetMovement == AnimalMovementState.Eating)
        {
            if ((hasFoodEvent && world.BiomeTrack.ResourceConsumed) ||
                (!hasFoodEvent || animal.Stats[Hunger] >= statS.HungerThresholdToStopEatByItself &&
                 !animal.ForcedEating))
            {
                animal.ForcedEating = false;
                if (Game.SceneReferences.AnimalAnimator.GetCurrentAnimatorStateInfo(0).IsName("Onbu_EatSitting"))
                {
                    return AnimalMovementState.Resting;
                }

                return AnimalMovementState.Walking;
            }
        }

        // Rests during a requested rest, when tired and not overridden (unless already sleeping),
        // or whenever too weak.
        if ((animal.RestRequested && animal.TimeUntilRested > world.Time.Time ||
             !animal.EnergyOverridden && tooTired && targetMovement != AnimalMovementState.Sleeping) || 
            tooWeak)
        {
            return AnimalMovementState.Resting;
        }

        // Without any other reason, the current target stays.
        return targetMovement;
    }

    /// <summary>
    /// Applies an accepted command: it stores the override and forced flags that
    /// DecideMovementState reads on later frames, charges trust for overriding needs or waking, and
    /// starts a rest timer for Resting. The command then stays pending until MovementState matches
    /// it.
    /// </summary>
    private static void AcceptHornCommand(World world, AnimalMovementState hornCommand, bool energyOverride,
        bool hungerOverride, bool lowFood, bool forcedEating, bool forcedSleeping)
    {
        Animal animal = world.Animal;
        AnimalStatSettings statS = Game.Settings.AnimalStatSettings;
        var previousTargetState = animal.TargetMovementState;

        animal.CommandRejectedCounter = 0;
        animal.EnergyOverridden = energyOverride;
        animal.HungerOverridden = hungerOverride;
        animal.ForcedEating = forcedEating;
        animal.ForcedSleeping = forcedSleeping;
        animal.LastCommandRejectedReason = null;

        // Overriding tiredness or forcing sleep costs trust once, at acceptance.
        if (energyOverride || forcedSleeping)
        {
            ChangeStat(world, Trust, -statS.EnergyOverrideTrustDamage);
        }

        // Precedence makes this (hungerOverride && lowFood) || forcedEating.
        if (hungerOverride && lowFood || forcedEating)
        {
            ChangeStat(world, Trust, -statS.HungerOverrideTrustDamage);
        }

        // Waking the animal before it has regained enough energy costs extra trust.
        if (previousTargetState == AnimalMovementState.Sleeping && 
            animal.Stats[Energy] <= statS.EnergyThresholdToStopSleeping)
        {
            ChangeStat(world, Trust, -statS.WakeUpTrustDamage);
        }

        // A rest command lasts EnergyTimeToRestIfToldTo seconds of game time. Any other command
        // cancels a pending rest.
        if (hornCommand == AnimalMovementState.Resting)
        {
            animal.TimeUntilRested = world.Time.Time + statS.EnergyTimeToRestIfToldTo;
            animal.RestRequested = true;
        }
        else
        {
            animal.RestRequested = false;
        }

        animal.LastCommandAcceptedTime = world.Time.Time;
        animal.LastAcceptedCommand = hornCommand;
        world.Animal.PlayAcceptAnimation = true;
        UISystem.ShowNotification(world, Game.Settings.Notifications.OnbuAcceptCommand);
    }

    /// <summary>
    /// Handles a refused command, including the spam penalty.
    /// </summary>
    private static void RefuseHornCommand(World world, AnimalMovementState hornCommand,
        NotificationSetting rejectReason)
    {
        Animal animal = world.Animal;
        AnimalStatSettings statS = Game.Settings.AnimalStatSettings;

        // A refusal within the cooldown of the previous one counts as spam and is shown as
        // ignored, with no refuse animation. Otherwise the spam counter restarts.
        if (animal.LastCommandRejectedTime + statS.CommandRejectedCooldown > world.Time.Time)
        {
            animal.CommandRejectedCounter++;
            rejectReason = Game.Settings.Notifications.OnbuRejectionIgnored;
        }
        else
        {
            animal.CommandRejectedCounter = 0;
            world.Animal.PlayRefuseAnimation = true;
        }

        // Example: with HornCommandSpamCount 3, the third refusal in a row inside the cooldown
        // costs trust, plays the refuse animation, resets the counter and shows the annoyed
        // reason.
        if (animal.CommandRejectedCounter >=
            statS.HornCommandSpamCount)
        {
            ChangeStat(world, Trust, -statS.HornCommandSpamTrustDamage);
            world.Animal.PlayRefuseAnimation = true;
            animal.CommandRejectedCounter = 0;
            rejectReason = Game.Settings.Notifications.OnbuRejectionAnnoyed;
        }

        // Without a more specific reason, the refusal is blamed on low trust.
        rejectReason = rejectReason == null ? Game.Settings.Notifications.OnbuRejectionLowTrust : rejectReason;
        UISystem.ShowNotification(world, rejectReason);
        // Each refusal restarts the cooldown, so steady spamming keeps counting toward the
        // penalty.
        animal.LastCommandRejectedTime = world.Time.Time;
        animal.LastCommandRejectedReason = rejectReason;
    }

    /// <summary>
    /// Holds one pending named animation. A new one is accepted only when none is pending and more
    /// than 10 seconds of game time have passed since the last one. ApplyMovementState plays it or
    /// discards it.
    /// </summary>
    public static void RequestAnimalAnimation(World world, string animationName)
    {
        if (string.IsNullOrEmpty(world.Animal.RequestedAnimation) &&
            world.Time.Time - world.Animal.LastRequestedAnimationTime > 10)
        {
            world.Animal.RequestedAnimation = animationName;
            world.Animal.LastRequestedAnimationTime = world.Time.Time;
        }
    }

    /// <summary>
    /// Creates a doctor balloon that flies from the doctor's position to a body part. It starts
    /// inactive and is added to the animal's world interactions, which Init restores after loading.
    /// </summary>
    public static void SendDoctorBalloon(World world, OnbuBodypartLocation bodyPart, float duration, FieldOccupant doctor)
    {
        OnbuDoctorBalloon balloon = UnityEngine.Object.Instantiate(Game.Settings.AnimalStatSettings.DoctorBallonPrefab);
        balloon.StartPoint = doctor.Position.ToWorldPosition;
        balloon.BodypartLocation = bodyPart;
        balloon.Duration = duration;
        balloon.OccupantId = doctor.ID;
        balloon.gameObject.SetActive(false);
        world.Animal.AnimalWorldInteractions.Add(balloon);
    }

    /// <summary>
    /// Only one food throw can run at a time. While FoodThrowStarted is set, hunger does not drop
    /// and other horn commands are refused.
    /// </summary>
    public static void ThrowFood(World world, FieldOccupant catapult)
    {
        if (world.Animal.FoodThrowStarted)
            return;

        OnbuFoodThrow foodThrow =
            UnityEngine.Object.Instantiate(Game.Settings.AnimalStatSettings.FoodThrowPrefab);
        foodThrow.StartPoint = catapult.Position.ToWorldPosition;
        foodThrow.OccupantId = catapult.ID;
        foodThrow.gameObject.SetActive(false);
        world.Animal.AnimalWorldInteractions.Add(foodThrow);
        world.Animal.FoodThrowStarted = true;
        world.Animal.FoodThrowTime = world.Time.Time;
    }

    /// <summary>
    /// Snapshots the animator for saving, sets TargetMovementState, fires the triggers that move
    /// the animator toward the target, eases the blend parameters, and reads the resulting
    /// MovementState back from the animator. Triggers are chosen by comparing layer 0's current
    /// state name with the target.
    /// </summary>
    public static void ApplyMovementState(World world, AnimalMovementState targetState)
    {
        Animator animator = Game.SceneReferences.AnimalAnimator;

        // The snapshot is taken before any trigger is set, and Init replays it after loading.
        AnimatorStateInfo animatorStateInfo0 = animator.GetCurrentAnimatorStateInfo(0);
        world.Animal.AnimationStateBaseLayer = animatorStateInfo0.fullPathHash;
        world.Animal.AnimationStateTimeBaseLayer = animatorStateInfo0.normalizedTime;
        AnimatorStateInfo animatorStateInfo1 = animator.GetCurrentAnimatorStateInfo(1);
        world.Animal.AnimationStateCallLayer = animatorStateInfo1.fullPathHash;
        world.Animal.AnimationStateTimeCallLayer = animatorStateInfo1.normalizedTime;
        AnimatorStateInfo animatorStateInfo2 = animator.GetCurrentAnimatorStateInfo(2);
        world.Animal.AnimationStateNeckLayer = animatorStateInfo2.fullPathHash;
        world.Animal.AnimationStateTimeNeckLayer = animatorStateInfo2.normalizedTime;

        world.Animal.TargetMovementState = targetState;

        // Triggers left over from earlier frames are cleared so only this frame's decisions fire.
        // Die is not among them.
        animator.ResetTrigger("Sleep");
        animator.ResetTrigger("WakeUp");
        animator.ResetTrigger("SitDown");
        animator.ResetTrigger("StandUp");
        animator.ResetTrigger("StopEating");
        animator.ResetTrigger("Eat");
        animator.ResetTrigger("StandStill");
        animator.ResetTrigger("StartWalking");
        animator.ResetTrigger("SitDown");
        animator.ResetTrigger("Refuse");
        animator.ResetTrigger("Call");
        animator.ResetTrigger("Shake");

        // Refuse takes precedence over the accept call animation.
        if (world.Animal.PlayRefuseAnimation)
        {
            animator.SetTrigger("Refuse");
        }
        else if (world.Animal.PlayAcceptAnimation)
        {
            animator.SetTrigger("Call");
        }

        // A requested animation plays only while walking, resting or running. Otherwise it is
        // dropped, so a request never waits.
        if ((world.Animal.MovementState == AnimalMovementState.Walking ||
             world.Animal.MovementState == AnimalMovementState.Resting ||
             world.Animal.MovementState == AnimalMovementState.Running) &&
            !string.IsNullOrEmpty(world.Animal.RequestedAnimation))
        {
            animator.SetTrigger(world.Animal.RequestedAnimation);
            world.Animal.RequestedAnimation = string.Empty;
        }
        else
        {
            world.Animal.RequestedAnimation = string.Empty;
        }

        // Shake fires only when not already in a shake animation.
        if (!animatorStateInfo0.IsName("Onbu_Shake") && !animatorStateInfo0.IsName("Onbu_ShakeSitting") &&
            targetState == AnimalMovementState.Shaking)
        {
            animator.SetTrigger("Shake");
        }

        if (!animatorStateInfo0.IsName("Onbu_Die") && targetState == AnimalMovementState.Dead)
        {
            animator.SetTrigger("Die");
        }

        // sleeping
        if (animatorStateInfo0.IsName("Onbu_Sleeping") && targetState != AnimalMovementState.Sleeping)
        {
            animator.SetTrigger("WakeUp");
        }
        else if (!animatorStateInfo0.IsName("Onbu_Sleeping") && targetState == AnimalMovementState.Sleeping)
        {
            animator.SetTrigger("Sleep");
        }

        // eating
        if ((animatorStateInfo0.IsName("Onbu_Eat") || animatorStateInfo0.IsName("Onbu_EatSitting"))
            && targetState != AnimalMovementState.Eating)
        {
            animator.SetTrigger("StopEating");
        }
        else if ((!animatorStateInfo0.IsName("Onbu_Eat") || animatorStateInfo0.IsName("Onbu_EatSitting"))
                 && targetState == AnimalMovementState.Eating)
        {
            animator.SetTrigger("Eat");
        }

        // moving
        if (animatorStateInfo0.IsName("Movement_BlendTree") && !(targetState == AnimalMovementState.Walking ||
                                                                 targetState == AnimalMovementState.Running))
        {
            // Coming out of movement, the speed first eases back to 1 at 0.25 per second before
            // StandStill fires. Example: from speed 2 this takes 4 seconds.
            if (world.Animal.AnimationSpeed > 1)
            {
                world.Animal.AnimationSpeed = Mathf.MoveTowards(world.Animal.AnimationSpeed, 1,
                    (world.Time.DeltaTime / 4f));
            }
            else
            {
                animator.SetTrigger("StandStill");
            }
        }
        else if (targetState == AnimalMovementState.Walking || targetState == AnimalMovementState.Running)
        {
            // While already moving, the speed eases toward 2 for running or 1 for walking. From a
            // standstill, both the stand-up and start-walking triggers fire.
            if (animatorStateInfo0.IsName("Movement_BlendTree"))
            {
                world.Animal.AnimationSpeed = Mathf.MoveTowards(world.Animal.AnimationSpeed,
                    targetState == AnimalMovementState.Running ? 2 : 1,
                    (world.Time.DeltaTime / 4f));
            }
            else
            {
                animator.SetTrigger("StandUp");
                animator.SetTrigger("StartWalking");
            }
        }

        if (animatorStateInfo0.IsName("Onbu_Standing") &&
            (targetState == AnimalMovementState.Resting || targetState == AnimalMovementState.Sleeping ||
             targetState == AnimalMovementState.Dead))
        {
            animator.SetTrigger("SitDown");
        }
        else if (animatorStateInfo0.IsName("Onbu_Standing") &&
                 (targetState == AnimalMovementState.Running || targetState == AnimalMovementState.Walking))
        {
            animator.SetTrigger("StartWalking");
        }

        // The speed stat follows the animation, not the decided state.
        world.Animal.Stats[Speed] = CalculateWorldSpeed(world);

        if (animatorStateInfo0.IsName("Movement_BlendTree"))
        {
            // The hurt blend follows the health curve only while moving, and otherwise fades to 0
            // at 0.25 per second.
            float targetHurt = Game.Settings.AnimalStatSettings.HealthToHurtAnimationCurve.Evaluate(
                world.Animal.Stats[Health]);
            world.Animal.HurtAnimation = Mathf.MoveTowards(world.Animal.HurtAnimation, targetHurt,
                world.Time.DeltaTime / 4f);
        }
        else
        {
            world.Animal.HurtAnimation = Mathf.MoveTowards(world.Animal.HurtAnimation, 0,
                world.Time.DeltaTime / 4f);
        }

        // A temporary emotion value replaces trust as the curve input while its display time
        // lasts.
        bool emotionShowing = world.Time.Time < world.Animal.EmotionStartTime + world.Animal.EmotionDuration;
        if (animatorStateInfo0.IsName("Movement_BlendTree") || animatorStateInfo0.IsName("Onbu_Standing") ||
            animatorStateInfo0.IsName("Onbu_Sitting"))
        {
            // Emotions show only once the hurt blend has almost faded, and only in movement,
            // standing or sitting animations.
            if (world.Animal.HurtAnimation <= 0.01f)
            {
                float targetEmotions = Game.Settings.AnimalStatSettings.TrustToEmotionCurve.Evaluate(
                    emotionShowing ? world.Animal.EmotionValue : world.Animal.Stats[Trust]);
                world.Animal.EmotionAnimation = Mathf.MoveTowards(world.Animal.EmotionAnimation, targetEmotions,
                    world.Time.DeltaTime / 4f);
            }
            else
            {
                world.Animal.EmotionAnimation = Mathf.MoveTowards(world.Animal.EmotionAnimation, 0,
                    world.Time.DeltaTime / 4f);
            }
        }
        else
        {
            world.Animal.EmotionAnimation = Mathf.MoveTowards(world.Animal.EmotionAnimation, 0,
                world.Time.DeltaTime / 4f);
        }

        animator.SetFloat("Emotions", world.Animal.EmotionAnimation);
        animator.SetFloat("Hurt", world.Animal.HurtAnimation);
        animator.SetFloat("Sitting", world.Animal.SittingAnimation);
        
        float targetWalkSpeed =
            Game.Settings.AnimalStatSettings.OnbuSpeedAnimationEasing.Evaluate(world.Animal.AnimationSpeed);

        animator.SetFloat("WalkSpeed", targetWalkSpeed);

        // MovementState is derived from the animator after the triggers are set.
        SetMovementStateBasedOnAnimation(world);

        // The call layer loops, so its normalized time keeps growing. After 1000 loops it is
        // replayed at its fractional part, keeping the value small while the phase stays the same.
        // Example: 1000.25 restarts at 0.25.
        if (animatorStateInfo1.normalizedTime >= 1000)
        {
            float loopPoint = Mathf.Repeat(animatorStateInfo1.normalizedTime, 1f);
            animator.Play(world.Animal.AnimationStateCallLayer, 1, loopPoint);
        }
    }

    /// <summary>
    /// Shows a state notification only after loading has finished and only when the state differs
    /// from the last logged one, so each change is announced once.
    /// </summary>
    private static void LogOnbuStateChange(World world, NotificationSetting notification)
    {
        if (Game.Data.FinishedLoading && world.Animal.MovementState != world.Animal.LastLoggedState)
        {
            world.Animal.LastLoggedState = world.Animal.MovementState;
            UISystem.ShowNotification(world, notification);
        }
    }
    
    /// <summary>
    /// True while layer 0 is blending, while the target differs from the actual state, or while a
    /// transition clip plays.
    /// </summary>
    public static bool IsInAnimationTransition(World world)
    {
        bool inTransition = Game.SceneReferences.AnimalAnimator.IsInTransition(0);
        bool inMovementTrans = world.Animal.TargetMovementState != world.Animal.MovementState;

        return inTransition || inMovementTrans || world.Animal.InMovementTransition;
    }

    /// <summary>
    /// Maps layer 0's animation name to MovementState and the sitting blend value, marks transition
    /// clips, and fires a pending quake once its delay has passed. An animation name not listed
    /// leaves MovementState unchanged.
    /// </summary>
    private static void SetMovementStateBasedOnAnimation(World world)
    {
        AnimatorStateInfo animatorStateInfo0 = Game.SceneReferences.AnimalAnimator.GetCurrentAnimatorStateInfo(0);
        world.Animal.InMovementTransition = false;

        // Sitting after sleep is announced as waking up once, and afterwards as resting.
        if (animatorStateInfo0.IsName("Onbu_Sitting"))
        {
            world.Animal.MovementState = AnimalMovementState.Resting;
            if (world.Animal.WasSleeping)
            {
                LogOnbuStateChange(world, Game.Settings.Notifications.OnbuStateWakeUp);
                world.Animal.WasSleeping = false;
            }
            else
            {
                LogOnbuStateChange(world, Game.Settings.Notifications.OnbuStateRest);
            }

            world.Animal.SittingAnimation = 1;
        }
        else if (animatorStateInfo0.IsName("Movement_BlendTree"))
        {
            // 1.5 splits the speed range between walking (eased to 1) and running (eased to 2).
            if (world.Animal.AnimationSpeed <= 1.5f)
            {
                world.Animal.MovementState = AnimalMovementState.Walking;
                LogOnbuStateChange(world, Game.Settings.Notifications.OnbuStateWalk);
            }
            else
            {
                world.Animal.MovementState = AnimalMovementState.Running;
                LogOnbuStateChange(world, Game.Settings.Notifications.OnbuStateRun);
            }

            world.Animal.SittingAnimation = 0;
        }
        else if (animatorStateInfo0.IsName("Onbu_Sleeping"))
        {
            world.Animal.MovementState = AnimalMovementState.Sleeping;
            LogOnbuStateChange(world, Game.Settings.Notifications.OnbuStateSleep);
            world.Animal.SittingAnimation = 1;
            world.Animal.WasSleeping = true;
        }
        else if (animatorStateInfo0.IsName("Onbu_StartWalking"))
        {
            world.Animal.MovementState = AnimalMovementState.Walking;
            world.Animal.SittingAnimation = 0;
        }
        else if (animatorStateInfo0.IsName("Onbu_StopWalking_1") || animatorStateInfo0.IsName("Onbu_StopWalking_2") ||
                 animatorStateInfo0.IsName("Onbu_StopWalking_3") || animatorStateInfo0.IsName("Onbu_StopWalking_4"))
        {
            world.Animal.MovementState = AnimalMovementState.Walking;
            world.Animal.InMovementTransition = true;
            world.Animal.SittingAnimation = 0;
        }
        else if (animatorStateInfo0.IsName("Onbu_GetUp"))
        {
            world.Animal.MovementState = AnimalMovementState.Resting;
            world.Animal.InMovementTransition = true;
            // Getting up and sitting down ease the sitting blend at 1/30 per second.
            world.Animal.SittingAnimation = Mathf.MoveTowards(world.Animal.SittingAnimation, 0,
                world.Time.DeltaTime / 30f);
            LogOnbuStateChange(world, Game.Settings.Notifications.OnbuStateGetUp);
        }
        else if (animatorStateInfo0.IsName("Onbu_SitDown"))
        {
            world.Animal.MovementState = AnimalMovementState.Resting;
            world.Animal.InMovementTransition = true;
            world.Animal.SittingAnimation = Mathf.MoveTowards(world.Animal.SittingAnimation, 1,
                world.Time.DeltaTime / 30f);
            LogOnbuStateChange(world, Game.Settings.Notifications.OnbuStateSit);
        }
        else if (animatorStateInfo0.IsName("Onbu_Eat"))
        {
            world.Animal.MovementState = AnimalMovementState.Eating;
            LogOnbuStateChange(world, Game.Settings.Notifications.OnbuStateEat);
            world.Animal.SittingAnimation = 0;
        }
        else if (animatorStateInfo0.IsName("Onbu_EatSitting"))
        {
            world.Animal.MovementState = AnimalMovementState.Eating;
            LogOnbuStateChange(world, Game.Settings.Notifications.OnbuStateEat);
            world.Animal.SittingAnimation = 1;
        }
        else if (animatorStateInfo0.IsName("Onbu_Standing"))
        {
            // Standing is treated as a transition, so IsInAnimationTransition stays true.
            world.Animal.MovementState = AnimalMovementState.StandingStill;
            world.Animal.InMovementTransition = true;
            world.Animal.SittingAnimation = 0;
        }
        else if (animatorStateInfo0.IsName("Onbu_Die"))
        {
            world.Animal.MovementState = AnimalMovementState.Dead;
            LogOnbuStateChange(world, Game.Settings.Notifications.OnbuStateDie);
        }
        else if (animatorStateInfo0.IsName("Onbu_Shake") || animatorStateInfo0.IsName("Onbu_ShakeSitting"))
        {
            world.Animal.MovementState = AnimalMovementState.Shaking;

            // The first frame of a shake animation starts the quake's delay timer.
            if (!world.Animal.NextQuake.ShouldExecuteQuake)
            {
                world.Animal.NextQuake.ShouldExecuteQuake = true;
                world.Animal.NextQuake.QuakeInitiatedTime = world.Time.Time;
            }
        }

        // Example: a quake initiated at 100 s with a 9 s delay executes on the first frame after
        // 109 s. Sneezes set this timer in InitiateQuake, so they run without a shake animation.
        if (world.Animal.NextQuake.ShouldExecuteQuake &&
            world.Time.Time - world.Animal.NextQuake.QuakeInitiatedTime > world.Animal.NextQuake.ExecutionDelay)
        {
            ExecuteQuake(world);
            world.Animal.NextQuake.ShouldExecuteQuake = false;
        }
    }

    /// <summary>
    /// World speed taken from the animation: the blend tree speed while moving, ramps during start
    /// and stop clips, and 0 otherwise. Mathf.Lerp clamps t, so a clip past its end gives 1 or 0.
    /// Example: StartWalking at 0.5 gives 0.5.
    /// </summary>
    private static float CalculateWorldSpeed(World world)
    {
        AnimatorStateInfo animatorStateInfo = Game.SceneReferences.AnimalAnimator.GetCurrentAnimatorStateInfo(0);

        if (animatorStateInfo.IsName("Movement_BlendTree"))
        {
            return world.Animal.AnimationSpeed;
        }

        if (animatorStateInfo.IsName("Onbu_StartWalking"))
        {
            return Mathf.Lerp(0, 1, animatorStateInfo.normalizedTime);
        }

        if (animatorStateInfo.IsName("Onbu_StopWalking_1") || animatorStateInfo.IsName("Onbu_StopWalking_2") ||
            animatorStateInfo.IsName("Onbu_StopWalking_3") || animatorStateInfo.IsName("Onbu_StopWalking_4"))
        {
            return Mathf.Lerp(1, 0, animatorStateInfo.normalizedTime);
        }

        return 0;
    }

    /// <summary>
    /// Stats without a custom range are kept between 0 and 1. Custom stats use their own minimum
    /// and maximum.
    /// </summary>
    public static void ClampStat(World world, AnimalStatSetting stat)
    {
        var statId = stat.ID;
        if (!stat.CustomRange)
        {
            world.Animal.Stats[statId] = Mathf.Clamp01(world.Animal.Stats[statId]);
        }
        else
        {
            world.Animal.Stats[statId] =
                Mathf.Clamp(world.Animal.Stats[statId], stat.MinValue, stat.MaxValue);
        }
    }

    public static float GetStat(World world, AnimalStatSetting stat)
    {
        return world.Animal.Stats[stat.ID];
    }

    /// <summary>
    /// The change is scaled by the stat's status-effect efficiency. Example: -0.1 with modifier 0.5
    /// applies -0.05. Both overloads do the same.
    /// </summary>
    public static void ChangeStat(World world, AnimalStatSetting stat, float valueChange)
    {
        world.Animal.Stats[stat.ID] += valueChange * StatusEffectSystem.GetEfficiencyModifier(world, stat.ID);
    }

    public static void ChangeStat(World world, short stat, float valueChange)
    {
        var modifiedChange = valueChange * StatusEffectSystem.GetEfficiencyModifier(world, stat);
        world.Animal.Stats[stat] += modifiedChange;
    }

    /// <summary>
    /// Default quake settings are indexed by the byte value of the type.
    /// </summary>
    public static void InitiateQuake(World world, AnimalQuakeType type)
    {
        var setting = Game.Settings.Environment.DefaultQuakeSettings[(byte) type];
        var force = type == AnimalQuakeType.ShakeLowTrust || type == AnimalQuakeType.Sneeze;
        // The computed flag is passed as playAnimation while force is false. Low-trust and sneeze
        // quakes therefore wait for their animation or delay, and every default quake respects the
        // cooldown.
        InitiateQuake(world, type, setting, false, force);
    }

    /// <summary>
    /// Queues a quake in NextQuake. Only one quake can be pending, and unforced quakes respect
    /// MinTimeBetweenQuakes since the last executed quake. Without playAnimation the quake executes
    /// immediately.
    /// </summary>
    public static void InitiateQuake(World world, AnimalQuakeType type, EarthquakeSetting setting, bool force,
        bool playAnimation)
    {
        if (world.Animal.NextQuake.ShouldTriggerQuake)
        {
            Debug.LogWarning("A quake is already waiting to be executed");
            return;
        }

        if (!force && world.Time.Time < world.Animal.LastQuakeTime + Game.Settings.Environment.MinTimeBetweenQuakes)
        {
            Debug.LogWarning("Earthquakes are on cooldown");
            return;
        }

        AnimalRegionType[] regions;
        // A region count that is not positive, with no possible regions or more than the possible
        // regions, falls back to the whole animal.
        int regionCount = setting.NumberOfRegionsRange.Random();
        if (regionCount <= 0 || setting.PossibleRegions == null ||
            regionCount > setting.PossibleRegions.Length)
        {
            regions = new[] {AnimalRegionType.FullAnimal};
        }
        else
        {
            regions = new AnimalRegionType[regionCount];

            // Regions are drawn without replacement, so they are distinct. Example: 2 picks from
            // {A, B, C} might give C then A.
            var allowed = setting.PossibleRegions.ToList();
            for (int i = 0; i < regionCount; i++)
            {
                var next = allowed[UnityEngine.Random.Range(0, allowed.Count)];
                regions[i] = next;
                allowed.Remove(next);
            }
        }

        world.Animal.NextQuake.ShouldTriggerQuake = true;
        world.Animal.NextQuake.Type = type;
        world.Animal.NextQuake.AffectedRegions = regions;
        world.Animal.NextQuake.EpicentersPerRegion = setting.EpicentersPerRegionRange.ToVector2();
        world.Animal.NextQuake.RadiusPerEpicenter = setting.RadiusPerEpicenterRange.ToVector2();
        world.Animal.NextQuake.Forced = force;
        world.Animal.NextQuake.Intensity = setting.Intensity;
        // Kept so DecideMovementState can return to this state after the shake.
        world.Animal.NextQuake.PreviousMovementState = world.Animal.TargetMovementState;

        // All three typed quakes wait 9 seconds. Only the sneeze starts its timer here; shakes
        // start it when the shake animation begins.
        switch (type)
        {
            case AnimalQuakeType.Sneeze:
                RequestAnimalAnimation(world, "Sneeze");
                world.Animal.NextQuake.ShouldExecuteQuake = true;
                world.Animal.NextQuake.ExecutionDelay = 9;
                world.Animal.NextQuake.QuakeInitiatedTime = world.Time.Time;
                break;
            case AnimalQuakeType.ShakeLowTrust:
                world.Animal.NextQuake.ExecutionDelay = 9;
                break;
            case AnimalQuakeType.ShakeBiome:
                world.Animal.NextQuake.ExecutionDelay = 9;
                break;
        }

        if (!playAnimation)
        {
            ExecuteQuake(world);
        }
    }

    /// <summary>
    /// Fires the pending quake once. For each affected region and each random epicenter, it picks a
    /// target cell weighted toward fragile buildings, collects finished buildings within a random
    /// radius, rolls their collapse, damages the losers, and shakes the camera.
    /// </summary>
    private static unsafe void ExecuteQuake(World world)
    {
        // Clearing the flag first keeps a second call from running the same quake again.
        if (!world.Animal.NextQuake.ShouldTriggerQuake)
        {
            return;
        }

        world.Animal.NextQuake.ShouldTriggerQuake = false;
        world.Animal.LastQuakeTime = world.Time.Time;

        var type = world.Animal.NextQuake.Type;
        var intensity = world.Animal.NextQuake.Intensity;
        switch (type)
        {
            case AnimalQuakeType.None:
                return;
            case AnimalQuakeType.Sneeze:
                // Sneeze and low-trust shake only add their notification, then share the building
                // logic through goto.
                world.Animal.Stats[Sneeze] = 0;
                UISystem.ShowNotification(world, Game.Settings.Notifications.OnbuReactionSneeze);
                goto case AnimalQuakeType.ShakeBiome;
            case AnimalQuakeType.ShakeLowTrust:
                UISystem.ShowNotification(world, Game.Settings.Notifications.OnbuReactionShakeLowTrust);
                goto case AnimalQuakeType.ShakeBiome;
            case AnimalQuakeType.ShakeBiome:

                List<FieldOccupant> seismicCandidates = new List<FieldOccupant>();
                List<FieldOccupant> affectedByQuake = new List<FieldOccupant>();
                for (var i = 0; i < world.Animal.NextQuake.AffectedRegions.Length; i++)
                {
                    // Integer Random.Range excludes its maximum, so +1 makes the range inclusive.
                    // Example: (1, 3) yields 1, 2 or 3 epicenters.
                    var epicentersAmount = UnityEngine.Random.Range(
                        (int) world.Animal.NextQuake.EpicentersPerRegion.x,
                        (int) world.Animal.NextQuake.EpicentersPerRegion.y + 1);
                    for (var j = 0; j < epicentersAmount; j++)
                    {
                        var radius = UnityEngine.Random.Range(
                            (int) world.Animal.NextQuake.RadiusPerEpicenter.x,
                            (int) world.Animal.NextQuake.RadiusPerEpicenter.y + 1);
                        // The region index is the byte value of the region type, and its mask
                        // marks the cells that belong to it.
                        var region = world.AnimalRegions[(byte) (world.Animal.NextQuake.AffectedRegions[i])];
                        bool[,] mask = region.Mask;
                        Dictionary<GridPosition, float> goodCandidates = new Dictionary<GridPosition, float>();
                        List<GridPosition> badCandidates = new List<GridPosition>();
                        
                        for (int x = 0; x < world.GridWidth; x++)
                        {
                            for (int y = 0; y < world.GridHeight; y++)
                            {
                                if (mask[x, y])
                                {
                                    var pos = new GridPosition(x, y);
                                    if (WorldUtil.GetFieldOccupant(world, pos, out var occupant) &&
                                        occupant.Type == OccupantType.Building &&
                                        occupant.State == FieldOccupantState.Complete)
                                    {
                                        // Weight is (6 - durability) raised to the configured
                                        // exponent, so weaker buildings are likelier targets.
                                        // Example: durability 2 with exponent 2 gives 16.
                                        int durability = (int) (occupant.Settings.Building.Indestructable
                                            ? BuildingDurability.Indestructible
                                            : occupant.Settings.Building.Durability);
                                        goodCandidates.Add(pos,
                                            Mathf.Pow(6 - durability,
                                                Game.Settings.Environment.CollapseTargetProbabilityExponent));
                                    }
                                    else
                                    {
                                        // Any masked cell without a finished building can serve as
                                        // a fallback epicenter.
                                        badCandidates.Add(pos);
                                    }
                                }
                            }
                        }

                        // Force a good candidate, if available
                        var targetPos = goodCandidates.Count > 0
                            ? goodCandidates.Select(kvp => kvp.Key).ToList()
                                .RandomItemProbability(k => goodCandidates[k], new System.Random())
                            : badCandidates[UnityEngine.Random.Range(0, badCandidates.Count)];

                        // Cells within the radius of the epicenter are checked.
                        var iterator = WorldIterators.GridCircle(world, targetPos, default(GridPosition), radius, false);

                        foreach (var affectedPos in iterator)
                        {
                            // Only a building's own anchor cell counts, and the Contains check
                            // below keeps each building from being listed twice across epicenters.
                            if (WorldUtil.GetFieldOccupant(world, affectedPos, out var occupant) &&
                                occupant.Type == OccupantType.Building &&
                                occupant.State == FieldOccupantState.Complete &&
                                !occupant.Settings.Building.Indestructable &&
                                occupant.Position.X == affectedPos.X && occupant.Position.Y == affectedPos.Y)
                            {
                                // Precedence makes this (not mission giver and not scavenger) or
                                // (work not started or finished). Mission givers and scavengers
                                // with work in progress are spared.
                                if (!occupant.HasFunction(BuildingFunction.AnimalMissionGiver) &&
                                    !occupant.HasFunction(BuildingFunction.Scavenging) ||
                                    (!occupant.Cold->Work.Started || occupant.Cold->Work.Finished))
                                {
                                    if (!seismicCandidates.Contains(occupant))
                                    {
                                        seismicCandidates.Add(occupant);
                                    }
                                }
                            }
                        }
                    }
                }

                // The collapse chance comes from a table indexed by quake intensity and then by
                // building durability.
                for (int i = 0; i < seismicCandidates.Count; i++)
                {
                    FieldOccupant occ = seismicCandidates[i];
                    float collapseProb = Game.Settings.Environment.BuildingCollapseProbability[(byte) intensity]
                        .CollapseProbability[(byte) occ.Settings.Building.Durability];
                    if (UnityEngine.Random.Range(0f, 1f) < collapseProb)
                    {
                        affectedByQuake.Add(occ);
                    }
                }

                // At or above the threshold, individual collapse notices are suppressed in favour
                // of one summary notification.
                var multiple = affectedByQuake.Count >= Game.Settings.Notifications.MultipleCollapsedBuildingsThreshold;
                foreach (var occupant in affectedByQuake)
                {
                    FieldOccupantSystem.DamageBuilding(world, occupant, !multiple);
                }

                if (multiple)
                {
                    UISystem.ShowNotification(world, Game.Settings.Notifications.BuildingCollapsedMultiple);
                }

                CameraMovementSystem.StartCameraShake(world);

                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(type), type, null);
        }
    }

    /// <summary>
    /// Estimates the seconds the animal will spend sleeping or changing posture while travelling
    /// for timeForDistance seconds. It counts the awake cycles that fit and adds the remainder of
    /// any sleep under way. Without a world it starts from the energy start value. Energy span
    /// divided by gain per beat, divided by bpm, times 60 gives seconds: 0.6 / 0.001 / 30 * 60 =
    /// 1200.
    /// </summary>
    public static float GetEstimatedSleepTimeFromCurrentState(World world, float timeForDistance)
    {
        // The cycle lengths are computed lazily on first use.
        if (_completeAwakeCycleTime < 0)
        {
            InitSleepTimes();
        }

        AnimalStatSettings statS = Game.Settings.AnimalStatSettings;
        float estimatedSleepTime;
        int recoverySleeps = 0;
        
        if (world == null)
        {
            // Without a world, only complete awake cycles count, and the first sleep brings the
            // starting energy up to the stop-sleeping threshold.
            recoverySleeps = (int) Mathf.Floor(timeForDistance / _completeAwakeCycleTime);

            estimatedSleepTime =
                Mathf.Max(0,
                    statS.EnergyThresholdToStopSleeping - Game.Settings.AnimalStats[Energy].StartValue) /
                statS.EnergyIncreasePerHeartbeatSleeping /
                statS.HeartbeatTrends[(int) AnimalMovementState.Sleeping].TargetBpm * 60;

        }
        else
        {
            float currentEnergy = world.Animal.Stats[Energy];

            // Time until energy falls to the start-sleeping threshold at walking heart rate, or 0
            // if it is already there.
            float timeToAwake = Mathf.Max(0,
                    currentEnergy - statS.EnergyThresholdToStartSleeping) /
                statS.EnergyDamagePerHeartbeat /
                statS.HeartbeatTrends[(int) AnimalMovementState.Walking].TargetBpm * 60;
            
            estimatedSleepTime = world.Animal.MovementState == AnimalMovementState.Sleeping
                ? (Mathf.Max(0, statS.EnergyThresholdToStopSleeping - currentEnergy) /
                   statS.EnergyIncreasePerHeartbeatSleeping /
                   statS.HeartbeatTrends[(int) AnimalMovementState.Sleeping].TargetBpm * 60)
                : 0;

            // If the first sleep comes before arrival, it counts as one recovery sleep and only
            // the remaining time is divided into full cycles.
            if (world.Animal.MovementState != AnimalMovementState.Sleeping && timeToAwake > 0 &&
                timeToAwake < timeForDistance)
            {
                recoverySleeps++;
                timeForDistance -= timeToAwake;
            }
            
            recoverySleeps += (int) Mathf.Floor(timeForDistance / _completeAwakeCycleTime);
        }

        // Each recovery sleep adds the sleep cycle, which already holds two transitions, plus two
        // more; an ongoing sleep adds one transition. With 30 s transitions that is 120 s of
        // transitions per recovery sleep.
        return recoverySleeps * (_completeSleepCycleTime + 2 * _timeFromSitToWalk) + estimatedSleepTime + (estimatedSleepTime > 0 ? _timeFromSitToWalk : 0);
    }

    /// <summary>
    /// Fills the cached cycle lengths from the settings. The awake cycle uses the walking heart
    /// rate and the sleep cycle the sleeping one, over the span between the start-sleeping and
    /// stop-sleeping thresholds.
    /// </summary>
    public static void InitSleepTimes()
    {
        AnimalStatSettings statS = Game.Settings.AnimalStatSettings;
        
        float awakeEnergyToLoose =
            (statS.EnergyThresholdToStopSleeping - statS.EnergyThresholdToStartSleeping);
        
        _completeAwakeCycleTime =
            awakeEnergyToLoose / statS.EnergyDamagePerHeartbeat /
            statS.HeartbeatTrends[(int) AnimalMovementState.Walking].TargetBpm * 60;
        
        _completeSleepCycleTime =
            awakeEnergyToLoose /
            statS.EnergyIncreasePerHeartbeatSleeping /
            statS.HeartbeatTrends[(int) AnimalMovementState.Sleeping].TargetBpm * 60 + 2 * _timeFromSitToWalk;
    }
}
