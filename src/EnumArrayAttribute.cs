using System;

/// <summary>
/// Marks an array that holds one entry for each value of an enum, in enum order.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class EnumArrayAttribute : Attribute
{
    public readonly Type EnumType;

    public EnumArrayAttribute(Type enumType)
    {
        EnumType = enumType;
    }
}
