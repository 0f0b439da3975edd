/// <summary>
/// Bubble over a worker; IconSettings.BubbleIcons is indexed by it.
/// </summary>
public enum ESpeechBubbleType : byte
{
    None,
    Idle,
    Happy,
    Hungry,
    Starving,
    Poisoned,
    BadlyPoisoned,
    Homeless,
    HousingQuality,
    FoodQuality,
    FoodVariety
}
