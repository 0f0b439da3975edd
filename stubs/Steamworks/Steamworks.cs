// Stand-in for Steamworks.NET: a running Steam client without overlay, Steam Deck or Big Picture; stats and achievements live in memory.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Steamworks
{
    public enum EResult { k_EResultOK = 1 }
    public enum EOverlayToStoreFlag { k_EOverlayToStoreFlag_None = 0 }
    public enum EGamepadTextInputMode { k_EGamepadTextInputModeNormal = 0 }
    public enum EGamepadTextInputLineMode { k_EGamepadTextInputLineModeSingleLine = 0 }

    public delegate void SteamAPIWarningMessageHook_t(int nSeverity, StringBuilder pchDebugText);

    public struct AppId_t
    {
        public uint m_AppId;
        public AppId_t(uint value) => m_AppId = value;
        public static explicit operator AppId_t(uint value) => new AppId_t(value);
        public override string ToString() => m_AppId.ToString();
    }

    public struct CSteamID { }

    public struct CGameID
    {
        public ulong m_GameID;
        public CGameID(AppId_t appId) => m_GameID = appId.m_AppId;
        public static explicit operator ulong(CGameID that) => that.m_GameID;
    }

    public struct SteamAPICall_t { }

    public struct GameOverlayActivated_t { public byte m_bActive; }
    public struct GamepadTextInputDismissed_t { public bool m_bSubmitted; public uint m_unSubmittedText; }
    public struct UserStatsReceived_t { public ulong m_nGameID; public EResult m_eResult; }
    public struct UserStatsStored_t { public ulong m_nGameID; public EResult m_eResult; }
    /// <summary>
    /// The real callback also carries the achievement's name and progress, so a handler here cannot
    /// tell which achievement was stored.
    /// </summary>
    public struct UserAchievementStored_t { public ulong m_nGameID; }

    /// <summary>A registered callback handler; RunCallbacks hands it every queued result of its type.</summary>
    public class Callback<T> : CallbackDispatcher.IHandler
    {
        public delegate void DispatchDelegate(T param);
        readonly DispatchDelegate _func;

        public Callback(DispatchDelegate func)
        {
            _func = func;
            CallbackDispatcher.Register(typeof(T), this);
        }

        public static Callback<T> Create(DispatchDelegate func) => new Callback<T>(func);

        void CallbackDispatcher.IHandler.Invoke(object param) => _func((T)param);

        public void Dispose() => CallbackDispatcher.Unregister(typeof(T), this);
    }

    public static class CallbackDispatcher
    {
        public interface IHandler { void Invoke(object param); }

        static readonly Dictionary<Type, List<IHandler>> _handlers = new Dictionary<Type, List<IHandler>>();
        static readonly Queue<object> _pending = new Queue<object>();

        internal static void Register(Type t, IHandler handler)
        {
            if (!_handlers.TryGetValue(t, out var list)) _handlers[t] = list = new List<IHandler>();
            list.Add(handler);
        }

        internal static void Unregister(Type t, IHandler handler)
        {
            if (_handlers.TryGetValue(t, out var list)) list.Remove(handler);
        }

        internal static void Post(object result) => _pending.Enqueue(result);

        // Results not yet delivered when the API shuts down never arrive.
        internal static void DropPending() => _pending.Clear();

        internal static void Run()
        {
            int count = _pending.Count;
            for (int i = 0; i < count; i++)
            {
                object result = _pending.Dequeue();
                if (!_handlers.TryGetValue(result.GetType(), out var list)) continue;
                foreach (IHandler handler in list.ToArray()) handler.Invoke(result);
            }
        }
    }

    public static class Packsize
    {
        /// <summary>
        /// Always true here, whereas Steamworks.NET compares the sizes of its marshalled structs to
        /// detect a build made with the wrong packing.
        /// </summary>
        public static bool Test() => true;
    }

    public static class DllCheck
    {
        public static bool Test() => true;
    }

    public static class SteamAPI
    {
        internal static bool Running;

        /// <summary>
        /// Always succeeds and starts a fresh in-memory stats session, whereas the real
        /// SteamAPI.Init returns false when no Steam client or app id is found.
        /// </summary>
        public static bool Init()
        {
            Running = true;
            SteamUserStats.NewSession();
            return true;
        }

        public static void Shutdown()
        {
            Running = false;
            CallbackDispatcher.DropPending();
        }

        public static void RunCallbacks()
        {
            if (Running) CallbackDispatcher.Run();
        }
    }

    public static class SteamClient
    {
        internal static SteamAPIWarningMessageHook_t WarningHook;
        public static void SetWarningMessageHook(SteamAPIWarningMessageHook_t function) => WarningHook = function;
    }

    public static class SteamUser
    {
        public static CSteamID GetSteamID() => new CSteamID();
    }

    public static class SteamUtils
    {
        /// <summary>The app id from the SteamAppId environment setting, as the Steam client passes it.</summary>
        public static AppId_t GetAppID() => new AppId_t(uint.TryParse(Environment.GetEnvironmentVariable("SteamAppId"), out uint id) ? id : 0u);
        public static bool IsOverlayEnabled() => false;
        public static bool IsSteamRunningOnSteamDeck() => false;
        public static bool IsSteamInBigPictureMode() => false;

        /// <summary>The gamepad keyboard only opens in Big Picture mode or on a Steam Deck, so it never opens here.</summary>
        public static bool ShowGamepadTextInput(EGamepadTextInputMode inputMode, EGamepadTextInputLineMode lineInputMode, string description, uint charMax, string existingText)
            => IsSteamInBigPictureMode() || IsSteamRunningOnSteamDeck();

        /// <summary>
        /// Always gives empty text and false, since the gamepad keyboard never opens in this stub.
        /// </summary>
        public static bool GetEnteredGamepadTextInput(out string text, uint cchText)
        {
            text = string.Empty;
            return false;
        }
    }

    public static class SteamFriends
    {
        /// <summary>
        /// Only logs the request; no overlay is opened.
        /// </summary>
        public static void ActivateGameOverlayToWebPage(string url) => Debug.Log("[Steam] overlay web page: " + url);
        public static void ActivateGameOverlayToStore(AppId_t appID, EOverlayToStoreFlag flag) => Debug.Log("[Steam] overlay store page: " + appID);
    }

    /// <summary>Stats and achievements of the signed-in user, kept in memory for the session.</summary>
    public static class SteamUserStats
    {
        static readonly Dictionary<string, bool> _achievements = new Dictionary<string, bool>();
        static readonly List<string> _unstoredAchievements = new List<string>();
        static bool _received;

        static ulong GameId => (ulong)new CGameID(SteamUtils.GetAppID());

        // A new session (SteamAPI.Init) knows no stats until they are requested again.
        internal static void NewSession()
        {
            _achievements.Clear();
            _unstoredAchievements.Clear();
            _received = false;
        }

        public static SteamAPICall_t RequestUserStats(CSteamID steamIDUser)
        {
            _received = true;
            CallbackDispatcher.Post(new UserStatsReceived_t { m_nGameID = GameId, m_eResult = EResult.k_EResultOK });
            return new SteamAPICall_t();
        }

        /// <summary>
        /// Any name is accepted once stats were requested, whereas Steam returns false for an
        /// achievement that the app does not define.
        /// </summary>
        public static bool SetAchievement(string pchName)
        {
            if (!_received) return false;
            if (!_achievements.TryGetValue(pchName, out bool done) || !done) _unstoredAchievements.Add(pchName);
            _achievements[pchName] = true;
            return true;
        }

        public static bool StoreStats()
        {
            if (!_received) return false;
            CallbackDispatcher.Post(new UserStatsStored_t { m_nGameID = GameId, m_eResult = EResult.k_EResultOK });
            foreach (string name in _unstoredAchievements)
            {
                Debug.Log("[Steam] achievement unlocked: " + name);
                CallbackDispatcher.Post(new UserAchievementStored_t { m_nGameID = GameId });
            }
            _unstoredAchievements.Clear();
            return true;
        }
    }
}
