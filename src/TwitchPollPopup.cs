/*
 * Runs a timed chat poll. Show starts the poll through TwitchManager, creates one bar per option,
 * and records start, end and close times in real time. UpdateUi counts the timer down and
 * refreshes the vote bars. When voting ends it picks a winner, reports it to the callback, and
 * highlights it for WinnerTime seconds before closing. Cancel reports false with index -1 and ends
 * the poll.
 */
using I2.Loc;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TwitchPollPopup : PopUpComponent
{
    public TextMeshProUGUI TitleLabel;
    public TextMeshProUGUI TimerLabel;
    public TwitchPollChoiceBar PollProgressPrefab;
    public Transform ChoicesParent;
    public Image TimerBar;
    public ExposedButton CancelButton;
    public Transform Timer;

    private System.Action<bool, int> _action;

    private float _startTime;
    private float _endTime;
    private float _closeTime;

    private List<string> _options;
    private List<TwitchPollChoiceBar> _choiceProgress;

    private bool _highlight;
    /// <summary>
    /// Running maximum of votes seen and the index of its option during this poll; both are reset
    /// in Show.
    /// </summary>
    private int _heighestIndex;
    private int _heighestVote;

    public float WinnerTime = 3.0f;

    public override void Init(World world)
    {
        InitPopUp(-1, PopUpWindowOption.Stackable | PopUpWindowOption.AutoPause | PopUpWindowOption.AutoCloseOther | PopUpWindowOption.Unclosable | PopUpWindowOption.LockAllKeys);
        base.Init(world);
        Show(world, false);
    }

    public void Show(World world, string title, List<string> options, float timer, System.Action<bool, int> resultAction)
    {
        Show(world, true);
        Timer.gameObject.SetActive(true);

        // title
        HelperMethods.SetLocalizedString(TitleLabel, title);

        // callback
        _action = resultAction;

        _startTime = Time.realtimeSinceStartup;
        _endTime = _startTime + timer;
        // Example: Show at 100 s with a 30 s timer and the default 3 s WinnerTime ends voting at
        // 130 and closes the popup at 133.
        _closeTime = _endTime + WinnerTime;
        _highlight = false;
        _heighestIndex = -1;
        _heighestVote = 0;
        _options = options;

        TimerLabel.text = timer.ToString("F0");
        CancelButton.gameObject.SetActive(true);

        // FillOptions reads _options, so _options must be set first.
        FillOptions();

        TwitchManager.Instance.StartPoll(options);
    }

    void FillOptions()
    {
        _choiceProgress = new List<TwitchPollChoiceBar>();
        // Old bars are destroyed and one new bar is made per option, so _choiceProgress indices
        // match _options.
        foreach (Transform child in ChoicesParent)
        {
            Destroy(child.gameObject);
        }
        foreach (string option in _options)
        {
            TwitchPollChoiceBar newInst = Instantiate(PollProgressPrefab, ChoicesParent);
            _choiceProgress.Add(newInst);
        }
    }

    public override void UpdateUi(World world)
    {
        if (IsShown() == false) return;

        CancelButton.interactable = true;

        if (CancelButton.Pressed())
        {
            _action(false, -1);
            TwitchManager.Instance.EndPoll();
            Show(world, false);
        }

        float time = Time.realtimeSinceStartup - _startTime;
        float length = _endTime - _startTime;
        // Fraction of voting time that has passed; at 1 or more, voting is over.
        float timeScale = 1.0f / length * time;
        if (timeScale < 1.0f)
        {
            TimerBar.fillAmount = 1.0f - timeScale;
            TimerLabel.text = (length - time).ToString("F0");

            int totalVotes = TwitchManager.Instance.GetTotalVotes();
            // Clamped to at least 1 so the bars can divide by it before any vote arrives.
            totalVotes = Mathf.Max(1, totalVotes);

            for (int i = 0; i < _choiceProgress.Count; i++)
            {
                TwitchPollChoiceBar progress = _choiceProgress[i];
                string option = _options[i];
                int votes = TwitchManager.Instance.GetVotes(option);
                progress.UpdateUi(option, totalVotes, votes);
                // Using strictly greater keeps the earlier option when two options tie.
                if (votes > _heighestVote)
                {
                    _heighestVote = votes;
                    _heighestIndex = i;
                }
            }
        }
        if ((timeScale >= 1.0f && !_highlight))
        {
            int selected;
            int totalVotes = TwitchManager.Instance.GetTotalVotes();
            // With no votes, or when the leading share equals an even split across all options, a
            // random option is chosen. Example: three options with 2 votes each give 2/6, which
            // equals 1/3, so the pick is random. Votes of 3, 3 and 0 give 0.5, so the earlier
            // leader wins.
            if (totalVotes == 0 || System.Math.Abs(((float)_heighestVote / (float)totalVotes) - 1.0f / ((float)_options.Count)) < Mathf.Epsilon)
            {
                selected = UnityEngine.Random.Range(0, _options.Count);
            }
            else
            {
                selected = _heighestIndex;
            }
            _action(true, selected);
            TwitchManager.Instance.EndPoll();
            _choiceProgress[selected].ShowWinner(true);
            // _highlight makes this block run only once; later frames only wait for the close
            // time.
            _highlight = true;
            CancelButton.gameObject.SetActive(false);
            Timer.gameObject.SetActive(false);
        }
        else if (timeScale >= 1.0f && _highlight)
        {
            if (Time.realtimeSinceStartup > _closeTime)
            {
                Show(world, false);
            }
        }
    }

    public override void Show(World world, bool show)
    {
        if (show == IsShown()) return;

        if (!show)
        {
            // Every closing path ends the poll here, including the close after the winner is
            // shown.
            TwitchManager.Instance.EndPoll();
        }

        base.Show(world, show);
    }

    public void Toggle(World world)
    {
        Show(world, !IsShown());
    }



}
