// Stand-in for the Twitch service (sign-in, broadcaster info and chat); Twitch can't be reached here, so no network.
using System;
using UnityEngine;

namespace Twitch
{
    public class ChatMessage
    {
        public string Nickname;
        public string Message;
    }

    public class BroadcasterInfo
    {
        public string display_name;
    }

    /// <summary>
    /// Sign-in succeeds only after the game starts it (the user pressed sign-in); chat lines come
    /// from the host program (the player's input) while the chat is joined.
    /// </summary>
    public static class TwitchService
    {
        static BroadcasterInfo _broadcaster;
        static bool _inChat;

        /// <summary>Display name the host signs in with; the local user name unless the host sets one.</summary>
        public static string HostBroadcasterName = Environment.UserName;

        public static event Action<ChatMessage> ChatMessageReceived;

        public static bool IsSignedIn => _broadcaster != null;
        public static bool IsInChat => _inChat && IsSignedIn;

        public static void BeginSignIn()
        {
            string name = string.IsNullOrEmpty(HostBroadcasterName) ? "broadcaster" : HostBroadcasterName;
            _broadcaster = new BroadcasterInfo { display_name = name };
            Debug.Log("[Twitch] signed in as " + name);
        }

        public static BroadcasterInfo GetBroadcaster() => _broadcaster;

        /// <summary>Joins the broadcaster's chat; false when not signed in.</summary>
        public static bool JoinChat()
        {
            if (!IsSignedIn) return false;
            _inChat = true;
            return true;
        }

        /// <summary>Host side: a viewer writes a chat line. Dropped unless the game has joined the chat.</summary>
        public static bool HostChat(string nickname, string text)
        {
            if (!IsInChat) return false;
            try { ChatMessageReceived?.Invoke(new ChatMessage { Nickname = nickname, Message = text }); }
            catch (Exception e) { Debug.LogException(e); }
            return true;
        }
    }
}
