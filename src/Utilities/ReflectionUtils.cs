using System;
using System.Reflection;

namespace Utilities
{
    public static class ReflectionUtils
    {
        /// <summary>
        /// The first attribute of type T on the member, inherited ones included, or null.
        /// </summary>
        public static T GetAttribute<T>(MemberInfo member) where T : Attribute
        {
            return (T)Attribute.GetCustomAttribute(member, typeof(T), true);
        }
    }
}
