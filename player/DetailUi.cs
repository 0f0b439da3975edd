using System;
using UnityEngine;

namespace Player
{
    /// <summary>
    /// The sections of the details panel, one child each below its section container, in the order
    /// the panel lists them: a selected building, plant or stack shows those whose ShouldBeVisible
    /// holds, a selected worker the worker sections. (The creature's mission section is added by
    /// CreatureUi.)
    /// </summary>
    public static class DetailUi
    {
        private static readonly Type[] Sections =
        {
            typeof(TitleSectionOccupant), typeof(StatusSection), typeof(WorkProgressSection), typeof(CleanConstructionSiteSection),
            typeof(MaterialGatherSection), typeof(DamagedSection), typeof(WorkerSection), typeof(WorkerManagementSection),
            typeof(ProductionSection), typeof(GathererSection), typeof(PlantationSection), typeof(PlantationWorkSection),
            typeof(PlotSection), typeof(StorageSection), typeof(ResourceSection), typeof(HousingSection), typeof(ClimateControlSection),
            typeof(ToolSection), typeof(ResearchSection), typeof(ScavengerSection), typeof(ShowAnimalButtonSection),
            typeof(PlantTemperatureSection), typeof(DeconstructSection),
            typeof(TitleSectionWorker), typeof(WorkerStatusSection), typeof(WorkerNeedsSection), typeof(WorkerHousingSection),
            typeof(WorkerWorkplaceSection),
        };

        public static void Build(UIRoot uiRoot)
        {
            DetailDisplay detail = uiRoot.DetailDisplay;
            if (detail == null)
            {
                detail = new GameObject("DetailDisplay").AddComponent<DetailDisplay>();
                detail.transform.SetParent(uiRoot.transform, false);
                EngineHost.SetField(uiRoot, "DetailDisplay", detail);
            }
            Transform container = EngineHost.Fill(detail).SectionContainer;
            foreach (Type section in Sections)
            {
                GameObject child = new GameObject(section.Name);
                child.transform.SetParent(container, false);
                Component added = child.AddComponent(section);
                // A worker's workplace button, carried resource and charges sit in the parts the
                // section hides without them.
                if (added is WorkerWorkplaceSection workplace)
                {
                    EngineHost.Fill(workplace).WorkplaceButton.transform.SetParent(workplace.WorkPlaceParent.transform, false);
                    workplace.CarryingResource.transform.SetParent(workplace.CarryResourceParent.transform, false);
                    workplace.ChargesDisplay.transform.SetParent(workplace.ChargesParent.transform, false);
                }
                // A workplace's worker icons tell their state in a tooltip.
                if (added is WorkerSection workers)
                {
                    WorkerIcon icon = EngineHost.Fill(workers).WorkerIconPrefab;
                    EngineHost.Fill(icon).Button.gameObject.AddComponent<UITooltip>();
                    icon.Button.gameObject.AddComponent<UnityEngine.UI.Image>();
                    icon.EnabledToolTip = new TranslationTerm("MainScene/DetailDisplay/WorkerIcon/Enabled");
                    icon.EmptyToolTip = new TranslationTerm("MainScene/DetailDisplay/WorkerIcon/Empty");
                    icon.EmptyDisabledToolTip = new TranslationTerm("MainScene/DetailDisplay/WorkerIcon/EmptyDisabled");
                    icon.DisabledToolTip = new TranslationTerm("MainScene/DetailDisplay/WorkerIcon/Disabled");
                    icon.PartialToolTip = new TranslationTerm("MainScene/DetailDisplay/WorkerIcon/Partial");
                    icon.PoisonedToolTip = new TranslationTerm("MainScene/DetailDisplay/WorkerIcon/Poisoned");
                    icon.BadlyPoisonedToolTip = new TranslationTerm("MainScene/DetailDisplay/WorkerIcon/BadlyPoisoned");
                }
                // A worker's needs show one display per need type.
                if (added is WorkerNeedsSection needs)
                {
                    needs.NeedUiElements = Array.ConvertAll((NeedType[])Enum.GetValues(typeof(NeedType)), need =>
                    {
                        GameObject display = new GameObject(need.ToString());
                        display.transform.SetParent(child.transform, false);
                        return display.AddComponent<NeedDisplay>();
                    });
                }
            }
        }
    }
}
