/*
 * Spawns a world map model from a pooled prefab, adds a WorldMapModel component if the prefab
 * lacks one, puts it on the world map render layer and initializes it with these settings.
 */
using Lean.Pool;
using UnityEngine;

[System.Serializable]
public class WorldMapModelSetting : ScriptableObject
{
    public GameObject Prefab;
    public float SelectionRadius = 0.2f;
    public Vector3 RotationOffset;
    public bool Walkable;
    public bool Selectable;

    public WorldMapModel Instantiate(Transform parent)
    {
        var prefab = LeanPool.Spawn(Prefab, parent, false);
        var model = prefab.GetComponent<WorldMapModel>();

        if (model == null)
        {
            model = prefab.AddComponent<WorldMapModel>();
        }
        
        // Only the root object's layer is set.
        prefab.layer = Game.Settings.WorldMapSettings.RenderLayer;
       
        model.Init(this, false);

        return model;
    }
}
