// Stand-in for Sirenix.OdinInspector's attributes (editor-only; no behaviour at runtime).
using System;

namespace Sirenix.OdinInspector
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class ShowIfAttribute : Attribute
    {
        public string Condition;
        public ShowIfAttribute(string condition) => Condition = condition;
    }
}
