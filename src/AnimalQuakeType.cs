/// <summary>
/// Kind of creature quake; None is the zero default value.
/// </summary>
public enum AnimalQuakeType : byte
{
    None,
    ShakeBiome,
    ShakeLowTrust,
    Sneeze
}
