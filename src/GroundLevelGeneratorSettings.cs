/*
 * Settings asset for ground generation: a blocked-ground texture, a fill style, smoothing, a pass
 * count, and a list of ground types, each with field settings, a seed count and a share of the
 * map. ValidateGroundTypes checks that list and reports the first problem through its ref string.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GroundLevelGeneratorSettings : ScriptableObject
{
    public Texture2D                      GroundBlocked;
    public FillType                       MapFillType;
    public bool                           SmoothAreas;
    /// <summary>
    /// Range only limits the inspector slider to 1 to 5; values set from code are not clamped.
    /// </summary>
    [Range(1, 5)]
    public int                            NumberOfPasses;
    public List<GroundType>               UsedGrounds = new List<GroundType>();
    public Texture2D                      GeneratedGround;
    
    [Serializable]
    public struct GroundType
    {
        public FieldSettings Settings;
        public int StartSeedlings;
        public int PercentageOfGround;
        public GroundType(FieldSettings settings, int startSeeds, int percentageOfGround)
        {
            Settings = settings;
            StartSeedlings = startSeeds;
            PercentageOfGround = percentageOfGround;
        }
    }
    
    public enum FillType
    {
        Organic,    // organic spreading
        HardEdges,  // each type covers clean areas that don't touch areas of another type
    }

    void Generate()
    {
    }

    /// <summary>
    /// Returns false with error set at the first failing ground; an empty list passes and leaves
    /// error untouched.
    /// </summary>
    public bool ValidateGroundTypes(List<GroundType> grounds, ref string error)
    {
        foreach (var ground in grounds)
        {
            // Exact color equality, so a near-black or near-white color is accepted.
            if (ground.Settings.TextureColor == Color.black ||
                ground.Settings.TextureColor == Color.white)
            {
                error = "The ground Colour should not be white or black";
                return false;
            }
            else if (ground.StartSeedlings <= 0)
            {
                error = "Number of Seeds needs to be at least 1";
                return false;
            }
            int sumOfGroundsUsed = 0;
            if (ground.PercentageOfGround < 0 ||
                ground.PercentageOfGround > 100)
            {
                error = "The percentage of the ground usage should be between 0 and 100, 100 means no influence on the map";
                return false;
            }
            // The total is rebuilt from every ground, so it is the same on each pass of the outer
            // loop.
            foreach (var item in grounds)
            {
                sumOfGroundsUsed += item.PercentageOfGround;
            }

            // Only two totals are accepted: exactly 100, or every ground at 100. Shares 20, 30 and
            // 50 sum to 100 and pass; three grounds at 100 give 300 and pass; 50, 50 and 50 give
            // 150 and fail.
            if (sumOfGroundsUsed != 100 &&
                sumOfGroundsUsed != grounds.Count * 100)
            {
                if (sumOfGroundsUsed != grounds.Count * 100)
                {
                    error = "The sum of percentages must be 100 or all Grounds need the value 100";
                }
                else
                {
                    error = "The sum of percentages must be 100";
                }
                return false;
            }
        }
        return true;
    }
}
