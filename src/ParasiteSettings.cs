using System;

/// <summary>
/// Settings of a parasite occupant; it needs nothing beyond the common occupant settings.
/// </summary>
[Serializable]
public class ParasiteSettings
{
}
