using System;
using System.Collections.Generic;

/// <summary>
/// A dictionary that can be stored in a settings asset; the data holds it as an object whose keys
/// are the enum names or values.
/// </summary>
[Serializable]
public abstract class UnitySerializedDictionary<TKey, TValue> : Dictionary<TKey, TValue>
{
}
