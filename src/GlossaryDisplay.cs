/*
 * Builds and runs a glossary pop-up with three kinds of list items: general entries, resources and
 * buildings, all under category headers in one scrolling list. FillGlossary creates the list from
 * game settings and wires the buttons into the gamepad navigator. UpdateUi polls those buttons
 * each frame and sends a press to DisplayEntry, DisplayResource or DisplayBuilding. Each of these
 * shows one of three detail panels, fills it from settings, and calls SelectEntry to highlight the
 * matching list item. The language code recorded at fill time is compared every frame, and a
 * change rebuilds the whole list so headers and names use the new language.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Assets.Scripts.HelperStructs;
using I2.Loc;
using MSLib.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GlossaryDisplay : PopUpComponent
{
    public ScrollRect EntriesScrollRect;
    public ScrollRect EntryScrollRect;
    public ExposedButton CloseButton;
    public GameObject GlossaryContainer;
    public Transform EntryHolder;
    public GlossaryEntryUi CategoryPrefab;
    public GlossaryEntryUi EntryPrefab;
    public GlossaryEntryUi IconEntryPrefab;
    public GameObject EntryParent;
    public TextMeshProUGUI TitleLabel;
    public TextMeshProUGUI DescriptionLabel;
    public Image Image;

    public GameObject ResourceParent;
    public TextMeshProUGUI ResourceTitleLabel;
    public TextMeshProUGUI ResourceDescriptionLabel;
    public TextMeshProUGUI ResourceDetailsLabel;
    public Image ResourceImage;

    public GameObject BuildingParent;
    public TextMeshProUGUI BuildingTitleLabel;
    public TextMeshProUGUI BuildingDescriptionLabel;
    public TextMeshProUGUI BuildingDetailsLabel;
    public Image BuildingImage;

    public ResourceGrid BuildingConstructionCostGrid;

    public GlossaryCategoryType[] CategoryOrder;
    public GlossaryEntry StartEntry;

    /// <summary>
    /// UI items for general glossary entries, in the order they were added to the list; used to
    /// poll presses and to find the item to highlight by ID.
    /// </summary>
    private GlossaryEntryUi[] _entries;
    /// <summary>
    /// Resource list items in SortOrder order; an item is still stored here when it is hidden as
    /// unused.
    /// </summary>
    private GlossaryEntryUi[] _resourceEntries;
    /// <summary>
    /// Building list items grouped by build category; a List because the count is only known after
    /// filtering and grouping.
    /// </summary>
    private List<GlossaryEntryUi> _buildingEntries;
    /// <summary>
    /// The highlighted list item. Its button stays toggled on until another item is selected, and
    /// Show and UpdateUi use it to restore gamepad focus.
    /// </summary>
    private GlossaryEntryUi _selectedEntry;

    /// <summary>
    /// Language code at the last fill. UpdateUi compares it every frame to detect a language
    /// change.
    /// </summary>
    private string _currentLanguage;

    public override void Init(World world)
    {
        // Pop-up options must be set before base.Init, and the list is filled once the base setup
        // is done.
        InitPopUp(PopUpType.Glossary, PopUpWindowOption.AutoPause | PopUpWindowOption.AutoCloseOther);

        base.Init(world);

        FillGlossary(world);
    }

    public void FillGlossary(World world)
    {
        // Recorded first, so a fill started from UpdateUi after a language change is not triggered
        // again on the next frame.
        _currentLanguage = LocalizationManager.CurrentLanguageCode;

        // Clears every list object from a previous fill, so calling this again rebuilds the list
        // instead of duplicating it.
        foreach (Transform child in EntryHolder)
        {
            Destroy(child.gameObject);
        }

        var entries = Game.Settings.GlossaryEntries;
        // Sized to all glossary entries. The loop below fills it in category order through index,
        // so slot order follows the list order, not the settings order.
        _entries = new GlossaryEntryUi[entries.Length];
        var index = 0;

        //Glossary fill
        foreach (GlossaryCategoryType cat in Enum.GetValues(typeof(GlossaryCategoryType)))
        {
            // Entries of this category, sorted ascending by OrderInCategory; a category with no
            // entries gets no header.
            var ordered = Game.Settings.GlossaryEntries.Where(e => e.Category == cat)
                .OrderBy((o1, o2) => o1.OrderInCategory.CompareTo(o2.OrderInCategory)).ToList();

            if (ordered.Count > 0)
            {
                // The header uses the same prefab as entries but is not stored in any array, so it
                // has no button to poll or navigate to.
                var category = Instantiate(CategoryPrefab, EntryHolder);
                category.Init(cat.ToLocalizedString());
                category.transform.SetAsLastSibling();

                foreach (var glossaryEntry in ordered)
                {
                    var ui = Instantiate(EntryPrefab, EntryHolder);
                    ui.Init(glossaryEntry);
                    ui.transform.SetAsLastSibling();
                    _entries[index++] = ui;
                }
            }
        }

        //Fill Resources
        var resourceCategory = Instantiate(CategoryPrefab, EntryHolder);
        resourceCategory.Init(LocalizationManager.GetTranslation("Resources/_Common/ResourcesTitle"));
        resourceCategory.transform.SetAsLastSibling();

        // Sorted ascending by SortOrder, so array position gives list order; the stored item
        // carries the resource's Id for lookups later.
        var resources = Game.Settings.Resources.OrderBy((i, o) => i.SortOrder.CompareTo(o.SortOrder)).ToArray();
        _resourceEntries = new GlossaryEntryUi[resources.Length];
        for (var index1 = 0; index1 < resources.Length; index1++)
        {
            var resource = resources[index1];
            var category = Instantiate(IconEntryPrefab, EntryHolder);
            category.Init(resource);
            _resourceEntries[index1] = category;

            // Resources that no plant, building or scavenging mission yields stay in the arrays
            // but are hidden from the list.
            if (!IsAUsedResource(world, resource))
            {
                category.gameObject.SetActive(false);
            }
            
            category.gameObject.transform.SetAsLastSibling();
        }

        //Fill Buildings
        var buildings = Game.Settings.OccupantSettings
            .Where(o => o.Type == OccupantType.Building && !o.HideInGlossary).ToArray();
        _buildingEntries = new List<GlossaryEntryUi>();

        foreach (BuildingCategory cat in Enum.GetValues(typeof(BuildingCategory)))
        {
            var ordered = buildings.Where(e => e.Building.BuildCategory == cat)
                .OrderBy((o1, o2) => o1.Building.OrderInCategory.CompareTo(o2.Building.OrderInCategory)).ToList();

            // The Default category gets no header or items, so its buildings never appear in the
            // list.
            if (ordered.Count > 0 && cat != BuildingCategory.Default)
            {
                var category = Instantiate(CategoryPrefab, EntryHolder);
                // Header text is a translated prefix joined directly to the localized category
                // name, with no separator added here.
                category.Init(LocalizationManager.GetTranslation("Glossary/_Common/BuildingCategory") + cat.ToLocalizedString());
                category.transform.SetAsLastSibling();

                foreach (var glossaryEntry in ordered)
                {                    
                    var ui = Instantiate(EntryPrefab, EntryHolder);
                    ui.Init(glossaryEntry);
                    _buildingEntries.Add(ui);
                    ui.transform.SetAsLastSibling();
                }
            }
        }

        // Each fill opens the detail pane on StartEntry and highlights its list item.
        DisplayEntry(StartEntry);

        if (Navigator != null)
        {
            var navigator = Navigator.GetSelectedChild();
            if (navigator != null)
            {
                // The navigator's children are rebuilt in list order: entries, then resources,
                // then buildings. Headers are skipped, and hidden resources are still added.
                navigator.Children.Clear();

                //Entry List
                for (var i = 0; i < _entries.Length; i++)
                {
                    navigator.Children.Add(_entries[i].Button);
                }

                //Resource List
                for (var i = 0; i < _resourceEntries.Length; i++)
                {
                    navigator.Children.Add(_resourceEntries[i].Button);
                }

                //Buildings List
                for (var i = 0; i < _buildingEntries.Count; i++)
                {
                    navigator.Children.Add(_buildingEntries[i].Button);
                }

                // Init runs only after every child has been added.
                navigator.Init();
            }
        }
    }

    public override void Show(World world, bool show)
    {
        base.Show(world, show);

        // Gamepad focus is restored only on opening and only if something was already selected;
        // mouse users keep the plain highlight.
        if (show && _selectedEntry != null)
        {
            if (UISystem.GetCurrentInputDeviceType() == InputDeviceType.Gamepad)
            {
                Navigator.enabled = true;
                var selectableNavigator = Navigator.GetSelectedChild();
                if (selectableNavigator != null)
                {
                    selectableNavigator.UpdateUI();
                    // Navigator children are the item buttons, so the selected item's button gives
                    // the index to focus.
                    var index = selectableNavigator.Children.IndexOf(_selectedEntry.Button);
                    selectableNavigator.SelectChild(index, false);
                }

                // Re-selecting with scroll set to true centres the highlighted item in the list
                // after reopening.
                SelectEntry(_selectedEntry, true);
            }
        }
    }

    public override void UpdateUi(World world)
    {
        // Hidden pop-ups do no per-frame work, including the language check.
        if (!IsShown())
        {
            return;
        }

        if (_currentLanguage != LocalizationManager.CurrentLanguageCode)
        {
            //re-Fill on language change
            _currentLanguage = LocalizationManager.CurrentLanguageCode;
            // A full rebuild re-translates headers and item labels; detail panel text is only
            // refreshed when the next item is displayed.
            FillGlossary(world);
        }

        base.UpdateUi(world);

        if (CloseButton.Pressed())
        {
            // Closing returns right away so no button presses are handled on the closing frame.
            Show(world, false);
            return;
        }

        // The right stick scrolls the detail pane while the left-side navigation moves through the
        // list.
        var a = UISystem.GetAxis(GameActions.Action.SelectionRSVertical);
        if (a != 0 && UISystem.GetCurrentInputDeviceType() == InputDeviceType.Gamepad)
        {
            // Pushing the stick up moves content down by delta time × multiplier; for example a =
            // 1, unscaledDeltaTime = 0.02 and multiplier = 500 lower y by 10. Unscaled time keeps
            // the speed independent of the time scale.
            EntryScrollRect.content.localPosition = new Vector3(EntryScrollRect.content.localPosition.x,
                EntryScrollRect.content.localPosition.y + Time.unscaledDeltaTime * -a *
                Game.Settings.DeviceInputSettings.GamepadScrollMultiplier,
                EntryScrollRect.content.localPosition.z);
        }

        var isGamepad = UISystem.GetCurrentInputDeviceType() == InputDeviceType.Gamepad;
        if (isGamepad)
        {
            // The navigator runs only on gamepad; switching devices toggles it here, and each
            // change is made once, not every frame.
            if (!Navigator.enabled)
            {
                //SelectableNavigator enabled when using Gamepad
                Navigator.enabled = true;

                //Preserve selected button after switching device type
                //Select current selected entry button
                var selectableNavigator = Navigator.GetSelectedChild();
                // index is null only when no navigator child is selected; IndexOf gives -1 when
                // the button is not among the children.
                var index = selectableNavigator?.Children.IndexOf(_selectedEntry.Button);
                if (selectableNavigator != null && index != null)
                {
                    selectableNavigator.SelectChild((int)index, false);
                }
            }
        }
        else
        {
            if (Navigator.enabled)
            {
                Navigator.enabled = false;
            }
        }

        //Entry buttons
        for (var i = 0; i < _entries.Length; i++)
        {
            var entry = _entries[i];
            // Presses are polled each frame; the item's Id finds the GlossaryEntry by its ID
            // field.
            if (entry.Button.Pressed())
            {
                //show entry
                var entries = Game.Settings.GlossaryEntries;
                var item = entries.FirstOrDefault(e => e.ID == entry.Id);
                DisplayEntry(item, isGamepad);
            }
        }

        //Resources Button
        for (var i = 0; i < _resourceEntries.Length; i++)
        {
            var entry = _resourceEntries[i];
            if (entry.Button.Pressed())
            {
                //show resource
                var resources = Game.Settings.Resources;
                // Settings.Resources is looked up by the item's Id rather than by list position,
                // because list position follows SortOrder.
                var item = resources[entry.Id];
                DisplayResource(world, item, isGamepad);
            }
        }

        //Buildings
        for (var i = 0; i < _buildingEntries.Count; i++)
        {
            var entry = _buildingEntries[i];

            // Building availability is checked every frame, so items appear as soon as research no
            // longer restricts them.
            var occupant = Game.Settings.OccupantSettings[entry.Id];
            //hide building which are not yet available
            if (occupant.Building.BuildCategory == BuildingCategory.Default ||
                (world.Research.GetOccupantResearchSetting(occupant, out ResearchSetting occResearch) &&
                 world.Research.IsResearchRestricted(occResearch)))
            {
                // activeInHierarchy is checked so SetActive is called only when visibility
                // actually changes.
                if (entry.gameObject.activeInHierarchy)
                    entry.gameObject.SetActive(false);
            }
            else
            {
                if (!entry.gameObject.activeInHierarchy)
                    entry.gameObject.SetActive(true);
            }

            if (entry.Button.Pressed())
            {
                var occupants = Game.Settings.OccupantSettings;
                // Passing isGamepad as scrollToEntry makes the list scroll to the pressed item
                // only for gamepad users.
                DisplayBuilding(world, occupants[entry.Id], isGamepad);
            }
        }
    }

    public void SelectEntry(GlossaryEntryUi entry, bool scroll)
    {
        // A null item does nothing and keeps the current highlight; DisplayEntry relies on this
        // when no list item has the entry's ID.
        if (entry == null)
        {
            return;
        }

        // At most one button is toggled on: the previous one is turned off before the new one is
        // turned on.
        if (_selectedEntry != null)
        {
            _selectedEntry.Button.Toggle(false);
        }

        _selectedEntry = entry;
        _selectedEntry.Button.Toggle(true);

        // Centring the list is optional, but the detail pane is reset to the top on every
        // selection so a new item's text starts at its beginning.
        if (scroll)
        {
            (EntriesScrollRect).ScrollToCenter(_selectedEntry.gameObject.GetComponent<RectTransform>());
        }

        //Move Scroll to top
        EntryScrollRect.content.localPosition = Vector3.zero;
    }

    /// <summary>
    /// Opens the pop-up and looks up the entry by its asset name instead of its ID. If no name
    /// matches, the pop-up is still shown with its previous contents.
    /// </summary>
    public void DisplayEntry(string entryName, bool scrollToEntry = false)
    {
        var world = Game.Data.World;
        Show(world, true);

        GlossaryEntry entry = Game.Settings.GlossaryEntries.FirstOrDefault(e => e.name == entryName);

        if (entry != null)
        {
            DisplayEntry(entry, scrollToEntry);
        }
    }

    /// <summary>
    /// Shows the general entry panel and hides the other two, so only one detail layout is visible
    /// at a time.
    /// </summary>
    public void DisplayEntry(GlossaryEntry entry, bool scrollToEntry = false)
    {
        EntryParent.SetActive(true);
        ResourceParent.SetActive(false);
        BuildingParent.SetActive(false);

        TitleLabel.SetLocalizedString(entry.Title.ToString());
        DescriptionLabel.SetLocalizedString(entry.GetDescription());
        Image.sprite = entry.Image;

        // An entry with no list item gives null here, and SelectEntry then leaves the current
        // highlight as it is.
        SelectEntry(_entries.FirstOrDefault(e => e.Id == entry.ID), scrollToEntry);
    }

    /// <summary>
    /// Decides whether a resource is listed. It counts as used when a collectable plant yields it,
    /// when a building outside the Default category produces it as a resource, gathers it or mines
    /// it, or when any scavenging mission rewards it. The world parameter is not read.
    /// </summary>
    private bool IsAUsedResource(World world, ResourceSetting resource)
    {
        //First check if resource is being used anywhere
        var occupantsWithResource = Game.Settings.OccupantSettings.Any(o =>
        {
            // Plants count only with the Collection function; a null Collectable.Resources list
            // counts as yielding nothing.
            if (o.Type == OccupantType.Plant && o.Plant.HasFunction(PlantFunction.Collection))
            {
                if (o.Plant.Collectable.Resources != null &&
                    o.Plant.Collectable.Resources.Any(r => r.Resource.ID == resource.ID))
                {
                    return true;
                }
            }
            else if (o.Type == OccupantType.Building && o.Building.BuildCategory != BuildingCategory.Default)
            {
                // Only products flagged as Resource count, so other product types of the same
                // building do not mark the resource as used.
                if (o.Building.HasFunction(BuildingFunction.Production) &&
                    o.Building.Production.Products.Any(r =>
                        r.Type.HasFlag(BuildingProductionSettings.ProductionType.Resource) &&
                        r.Product.ID == resource.ID))
                {
                    return true;
                }

                if (o.Building.HasFunction(BuildingFunction.Gathering) &&
                    o.Building.Gathering.GatherResources.Any(r => r.Resource.ID == resource.ID))
                {
                    return true;
                }

                if (o.Building.HasFunction(BuildingFunction.Mining))
                {
                    if (o.Building.Mining.MiningOccupant.Plant.Mining.MiningResource.ID == resource.ID)
                    {
                        return true;
                    }
                }
            }

            return false;
        });

        //Check scavenging mission
        var scavenging = Game.Settings.ScavengingMissions.Any(m =>
            m.Outcome.ReceiveResources.Resources.Any(r => r.Resource.ID == resource.ID));

        // Both the occupant and mission checks run every time; either one being true keeps the
        // list item visible.
        return occupantsWithResource || scavenging;
    }

    /// <summary>
    /// Shows the resource panel. It builds an "obtained from" section with the same tests as
    /// IsAUsedResource, then a "used by" section, and highlights the resource's list item.
    /// </summary>
    public void DisplayResource(World world, ResourceSetting resource, bool scrollToEntry = false)
    {
        EntryParent.SetActive(false);
        ResourceParent.SetActive(true);
        BuildingParent.SetActive(false);

        ResourceTitleLabel.SetLocalizedString(resource.Name.ToString());
        ResourceDescriptionLabel.SetLocalizedString(resource.ToolTip.ToString());
        ResourceImage.sprite = resource.Image.Sprite;

        var sb = new StringBuilder();
        var occupants = Game.Settings.OccupantSettings;

        //Obtained from
        sb.AppendLine();
        sb.AppendLine(LocalizationManager.GetTranslation("Glossary/Resource/ObtainedFrom", false));
        sb.AppendLine(" -------------- ");

        // Same predicate as IsAUsedResource, but this keeps the matching occupants so each one can
        // be named. So a resource that is visible in the list shows at least one source line here.
        var occupantsWithResource = Game.Settings.OccupantSettings.Where(o =>
        {
            if (o.Type == OccupantType.Plant && o.Plant.HasFunction(PlantFunction.Collection))
            {
                if (o.Plant.Collectable.Resources != null &&
                    o.Plant.Collectable.Resources.Any(r => r.Resource.ID == resource.ID))
                {
                    return true;
                }
            }
            else if (o.Type == OccupantType.Building && o.Building.BuildCategory != BuildingCategory.Default)
            {
                if (o.Building.HasFunction(BuildingFunction.Production) &&
                    o.Building.Production.Products.Any(r =>
                        r.Type.HasFlag(BuildingProductionSettings.ProductionType.Resource) &&
                        r.Product.ID == resource.ID))
                {
                    return true;
                }

                if (o.Building.HasFunction(BuildingFunction.Gathering) &&
                    o.Building.Gathering.GatherResources.Any(r => r.Resource.ID == resource.ID))
                {
                    return true;
                }

                if (o.Building.HasFunction(BuildingFunction.Mining))
                {
                    if (o.Building.Mining.MiningOccupant.Plant.Mining.MiningResource.ID == resource.ID)
                    {
                        return true;
                    }
                }
            }

            return false;
        }).ToArray();

        //Check scavenging mission
        var scavenging = Game.Settings.ScavengingMissions.Any(m =>
            m.Outcome.ReceiveResources.Resources.Any(r => r.Resource.ID == resource.ID));

        foreach (var plantSetting in occupantsWithResource)
        {
            var isBuilding = plantSetting.Type == OccupantType.Building;
            // Buildings are written as glossary links, and plants as plain names because they have
            // no glossary page.
            sb.AppendLine(isBuilding
                ? UISystem.CreateGlossaryOccupantLink(plantSetting)
                : plantSetting.Name.ToStringNoRTL());
        }

        if (scavenging)
        {
            // Scavenging is a single line naming the work type, placed after the occupant sources.
            sb.AppendLine(LocalizationManager.GetTermTranslation("Enums/WorkType/Scavenging", false));
        }

        //Used by
        sb.AppendLine();
        var resourceUsers = occupants.Where(o =>
        {
            // Only buildings outside the Default category are checked as users, for three uses:
            // production ingredient, plantation seed and worker recharge.
            if (o.Type == OccupantType.Building && o.Building.BuildCategory != BuildingCategory.Default)
            {
                //production ingredients
                if (o.Building.HasFunction(BuildingFunction.Production) &&
                    o.Building.Production.Products.Any(r =>
                        r.Ingredients.Any(i => i.Resource.ID == resource.ID)))
                    return true;

                //seeds in plantations
                if (o.Building.HasFunction(BuildingFunction.Plantation) &&
                    o.Building.Plantation.PlantSettings.Any(ps =>
                        ps.RequireSeedResource && ps.Seed.Resource.ID == resource.ID))
                    return true;

                //Worker Resource
                if (o.Building.WorkerRecharge.UseRecharge)
                {
                    // The worker-recharge test is checked last and its result is returned
                    // directly. A match is the resource itself or membership in the recharge
                    // resource group; a null resource or group does not match.
                    return (o.Building.WorkerRecharge.Resource != null &&
                            o.Building.WorkerRecharge.Resource.ID == resource.ID) ||
                           (o.Building.WorkerRecharge.ResourceGroup != null &&
                            resource.IsInGroup(o.Building.WorkerRecharge.ResourceGroup.ID));
                }
            }

            return false;
        }).ToArray();

        // Unlike the "obtained from" section, the "used by" heading is written only when at least
        // one user exists.
        if (resourceUsers.Length > 0)
        {
            sb.AppendLine(LocalizationManager.GetTranslation("Glossary/Resource/UsedBy", false));
            sb.AppendLine(" -------------- ");
            foreach (var user in resourceUsers)
            {
                var isBuilding = user.Type == OccupantType.Building;
                sb.AppendLine(isBuilding
                    ? UISystem.CreateGlossaryOccupantLink(user)
                    : user.Name.ToStringNoRTL());
            }

            sb.AppendLine();
        }

        var resourceDetail = sb.ToString();
        // Right-to-left fixing runs once on the joined text, after all the parts have been added.
        resourceDetail = LocalizationManager.FixRTL_IfNeeded(resourceDetail);
        ResourceDetailsLabel.SetLocalizedString(resourceDetail);

        //Set last opened
        var resourceEntry = _resourceEntries.FirstOrDefault(r => r.Id == resource.ID);
        if (resourceEntry != null)
        {
            SelectEntry(resourceEntry, scrollToEntry);
        }
    }

    /// <summary>
    /// Shows the building panel with its construction cost and a details text built from whichever
    /// functions the building has: production, gathering, mining, plantation, worker recharge,
    /// storage and tool.
    /// </summary>
    public void DisplayBuilding(World world, OccupantSettings occupant, bool scrollToEntry = false)
    {
        var building = occupant.Building;

        EntryParent.SetActive(false);
        ResourceParent.SetActive(false);
        BuildingParent.SetActive(true);

        BuildingTitleLabel.SetLocalizedString(occupant.Name.ToString());
        BuildingDescriptionLabel.SetLocalizedString(occupant.GetDescription());
        BuildingImage.sprite = occupant.Icon;

        BuildingConstructionCostGrid.InitFromCost(world, occupant.Building.ConstructionCost);

        //More Info Details
        var detailsSb = new StringBuilder();

        //-- Produces --
        if (building.HasFunction(BuildingFunction.Production) && building.Production.Products.Any(p =>
                p.Type.HasFlag(BuildingProductionSettings.ProductionType.Resource)))
        {
            detailsSb.AppendLine();
            detailsSb.AppendLine(LocalizationManager.GetTranslation("Glossary/Building/Produces", false));
            detailsSb.AppendLine(" -------------- ");

            foreach (var p in building.Production.Products)
            {
                if (p.Type.HasFlag(BuildingProductionSettings.ProductionType.Resource))
                {
                    var product = UISystem.CreateGlossaryResourceLink(p.Product);
                    var ingrs = new List<string>();
                    foreach (var ingr in p.Ingredients)
                    {
                        ingrs.Add(UISystem.CreateGlossaryResourceLink(ingr.Resource));
                    }

                    // Ingredients are joined with " & " and an arrow points to the product, for
                    // example "Wheat & Water → Bread". With no ingredients only the product link
                    // is written.
                    for (var i = 0; i < ingrs.Count; i++)
                    {
                        if (i > 0)
                        {
                            detailsSb.Append(" & ");
                        }

                        detailsSb.Append(ingrs[i]);
                    }

                    if (ingrs.Count > 0)
                    {
                        // In right-to-left languages the arrow points left, so after the RTL fix
                        // the text still reads ingredients toward product.
                        if (LocalizationManager.IsRight2Left)
                        {
                            detailsSb.Append(" ← ");
                        }
                        else
                        {
                            detailsSb.Append(" → ");
                        }
                    }

                    detailsSb.Append(product);
                    detailsSb.AppendLine();
                }
            }
        }

        //-- Gathers --
        if (building.HasFunction(BuildingFunction.Gathering))
        {
            detailsSb.AppendLine();
            detailsSb.AppendLine(LocalizationManager.GetTranslation("Glossary/Building/Gathering", false));
            detailsSb.AppendLine(" -------------- ");

            foreach (var gatherResource in building.Gathering.GatherResources)
            {
                detailsSb.AppendLine(UISystem.CreateGlossaryResourceLink(gatherResource.Resource));
            }

            detailsSb.AppendLine();
        }

        //-- Mines --
        if (building.HasFunction(BuildingFunction.Mining))
        {
            detailsSb.AppendLine();
            detailsSb.AppendLine(LocalizationManager.GetTranslation("Glossary/Building/Mining", false));
            detailsSb.AppendLine(" -------------- ");

            // The header is always written for a mining building, but a resource line only when
            // the mined occupant is a plant with the Mining function.
            if (building.Mining.MiningOccupant.Type == OccupantType.Plant &&
                building.Mining.MiningOccupant.Plant.HasFunction(PlantFunction.Mining))
            {
                detailsSb.AppendLine(UISystem.CreateGlossaryResourceLink(building.Mining.MiningOccupant.Plant.Mining
                    .MiningResource));
            }

            detailsSb.AppendLine();
        }

        //-- Plantation --
        if (building.HasFunction(BuildingFunction.Plantation) &&
            building.HasFunction(BuildingFunction.Collection))
        {
            detailsSb.AppendLine();
            detailsSb.AppendLine(LocalizationManager.GetTranslation("Glossary/Building/Plantation", false));
            detailsSb.AppendLine(" -------------- ");

            foreach (var ps in building.Plantation.PlantSettings)
            {
                //Show seed resource and plant
                if (ps.RequireSeedResource)
                {
                    detailsSb.Append(UISystem.CreateGlossaryResourceLink(ps.Seed.Resource));

                    if (LocalizationManager.IsRight2Left)
                    {
                        detailsSb.Append(" ← ");
                    }
                    else
                    {
                        detailsSb.Append(" → ");
                    }

                    detailsSb.Append(ps.Occupant.Name.ToStringNoRTL());
                    detailsSb.AppendLine();
                }
                else
                {
                    //Show only plant
                    detailsSb.Append(ps.Occupant.Name.ToStringNoRTL());
                    detailsSb.AppendLine();
                }
            }

            detailsSb.AppendLine();
        }

        //--- Worker Work Resource ---
        if (building.WorkerRecharge.UseRecharge)
        {
            detailsSb.AppendLine();
            detailsSb.AppendLine(LocalizationManager.GetTranslation("Glossary/Building/WorkResource", false));
            detailsSb.AppendLine(" -------------- ");

            //Individual Worker resource
            var workerResource = building.WorkerRecharge.Resource;
            // Which field is used depends on the recharge type. A group is expanded to every
            // resource in it, with one link per line.
            if (building.WorkerRecharge.Type == ResourceType.Resource && workerResource != null)
            {
                detailsSb.AppendLine(UISystem.CreateGlossaryResourceLink(workerResource));
            }
            //Resource Group
            else if (building.WorkerRecharge.Type == ResourceType.ResourceGroup &&
                     building.WorkerRecharge.ResourceGroup != null)
            {
                var group = building.WorkerRecharge.ResourceGroup;
                var resources = Game.Settings.Resources.Where(r => r.IsInGroup(group.ID)).ToArray();
                foreach (var resourceSetting in resources)
                {
                    detailsSb.AppendLine(UISystem.CreateGlossaryResourceLink(resourceSetting));
                }
            }
        }

        //-- Storage --
        if (building.HasFunction(BuildingFunction.Storage))
        {
            detailsSb.AppendLine();
            detailsSb.AppendLine(LocalizationManager.GetTranslation("Glossary/Building/Storage", false));
            detailsSb.AppendLine(" -------------- ");

            for (var i = 0; i < building.Storage.Resources.Length; i++)
            {
                var resource = building.Storage.Resources[i];
                detailsSb.Append(UISystem.CreateGlossaryResourceLink(resource));
                // With one storage resource no line break is added inside the loop, and the
                // AppendLine after the loop ends that line. With several, each gets its own line,
                // followed by an extra blank one.
                if (building.Storage.Resources.Length > 1)
                {
                    detailsSb.AppendLine();
                }
            }

            detailsSb.AppendLine();
        }

        //--- Tools ---
        if (building.Tool.UseTool)
        {
            detailsSb.AppendLine();
            detailsSb.AppendLine(LocalizationManager.GetTranslation("Glossary/Building/Tool", false));
            detailsSb.AppendLine(" -------------- ");
            detailsSb.Append(UISystem.CreateGlossaryResourceLink(building.Tool.Tool));
            detailsSb.AppendLine();
        }

        detailsSb.AppendLine();

        var detailsString = detailsSb.ToString();
        detailsString = LocalizationManager.FixRTL_IfNeeded(detailsString);
        // A blank result is replaced with a single space before it is set on the label.
        if (string.IsNullOrEmpty(detailsString))
        {
            BuildingDetailsLabel.SetLocalizedString(" ");
        }
        else
        {
            BuildingDetailsLabel.SetLocalizedString(detailsString);
        }

        //Set last opened
        var buildingEntry = _buildingEntries.FirstOrDefault(r => r.Id == occupant.ID);
        if (buildingEntry != null)
        {
            SelectEntry(buildingEntry, scrollToEntry);
        }
    }
}
