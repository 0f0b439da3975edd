// Stand-in for Easy Feedback's Trello client (AeLa.EasyFeedback.APIs.Trello); Trello can't be reached here, so the client keeps cards and attachments under persistentDataPath/Trello/ and answers like the server.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AeLa.EasyFeedback.Utility;
using UnityEngine;

namespace AeLa.EasyFeedback.Utility
{
    /// <summary>The local Trello store: one folder per card with card.json and its attachments.</summary>
    public static class LocalTrelloStore
    {
        static int _counter;

        public static string Root => Path.Combine(Application.persistentDataPath, "Trello");
        public static string CardFolder(string cardId) => Path.Combine(Root, "cards", cardId);

        /// <summary>A new 24-hex-digit id, like Trello's: seconds since 1970, then a counter.</summary>
        public static string NewId() => ((uint)DateTimeOffset.UtcNow.ToUnixTimeSeconds()).ToString("x8") + Environment.ProcessId.ToString("x8") + (++_counter).ToString("x8");

        public static string SafeFileName(string name) => string.Concat(name.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c));
    }
}

namespace AeLa.EasyFeedback.APIs
{
    public class Trello
    {
        readonly string _token;

        public Card LastAddCardResponse { get; private set; }
        public bool UploadError { get; private set; }
        public Exception UploadException { get; private set; }
        public string ErrorMessage { get; private set; } = "";

        public Trello(string token) => _token = token;

        void Fail(string message, Exception e = null)
        {
            UploadError = true;
            ErrorMessage = message;
            UploadException = e;
        }

        void Begin()
        {
            UploadError = false;
            ErrorMessage = "";
            UploadException = null;
        }

        /// <summary>Creates a card on the list; the callback gets false (and UploadError is set) on a rejected request.</summary>
        public IEnumerator AddCard(string name, string description, List<Label> labels, string listId, Action<bool> callback, byte[] screenshot = null)
        {
            Begin();
            LastAddCardResponse = null;
            yield return null;

            if (string.IsNullOrEmpty(_token)) Fail("invalid token");
            else if (string.IsNullOrEmpty(listId)) Fail("invalid value for idList");
            else
            {
                try
                {
                    var card = new Card { id = LocalTrelloStore.NewId(), name = name, desc = description, idList = listId, idLabels = (labels ?? new List<Label>()).Select(l => l.id).ToList() };
                    // The shortUrl here is only a relative path to the card's id, unlike Trello,
                    // whose shortUrl is a full web link to the card.
                    card.shortUrl = "trello/cards/" + card.id;
                    string folder = LocalTrelloStore.CardFolder(card.id);
                    Directory.CreateDirectory(folder);
                    File.WriteAllText(Path.Combine(folder, "card.json"), Newtonsoft.Json.JsonConvert.SerializeObject(card, Newtonsoft.Json.Formatting.Indented));
                    if (screenshot != null) File.WriteAllBytes(Path.Combine(folder, "screenshot.png"), screenshot);
                    LastAddCardResponse = card;
                }
                catch (Exception e)
                {
                    Fail(e.Message, e);
                }
            }
            callback?.Invoke(!UploadError);
        }

        /// <summary>Attaches a file (data) or a link (url) to an existing card.</summary>
        public IEnumerator AddAttachmentAsync(string cardId, Action<bool> callback, byte[] data, string url, string name)
        {
            Begin();
            yield return null;

            string folder = string.IsNullOrEmpty(cardId) ? null : LocalTrelloStore.CardFolder(cardId);
            if (string.IsNullOrEmpty(_token)) Fail("invalid token");
            else if (folder == null || !Directory.Exists(folder)) Fail("invalid id");
            else
            {
                try
                {
                    string attachments = Path.Combine(folder, "attachments");
                    Directory.CreateDirectory(attachments);
                    string file = Path.Combine(attachments, LocalTrelloStore.SafeFileName(string.IsNullOrEmpty(name) ? LocalTrelloStore.NewId() : name));
                    if (data != null) File.WriteAllBytes(file, data);
                    else File.WriteAllText(file + ".url", url ?? "");
                }
                catch (Exception e)
                {
                    Fail(e.Message, e);
                }
            }
            callback?.Invoke(!UploadError);
        }
    }
}
