// Stand-in for Lean Pool (Lean.Pool.LeanPool): reuses despawned clones of a prefab, over the engine's Instantiate/Destroy.
using System.Collections.Generic;
using UnityEngine;

namespace Lean.Pool
{
    public static class LeanPool
    {
        static readonly Dictionary<GameObject, Stack<GameObject>> _pools = new Dictionary<GameObject, Stack<GameObject>>();
        static readonly Dictionary<GameObject, GameObject> _prefabOfClone = new Dictionary<GameObject, GameObject>();
        static readonly List<(GameObject clone, float at)> _delayed = new List<(GameObject, float)>();
        static bool _subscribed;

        static GameObject GameObjectOf(Object o) => o is Component c ? c.gameObject : o as GameObject;

        static T Spawn<T>(T prefab, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation) where T : Object
        {
            var prefabObject = GameObjectOf(prefab);
            if (prefabObject == null) return null;
            GameObject clone = null;
            if (_pools.TryGetValue(prefabObject, out var pool))
                while (pool.Count > 0 && clone == null) clone = pool.Pop();
            if (clone == null)
            {
                clone = Object.Instantiate(prefabObject, parent, worldPositionStays);
                _prefabOfClone[clone] = prefabObject;
            }
            else
            {
                clone.transform.SetParent(parent, worldPositionStays);
            }
            if (position.HasValue) clone.transform.position = position.Value;
            if (rotation.HasValue) clone.transform.rotation = rotation.Value;
            // Activating the clone is all that happens on spawn or despawn here; Lean Pool can
            // also notify clones through its spawn and despawn callbacks, which this stub never
            // sends.
            clone.SetActive(true);
            return prefab is Component ? clone.GetComponent(prefab.GetType()) as T : clone as T;
        }

        public static T Spawn<T>(T prefab) where T : Object => Spawn(prefab, null, false, null, null);
        public static T Spawn<T>(T prefab, Transform parent, bool worldPositionStays = false) where T : Object => Spawn(prefab, parent, worldPositionStays, null, null);
        public static T Spawn<T>(T prefab, Vector3 position, Quaternion rotation, Transform parent = null) where T : Object => Spawn(prefab, parent, true, position, rotation);

        /// <summary>Returns the clone to its pool (inactive) after the delay; an object the pool didn't spawn is destroyed.</summary>
        public static void Despawn(Object clone, float delay = 0f)
        {
            var go = GameObjectOf(clone);
            if (go == null) return;
            if (delay > 0f)
            {
                if (!_subscribed)
                {
                    _subscribed = true;
                    EngineHost.OnFrame += RunDelayed;
                }
                _delayed.Add((go, Time.time + delay));
                return;
            }
            if (!_prefabOfClone.TryGetValue(go, out var prefab))
            {
                Object.Destroy(go);
                return;
            }
            go.SetActive(false);
            if (!_pools.TryGetValue(prefab, out var pool)) _pools[prefab] = pool = new Stack<GameObject>();
            if (!pool.Contains(go)) pool.Push(go);
        }

        static void RunDelayed()
        {
            foreach (var d in _delayed.ToArray())
            {
                if (d.at > Time.time) continue;
                _delayed.Remove(d);
                if (d.clone != null) Despawn(d.clone);
            }
        }
    }
}
