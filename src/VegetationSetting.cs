/*
 * Describes one kind of vegetation: its region, spawn cooldown and conditions, the ground it may
 * grow on, and the occupants it places. Two checks report an error string when the occupant list
 * is missing or no ground is chosen.
 */
using System.Collections.Generic;
using UnityEngine;
using Utilities;

public class VegetationSetting : ScriptableObjectGUID
{
    public AnimalRegionType Region;
    public Range SpawnCooldown;

    public GroundSettings GroundSetting;
    public List<AnimalStatCondition> SpawnConditions;


    [Space] public OccupantSettings[] Occupants;

    public bool Validate(OccupantSettings[] occupants, ref string error)
    {
        if (Occupants == null || Occupants.Length == 0)
        {
            error = "required";
            return false;
        }

        return true;
    }

    public bool ValidateGround(GroundSettings groundSetting, ref string error)
    {
        if (groundSetting.GroundTypes == null || groundSetting.GroundTypes.Length == 0)
        {
            // An empty ground list is accepted only when SpawnOnEverything is set.
            if (!groundSetting.SpawnOnEverything)
            {
                error = "You need to choose at least one Ground Type to spawn the vegetation on!";
                return false;
            }
        }
        
        return true;
    }

    [System.Serializable]
    public struct GroundSettings
    {
        public bool SpawnOnEverything;
        public FieldSettings[] GroundTypes;

        public GroundSettings(FieldSettings[] groundTypes)
        {
            // Settings built with this constructor spawn everywhere, whatever array is passed.
            SpawnOnEverything = true;
            GroundTypes = groundTypes;
        }
    }
}
