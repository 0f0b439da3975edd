// Stand-in for QFSW.QC (Quantum Console): the developer console, opened and closed with the back-quote key.
using System;
using UnityEngine;

namespace QFSW.QC
{
    public class QuantumConsole : MonoBehaviour
    {
        public bool IsActive { get; private set; }

        void Update()
        {
            if (Input.GetKeyDown(KeyCode.BackQuote)) IsActive = !IsActive;
        }
    }

    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    public class CommandAttribute : Attribute
    {
        public string Alias;
        public CommandAttribute(string alias) => Alias = alias;
    }
}
