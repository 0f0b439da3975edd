/*
 * Spawns nature occupants, each Game.Settings.Vegetations entry on its own timer. Init must run
 * first, filling world.NextVegetationSpawns with one due time per entry. Update then compares the
 * world clock with each due time and checks that setting's conditions. When they hold, it tries
 * random positions in the setting's region, places an occupant through WorldUtil and schedules the
 * next due time.
 */
using MSLib.Linq;
using UnityEngine;
using Utilities;

public static class VegetationSystem
{
    public static void Init(World world)
    {
        var settings = Game.Settings.Vegetations;

        var time = world.Time.Time;
        world.NextVegetationSpawns = new double[settings.Length];
        for (int i = 0; i < settings.Length; i++)
        {
            // Each entry starts with its own random offset, e.g. time 100 and a cooldown roll of 5
            // make it due at 105.
            world.NextVegetationSpawns[i] = time + settings[i].SpawnCooldown.Random();
        }
    }

    public static void Update(World world)
    {
        var settings = Game.Settings.Vegetations;

        var time = world.Time.Time;
        for (int i = 0; i < settings.Length; i++)
        {
            if (time >= world.NextVegetationSpawns[i])
            {
                // check spawning conditions
                var valid = ConditionHelper.AreValid(settings[i].SpawnConditions, world);
                if (valid)
                {
                    var occupant = settings[i].Occupants.RandomElement();
                    var regionType = settings[i].Region;
                    var possibleRegion = world.AnimalRegions[(int)regionType].Positions;
                    // Up to 31 random positions are tried (0 through 30 inclusive); if none fits,
                    // nothing spawns this round.
                    for (int trying = 0; trying <= 30; trying++)
                    {
                        var spawnPos = possibleRegion.RandomElement();
                        if (settings[i].GroundSetting.SpawnOnEverything)
                        {
                            if (WorldUtil.IsGridRegionFreeAndNoPlot(world, spawnPos, occupant.Size, regionType, false))
                            {
                                WorldUtil.CreateFieldOccupant(world, occupant, spawnPos, FieldOccupantState.AsNature);
                                break;
                            }
                        }
                        else
                        {
                            var groundColour = WorldUtil.GetFieldColour(world, spawnPos);
                            bool validRegion = false;
                            foreach (var groundType in settings[i].GroundSetting.GroundTypes)
                            {
                                // A ground type matches when its texture colour is within 0.1 of
                                // the field colour at the position; any one match is enough.
                                if ((ColorUtil.Distance(groundType.TextureColor, groundColour)) < 0.1f)
                                {
                                    validRegion = true;
                                }
                            }

                            if (validRegion && WorldUtil.IsGridRegionFreeAndNoPlot(world, spawnPos, occupant.Size, regionType, false))
                            {
                                WorldUtil.CreateFieldOccupant(world, occupant, spawnPos, FieldOccupantState.AsNature);
                                break;
                            }
                        }

                    }
                }
                // Rescheduled whenever the time was due, even when conditions failed or every
                // attempt missed, so a failed spawn waits a full cooldown.
                world.NextVegetationSpawns[i] = time + settings[i].SpawnCooldown.Random();
            }
        }
    }
}
