using System;

/// <summary>
/// A resource with an amount drawn between Min and Max, both included.
/// </summary>
[Serializable]
public struct RandomResourceAmount
{
    public ResourceSetting Resource;
    public int Min;
    public int Max;

    /// <summary>
    /// The same seed always gives the same amount.
    /// </summary>
    public int GetAmount(int seed)
    {
        return GetAmount(new System.Random(seed));
    }

    public int GetAmount(System.Random random)
    {
        return Max <= Min ? Min : random.Next(Min, Max + 1);
    }

    public string GetName()
    {
        return Resource.Name.ToString();
    }

    public bool Valid()
    {
        return Resource != null && Min >= 0 && Max >= Min;
    }
}
