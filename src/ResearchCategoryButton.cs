/*
 * Shows one research category's localized name and forwards press checks to its button; Category
 * is unset until Init runs.
 */
using TMPro;
using UnityEngine;

public class ResearchCategoryButton : MonoBehaviour
{
    public ExposedButton Button;

    public TextMeshProUGUI Label;

    public ResearchCategory Category { get; private set; }

    #region Interface

    public void Init(ResearchCategory category)
    {
        Category = category;
        Label.text = HelperMethods.ToLocalizedString(Category);
    }

    public bool Pressed()
    {
        return Button.Pressed();
    }

    #endregion
}
