using System;

/// <summary>
/// Inspector hint: draws the field's members under the field name as a title.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class InlineTitleAttribute : Attribute
{
}
