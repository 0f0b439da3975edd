using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A condition an answer of a decision needs before it can be chosen.
/// </summary>
public interface IRequirement
{
    bool IsFulfilled(World world);
}

/// <summary>
/// Needs Amount of Resource available in the village.
/// </summary>
[Serializable]
public class ResourceRequirement : IRequirement
{
    public ResourceSetting Resource;
    public int Amount;

    public bool IsFulfilled(World world)
    {
        return ResourceSystem.GetAvailableResourceAmount(world, Resource.ResourceID) >= Amount;
    }
}

/// <summary>
/// One answer of a decidable event: its text, what it needs, and the event it leads to.
/// </summary>
[Serializable]
public class EventDecision
{
    public TranslationTerm DecisionText;
    [SerializeReference] public List<IRequirement> Requirements = new List<IRequirement>();
    public GlobalEventSetting Outcome;

    public bool AreRequirementsFullfilled(World world)
    {
        if (Requirements == null)
            return true;

        foreach (var requirement in Requirements)
        {
            if (requirement != null && !requirement.IsFulfilled(world))
                return false;
        }

        return true;
    }
}
