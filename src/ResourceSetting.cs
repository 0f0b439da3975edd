using System.Linq;
using UnityEngine;

/// <summary>
/// One kind of resource. ID is its index in Settings.Resources, so it doubles as the ResourceID of
/// its slots.
/// </summary>
[CreateAssetMenu(fileName = "Resource", menuName = "Resource")]
public class ResourceSetting : ScriptableObjectGUID
{
    public TranslationTerm Name;
    public TranslationTerm ToolTip;
    public SpriteData Image;
    public int SortOrder;
    public ResourceGroupSetting[] Groups;
    /// <summary>
    /// The occupant a pile of this resource on the ground is.
    /// </summary>
    public OccupantSettings ResourceStackOccupant;

    public ResourceID ResourceID
    {
        get { return new ResourceID(ID); }
    }

    public bool IsInGroup(short groupId)
    {
        return Groups != null && Groups.Any(g => g != null && g.ID == groupId);
    }
}
