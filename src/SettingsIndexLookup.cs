/*
 * Save writes one block per list: an Int32 count, then one GUID string per asset. Load reads the
 * blocks back with Lookup<T>.Read, in the same order, into the twelve Lookup fields, and code such
 * as SubTask.Load then asks them to translate stored indices (lookup.Resources.GetNewIndex).
 * Identity fills the same fields without reading anything, so each index maps to itself. Save,
 * Load and Identity name the lists in one fixed order, and a list added to one must go into the
 * other two at the same position, or every later block is read against the wrong list.
 */
using System.Collections.Generic;
using System.IO;

/// <summary>
/// Maps the setting indices stored in a save to the indices of the current settings. A save
/// writes the PersistentGUID of every asset of each list in list order (Save); on load (Load) each
/// stored index is matched to the current asset with the same GUID, so the lists may change
/// between versions. An asset that no longer exists maps to -1.
/// </summary>
public class SettingsIndexLookup
{
    /// <summary>
    /// One list's mapping: _newIndices[loadedIndex] is the current index of the asset that stood at
    /// loadedIndex when the save was written, or -1.
    /// </summary>
    public class Lookup<T> where T : ScriptableObjectGUID
    {
        private readonly T[] _current;
        private readonly short[] _newIndices;

        public Lookup(T[] current, short[] newIndices)
        {
            // A null list acts as empty, so GetSetting never indexes a null array; newIndices is
            // stored as given.
            _current = current ?? new T[0];
            _newIndices = newIndices;
        }

        /// <summary>
        /// The number of entries the list had when the save was written.
        /// </summary>
        public int GetLoadedCount()
        {
            return _newIndices.Length;
        }

        public short GetNewIndex(int loadedIndex)
        {
            // Negative indices and any past the saved count map to -1, like an asset that was
            // removed.
            if (loadedIndex < 0 || loadedIndex >= _newIndices.Length)
                return -1;

            return _newIndices[loadedIndex];
        }

        public T GetSetting(int loadedIndex)
        {
            var index = GetNewIndex(loadedIndex);
            // Every non-negative index comes from Read or Identity and so lies inside _current,
            // but the entry there can itself be null.
            return index < 0 ? null : _current[index];
        }

        public static Lookup<T> Identity(T[] current)
        {
            current = current ?? new T[0];
            // For a list of three this maps 0 to 0, 1 to 1 and 2 to 2.
            var indices = new short[current.Length];
            for (short i = 0; i < indices.Length; i++)
                indices[i] = i;

            return new Lookup<T>(current, indices);
        }

        public static Lookup<T> Read(BinaryReader reader, T[] current)
        {
            current = current ?? new T[0];
            // Later entries overwrite earlier ones, so with a GUID used twice the higher index
            // wins; null assets and empty GUIDs are left out.
            var byGuid = new Dictionary<string, short>();
            for (short i = 0; i < current.Length; i++)
            {
                if (current[i] != null && !string.IsNullOrEmpty(current[i].PersistentGUID))
                    byGuid[current[i].PersistentGUID] = i;
            }

            var count = reader.ReadInt32();
            var indices = new short[count];
            for (int i = 0; i < count; i++)
            {
                var guid = reader.ReadString();
                // Saved GUIDs A, B, C against a current list C, A give byGuid {C:0, A:1} and
                // indices [1, -1, 0], so the old second asset is gone. The empty string that Write
                // stores for a null asset never matches, so it maps to -1.
                indices[i] = byGuid.TryGetValue(guid, out var index) ? index : (short)-1;
            }

            return new Lookup<T>(current, indices);
        }

        public static void Write(BinaryWriter writer, T[] current)
        {
            current = current ?? new T[0];
            // The count comes first so Read knows how many strings belong to this list, and a
            // string is written even for a null entry so saved positions keep lining up with list
            // indices.
            writer.Write(current.Length);
            foreach (var setting in current)
            {
                writer.Write(setting != null && setting.PersistentGUID != null ? setting.PersistentGUID : string.Empty);
            }
        }
    }

    public Lookup<OccupantSettings> OccupantSettings;
    public Lookup<ResourceSetting> Resources;
    public Lookup<FieldSettings> Fields;
    public Lookup<ResearchSetting> ResearchSettings;
    public Lookup<GlobalEventSetting> EventSettings;
    public Lookup<BiomeEventSetting> BiomeEventSettings;
    public Lookup<AnimalMission> AnimalMissions;
    public Lookup<ScavengingMission> ScavengingMissions;
    public Lookup<StatusEffectSetting> StatusEffectSettings;
    public Lookup<TutorialSetting> TutorialSettings;
    public Lookup<NotificationSetting> NotificationSettings;
    public Lookup<AnimalStatSetting> AnimalStats;

