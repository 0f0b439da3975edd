using System;

/// <summary>
/// Settings of an occupant that is a pile of resources on the ground; such a pile needs nothing
/// beyond the common occupant settings.
/// </summary>
[Serializable]
public class ResourceStackSetting
{
}
