/// <summary>
/// Three texture quality levels, from Low (0) to High (2).
/// </summary>
public enum ETextureQuality
{
    Low,
    Medium,
    High
}
