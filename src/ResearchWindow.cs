/*
 * Popup that shows the research tree for one category at a time. Init, a hidden-to-shown
 * transition and a language change all call BuildUpPopUp. That method recreates the category
 * buttons and resets the category to Village. It then calls FillResearchTree, which destroys and
 * re-instantiates tier containers and items and wires explicit gamepad navigation between them.
 * While the window is shown, UpdateUi runs every frame: it switches category when a button is
 * pressed and picks the recommended research as the lowest RecommendationOrder among ready or
 * current items. It also follows gamepad hover to scroll and refreshes the progress, status and
 * knowledge texts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.HelperStructs;
using I2.Loc;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class ResearchWindow : PopUpComponent
{
    [Space] public TranslationTerm QueueHintTerm;
    public TranslationTerm GamepadQueueHintTerm;
    public TMPro.TextMeshProUGUI QueueText;
    public Transform ResearchParent;
    public GameObject TierContainerPrefab;
    public ResearchItem ResearchPrefab;
    public ScrollRect ScrollRect;
    public Transform CategoryParent;
    public ResearchCategoryButton CategoryButtonPrefab;

    [Space] public Transform[] LineParents;

    [Space] public TMPro.TextMeshProUGUI StatusText;

    public TMPro.TextMeshProUGUI KnowledgeAmount;
    public ProgressBar ResearchProgressBar;
    public Transform ResearchProgressSection;
    public ExposedButton BackButton;
    public ConfirmationDialog ResearchConfirmationDialog;
    public GameObject ResearchRecommendationHint;
    
    [Space]
    public ExposedButtonListNavigator CategoryNavigation;

    /// <summary>
    /// Replaced by FillResearchTree on every rebuild and ordered by tier, then by
    /// ComputedHorizontalPosition; the left/right navigation wiring depends on this order.
    /// </summary>
    [NonSerialized] internal List<ResearchItem> ResearchItems;
    private ResearchCategory _currentCategory;

    /// <summary>
    /// Language code used for the last tree build; UpdateUi compares it with the current code to
    /// decide on a rebuild.
    /// </summary>
    private string _currentLanguage;

    [Space] public float ItemSpacing = 200f;

    /// <summary>
    /// _previousHoveredItem is recorded during the item loop when a gamepad hover is found; the
    /// next frame copies it here and scrolls to it, so scrolling follows the hover one frame later.
    /// </summary>
    private ResearchItem _hoveredItem;
    private ResearchItem _previousHoveredItem;

    private List<ResearchCategoryButton> _categoryButtons;

    /// <summary>
    /// Recomputed on each UpdateUi; null when no item in the current category is ready or in
    /// progress.
    /// </summary>
    public ResearchSetting RecommendedResearch { get; private set; }

    public override void Init(World world)
    {
        InitPopUp(8,
            PopUpWindowOption.Parent | PopUpWindowOption.AutoPause | PopUpWindowOption.AutoCloseOther);

        // Children is cleared before the confirmation dialog is added, so repeated Init calls keep
        // it as the only entry.
        if (Children == null)
            Children = new List<CloseableUIComponent>();

        Children.Clear();
        Children.Add(ResearchConfirmationDialog);

        BuildUpPopUp(world);
        base.Init(world);
    }
    
    /// <summary>
    /// Any device type other than a gamepad gets the standard hint.
    /// </summary>
    private string GetQueueDescription()
    {
        if (UISystem.GetCurrentInputDeviceType() != InputDeviceType.Gamepad)
            return QueueHintTerm.ToString();
        return GamepadQueueHintTerm.ToString();
    }

    public override void Show(World world, bool show)
    {
        // Captured before base.Show changes it, so the rebuild runs only on a hidden-to-shown
        // transition and not when Show(true) is called on an already open window.
        bool oldShow = IsShown();
        base.Show(world, show);

        if (show && !oldShow)
        {
            HelperMethods.SetLocalizedString(QueueText, GetQueueDescription());
            BuildUpPopUp(world);
        }
    }

    public override void UpdateUi(World world)
    {
        if (!IsShown())
            return;

        base.UpdateUi(world);


        // A language change rebuilds the whole popup, category buttons included, which also resets
        // the selected category to Village.
        if (_currentLanguage != LocalizationManager.CurrentLanguageCode)
        {
            _currentLanguage = LocalizationManager.CurrentLanguageCode;
            BuildUpPopUp(world);
        }

	    CategoryNavigation.UpdateUI();

		// First() throws on an empty sequence, so this needs at least one item in the current
		// tree.
		if (UISystem.GetCurrentInputDeviceType() == InputDeviceType.Gamepad)
            if (EventSystem.current?.currentSelectedGameObject == null)
                ResearchItems.First().Button.Select();

        // Update UI of category buttons
        foreach (var categoryButton in _categoryButtons)
        {
            // Pressing the already active category does nothing, while another category rebuilds
            // the tree. Every button is then toggled, so only the active category shows as
            // pressed.
            if (categoryButton.Pressed())
                if (categoryButton.Category != _currentCategory)
                {
                    _currentCategory = categoryButton.Category;
                    FillResearchTree(world);
                }

            categoryButton.Button.Toggle(categoryButton.Category == _currentCategory);
        }

        if (BackButton.Pressed())
            Show(world, false);

        // Starting at int.MaxValue lets any ready item win the first comparison; because the test
        // is strictly less, ties keep the earlier item in list order.
        int bestPriority = int.MaxValue;
        RecommendedResearch = null;

        if (ResearchItems != null)
        {
            // Applies the hover recorded in the previous frame and centres the scroll view on that
            // item.
            if (_previousHoveredItem != _hoveredItem)
            {
                _hoveredItem = _previousHoveredItem;

                ScrollRect.ScrollToCenter(_hoveredItem.gameObject.GetComponent<RectTransform>());
            }

            foreach (var item in ResearchItems)
            {
                if (world.Research.IsReadyToBeResearched(item.Setting) ||
                    world.Research.CurrentResearch == item.Setting)
                {
                    if (item.Setting.RecommendationOrder < bestPriority)
                    {
                        bestPriority = item.Setting.RecommendationOrder;
                        RecommendedResearch = item.Setting;
                    }
                }

                item.IsChildTechHovered = false;
            }

            // Separate passes keep the order: every flag is cleared before any UpdateLineHover
            // call, and all those calls finish before any UpdateUi reads the flags.
            foreach (var item in ResearchItems)
                item.UpdateLineHover(world);

            foreach (var item in ResearchItems)
            {
                item.UpdateUi(world);
                // Only with a gamepad is a flagged item recorded for scrolling; if several are
                // flagged, the last one in list order wins.
                if (item.IsChildTechHovered &&
                    UISystem.GetCurrentInputDeviceType() == InputDeviceType.Gamepad)
                    if (_previousHoveredItem != item)
                    {
                        _previousHoveredItem = item;
                    }
            }
        }

        ResearchRecommendationHint.SetActive(Game.CurrentSaveFile.DifficultyMode.ShowResearchHints);

        int numberOfScientists = ResearchSystem.GetNumberOfResearchWorkers(world);
        int numberOfResearchBuildings = ResearchSystem.GetNumberOfResearchBuildingss(world);

        if (world.Research.CurrentResearch != null)
        {
            ResearchProgressSection.gameObject.SetActive(true);

            // Progress is passed as an integer out of 100; for example, a ResearchPercentage of
            // 0.456 becomes 45 after the cast truncates it.
            ResearchProgressBar.UpdateUi(
                world.Research.CurrentResearch.GetName(),
                100,
                (int) (world.Research.ResearchPercentage * 100));
        }
        else
        {
            ResearchProgressSection.gameObject.SetActive(false);
        }

        // Status priority: scientists present shows their count and speed; otherwise research
        // buildings without scientists; otherwise no buildings.
        if (numberOfScientists >= 1)
        {
            // A ResearchSpeed of 1.25 becomes "125", with no decimals.
            string speed = (100 * world.Research.ResearchSpeed).ToString("F0");
            string statusText = LocalizationManager.GetTranslation("MainScene/ResearchTree/ResearcherStatus", false);
            LocalizationManager.ApplyLocalizationParams(
                ref statusText,
                "ScientistCount",
                numberOfScientists.ToString());
            LocalizationManager.ApplyLocalizationParams(
                ref statusText,
                "Speed",
                speed);

            // Applied after both parameters are substituted, so the final string is handled as a
            // whole.
            statusText = LocalizationManager.FixRTL_IfNeeded(statusText);
            HelperMethods.SetLocalizedString(StatusText, statusText);
        }
        else if (numberOfResearchBuildings > 0)
            HelperMethods.SetLocalizedString(StatusText,
                LocalizationManager.GetTranslation("MainScene/ResearchTree/NoScientists", true));
        else
            HelperMethods.SetLocalizedString(StatusText,
                LocalizationManager.GetTranslation("MainScene/ResearchTree/NoBuildings", true));

        KnowledgeAmount.text = world.Research.KnowledgeAmount.ToString();
    }

    /// <summary>
    /// Rebuilds every item for _currentCategory and links each item's navigation to its neighbours
    /// in the same tier and in the adjacent tiers.
    /// </summary>
    private void FillResearchTree(World world)
    {
        // Stored here so UpdateUi does not trigger another rebuild for the same language.
        _currentLanguage = LocalizationManager.CurrentLanguageCode;

        ResearchItems = new List<ResearchItem>();

        // The old hover targets are about to be destroyed, so both references are cleared.
        _hoveredItem = null;
        _previousHoveredItem = null;

        foreach (Transform child in ResearchParent.transform)
            Destroy(child.gameObject);

        foreach (var line in LineParents)
        foreach (Transform child in line)
            Destroy(child.gameObject);

        var researchSettings = Game.Settings.ResearchSettings
            .Where(r => r.Category == _currentCategory)
            .ToArray();

        // Max throws if the category has no research settings. A highest tier of 2 gives 3 here.
        int numberOfTiers =
            researchSettings.Max(r => r.ResearchTier) + 1;

        // The bound is inclusive, so with a highest tier of 2 containers are made for tiers 0
        // through 3, and the last one receives no items.
        for (int tier = 0; tier <= numberOfTiers; tier++)
        {
            var tierContainer = Instantiate(TierContainerPrefab, ResearchParent);

            // research items will be ordered by ComputedHorizontalPosition,
            // this allows us to sort items per column, so that items never overlap
            var researchItemsForTier = researchSettings
                .Where(r => r.ResearchTier == tier)
                .OrderBy(r => r.ComputedHorizontalPosition)
                .ToArray();

            foreach (var setting in researchItemsForTier)
            {
                var researchItemGo =
                    Instantiate(ResearchPrefab, tierContainer.transform);

                // setup the prefab instance for our game
                researchItemGo.Init(world, this, setting);
                ResearchItems.Add(researchItemGo);
            }
        }

        // Left/right are the adjacent list entries, dropped if they belong to another tier.
        // Up/down go to the item in the previous or next tier whose ComputedHorizontalPosition is
        // closest; for example, an item at 3 with items above at 1 and 4 gets 4. OrderBy is
        // stable, so ties go to the earlier item.
        for (var c = 0; c < ResearchItems.Count; c++)
        {
            var item = ResearchItems[c];
            ResearchItem left = c > 0 ? ResearchItems[c - 1] : null;
            ResearchItem right = c < ResearchItems.Count - 1 ? ResearchItems[c + 1] : null;

            if (left != null && left.Setting.ResearchTier != item.Setting.ResearchTier) left = null;
            if (right != null && right.Setting.ResearchTier != item.Setting.ResearchTier) right = null;

            var prev = ResearchItems.Where(r => r.Setting.ResearchTier == item.Setting.ResearchTier - 1);
            var next = ResearchItems.Where(r => r.Setting.ResearchTier == item.Setting.ResearchTier + 1);

            var closestUp = prev.OrderBy(r => Math.Abs(r.Setting.ComputedHorizontalPosition - item.Setting.ComputedHorizontalPosition)).FirstOrDefault();
            var closestDown = next.OrderBy(r => Math.Abs(r.Setting.ComputedHorizontalPosition - item.Setting.ComputedHorizontalPosition)).FirstOrDefault();

            item.Button.UseSpecificNavigation = true;
            // Navigation is a struct, so the changes take effect only when it is assigned back
            // below.
            var selectableNavigation = item.Button.navigation;
            selectableNavigation.mode = Navigation.Mode.Explicit;
            selectableNavigation.selectOnDown = closestDown != null ? closestDown.Button : null;
            selectableNavigation.selectOnUp = closestUp != null ? closestUp.Button : null;
            selectableNavigation.selectOnLeft = left != null ? left.Button : null;
            selectableNavigation.selectOnRight = right != null ? right.Button : null;
            item.Button.navigation = selectableNavigation;
        }

        if (UISystem.GetCurrentInputDeviceType() == InputDeviceType.Gamepad)
            ResearchItems.First().Button.Select();

        Navigator.Init();
        // Rebuilds the ScrollRect layout right away so it reflects the newly instantiated content.
        ScrollRect.Rebuild(CanvasUpdate.Layout);
    }

    /// <summary>
    /// Linear search; returns null when the setting is not in the current category's tree.
    /// </summary>
    public ResearchItem GetItem(ResearchSetting setting)
    {
        return ResearchItems.FirstOrDefault(i => i.Setting == setting);
    }

    private void BuildUpPopUp(World world)
    {
        if (_categoryButtons == null)
            _categoryButtons = new List<ResearchCategoryButton>();

        foreach (Transform child in CategoryParent)
            Destroy(child.gameObject);
        _categoryButtons.Clear();

        // Every rebuild resets the view to the Village category.
        _currentCategory = ResearchCategory.Village;

        // Skip the first element which is Default
	    CategoryNavigation.Children.Clear();
        // Indices are cast to the enum, so this relies on its values running from 0 without gaps;
        // index 0 is skipped.
        for (int i = 1; i < Enum.GetValues(typeof(ResearchCategory)).Length; i++)
        {
            var category = (ResearchCategory) i;
            var categoryGo = Instantiate(CategoryButtonPrefab, CategoryParent);
            categoryGo.Init(category);
			CategoryNavigation.Children.Add(categoryGo.Button);

			_categoryButtons.Add(categoryGo);
        }

	    // Initialised only after all category buttons are added to its Children.
	    CategoryNavigation.Init();
		FillResearchTree(world);
    }
}
