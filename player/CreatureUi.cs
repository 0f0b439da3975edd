using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    /// <summary>
    /// What the main scene sets up for the creature's UI beyond the serialized-reference rule: the
    /// mission section of the building details (one button per mission of a mission building), the
    /// prefabs the missions send to the creature (thrown food, the doctor balloon), the status rings'
    /// critical notices and tooltips, and the tooltip target of the top bar's status-effect icons.
    /// </summary>
    public static class CreatureUi
    {
        public static void Build(UIRoot uiRoot, Settings settings)
        {
            settings.AnimalStatSettings.FoodThrowPrefab = Prefab<OnbuFoodThrow>("FoodThrowPrefab");
            settings.AnimalStatSettings.DoctorBallonPrefab = Prefab<OnbuDoctorBalloon>("DoctorBalloonPrefab");

            // The building details list their sections below the section container; the mission
            // buildings of data/ show their missions there (ShowInStrategyView).
            DetailDisplay detail = uiRoot.DetailDisplay;
            if (detail == null)
            {
                detail = Child<DetailDisplay>(uiRoot.transform, "DetailDisplay");
                EngineHost.SetField(uiRoot, "DetailDisplay", detail);
            }
            Child<AnimalMissionSection>(EngineHost.Fill(detail).SectionContainer, "AnimalMissionSection");

            AnimalStatusDisplay status = uiRoot.AnimalStatusDisplay;
            if (status == null)
            {
                status = Child<AnimalStatusDisplay>(uiRoot.transform, "AnimalStatusDisplay");
                EngineHost.SetField(uiRoot, "AnimalStatusDisplay", status);
            }
            EngineHost.Fill(status);
            Ring(status.Health, settings, "OnbuReactionLowHealth", "Health");
            Ring(status.Poison, settings, "OnbuReactionPoisoned", "Poison");
            Ring(status.Energy, settings, "OnbuReactionSleepy", "Energy");
            Ring(status.Hunger, settings, "OnbuHungerCritical", "Hunger");

            // An effect's icon shows its description as the tooltip of its gamepad tooltip.
            TopBarDisplay topBar = uiRoot.TopBarDisplay;
            if (topBar == null)
            {
                topBar = Child<TopBarDisplay>(uiRoot.transform, "TopBarDisplay");
                EngineHost.SetField(uiRoot, "TopBarDisplay", topBar);
            }
            StatusEffectUi effect = EngineHost.Fill(topBar).StatusEffectPrefab;
            EngineHost.Fill(EngineHost.Fill(effect).GamepadTooltip).ToolTip.gameObject.AddComponent<Image>();
            effect.gameObject.AddComponent<Image>();
        }

        /// <summary>
        /// A ring warns with the notification of data/ when its stat turns critical, and its tooltip
        /// (a pointer target) shows the stat's value.
        /// </summary>
        private static void Ring(AnimalStatusRing ring, Settings settings, string notification, string stat)
        {
            ring.Notification = settings.NotificationSettings.First(n => n.name == notification);
            UITooltip tooltip = EngineHost.Fill(ring).ToolTip;
            tooltip.TooltipTerm = new TranslationTerm("MainScene/AnimalStatus/" + stat);
            tooltip.gameObject.AddComponent<Image>();
        }

        /// <summary>A prefab: an inactive object outside the UI that Instantiate copies.</summary>
        private static T Prefab<T>(string name) where T : Component
        {
            GameObject gameObject = new GameObject(name);
            gameObject.SetActive(false);
            return gameObject.AddComponent<T>();
        }

        private static T Child<T>(Transform parent, string name) where T : Component
        {
            GameObject gameObject = new GameObject(name);
            gameObject.transform.SetParent(parent, false);
            return gameObject.AddComponent<T>();
        }
    }
}
