/*
 * Pairs a set of occupant settings with a target count and comparison rule.
 */
using System;

[Serializable]
public class OccupantAmount
{
    public OccupantSettings[] Occupants;
    public int Amount;
    public ENumberComparisonType ComparisonType = ENumberComparisonType.EqualOrGreaterThan;
}
