/// <summary>
/// Slot priorities the storage panel compares with: None marks a slot the building does not use.
/// </summary>
public static class ResourceGroupPriority
{
    public const Priority None = Priority.Disabled;
}
