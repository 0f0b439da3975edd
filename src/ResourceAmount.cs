using System;

/// <summary>
/// An amount of one resource, e.g. a construction cost.
/// </summary>
[Serializable]
public struct ResourceAmount
{
    public ResourceSetting Resource;
    public int Amount;

    public ResourceAmount(ResourceSetting resource, int amount)
    {
        Resource = resource;
        Amount = amount;
    }
}
