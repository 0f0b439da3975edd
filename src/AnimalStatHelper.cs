/// <summary>
/// Lookups in the stat supplies of a biome event by stat ID (AnimalStatSetting.ID).
/// </summary>
public static class AnimalStatHelper
{
    public static bool Has(AnimalStatResource[] statResources, short statId)
    {
        if (statResources == null)
        {
            return false;
        }
        foreach (AnimalStatResource resource in statResources)
        {
            if (resource != null && resource.Status != null && resource.Status.ID == statId)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// The highest MaxAutoConsumation among the supplies of that stat; 0 when there is none.
    /// </summary>
    public static float GetMaxAutoConsumation(AnimalStatResource[] statResources, short statId)
    {
        float max = 0f;
        if (statResources == null)
        {
            return max;
        }
        foreach (AnimalStatResource resource in statResources)
        {
            if (resource != null && resource.Status != null && resource.Status.ID == statId && resource.MaxAutoConsumation > max)
            {
                max = resource.MaxAutoConsumation;
            }
        }
        return max;
    }
}
