/*
 * Describes one save game's header and reads or writes it at the start of a save stream. Save
 * writes the current format version, name, id, autosave flag, day count, difficulty settings and
 * difficulty-mode GUID in that order. Load reads them back in the same order, skips fields that
 * older versions lack, and takes the path and last-played date from the file itself. The
 * GenerateNew overloads build unsaved headers with a sanitized file path, and GenerateAutoSave
 * derives an autosave header that keeps its source's id.
 */
using System;
using System.IO;
using System.Linq;

public class SaveFileInformation
{
    public string FilePath;
    public string Name;
    public string Id;
    public uint Version;
    public DateTime LastPlayedDate;
    public bool AutoSave;
    public int Days;
    public DifficultyModeSetting DifficultyMode;
    public DifficultySettings DifficultySettings;
    /// <summary>
    /// Writes SaveSystem.VERSION rather than the Version field, so a header loaded from an older
    /// file is rewritten in the current format. The field order must match what Load expects for
    /// that version.
    /// </summary>
    public void Save(BinaryWriter writer)
    {
        writer.Write(SaveSystem.VERSION);

        writer.Write(Name);

        // A missing id falls back to the name, which matches how Load fills the id for files older
        // than version 111.
        if (Id == null)
        {
            Id = Name;
        }
        writer.Write(Id);

        writer.Write(AutoSave);

        writer.Write(Days);

        DifficultySettings.Save(writer);

        // Version['97'], DifficultySettings
        writer.Write(DifficultyMode.PersistentGUID);
    }

    /// <summary>
    /// The reader must start at the header. On return it sits just past the header, which is where
    /// SaveSystem goes on to read the world.
    /// </summary>
    public static SaveFileInformation Load(FileInfo fileInfo, BinaryReader reader)
    {
        SaveFileInformation save = new SaveFileInformation();

        save.Version = reader.ReadUInt32();

        save.Name = reader.ReadString();

        // Id is present from version 111 and Days from 112. For older files Days stays 0.
        if (save.Version >= 111u)
        {
            save.Id = reader.ReadString();
        }
        else
        {
            save.Id = save.Name;
        }
        
        save.AutoSave = reader.ReadBoolean();

        if (save.Version >= 112u)
        {
            save.Days = reader.ReadInt32();
        }

        DifficultyModeSetting mode = null;

        DifficultySettings settings = default;
        if (save.Version >= 58 && save.Version < 97) // Savegames from version 58 up to 96 only store whether tutorial limits are active
        {
            // For these versions a single flag picks the first mode that allows the tutorial when
            // true, or the first default mode otherwise.
            bool isTutorialLimitsActive = reader.ReadBoolean();
            mode = isTutorialLimitsActive ? Game.Settings.DifficultyModeSettings.FirstOrDefault(d => d.CanHaveTutorial) : Game.Settings.DifficultyModeSettings.FirstOrDefault(d => d.IsDefault); // Old way of doing things
        }

        // From 97 on, the full settings come next, then the mode GUID, which is matched against
        // the configured modes.
        if (save.Version >= 97)
        {
            settings = DifficultySettings.Load(reader, save.Version);
            
            string difficultyModeGuid = reader.ReadString();
            mode = Game.Settings.DifficultyModeSettings.FirstOrDefault(d => d.PersistentGUID == difficultyModeGuid);
        }

        // An unmatched GUID or a file older than 58 falls back to the first default mode. For any
        // file older than 97, DifficultySettings keeps its default value.
        if (mode == null)
        {
            mode = Game.Settings.DifficultyModeSettings.FirstOrDefault(d => d.IsDefault);
        }

        save.DifficultyMode = mode;
        save.DifficultySettings = settings;

        // LastPlayedDate is the file's last write time, not a value stored in the stream.
        save.FilePath = fileInfo.FullName;

        save.LastPlayedDate = fileInfo.LastWriteTime;

        return save;
    }

    public string GetDisplayName()
    {
        return Name;
    }

    /// <summary>
    /// Keeps the source id so AutoSave can find every autosave of one game by Id. Only an id equal
    /// to the text of Guid.Empty gets a fresh GUID. Passing no folder puts the autosave in the save
    /// folder under a unique name.
    /// </summary>
    public static SaveFileInformation GenerateAutoSave(SaveFileInformation save, int days)
    {
        string id = save.Id;
        
        if (save.Id == Guid.Empty.ToString())
        {
            id = Guid.NewGuid().ToString(); // generate new id as the savegame has no guid yet
        }

        return GenerateNew(null, save.Name, id, true, days, save.DifficultyMode, save.DifficultySettings);
    }

    public static SaveFileInformation GenerateNew(string name, int days, DifficultyModeSetting mode, DifficultySettings settings)
    {
        return GenerateNew(null, name, Guid.NewGuid().ToString(), false, days, mode, settings);
    }

    public static SaveFileInformation GenerateNew(string name, DifficultyModeSetting mode, DifficultySettings settings)
    {
        return GenerateNew(null, name, Guid.NewGuid().ToString(), false, 0, mode, settings); // days will be determined while saving
    }

    /// <summary>
    /// The file name is the name with every invalid file-name character replaced by an underscore,
    /// plus the autosave suffix and the extension. For example, "A/B" becomes "A_B.onbu". Name
    /// keeps the unsanitized text.
    /// </summary>
    public static SaveFileInformation GenerateNew(string filePath, string name, string id, bool autoSave, int days, DifficultyModeSetting mode, DifficultySettings difficulty)
    {
        string validName = name;
        foreach (char c in Path.GetInvalidFileNameChars())
        {
            validName = validName.Replace(c, '_');
        }

        if (autoSave)
        {
            validName += SaveSystem.AutoSaveString;
        }

        string path;

        // Only paths in the default save folder are made unique. An explicit folder gets the plain
        // name, even if a file with that name already exists there.
        if (string.IsNullOrEmpty(filePath))
        {
            path = Path.Combine(SaveSystem.SaveFileFolderPath, validName + SaveSystem.SaveFileExtension);
            if (File.Exists(path))
            {
                path = SaveFileInformation.MakeFilenameUnique(path);
            }
        }
        else
        {
            path = Path.Combine(filePath, validName + SaveSystem.SaveFileExtension);
        }

        SaveFileInformation saveFile = new SaveFileInformation
        {
            FilePath = path,
            Name = name,
            Id = id,
            Version = SaveSystem.VERSION,
            LastPlayedDate = DateTime.Now,
            AutoSave = autoSave,
            DifficultyMode = mode,
            DifficultySettings = difficulty,
            Days = days
        };

        return saveFile;
    }

    /// <summary>
    /// Inserts a space and a counter before the extension until no file exists, always starting
    /// from the untouched base name. With "Run.onbu" and "Run 1.onbu" present it returns "Run
    /// 2.onbu". A path that does not exist is returned unchanged.
    /// </summary>
    public static string MakeFilenameUnique(string path)
    {
        string dir = Path.GetDirectoryName(path);
        string fileName = Path.GetFileNameWithoutExtension(path);
        string extension = Path.GetExtension(path);
        int i = 1;
        while (File.Exists(path) == true)
        {
            path = Path.Combine(dir, fileName + " " + i + extension);
            i++;
        }
        return path;
    }
}
