/*
 * Enum with two probability kinds: Simple and Curve.
 */
using UnityEngine;

public enum ProbabilityType
{
    Simple,
     Curve
}
