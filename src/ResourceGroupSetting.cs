using UnityEngine;

/// <summary>
/// A named group of resources, such as food. Resources name the groups they belong to; the group's
/// ID is fixed in the asset.
/// </summary>
[CreateAssetMenu(fileName = "Resource Group", menuName = "Resource Group")]
public class ResourceGroupSetting : ScriptableObjectGUID
{
    public TranslationTerm Name;
}
