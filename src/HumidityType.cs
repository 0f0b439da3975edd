/// <summary>
/// Three humidity levels; the integer value indexes a recipe's work speed multiplier table.
/// </summary>
public enum HumidityType
{
    Dry,
    Normal,
    Humid
}
