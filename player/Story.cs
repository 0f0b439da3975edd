using System.Linq;
using I2.Loc;
using TMPro;
using UnityEngine;

namespace Player
{
    /// <summary>
    /// The story and help panels of the main scene as the scene sets them up: the tutorial's start
    /// slides, the glossary's three detail panes, the endings that a finished monument shows (with
    /// their music), and the endings after the creature died, which unlock the "Monument" research
    /// of data/.
    /// </summary>
    public static class Story
    {
        private static readonly string[] TutorialSlides = { "Tutorial/StartSlides/Welcome", "Tutorial/StartSlides/Creature", "Tutorial/StartSlides/Village" };

        /// <summary>Arranges the panels (made here unless the UI root's references were already filled).</summary>
        public static void Build(UIRoot uiRoot, Settings settings)
        {
            Transform parent = uiRoot.transform;

            TutorialDisplay tutorial = uiRoot.TutorialDisplay != null ? uiRoot.TutorialDisplay : Child<TutorialDisplay>(parent, "TutorialDisplay");
            tutorial.StartSlides = TutorialSlides.Select(t => new TranslationTerm(t)).ToArray();
            EngineHost.SetField(uiRoot, "TutorialDisplay", tutorial);

            ArrangeGlossary(EngineHost.Fill(uiRoot.Glossary));

            // The monument that finishes each ending. The panel opens Delay seconds after it is
            // done; that time is counted only while the end music's first layer (data/) lasts.
            GameEndPanel gameEnd = uiRoot.GameEndPanel != null ? uiRoot.GameEndPanel : Child<GameEndPanel>(parent, "GameEndPanel");
            gameEnd.Delay = 2f;
            gameEnd.EndMusic = EngineHost.LoadAsset<MusicSetting>("EndMusic");
            gameEnd.CooperationEnding = new GameEndPanel.EndingMonumentSetting { MonumentSetting = Monument(settings, "SurvivalMonument"), Slides = Slides(gameEnd.transform, "Cooperation", 2) };
            gameEnd.OnbuEnding = new GameEndPanel.EndingMonumentSetting { MonumentSetting = Monument(settings, "OnbuMonument"), Slides = Slides(gameEnd.transform, "Onbu", 2) };
            gameEnd.PeopleEnding = new GameEndPanel.EndingMonumentSetting { MonumentSetting = Monument(settings, "VillagerMonument"), Slides = Slides(gameEnd.transform, "People", 2) };
            EngineHost.SetField(uiRoot, "GameEndPanel", gameEnd);

            // Whichever ending the dead creature's panel picks, its last slide unlocks the research
            // that lets the village build the monuments.
            ResearchSetting monumentResearch = settings.ResearchSettings.First(r => r.name == "Monument");
            DeadOnbuPanel deadOnbu = uiRoot.DeadOnbuPanel != null ? uiRoot.DeadOnbuPanel : Child<DeadOnbuPanel>(parent, "DeadOnbuPanel");
            deadOnbu.CooperationEnding = new DeadOnbuPanel.EndingResearchSetting { MonumentResearchSetting = monumentResearch, Slides = Slides(deadOnbu.transform, "DeadCooperation", 1) };
            deadOnbu.OnbuEnding = new DeadOnbuPanel.EndingResearchSetting { MonumentResearchSetting = monumentResearch, Slides = Slides(deadOnbu.transform, "DeadOnbu", 1) };
            deadOnbu.PeopleEnding = new DeadOnbuPanel.EndingResearchSetting { MonumentResearchSetting = monumentResearch, Slides = Slides(deadOnbu.transform, "DeadPeople", 1) };
            EngineHost.SetField(uiRoot, "DeadOnbuPanel", deadOnbu);
        }

        /// <summary>Each detail pane holds its texts and pictures, so only the pane of the shown entry is on the screen.</summary>
        private static void ArrangeGlossary(GlossaryDisplay glossary)
        {
            foreach (Component c in new Component[] { glossary.TitleLabel, glossary.DescriptionLabel, glossary.Image })
                c.transform.SetParent(glossary.EntryParent.transform, false);
            foreach (Component c in new Component[] { glossary.ResourceTitleLabel, glossary.ResourceDescriptionLabel, glossary.ResourceDetailsLabel, glossary.ResourceImage })
                c.transform.SetParent(glossary.ResourceParent.transform, false);
            foreach (Component c in new Component[] { glossary.BuildingTitleLabel, glossary.BuildingDescriptionLabel, glossary.BuildingDetailsLabel, glossary.BuildingImage, glossary.BuildingConstructionCostGrid })
                c.transform.SetParent(glossary.BuildingParent.transform, false);
        }

        private static OccupantSettings Monument(Settings settings, string name)
        {
            return settings.OccupantSettings.First(o => o.name == name);
        }

        /// <summary>The slides of an ending: one hidden object each, with its text (Ending/&lt;name&gt;/&lt;n&gt;).</summary>
        private static GameObject[] Slides(Transform parent, string ending, int count)
        {
            GameObject[] slides = new GameObject[count];
            for (int i = 0; i < count; i++)
            {
                TextMeshProUGUI text = Child<TextMeshProUGUI>(parent, ending + "Slide" + (i + 1));
                text.text = LocalizationManager.GetTranslation($"Ending/{ending}/{i + 1}");
                slides[i] = text.gameObject;
                slides[i].SetActive(false);
            }
            return slides;
        }

        private static T Child<T>(Transform parent, string name) where T : Component
        {
            GameObject gameObject = new GameObject(name);
            gameObject.transform.SetParent(parent, false);
            return gameObject.GetComponent<T>() ?? gameObject.AddComponent<T>();
        }
    }
}
