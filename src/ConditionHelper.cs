/*
 * Evaluates designer-set conditions against the current World: stat thresholds on the animal and
 * allowed movement states. AnimalStatCondition reads one stat and passes it to the float Compare
 * extension. The AreValid extensions combine lists of conditions and treat a null or empty list as
 * met. The Compare overloads turn an ENumberComparisonType into a comparison, with a tolerance for
 * equality on floating-point values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class AnimalStatCondition
{
    public AnimalStatSetting AnimalStat;
    public ENumberComparisonType ComparisonType;
    public float Value;
    
    public bool IsValid(World world)
    {
        // The stat ID, cast to int, indexes the animal's Stats array directly.
        float baseValue = world.Animal.Stats[(int)AnimalStat.ID];
        return baseValue.Compare(ComparisonType, Value);
    }
}

public static class ConditionHelper
{
    public static bool AreValid(this List<AnimalStatCondition> conditions, World world)
    {
        // Every condition must hold, and TrueForAll stops at the first one that fails. A null or
        // empty list counts as met.
        return conditions == null || (conditions.Count <= 0) ? true : conditions.TrueForAll(c => c.IsValid(world));
    }

    public static bool AreValid(this AnimalStatCondition[] conditions, World world)
    {
        // Copies the array into a list and uses the list overload, so an empty array also counts
        // as met.
        return AreValid(conditions.ToList(), world);
    }

    public static bool AreValid(this List<AnimalMovementState> conditions, World world)
    {
        // The empty check comes first, so a list with no states passes even during an animation
        // transition.
        if (conditions == null || conditions.Count <= 0) return true;

        //If we are transitioning, we are not walking or in water, but the Mixamo animation still say we are
        if (AnimalSystem.IsInAnimationTransition(world)) return false;

        // Passes only when the animal's current MovementState is one of the listed states.
        return conditions.Contains(world.Animal.MovementState);
    }
    
    /// <summary>
    /// Equal and NotEqual use an absolute tolerance of 0.001 instead of exact equality. Comparing
    /// 0.5 with 0.5004 gives a difference of 0.0004, so Equal is true and NotEqual is false. At a
    /// difference of exactly 0.001, both return false. The ordered comparisons are exact, and an
    /// unknown comparison value throws ArgumentOutOfRangeException.
    /// </summary>
    public static bool Compare( this float baseValue, ENumberComparisonType comparison, float editorValue)
    {
        switch (comparison)
        {
            case ENumberComparisonType.NotEqual:
                return Math.Abs(baseValue - editorValue) > 0.001f;
            case ENumberComparisonType.Equal:
                return Math.Abs(baseValue - editorValue) < 0.001f;
            case ENumberComparisonType.GreaterThan:
                return baseValue > editorValue;
            case ENumberComparisonType.SmallerThan:
                return baseValue < editorValue;
            case ENumberComparisonType.EqualOrGreaterThan:
                return baseValue >= editorValue;
            case ENumberComparisonType.EqualOrSmallerThan:
                return baseValue <= editorValue;
            default:
                throw new ArgumentOutOfRangeException(nameof(comparison), comparison, null);
        }
    }

    /// <summary>
    /// Follows the same rules as the float overload, with the tolerance as a double.
    /// </summary>
    public static bool Compare(this double baseValue, ENumberComparisonType comparison, double editorValue)
    {
        switch (comparison)
        {
            case ENumberComparisonType.NotEqual:
                return Math.Abs(baseValue - editorValue) > 0.001;
            case ENumberComparisonType.Equal:
                return Math.Abs(baseValue - editorValue) < 0.001;
            case ENumberComparisonType.GreaterThan:
                return baseValue > editorValue;
            case ENumberComparisonType.SmallerThan:
                return baseValue < editorValue;
            case ENumberComparisonType.EqualOrGreaterThan:
                return baseValue >= editorValue;
            case ENumberComparisonType.EqualOrSmallerThan:
                return baseValue <= editorValue;
            default:
                throw new ArgumentOutOfRangeException(nameof(comparison), comparison, null);
        }
    }

    /// <summary>
    /// Integers compare exactly, so Equal and NotEqual have no tolerance here.
    /// </summary>
    public static bool Compare(this int baseValue, ENumberComparisonType comparison, int editorValue)
    {
        switch (comparison)
        {
            case ENumberComparisonType.NotEqual:
                return baseValue != editorValue;
            case ENumberComparisonType.Equal:
                return baseValue == editorValue;
            case ENumberComparisonType.GreaterThan:
                return baseValue > editorValue;
            case ENumberComparisonType.SmallerThan:
                return baseValue < editorValue;
            case ENumberComparisonType.EqualOrGreaterThan:
                return baseValue >= editorValue;
            case ENumberComparisonType.EqualOrSmallerThan:
                return baseValue <= editorValue;
            default:
                throw new ArgumentOutOfRangeException(nameof(comparison), comparison, null);
        }
    }
}