    /// <summary>
    /// Every stored index stays as it is; for saves written without a table.
    /// </summary>
    public static SettingsIndexLookup Identity(Settings settings)
    {
        // Each field wraps the list as it is now, so GetSetting(i) returns the current i-th asset.
        return new SettingsIndexLookup
        {
            OccupantSettings = Lookup<OccupantSettings>.Identity(settings.OccupantSettings),
            Resources = Lookup<ResourceSetting>.Identity(settings.Resources),
            Fields = Lookup<FieldSettings>.Identity(settings.Fields),
            ResearchSettings = Lookup<ResearchSetting>.Identity(settings.ResearchSettings),
            EventSettings = Lookup<GlobalEventSetting>.Identity(settings.EventSettings),
            BiomeEventSettings = Lookup<BiomeEventSetting>.Identity(settings.BiomeEventSettings),
            AnimalMissions = Lookup<AnimalMission>.Identity(settings.AnimalMissions),
            ScavengingMissions = Lookup<ScavengingMission>.Identity(settings.ScavengingMissions),
            StatusEffectSettings = Lookup<StatusEffectSetting>.Identity(settings.StatusEffectSettings),
            TutorialSettings = Lookup<TutorialSetting>.Identity(settings.TutorialSettings),
            NotificationSettings = Lookup<NotificationSetting>.Identity(settings.NotificationSettings),
            AnimalStats = Lookup<AnimalStatSetting>.Identity(settings.AnimalStats),
        };
    }

    /// <summary>
    /// Reads the table that Save wrote, in the same list order.
    /// </summary>
    public static SettingsIndexLookup Load(BinaryReader reader, Settings settings)
    {
        // Object initializers run in text order, so the reads consume the stream in the sequence
        // Save writes it.
        return new SettingsIndexLookup
        {
            OccupantSettings = Lookup<OccupantSettings>.Read(reader, settings.OccupantSettings),
            Resources = Lookup<ResourceSetting>.Read(reader, settings.Resources),
            Fields = Lookup<FieldSettings>.Read(reader, settings.Fields),
            ResearchSettings = Lookup<ResearchSetting>.Read(reader, settings.ResearchSettings),
            EventSettings = Lookup<GlobalEventSetting>.Read(reader, settings.EventSettings),
            BiomeEventSettings = Lookup<BiomeEventSetting>.Read(reader, settings.BiomeEventSettings),
            AnimalMissions = Lookup<AnimalMission>.Read(reader, settings.AnimalMissions),
            ScavengingMissions = Lookup<ScavengingMission>.Read(reader, settings.ScavengingMissions),
            StatusEffectSettings = Lookup<StatusEffectSetting>.Read(reader, settings.StatusEffectSettings),
            TutorialSettings = Lookup<TutorialSetting>.Read(reader, settings.TutorialSettings),
            NotificationSettings = Lookup<NotificationSetting>.Read(reader, settings.NotificationSettings),
            AnimalStats = Lookup<AnimalStatSetting>.Read(reader, settings.AnimalStats),
        };
    }

    public static void Save(BinaryWriter writer, Settings settings)
    {
        Lookup<OccupantSettings>.Write(writer, settings.OccupantSettings);
        Lookup<ResourceSetting>.Write(writer, settings.Resources);
        Lookup<FieldSettings>.Write(writer, settings.Fields);
        Lookup<ResearchSetting>.Write(writer, settings.ResearchSettings);
        Lookup<GlobalEventSetting>.Write(writer, settings.EventSettings);
        Lookup<BiomeEventSetting>.Write(writer, settings.BiomeEventSettings);
        Lookup<AnimalMission>.Write(writer, settings.AnimalMissions);
        Lookup<ScavengingMission>.Write(writer, settings.ScavengingMissions);
        Lookup<StatusEffectSetting>.Write(writer, settings.StatusEffectSettings);
        Lookup<TutorialSetting>.Write(writer, settings.TutorialSettings);
        Lookup<NotificationSetting>.Write(writer, settings.NotificationSettings);
        Lookup<AnimalStatSetting>.Write(writer, settings.AnimalStats);
    }
}
