/*
 * Builds a popup that offers up to two affordable research options, lets the player pick one, and
 * starts that research when Commit is pressed. InitChoices rebuilds the choice items each time the
 * popup is shown, filtering and ranking the research settings. The pick is held in
 * _selectedResearch, which this popup and its ResearchChoiceItem children both read and write.
 * Each frame, UpdateUi handles the cancel, commit and tech-tree buttons, then updates the items so
 * their toggle state follows the selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class NewResearchPopup : PopUpComponent
{
    public GameObject SelectDescription;

    public ExposedButton CancelButton;
    public ExposedButton CommitButton;

    public ExposedButton OpenTechTreeButton;

    public Transform ResearchChoiceParent;
    public ResearchChoiceItem ItemPrefab;

    public ExposedButtonListNavigator ChoiceNavigator;

    #region Runtime

    /// <summary>
    /// There is one shared selection. Items set it through SelectResearch, and every rebuild resets
    /// it to null.
    /// </summary>
    private ResearchSetting _selectedResearch;
    private List<ResearchChoiceItem> _choiceButtons;

    #endregion

    public override void Init(World world)
    {
        InitPopUp(-1, PopUpWindowOption.AutoPause | PopUpWindowOption.AllClosed | PopUpWindowOption.Unclosable);
        base.Init(world);
        InitChoices(world);

        // Init builds the choices once and then starts hidden; each later show rebuilds them.
        Show(world, false);
    }

    public void SelectResearch(ResearchSetting setting)
    {
        _selectedResearch = setting;
    }

    public bool IsResearchSelected(ResearchSetting setting)
    {
        return _selectedResearch == setting;
    }

    #region UI

    public override void Show(World world, bool show)
    {
        base.Show(world, show);

        if (show && CanShow())
        {
            InitChoices(world);
        }
    }

    private void InitChoices(World world)
    {
        // Navigator entries and old item objects are removed first, so repeated shows never stack
        // duplicate choices.
        ChoiceNavigator.Children.Clear();

        foreach (var child in ResearchChoiceParent.transform)
        {
            Destroy(((Transform) child).gameObject);
        }

        _choiceButtons = new List<ResearchChoiceItem>();
        _selectedResearch = null;
        var index = -1;

        // A setting qualifies only if it has a category, the research state reports it ready, and
        // its cost is no more than the knowledge held.
        var possibleResearch = Game.Settings.ResearchSettings.Where(r =>
        {
            return r.Category != ResearchCategory.None &&
                   world.Research.IsReadyToBeResearched(r) &&
                   world.Research.KnowledgeAmount >= r.KnowledgeCost;
        }).ToList();
        // Lower RecommendationOrder comes first, with ties broken by lower ResearchTier. For
        // example, (5, tier 2), (200, tier 0), (5, tier 1) sorts to (5,1), (5,2), (200,0).
        possibleResearch.Sort(SortResearchForRecommendation);

        if (possibleResearch.Count > 0)
        {
            SelectDescription.SetActive(possibleResearch.Count >= 2);

            for (var i = 0; i < Mathf.Min(2, possibleResearch.Count); i++)
            {
                var choiceItem = Instantiate(ItemPrefab, ResearchChoiceParent);
                // Only the first item can be flagged as recommended, and only when its order is
                // below 100 and hints are on. A recommended item calls SelectResearch inside Init,
                // so the check below sees a selection right away.
                choiceItem.Init(world, this, possibleResearch[i], i == 0 && possibleResearch[i].RecommendationOrder < 100 && Game.CurrentSaveFile.DifficultyMode.ShowResearchHints);
                if (_selectedResearch != null && index < 0)
                {
                    index = i;
                }

                _choiceButtons.Add(choiceItem);
                ChoiceNavigator.Children.Add(choiceItem.Button);
            }

            Navigator.Init();
            ChoiceNavigator.Init();
            ChoiceNavigator.SelectChild(_selectedResearch != null ? index : 0, false);
        }
        else
        {
            // With nothing affordable, the popup hides itself; passing false means Show does not
            // rebuild again.
            Show(world, false);
        }
    }

    private int SortResearchForRecommendation(ResearchSetting a, ResearchSetting b)
    {
        var compareVal = a.RecommendationOrder.CompareTo(b.RecommendationOrder);
        if (compareVal != 0)
        {
            return compareVal;
        }
        return a.ResearchTier.CompareTo(b.ResearchTier);
    }

    public override void UpdateUi(World world)
    {
        if (!IsShown())
        {
            return;
        }
        base.UpdateUi(world);

        CommitButton.interactable = _selectedResearch != null;

        if (CancelButton.Pressed())
        {
            Show(world, false);
        }

        if (CommitButton.Pressed())
        {
            Show(world, false);
            ResearchSystem.StartResearch(world, _selectedResearch);
        }

        if (OpenTechTreeButton.Pressed())
        {
            Show(world, false);
            UISystem.ShowTechTree(world, true);
        }

        // The list is null until InitChoices has run once.
        if (_choiceButtons != null)
        {
            foreach (var item in _choiceButtons)
            {
                item.UpdateUi(world);
            }
        }
    }

    #endregion
}
