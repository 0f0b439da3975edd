// Stand-in for Unity's Object.Instantiate cloning (the real engine is not available here).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    internal static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            if (src == null)
            {
                var copy = (Object)Engine.NewPlain(original.GetType());
                CopyFields(original, copy, new Dictionary<Object, Object>());
                copy.name = original.name + "(Clone)";
                if (copy is ScriptableObject) { Engine.Call(copy, "Awake"); Engine.Call(copy, "OnEnable"); }
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            var root = Build(src, map);
            root.name = src.name + "(Clone)";
            foreach (var pair in map.ToList())
                if (pair.Key is Component c && !(c is Transform)) CopyFields(c, pair.Value, map);
            var rt = root.transform;
            if (parent != null) rt.SetParent(parent, worldPositionStays);
            if (position.HasValue) rt.position = position.Value;
            if (rotation.HasValue) rt.rotation = rotation.Value;
            root.SetSceneRecursive(parent != null ? parent.gameObject.m_Scene : SceneManagement.SceneManager.GetActiveScene());
            root.m_IsAsset = false;
            Engine.Refresh(root);
            return original is GameObject ? root : map[original];
        }

        // The copy is built as an asset (outside the scene) so no lifecycle runs until it is complete.
        static GameObject Build(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name, true) { tag = src.tag, layer = src.layer };
            go.m_ActiveSelf = src.m_ActiveSelf;
            Engine.Register(go);
            map[src] = go;
            var srcT = (RectTransform)src.transform;
            var t = (RectTransform)go.transform;
            t.CopyLocal(srcT);
            t.CopyRect(srcT);
            map[srcT] = t;
            foreach (var c in src.components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                if (c is Behaviour b) ((Behaviour)n).m_Enabled = b.m_Enabled;
                go.AddInternal(n);
                map[c] = n;
            }
            foreach (var child in srcT.m_Children)
            {
                var cg = Build(child.gameObject, map);
                cg.m_IsAsset = false;
                cg.transform.m_Parent = t;
                t.m_Children.Add(cg.transform);
            }
            return go;
        }

        internal static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth = 0)
        {
            foreach (var f in Engine.SerializedFields(from.GetType()))
            {
                if (!Serializable(f.FieldType)) continue;
                f.SetValue(to, CopyValue(f.GetValue(from), map, depth));
            }
        }

        static bool Serializable(Type t)
        {
            // Any struct, marked [Serializable] or not, is copied whole here with all of its
            // fields; Unity's serializer copies only its own built-in structs and [Serializable]
            // ones, and only their serialized fields, so the rest come out as defaults in a Unity
            // clone.
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsValueType) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            return t.IsClass && t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t) && !t.IsGenericType;
        }

        static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var r) ? r : o;
                case string _: return v;
                case Array a:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
                    return arr;
                case IList l when v.GetType().IsGenericType:
                    var list = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var e in l) list.Add(CopyValue(e, map, depth + 1));
                    return list;
            }
            var t = v.GetType();
            if (t.IsValueType || depth > 10 || !Serializable(t)) return v;
            var copy = Engine.NewPlain(t);
            CopyFields(v, copy, map, depth + 1);
            return copy;
        }
    }
}
