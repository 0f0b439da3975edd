// Stand-in for Unity's player loop: object lifecycle, coroutines, Invoke, destroys and scene loads (the real engine is not available here).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal static class Engine
    {
        const BindingFlags InstanceAll = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<MonoBehaviour> pendingStart = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(Object obj, float at)> pendingDestroy = new List<(Object, float)>();
        static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
        static readonly Dictionary<(Type, string), MethodInfo> magic = new Dictionary<(Type, string), MethodInfo>();
        static readonly Dictionary<Type, FieldInfo[]> serialized = new Dictionary<Type, FieldInfo[]>();
        internal static (string name, LoadSceneMode mode)? pendingScene;

        class InvokeEntry { public MonoBehaviour mb; public string method; public float at; public float rate; }

        internal static void Register(GameObject g) => objects.Add(g);
        internal static IEnumerable<GameObject> LiveObjects() => objects.Where(g => g.InScene).ToList();

        // ---------- frame ----------
        internal static void Frame()
        {
            Time.Advance();
            RunStarts();
            // No FixedUpdate is called in a frame here, while Unity's player loop runs it, along
            // with the physics step, zero or more times per frame before Update.
            foreach (var mb in Behaviours()) if (mb.m_EnabledState && mb.m_Started) Call(mb, "Update");
            RunInvokes();
            RunCoroutines(false);
            foreach (var mb in Behaviours()) if (mb.m_EnabledState && mb.m_Started) Call(mb, "LateUpdate");
            RunCoroutines(true);
            EngineHost.RaiseFrame();
            EndOfFrame();
        }

        internal static void EndOfFrame()
        {
            for (int guard = 0; guard < 10; guard++)
            {
                var due = pendingDestroy.Where(d => d.at <= Time.time).ToList();
                pendingDestroy.RemoveAll(d => d.at <= Time.time);
                foreach (var d in due) DestroyNow(d.obj);
                if (pendingScene == null) break;
                var s = pendingScene.Value;
                pendingScene = null;
                SceneManager.DoLoad(s.name, s.mode);
            }
            objects.RemoveAll(g => g.m_Destroyed);
        }

        static List<MonoBehaviour> Behaviours()
        {
            var list = new List<MonoBehaviour>();
            foreach (var g in objects.ToList())
                if (!g.m_Destroyed) foreach (var c in g.components) if (c is MonoBehaviour mb && mb.m_EnabledState) list.Add(mb);
            return list;
        }

        static void RunStarts()
        {
            for (int guard = 0; guard < 20 && pendingStart.Count > 0; guard++)
            {
                var list = pendingStart.ToList();
                pendingStart.Clear();
                foreach (var mb in list)
                {
                    if (mb.m_Started || mb.m_Destroyed) continue;
                    if (!mb.m_EnabledState) continue;
                    mb.m_Started = true;
                    var r = Call(mb, "Start");
                    if (r is IEnumerator e) StartCoroutine(mb, e);
                }
            }
        }

        // ---------- magic methods ----------
        static MethodInfo Magic(Type t, string name)
        {
            var key = (t, name);
            if (magic.TryGetValue(key, out var m)) return m;
            for (var x = t; x != null && x != typeof(Object); x = x.BaseType)
            {
                m = x.GetMethod(name, InstanceAll, null, Type.EmptyTypes, null);
                if (m != null) break;
            }
            magic[key] = m;
            return m;
        }

        internal static object Call(object target, string name)
        {
            var m = Magic(target.GetType(), name);
            if (m == null) return null;
            try { return m.Invoke(target, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            return null;
        }

        // ---------- activation ----------
        internal static void Refresh(GameObject go)
        {
            foreach (var c in go.components.ToList()) Refresh(c);
            foreach (var t in go.transform.m_Children.ToList()) Refresh(t.gameObject);
        }

        // While a scene builder runs nothing wakes; the whole scene wakes when it is built (as a loaded scene does).
        internal static int suspended;

        internal static void Refresh(Component c)
        {
            var go = c.m_GameObject;
            if (suspended > 0 || c.m_Destroyed || go == null || c is Transform) return;
            bool active = go.InScene && go.activeInHierarchy;
            List<GameObject> filled = null;
            if (active && !c.m_Awoken)
            {
                c.m_Awoken = true;
                filled = AutoFill(c);
                Call(c, "Awake");
                if (c.m_Destroyed) return;
                active = go.InScene && go.activeInHierarchy;
            }
            if (c is Behaviour b)
            {
                bool want = active && b.m_Enabled && b.m_Awoken;
                if (want && !b.m_EnabledState)
                {
                    b.m_EnabledState = true;
                    Call(b, "OnEnable");
                    if (b is MonoBehaviour mb && !mb.m_Started) pendingStart.Add(mb);
                }
                else if (!want && b.m_EnabledState)
                {
                    b.m_EnabledState = false;
                    Call(b, "OnDisable");
                }
            }
            if (!active && c is MonoBehaviour m2) StopCoroutine(m2, null, null);
            // The objects made for its fields wake after it, as children of a loaded scene do.
            if (filled != null) foreach (var g in filled) Refresh(g);
        }

        internal static void RequireComponents(GameObject go, Type type)
        {
            // Only the first required type is read here; Unity's RequireComponent can name up to
            // three types and adds each one that is missing.
            foreach (var a in type.GetCustomAttributes(true).OfType<RequireComponent>())
                if (a.m_Type0 is Type t && go.GetComponent(t) == null && !t.IsAbstract) go.AddComponent(t);
        }

        // ---------- destroy ----------
        internal static void Destroy(Object obj, float t)
        {
            if (Object.IsNull(obj)) return;
            obj.m_DestroyPending = true;
            pendingDestroy.Add((obj, Time.time + t));
        }

        internal static void DestroyNow(Object obj)
        {
            if (Object.IsNull(obj)) return;
            if (obj is GameObject go)
            {
                go.m_ActiveSelf = false;
                if (!go.m_IsAsset) Refresh(go);
                DestroyTree(go);
                go.transform.m_Parent?.m_Children.Remove(go.transform);
                go.transform.m_Parent = null;
            }
            else if (obj is Transform tr) DestroyNow(tr.gameObject);
            else if (obj is Component c)
            {
                if (c is Behaviour b && b.m_EnabledState) { b.m_EnabledState = false; Call(b, "OnDisable"); }
                if (c.m_Awoken) Call(c, "OnDestroy");
                c.m_Destroyed = true;
                c.m_GameObject?.components.Remove(c);
                if (c is MonoBehaviour mb) { StopCoroutine(mb, null, null); CancelInvoke(mb, null); }
            }
            else
            {
                if (obj is ScriptableObject) { Call(obj, "OnDisable"); Call(obj, "OnDestroy"); }
                obj.m_Destroyed = true;
            }
        }

        static void DestroyTree(GameObject go)
        {
            foreach (var c in go.components.ToList())
            {
                if (c.m_Awoken && !(c is Transform)) Call(c, "OnDestroy");
                c.m_Destroyed = true;
                if (c is MonoBehaviour mb) { StopCoroutine(mb, null, null); CancelInvoke(mb, null); }
            }
            foreach (var t in go.transform.m_Children.ToList()) DestroyTree(t.gameObject);
            go.m_Destroyed = true;
        }

        // ---------- find ----------
        internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
        {
            foreach (var g in LiveObjects())
            {
                if (!includeInactive && !g.activeInHierarchy) continue;
                if (type.IsInstanceOfType(g)) { yield return g; continue; }
                foreach (var c in g.components.ToList()) if (!c.m_Destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }

        // A path segment is an object's name, or name[i] for the i-th of active siblings sharing that name.
        internal static GameObject FindByPath(string path)
        {
            var parts = path.Split('/');
            var t = Pick(ActiveRoots(), parts[0]);
            for (int i = 1; i < parts.Length && t != null; i++) t = Pick(t.m_Children.Where(c => c.gameObject.activeInHierarchy).ToList(), parts[i]);
            return t?.gameObject;
        }

        static List<Transform> ActiveRoots() => LiveObjects().Where(g => g.transform.parent == null && g.activeInHierarchy).Select(g => g.transform).ToList();

        static Transform Pick(List<Transform> list, string part)
        {
            string name = part;
            int index = 0, open = part.LastIndexOf('[');
            if (part.EndsWith("]") && open > 0 && int.TryParse(part.Substring(open + 1, part.Length - open - 2), out int n) && !list.Any(x => x.gameObject.name == part))
            {
                name = part.Substring(0, open);
                index = n;
            }
            return list.Where(x => x.gameObject.name == name).Skip(index).FirstOrDefault();
        }

        // The path FindByPath reads back.
        internal static string PathOf(GameObject g)
        {
            string s = null;
            for (var t = g.transform; t != null; t = t.parent)
            {
                var same = (t.parent == null ? ActiveRoots() : t.parent.m_Children.Where(c => c.gameObject.activeInHierarchy))
                    .Where(x => x.gameObject.name == t.gameObject.name).ToList();
                var segment = same.Count > 1 ? t.gameObject.name + "[" + same.IndexOf(t) + "]" : t.gameObject.name;
                s = s == null ? segment : segment + "/" + s;
            }
            return s;
        }

        // ---------- coroutines ----------
        internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!mb.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = mb, routine = routine };
            c.stack.Push(routine);
            coroutines.Add(c);
            Advance(c);
            return c;
        }

        internal static void StopCoroutine(MonoBehaviour mb, Coroutine co, IEnumerator routine)
        {
            foreach (var c in coroutines.ToList())
            {
                if (c.owner != (object)mb) continue;
                if (co != null && c != co) continue;
                if (routine != null && c.routine != routine) continue;
                c.done = true;
                coroutines.Remove(c);
            }
        }

        static void Advance(Coroutine c)
        {
            while (!c.done)
            {
                if (c.stack.Count == 0) { Finish(c); return; }
                var top = c.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Finish(c); return; }
                if (c.done) return;
                if (!more) { c.stack.Pop(); continue; }
                var y = top.Current;
                if (y is IEnumerator e2) { c.stack.Push(e2); continue; }
                c.wait = y;
                c.waitFrame = Time.frameCount;
                if (y is WaitForSeconds w) c.resumeAt = Time.time + w.m_Seconds;
                return;
            }
        }

        static void Finish(Coroutine c) { c.done = true; coroutines.Remove(c); }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (var c in coroutines.ToList())
            {
                if (c.done) continue;
                if (Object.IsNull(c.owner)) { Finish(c); continue; }
                bool ready;
                switch (c.wait)
                {
                    case WaitForEndOfFrame _: ready = endOfFrame; break;
                    case WaitForSeconds _: ready = !endOfFrame && Time.time >= c.resumeAt && Time.frameCount > c.waitFrame; break;
                    case Coroutine other: ready = !endOfFrame && other.done; break;
                    // Any other yielded value that is not an IEnumerator, whatever its type,
                    // resumes on the next frame here; Unity waits on some of its own types, such
                    // as WaitForFixedUpdate until the physics step.
                    default: ready = !endOfFrame && Time.frameCount > c.waitFrame; break;
                }
                if (ready) Advance(c);
            }
        }

        // ---------- Invoke ----------
        internal static void Invoke(MonoBehaviour mb, string method, float time, float rate) =>
            invokes.Add(new InvokeEntry { mb = mb, method = method, at = Time.time + time, rate = rate });
        internal static void CancelInvoke(MonoBehaviour mb, string method) => invokes.RemoveAll(i => i.mb == (object)mb && (method == null || i.method == method));

        static void RunInvokes()
        {
            foreach (var i in invokes.Where(i => i.at <= Time.time).ToList())
            {
                if (!invokes.Contains(i)) continue;
                if (Object.IsNull(i.mb)) { invokes.Remove(i); continue; }
                if (i.rate > 0f) i.at += i.rate; else invokes.Remove(i);
                // Call returns null without logging when no parameterless method of that name
                // exists, so a misnamed Invoke does nothing here, while Unity logs an error saying
                // the invoked method couldn't be called.
                if (i.mb.gameObject.activeInHierarchy) Call(i.mb, i.method);
            }
        }

        // ---------- serialized fields ----------
        internal static FieldInfo[] SerializedFields(Type type)
        {
            if (serialized.TryGetValue(type, out var r)) return r;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType)
                foreach (var f in t.GetFields(InstanceAll))
                {
                    if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    if (f.Name.Contains('<')) continue;
                    if (f.IsPublic || f.GetCustomAttributes(false).Any(a => a is SerializeField || a.GetType().Name == "SerializeReference")) list.Add(f);
                }
            return serialized[type] = list.ToArray();
        }

        static readonly List<GameObject> made = new List<GameObject>();
        static int fillNesting;
        // Fields the host set on purpose (EngineHost.SetField), even to null: they are left alone.
        internal static readonly HashSet<(object, string)> setByHost = new HashSet<(object, string)>();

        // A loaded scene has the references of all its objects, the builder's own ones included,
        // before any of them wakes.
        internal static void FillTree(GameObject go)
        {
            foreach (var c in go.components.ToList()) if (!(c is Transform)) AutoFill(c);
            foreach (var t in go.transform.m_Children.ToList()) FillTree(t.gameObject);
        }

        // Serialized references as a loaded scene has them (see shared/DESIGN.md). The objects made
        // for them are filled the same way at once, so a whole subtree exists before any of it wakes;
        // returns the objects made for c's own fields.
        internal static List<GameObject> AutoFill(Component c)
        {
            var created = new List<GameObject>();
            if (c.m_Filled) return created;
            c.m_Filled = true;
            int depth = 0;
            for (var t = c.transform.parent; t != null; t = t.parent) depth++;
            if (depth > 24 || fillNesting > 16) return created;
            suspended++;
            fillNesting++;
            try
            {
                foreach (var f in SerializedFields(c.GetType()))
                {
                    if (f.GetValue(c) != null || setByHost.Contains((c, f.Name))) continue;
                    // The stand-ins' own abstract references (a Selectable's target graphic...) stay as set up.
                    if (f.DeclaringType.Assembly == typeof(Engine).Assembly && f.FieldType.IsAbstract) continue;
                    made.Clear();
                    // Unity reads these references from the saved scene or prefab; here an empty
                    // one is made up instead. A GameObject or Transform field gets a new child of
                    // c named after the field. A component field gets the nearest match on c's
                    // object or its parents, inactive ones included, or else a new child carrying
                    // that type. Other object fields get a new instance named after the field, and
                    // only ScriptableObject types whose name starts with TMP_ are filled.
                    var value = typeof(Object).IsAssignableFrom(f.FieldType) ? FillValue(c, f.FieldType, f.Name) : EmptyValue(f.FieldType, 0);
                    created.AddRange(made);
                    if (value != null) f.SetValue(c, value);
                }
                made.Clear();
                foreach (var g in created.ToList())
                    foreach (var comp in g.components.ToList()) if (!(comp is Transform)) AutoFill(comp);
                EngineHost.RaiseFilled(c);
            }
            finally { suspended--; fillNesting--; made.Clear(); }
            return created;
        }

        // As Unity's serializer leaves them: serializable class fields, lists and arrays are never null.
        internal static object EmptyValue(Type t, int depth)
        {
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(t);
            if (depth > 7 || !t.IsClass || t.IsAbstract || t.IsGenericType || t == typeof(string) || typeof(Delegate).IsAssignableFrom(t)
                || !t.IsDefined(typeof(SerializableAttribute), false)) return null;
            var o = NewPlain(t);
            foreach (var f in SerializedFields(t))
                if (!typeof(Object).IsAssignableFrom(f.FieldType) && f.GetValue(o) == null) f.SetValue(o, EmptyValue(f.FieldType, depth + 1));
            return o;
        }

        // c is null for a field of a loaded asset: its object references become prefab-like assets.
        internal static object FillValue(Component c, Type ft, string name)
        {
            // A field whose name contains "prefab" in any case, and every field of a loaded asset,
            // gets an object outside the scene instead of a child. For example, a Transform field
            // named enemyPrefab gets the transform of a new asset GameObject named enemyPrefab.
            bool prefab = c == null || name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0;
            if (ft == typeof(GameObject)) return prefab ? NewAsset(name).gameObject : NewChild(c, name, null).gameObject;
            if (typeof(Transform).IsAssignableFrom(ft)) return prefab ? NewAsset(name) : NewChild(c, name, null).transform;
            if (typeof(Component).IsAssignableFrom(ft))
            {
                if (!prefab)
                {
                    var found = c.gameObject.GetComponentInParent(ft, true);
                    if (found != null) return found;
                }
                var concrete = Concrete(ft);
                if (concrete == null) return null;
                if (prefab) return NewAsset(name).gameObject.AddComponent(concrete);
                return NewChild(c, name, concrete);
            }
            if (typeof(Object).IsAssignableFrom(ft) && !typeof(GameObject).IsAssignableFrom(ft)
                && (!typeof(ScriptableObject).IsAssignableFrom(ft) || ft.Name.StartsWith("TMP_")))
            {
                var concrete = Concrete(ft);
                if (concrete == null) return null;
                var o = typeof(ScriptableObject).IsAssignableFrom(concrete) ? ScriptableObject.CreateInstance(concrete) : NewPlain(concrete);
                ((Object)o).name = name;
                return o;
            }
            return null;
        }

        static Transform NewAsset(string name)
        {
            var go = new GameObject(name, true);
            made.Add(go);
            return go.transform;
        }

        static Component NewChild(Component c, string name, Type type)
        {
            var go = new GameObject(name);
            go.transform.SetParent(c.transform, false);
            made.Add(go);
            return type == null ? go.transform : go.AddComponent(type);
        }

        internal static object NewPlain(Type t)
        {
            try { return Activator.CreateInstance(t, true); }
            catch (MissingMethodException) { return RuntimeHelpers.GetUninitializedObject(t); }
        }

        static readonly Dictionary<Type, Type> concreteCache = new Dictionary<Type, Type>();
        static Type Concrete(Type t)
        {
            if (!t.IsAbstract && !t.IsInterface) return t;
            if (concreteCache.TryGetValue(t, out var r)) return r;
            // An abstract or interface type is filled with a type from its own assembly that
            // derives from it and has a parameterless constructor: the one with the shortest name,
            // with ties broken by ordinal name order. When there is none, the result is null and
            // the field stays empty.
            r = t.Assembly.GetTypes().Where(x => !x.IsAbstract && t.IsAssignableFrom(x) && x.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                .OrderBy(x => x.Name.Length).ThenBy(x => x.Name, StringComparer.Ordinal).FirstOrDefault();
            return concreteCache[t] = r;
        }

        // ---------- scenes ----------
        internal static void UnloadScene()
        {
            foreach (var g in LiveObjects().Where(g => g.transform.parent == null && g.m_Scene.m_Handle != SceneManager.DontDestroyScene.m_Handle))
                DestroyNow(g);
            objects.RemoveAll(g => g.m_Destroyed);
        }

        // Play starting again: every object of the last session goes, DontDestroyOnLoad ones too, with nothing left pending.
        internal static void EndSession()
        {
            foreach (var g in LiveObjects().Where(g => g.transform.parent == null))
                DestroyNow(g);
            objects.RemoveAll(g => g.m_Destroyed);
            pendingStart.Clear();
            coroutines.Clear();
            pendingDestroy.Clear();
            invokes.Clear();
            pendingScene = null;
        }
    }
}
