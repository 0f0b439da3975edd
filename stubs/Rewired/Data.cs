// Stand-in for Rewired's Rewired.Data (the Input Manager's user data), Rewired.Config and Rewired.Utils.Libraries.TinyJson; the data is read from data/Input.json.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using UnityEngine;

namespace Rewired.Config
{
    public static class ConfigVars
    {
        public const string DataFileName = "Input.json";
    }
}

namespace Rewired.Utils.Libraries.TinyJson
{
    public static class JsonWriter
    {
        public static string ToJson(object item) => JsonConvert.SerializeObject(item, new StringEnumConverter());
    }

    public static class JsonParser
    {
        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json, new StringEnumConverter());
    }
}

namespace Rewired.Data
{
    /// <summary>Actions, categories and default maps, as the Rewired Input Manager holds them.</summary>
    public class UserData
    {
        public class Category { public int id; public string name; public bool userAssignable = true; public bool checkConflicts = true; }

        public class Action
        {
            public int id;
            public string name;
            public string descriptiveName;
            public string category;
            public InputActionType type = InputActionType.Button;
            public string positiveDescriptiveName;
            public string negativeDescriptiveName;
            public bool userAssignable = true;
        }

        /// <summary>One binding: an action (its positive or negative side) on a key or controller element.</summary>
        public class Element
        {
            public int action;
            public Pole pole = Pole.Positive;
            public string key;
            public string element;
            public AxisRange axisRange = AxisRange.Full;
        }

        public class Map { public int categoryId; public int layoutId; public List<Element> elements = new List<Element>(); }

        public List<Category> MapCategories = new List<Category>();
        public List<string> ActionCategories = new List<string>();
        public List<Action> Actions = new List<Action>();
        public List<Map> KeyboardMaps = new List<Map>();
        public List<Map> MouseMaps = new List<Map>();
        public List<Map> JoystickMaps = new List<Map>();

        public static UserData Load()
        {
            string path = Path.Combine(EngineHost.DataPath ?? "", Config.ConfigVars.DataFileName);
            if (!File.Exists(path))
            {
                Debug.LogError("Rewired: input data not found: " + path);
                // A missing file gives null after the logged error; in Rewired this data is
                // serialized with the Input Manager, so there is no file to miss.
                return null;
            }
            return Utils.Libraries.TinyJson.JsonParser.FromJson<UserData>(File.ReadAllText(path));
        }
    }
}
