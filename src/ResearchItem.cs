using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// One research in the tech tree: name, state and cost. Pressing it starts a research that is
/// ready (asking first when it would replace a running one) or queues a locked one behind its
/// requirements.
/// </summary>
public class ResearchItem : MonoBehaviour
{
    public ExposedButton Button;
    public TextMeshProUGUI NameLabel;
    public TextMeshProUGUI StateLabel;
    public TextMeshProUGUI CostLabel;
    public Image Icon;
    public GameObject ResearchedMarker;
    public GameObject QueuedMarker;

    public TranslationTerm ResearchedTerm = new TranslationTerm("MainScene/ResearchTree/Researched");
    public TranslationTerm InProgressTerm = new TranslationTerm("MainScene/ResearchTree/InProgress");
    public TranslationTerm AvailableTerm = new TranslationTerm("MainScene/ResearchTree/Available");
    public TranslationTerm LockedTerm = new TranslationTerm("MainScene/ResearchTree/Locked");
    public TranslationTerm QueuedTerm = new TranslationTerm("MainScene/ResearchTree/Queued");
    public TranslationTerm ReplaceResearchTerm = new TranslationTerm("MainScene/ResearchTree/ReplaceResearch");

    public ResearchSetting Setting { get; private set; }

    /// <summary>
    /// Set each frame while this item is hovered or selected; the window scrolls to it on gamepad.
    /// </summary>
    [System.NonSerialized]
    public bool IsChildTechHovered;

    private ResearchWindow _window;

    public void Init(World world, ResearchWindow window, ResearchSetting setting)
    {
        _window = window;
        Setting = setting;
        // Named after the research so the item can be found by its path.
        name = setting.name;
        HelperMethods.SetLocalizedString(NameLabel, setting.GetName());
        Icon.sprite = setting.GetIcon();
        CostLabel.text = setting.KnowledgeCost.ToString();
        CostLabel.gameObject.SetActive(setting.KnowledgeCost > 0);

        var tooltip = Button.GetTooltip();
        if (tooltip != null)
        {
            tooltip.SetTooltip(setting.GetDescription());
        }
        UpdateUi(world);
    }

    public void UpdateLineHover(World world)
    {
        bool selected = EventSystem.current != null && EventSystem.current.currentSelectedGameObject == Button.gameObject;
        if (Button.IsHover() || selected)
        {
            IsChildTechHovered = true;
        }
    }

    public void UpdateUi(World world)
    {
        var research = world.Research;
        bool unlocked = research.IsUnlocked(Setting);
        bool current = research.CurrentResearch == Setting;
        bool ready = research.IsReadyToBeResearched(Setting);
        bool queued = research.FutureResearch.Contains(Setting);

        string state;
        if (unlocked)
            state = ResearchedTerm.ToString();
        else if (current)
            state = $"{InProgressTerm} {(research.ResearchPercentage * 100f):F0}%";
        else if (queued)
            state = QueuedTerm.ToString();
        else if (ready)
            state = AvailableTerm.ToString();
        else
            state = LockedTerm.ToString();
        HelperMethods.SetLocalizedString(StateLabel, state);

        ResearchedMarker.SetActive(unlocked);
        QueuedMarker.SetActive(queued);
        Button.Toggle(current);
        Button.interactable = !unlocked && !current;

        if (!Button.Pressed() || unlocked || current)
        {
            return;
        }

        if (ready && research.KnowledgeAmount >= Setting.KnowledgeCost)
        {
            // Switching away from a research that has begun loses its progress, so it is
            // confirmed first.
            if (research.CurrentResearch != null && research.CurrentResearchStarted)
            {
                var setting = Setting;
                _window.ResearchConfirmationDialog.Show(ReplaceResearchTerm.ToString(), setting.GetName(), yes =>
                {
                    if (yes)
                    {
                        ResearchSystem.StartResearch(world, setting);
                    }
                });
            }
            else
            {
                ResearchSystem.StartResearch(world, Setting);
            }
        }
        else if (!ready)
        {
            // A second press takes a locked research out of the queue again.
            if (queued)
                research.FutureResearch.Remove(Setting);
            else
                research.FutureResearch.Add(Setting);
        }
    }
}
