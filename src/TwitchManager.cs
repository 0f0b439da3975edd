using System;
using System.Collections.Generic;
using Twitch;

/// <summary>
/// The game's link to Twitch: sign-in (started from the Twitch settings tab), the broadcaster's
/// info, the recent chat (viewer names for workers) and viewer polls counted from chat. A viewer
/// votes by writing an option's text or its number (1 for the first option); a later vote of the
/// same viewer replaces the earlier one.
/// </summary>
public class TwitchManager
{
    private const int MaxStoredMessages = 100;

    private static TwitchManager _instance;

    public static TwitchManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new TwitchManager();
            }
            return _instance;
        }
    }

    // Oldest first; trimmed to MaxStoredMessages.
    private readonly List<ChatMessage> _chatMessages = new List<ChatMessage>();
    private List<string> _pollOptions;
    private readonly Dictionary<string, int> _votesByViewer = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
    private bool _pollRunning;

    private TwitchManager()
    {
        TwitchService.ChatMessageReceived += OnChatMessage;
    }

    /// <summary>
    /// Signs in and joins the broadcaster's chat.
    /// </summary>
    public void InitiateTwitchAuth()
    {
        if (!TwitchService.IsSignedIn)
        {
            TwitchService.BeginSignIn();
        }
        if (TwitchService.IsSignedIn && !TwitchService.IsInChat)
        {
            TwitchService.JoinChat();
        }
    }

    public bool IsAuthenticated()
    {
        return TwitchService.IsSignedIn;
    }

    /// <summary>
    /// Signed in and reading chat, so polls can be run.
    /// </summary>
    public bool IsConnected()
    {
        return TwitchService.IsSignedIn && TwitchService.IsInChat;
    }

    /// <summary>
    /// Null until signed in.
    /// </summary>
    public BroadcasterInfo GetBroadcasterInfo()
    {
        return TwitchService.GetBroadcaster();
    }

    /// <summary>
    /// Up to count of the most recent chat messages, newest first.
    /// </summary>
    public List<ChatMessage> GetLastChatMessages(int count)
    {
        List<ChatMessage> result = new List<ChatMessage>();
        for (int i = _chatMessages.Count - 1; i >= 0 && result.Count < count; i--)
        {
            result.Add(_chatMessages[i]);
        }
        return result;
    }

    /// <summary>
    /// Starts counting votes for the options; votes of an earlier poll are dropped.
    /// </summary>
    public void StartPoll(List<string> options)
    {
        _pollOptions = options != null ? new List<string>(options) : new List<string>();
        _votesByViewer.Clear();
        _pollRunning = true;
    }

    public void EndPoll()
    {
        _pollRunning = false;
    }

    public int GetTotalVotes()
    {
        return _votesByViewer.Count;
    }

    public int GetVotes(string option)
    {
        if (_pollOptions == null)
        {
            return 0;
        }
        int votes = 0;
        foreach (int index in _votesByViewer.Values)
        {
            if (string.Equals(_pollOptions[index], option, StringComparison.OrdinalIgnoreCase))
            {
                votes++;
            }
        }
        return votes;
    }

    private void OnChatMessage(ChatMessage message)
    {
        if (message == null)
        {
            return;
        }
        _chatMessages.Add(message);
        if (_chatMessages.Count > MaxStoredMessages)
        {
            _chatMessages.RemoveAt(0);
        }
        if (_pollRunning && !string.IsNullOrEmpty(message.Nickname))
        {
            int option = FindPollOption(message.Message);
            if (option >= 0)
            {
                _votesByViewer[message.Nickname] = option;
            }
        }
    }

    private int FindPollOption(string text)
    {
        if (string.IsNullOrEmpty(text) || _pollOptions == null)
        {
            return -1;
        }
        text = text.Trim();
        for (int i = 0; i < _pollOptions.Count; i++)
        {
            if (string.Equals(_pollOptions[i], text, StringComparison.OrdinalIgnoreCase))
            {
                return i;
            }
        }
        if (int.TryParse(text, out int number) && number >= 1 && number <= _pollOptions.Count)
        {
            return number - 1;
        }
        return -1;
    }
}
