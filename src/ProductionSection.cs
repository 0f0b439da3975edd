/*
 * Builds the production panel for a completed production building and keeps the building's
 * selected product in step with the player's choice. Init fills the product chooser first, because
 * that step can rewrite the occupant's stored product index, which the material boxes and humidity
 * display then read. Each UpdateUi polls the chooser; when its selection differs from the stored
 * index, the production is switched and both dependent parts are rebuilt. The same update
 * refreshes progress, each ingredient's stock against its need, the output fill and the heartbeat
 * and poop animations.
 */
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ProductionSection : DetailDisplaySectionOccupant
{
    public ValueChooser ProductChooser;
    public ProgressBar Progress;
    public Transform InputMaterials;
    public ResourceBox InputMaterialsPrefab;
    public ResourceBox OutputMaterial;
    public GameObject ProductionProgressSection;
    public GameObject HeartbeatBox;
    public Animator HeartbeatAnimator;
    public TextMeshProUGUI HeartbearFrequencyLabel;
    public GameObject PoopBox;
    public Animator PoopAnimator;
    [Space]
    public HumidityDisplay HumidityWorkSpeedDisplay;

    /// <summary>
    /// The order matters: FillProductChooser may overwrite Production_ProductionIndex when the
    /// stored product is filtered out or only one is left, and the next two calls build their UI
    /// from that index.
    /// </summary>
    public override void Init(World world, FieldOccupant occupant)
    {
        base.Init(world, occupant);

        FillProductChooser(world, occupant);
        UpdateMaterials(world, occupant);
        UpdateWorkSpeedUis(world, occupant);
    }

    /// <summary>
    /// Lists the products that are neither research-locked nor hidden. The loop counter i is the
    /// position in the settings array and is stored in ProductInfo, while index counts only listed
    /// entries and gives the chooser position. Example: products [A, B locked, C] with stored index
    /// 2 list as [A, C], so C is found at list position 1 and selectedIndex becomes 1.
    /// </summary>
    unsafe void FillProductChooser(World world, FieldOccupant occupant)
    {
        var products = new List<ProductInfo>();
        var selectedIndex = -1;

        var index = 0;
        for (var i = 0; i < occupant.Settings.Building.Production.Products.Length; i++)
        {
            var item = occupant.Settings.Building.Production.Products[i];
            if (item.NeedsResearch && !world.Research.IsUnlocked(item.RequiredResearch))
                continue;

            if (item.IsHidden) continue;

            var info = new ProductInfo(item.ProductName.ToString(), (byte) i);
            products.Add(info);

            if (occupant.Cold->Production_ProductionIndex == info.Index)
                selectedIndex = index;

            index++;
        }

        // When the stored product was filtered out, this falls back to the first list position.
        if (selectedIndex < 0)
            selectedIndex = 0;

        // With one choice or none, the chooser is hidden and the occupant is set to the only
        // visible product, or to product 0 when none is visible.
        if (products.Count <= 1)
        {
            ProductChooser.gameObject.SetActive(false);
            occupant.Cold->Production_ProductionIndex = products.Count == 1 ? products[0].Index : (byte) 0;
            return;
        }

        ProductChooser.gameObject.SetActive(true);
        ProductChooser.Init("MainScene/DetailDisplay/Production/Product", products);
        ProductChooser.SetSelectedIndex(selectedIndex);
    }

    /// <summary>
    /// Rebuilds the ingredient boxes from scratch and shows or hides the output, heartbeat and poop
    /// boxes for the stored product; byte.MaxValue in the stored index is handled as no product at
    /// all.
    /// </summary>
    unsafe void UpdateMaterials(World world, FieldOccupant occupant)
    {
        // Passing true includes inactive boxes, so boxes from a hidden container are removed too.
        var oldMaterials = InputMaterials.GetComponentsInChildren<ResourceBox>(true);
        foreach (var material in oldMaterials)
        {
            Destroy(material.gameObject);
        }

        if (occupant.Cold->Production_ProductionIndex != byte.MaxValue)
        {
            var settings = occupant.Settings.Building.Production.Products[occupant.Cold->Production_ProductionIndex];
            
            // The ingredient container is hidden for a product with no ingredients, but the loop
            // below still runs and creates nothing.
            InputMaterials.gameObject.SetActive(settings.Ingredients.Length > 0);

            foreach (var input in settings.Ingredients)
            {
                var materialBox = Instantiate(InputMaterialsPrefab, InputMaterials);
                materialBox.InitCustomAmount(world, input.Resource.ResourceID, input.Amount);
            }

            // The output box only appears when the product type has the Resource flag; other
            // product types show no output amount.
            if (settings.Type.HasFlag(BuildingProductionSettings.ProductionType.Resource))
            {
                OutputMaterial.gameObject.SetActive(true);
                OutputMaterial.InitCustomAmount(world, settings.Product.ResourceID, settings.ProductCount);
            }
            else
            {
                OutputMaterial.gameObject.SetActive(false);
            }

            // Heartbeat and poop boxes are mutually exclusive and both stay hidden for manual
            // production or any other update type.
            if (settings.ProductionAutomatic)
            {
                if (settings.UpdateType == WorkUpdateType.Heartbeat)
                {
                    HeartbeatBox.SetActive(true);
                    PoopBox.SetActive(false);
                }
                else if (settings.UpdateType == WorkUpdateType.Poop)
                {
                    PoopBox.SetActive(true);
                    HeartbeatBox.SetActive(false);
                }
                else
                {
                    HeartbeatBox.SetActive(false);
                    PoopBox.SetActive(false);
                }
            }
            else
            {
                HeartbeatBox.SetActive(false);
                PoopBox.SetActive(false);
            }
        }
        else
        {
            // UpdateUi turns ProductionProgressSection back on at every call, so hiding it here
            // only holds until the next update.
            OutputMaterial.gameObject.SetActive(false);
            InputMaterials.gameObject.SetActive(false);
            ProductionProgressSection.SetActive(false);
            HeartbeatBox.SetActive(false);
            PoopBox.SetActive(false);
        }
    }

    /// <summary>
    /// Returns early without touching the humidity display when no current production item is
    /// found, so it keeps whatever visibility it had.
    /// </summary>
    void UpdateWorkSpeedUis(World world, FieldOccupant occupant)
    {
        if (!FieldOccupantUtil.GetCurrentProductionItem(occupant, out var prodItem)) return;

        if (prodItem.HasWorkSpeedMultiplierType(BuildingProductionSettings.WorkSpeedMultiplierType.Humidity))
        {
            HumidityWorkSpeedDisplay.gameObject.SetActive(true);
            HumidityWorkSpeedDisplay.Init(world, occupant);
        }
        else
        {
            HumidityWorkSpeedDisplay.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Runs every refresh. The chooser is only polled while it is shown, which FillProductChooser
    /// decides from the number of listed products.
    /// </summary>
    public override unsafe void UpdateUi(World world, FieldOccupant occupant)
    {
        if (ProductChooser.gameObject.activeInHierarchy)
        {
            ProductChooser.UpdateUi();
            var info = ProductChooser.GetSelectedValue() as ProductInfo;
            // A null selection or one equal to the stored index does nothing, so the switch and
            // the rebuild happen once per change rather than every frame.
            if (info != null && occupant.Cold->Production_ProductionIndex != info.Index)
            {
                FieldOccupantSystem.SwitchProduction(world, occupant, info.Index);
                UpdateMaterials(world, occupant);
                UpdateWorkSpeedUis(world, occupant);
            }
        }

        if (HumidityWorkSpeedDisplay.gameObject.activeInHierarchy)
        {
            HumidityWorkSpeedDisplay.UpdateUi(world, occupant);
        }
        
        ProductionProgressSection.SetActive(true);
        
        // Progress only counts when the current work is production. Example: Percentage 0.42 gives
        // 42 on the 0 to 100 bar; any other work type gives 0.
        var percent = occupant.Cold->Work.Type == WorkType.Production ? (int)(occupant.Cold->Work.Percentage * 100) : 0;

        Progress.UpdateUi($"{LocalizationManager.GetTermTranslation("MainScene/DetailDisplay/Production/Production")}", 100, percent);

        if (occupant.Cold->Production_ProductionIndex != byte.MaxValue)
        {
            var inputBoxes = InputMaterials.GetComponentsInChildren<ResourceBox>(transform);
            var settings = occupant.Settings.Building.Production.Products[occupant.Cold->Production_ProductionIndex];
            for (var i = 0; i < settings.Ingredients.Length; i++)
            {
                // Box i is paired with ingredient i, relying on UpdateMaterials having created the
                // boxes in ingredient order.
                var box = inputBoxes[i];
                var ingredient = settings.Ingredients[i];

                var slot = *world.ResourceSlot(ingredient.Resource.ResourceID, occupant.Position);
                // Stock short of the need shows both numbers, stock at or above it shows only the
                // need. Example: 3 of 5 shows "3/5"; 7 of 5 shows "5".
                if (slot.Amount < ingredient.Amount)
                {
                    box.UpdateAmount($"{slot.Amount}/{ingredient.Amount}");
                }
                else
                {
                    box.UpdateAmount($"{ingredient.Amount}");
                }

                box.UpdateFill(ingredient.Amount, slot.Amount);
            }

            // The trigger fires only in the update whose world time equals the last poop time, so
            // each event plays the animation once.
            if (world.Animal.LastPoopTime == world.Time.Time)
            {
                PoopAnimator.SetTrigger("Heartbeat");
            }

            if (HeartbeatBox.activeInHierarchy)
            {
                var text = LocalizationManager.GetTranslation("Common/Time/BeatPerMinuteUnit");
                // The heartbeat stat is formatted with one decimal, e.g. 72.36 becomes "72.4".
                LocalizationManager.ApplyLocalizationParams(ref text, "Value", world.Animal.Stats[(int)AnimalSystem.Heartbeat].ToString("#.0"));
                text = LocalizationManager.FixRTL_IfNeeded(text);
                HeartbearFrequencyLabel.text = text;
            }

            if (world.Animal.LastHeartbeatTime == world.Time.Time)
            {
                HeartbeatAnimator.SetTrigger("Heartbeat");
            }
            
            // The output fill is all or nothing: full as soon as work has any progress, empty at
            // zero.
            OutputMaterial.UpdateFill(1, occupant.Cold->Work.Percentage > 0 ? 1 : 0);
        }
    }

    /// <summary>
    /// Navigation is needed only when there is a product to choose.
    /// </summary>
    public override bool UseNavigator()
    {
        return ProductChooser.IsActive();
    }

    public override bool ShouldBeVisible(World world, FieldOccupant occupant)
    {
        if (occupant.Settings.Type == OccupantType.Building && occupant.State == FieldOccupantState.Complete)
        {
            if (occupant.HasFunction(BuildingFunction.Production))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Pairs a product's display name with its position in the settings array; ToString returns the
    /// name, so text rendering of the object shows the product.
    /// </summary>
    class ProductInfo
    {
        public byte Index;
        public string Name;

        public ProductInfo(string name, byte index)
        {
            Index = index;
            Name = name;
        }
        
        public override string ToString()
        {
            return Name;
        }
    }
}
