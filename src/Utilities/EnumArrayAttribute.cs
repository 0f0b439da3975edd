using System;

namespace Utilities
{
    /// <summary>
    /// Marks an array that holds one entry per value of EnumType, indexed by that value.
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
}
