/*
 * One selectable research option inside NewResearchPopup. It fills its labels from a
 * ResearchSetting, then reports presses back to the popup and mirrors the popup's current
 * selection.
 */
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ResearchChoiceItem : MonoBehaviour
{
    public TextMeshProUGUI NameLabel;
    public TextMeshProUGUI DescriptionLabel;
    public TextMeshProUGUI ResearchTimeLabel;
    [Space]
    public Image ResearchImage;
    public Image RecommendedImage;
    [Space]

    public GameObject KnowledgeIconParent;
    public TextMeshProUGUI KnowledgeIconLabel;

    public GameObject KnowledgeCostParent;
    public TextMeshProUGUI KnowledgeCostLabel;

    [Space]
    public ExposedButton Button;

    #region Runtime

    private ResearchSetting _setting;
    private NewResearchPopup _parent;

    #endregion

    #region Lifecycle

    /// <summary>
    /// The item must be initialised before UpdateUi, because UpdateUi reads _parent and _setting.
    /// </summary>
    public void Init(World world, NewResearchPopup parent, ResearchSetting setting, bool isRecommended)
    {
        _parent = parent;
        _setting = setting;
        HelperMethods.SetLocalizedString(NameLabel, _setting.GetName());
        HelperMethods.SetLocalizedString(DescriptionLabel, _setting.GetDescription());

        ResearchImage.sprite = _setting.GetIcon();

        // The duration is divided by research speed only when research workers exist. For example,
        // duration 120 at speed 1.5 shows 80, while zero workers shows the raw 120.
        var researchTimeString = HelperMethods.ToTimeString(ResearchSystem.GetNumberOfResearchWorkers(world) > 0
            ? _setting.GetDuration() / world.Research.ResearchSpeed
            : _setting.GetDuration());
        var researchTimeTemplate = LocalizationManager.GetTermTranslation("MainScene/ResearchPopup/Estimate");
        LocalizationManager.ApplyLocalizationParams(ref researchTimeTemplate, "ResearchTime", researchTimeString);
        researchTimeTemplate = LocalizationManager.FixRTL_IfNeeded(researchTimeTemplate);
        ResearchTimeLabel.text = researchTimeTemplate;
        RecommendedImage.gameObject.SetActive(isRecommended);
        // A recommended item selects itself here, and NewResearchPopup.InitChoices relies on that
        // to preselect it.
        if (isRecommended)
        {
            _parent.SelectResearch(_setting);
        }

        var knowledgeCost = _setting.KnowledgeCost;
        // When the cost is zero or less, both cost displays are hidden, though their text is still
        // filled in.
        KnowledgeIconParent.SetActive(knowledgeCost > 0);
        KnowledgeIconLabel.text = knowledgeCost.ToString();

        KnowledgeCostParent.SetActive(knowledgeCost > 0);
        var knowledgeCostString = LocalizationManager.GetTranslation("Research/_Common/KnowledgeCost");
        LocalizationManager.ApplyLocalizationParams(ref knowledgeCostString, "Amount", knowledgeCost.ToString());
        knowledgeCostString = LocalizationManager.FixRTL_IfNeeded(knowledgeCostString);
        KnowledgeCostLabel.text = knowledgeCostString;
    }

    public void UpdateUi(World world)
    {
        if (Button.Pressed())
        {
            _parent.SelectResearch(_setting);

        }

        // The toggle is recomputed every frame from the popup's single selection, so picking one
        // item visibly deselects the other.
        Button.Toggle(_parent.IsResearchSelected(_setting));
    }

    #endregion
}
