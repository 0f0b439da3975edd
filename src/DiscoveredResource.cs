/// <summary>
/// Whether a resource has been collected at least once in a world (World.DiscoveredResources,
/// indexed by ResourceID).
/// </summary>
public struct DiscoveredResource
{
    public bool Collected;
}
