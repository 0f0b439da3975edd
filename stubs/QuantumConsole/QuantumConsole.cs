// Stand-in for QFSW.QC (Quantum Console): the developer console, opened and closed with the back-quote key.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;

namespace QFSW.QC
{
    public class QuantumConsole : MonoBehaviour
    {
        const BindingFlags Static = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        readonly StringBuilder _line = new StringBuilder();

        public bool IsActive { get; private set; }

        /// <summary>While open, the typed line runs on return as "command [value]"; the result goes to the log.</summary>
        void Update()
        {
            if (Input.GetKeyDown(KeyCode.BackQuote))
            {
                IsActive = !IsActive;
                _line.Clear();
                return;
            }
            if (!IsActive) return;
            foreach (char c in Input.inputString)
            {
                if (c == '\b') { if (_line.Length > 0) _line.Length--; }
                else if (c == '\n' || c == '\r') { Run(_line.ToString().Trim()); _line.Clear(); }
                else _line.Append(c);
            }
        }

        // The [Command] static members of the loaded assemblies: a field or property is read with no
        // argument and set with one; a method is called with its arguments.
        static void Run(string line)
        {
            if (line.Length == 0) return;
            // Arguments are split on every space, so a quoted text with spaces arrives as several
            // arguments, unlike Quantum Console's parser.
            string[] parts = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // Only static members are searched, and the first one whose alias matches wins;
            // Quantum Console also runs commands on object instances and picks among overloads by
            // argument count.
            MemberInfo member = AppDomain.CurrentDomain.GetAssemblies().SelectMany(Types).SelectMany(t => t.GetMembers(Static))
                .FirstOrDefault(m => m.GetCustomAttributes<CommandAttribute>().Any(a => a.Alias == parts[0]));
            string[] args = parts.Skip(1).ToArray();
            try
            {
                switch (member)
                {
                    case FieldInfo field when args.Length == 0:
                        // Results go to the Unity log here, not to a console window of its own as
                        // in Quantum Console.
                        Debug.Log(field.GetValue(null));
                        break;
                    case FieldInfo field when args.Length == 1:
                        field.SetValue(null, Convert.ChangeType(args[0], field.FieldType, CultureInfo.InvariantCulture));
                        break;
                    case PropertyInfo property when args.Length == 0:
                        Debug.Log(property.GetValue(null));
                        break;
                    case PropertyInfo property when args.Length == 1:
                        property.SetValue(null, Convert.ChangeType(args[0], property.PropertyType, CultureInfo.InvariantCulture));
                        break;
                    case MethodInfo method when method.GetParameters().Length == args.Length:
                        object result = method.Invoke(null, method.GetParameters().Select((p, i) => Convert.ChangeType(args[i], p.ParameterType, CultureInfo.InvariantCulture)).ToArray());
                        if (method.ReturnType != typeof(void)) Debug.Log(result);
                        break;
                    case null:
                        Debug.LogError("No command with the name '" + parts[0] + "' was found");
                        break;
                    default:
                        Debug.LogError("'" + parts[0] + "' takes no " + args.Length + " arguments");
                        break;
                }
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
            {
                Debug.LogError("'" + parts[0] + "': " + e.Message);
            }
        }

        static IEnumerable<Type> Types(Assembly assembly)
        {
            try { return assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
        }
    }

    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    public class CommandAttribute : Attribute
    {
        public string Alias;
        public CommandAttribute(string alias) => Alias = alias;
    }
}
