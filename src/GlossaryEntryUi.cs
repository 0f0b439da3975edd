using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One line of the glossary list: a category header, or a button for a help entry, a resource
/// or a building. Id is the ID of the setting the button opens.
/// </summary>
public class GlossaryEntryUi : MonoBehaviour
{
    public TextMeshProUGUI Label;
    public ExposedButton Button;
    public Image Icon;

    public int Id { get; private set; } = -1;

    /// <summary>
    /// Category header: text only.
    /// </summary>
    public void Init(string title)
    {
        Id = -1;
        HelperMethods.SetLocalizedString(Label, title);
    }

    public void Init(GlossaryEntry entry)
    {
        Id = entry.ID;
        name = entry.name;
        HelperMethods.SetLocalizedString(Label, entry.Title.ToString());
    }

    public void Init(ResourceSetting resource)
    {
        Id = resource.ID;
        name = resource.name;
        HelperMethods.SetLocalizedString(Label, resource.Name.ToString());
    }

    public void Init(OccupantSettings occupant)
    {
        Id = occupant.ID;
        name = occupant.name;
        HelperMethods.SetLocalizedString(Label, occupant.Name.ToString());
    }
}
