/*
 * Manages save files on disk: it lists and reads their headers, writes and loads whole worlds,
 * rotates autosaves and deletes saves. Each save file is one Deflate-compressed stream holding a
 * SaveFileInformation header followed by the world data, so code that needs only the header stops
 * after it. Update drives autosaving on real time, and AutoSave keeps up to three autosaves per
 * game id by overwriting the oldest. LoadSave and LoadLastSave only set Game.CurrentSaveFile and
 * switch scenes. The Load coroutine restores a world from a file or generates a new one.
 * SecureSave and SecureLoad handle raw byte arrays, using temporary and backup copies.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using I2.Loc;
using UnityEngine.SceneManagement;

public class SaveSystem
{
    #region Variables

    /// <summary>
    /// The current Version of the Save Game.
    /// </summary>
    public const uint VERSION = 122;
    /// <summary>
    /// IsCompatible accepts files whose header version is from this value up to VERSION, inclusive,
    /// so versions 99 through 122.
    /// </summary>
    public const uint LASTCOMPATIBLEVERSION = 99;
    public static readonly string SaveFileExtension = ".onbu";
    public static readonly string AutoSaveString = " (Autosave)";

    public static string SaveFileFolderPath
    {
        get
        {
            // Every search starts from this folder and includes its subfolders.
            return UnityEngine.Application.persistentDataPath + "/Saves";
        }
    }

    #endregion

    #region General Handling/Autosaving

    /// <summary>
    /// Creates the save folder if it is missing. GetSaveFileCount and GetAllSaveFiles also create
    /// it when absent.
    /// </summary>
    public static void Init()
    {
        if (!Directory.Exists(SaveFileFolderPath))
        {
            Directory.CreateDirectory(SaveFileFolderPath);
        }
    }

    public static void Update(World world)
    {
        HandleAutoSaving(world);
    }

    private static void HandleAutoSaving(World world)
    {
        // Real time since startup is used, so pausing or a changed time scale does not delay
        // autosaves.
        double now = UnityEngine.Time.realtimeSinceStartupAsDouble;
        // Intervals are seconds of real time; for example, Normal saves once 1200 s have passed.
        // An interval value not listed leaves double.MaxValue, which never triggers.
        double timeToSave = double.MaxValue;

        switch (GameSettings.Instance.AutoSaveInterval)
        {
            case EAutosaveInterval.Off:
                return;

            case EAutosaveInterval.Slow:
                timeToSave = 1800;
                break;

            case EAutosaveInterval.Normal:
                timeToSave = 1200;
                break;

            case EAutosaveInterval.High:
                timeToSave = 600;
                break;

            case EAutosaveInterval.VeryHigh:
                timeToSave = 300;
                break;
        }

        // A save that is due but blocked by a map rebuild or a non-standard input mode is simply
        // tried again on a later frame.
        if (now - Game.Data.LastAutosaveTime > timeToSave && !world.WorldMap.IsRebuilding && world.Input.State == InteractionMode.Standard) // do not save during map rebuilding
        {
            try
            {
                AutoSave();
                Game.Data.LastAutosaveTime = now;
            }
            catch
            {
                // After a failure the next attempt comes about 30 s later instead of on the next
                // frame. With Normal, a last save at 0 and a failure at 1201, the next attempt
                // comes after 1230.
                Game.Data.LastAutosaveTime += 30;
            }
        }
    }

    #endregion

    #region Getting Saves

    public static bool IsCompatible(SaveFileInformation save)
    {
        // Null counts as incompatible.
        return save != null && save.Version >= LASTCOMPATIBLEVERSION && save.Version <= VERSION;
    }

    public static int GetSaveFileCount()
    {
        if (!Directory.Exists(SaveFileFolderPath))
        {
            Directory.CreateDirectory(SaveFileFolderPath);
            return 0;
        }

        int count = 0;

        // Counts files matching "*.onbu" in the folder and all subfolders without reading them, so
        // unreadable files are counted too.
        foreach (var file in Directory.GetFiles(SaveFileFolderPath, "*" + SaveFileExtension, SearchOption.AllDirectories))
        {
            count++;
        }

        return count;
    }

    public static List<SaveFileInformation> GetAllSaveFiles()
    {
        List<SaveFileInformation> saveFiles = new List<SaveFileInformation>();

        if (!Directory.Exists(SaveFileFolderPath))
        {
            Directory.CreateDirectory(SaveFileFolderPath);
            return saveFiles;
        }

        // The trailing wildcard also matches names with text after the extension. Files are sorted
        // by newest write time first, which GetNewestSaveFile and AutoSave's choice of the oldest
        // autosave depend on. Files whose header cannot be read are left out.
        foreach (var file in new DirectoryInfo(SaveFileFolderPath).GetFiles("*" + SaveFileExtension + "*", SearchOption.AllDirectories).OrderByDescending(f => f.LastWriteTime))
        {
            SaveFileInformation saveFile = ReadSaveFileInformation(file);
            if (saveFile != null)
            {
                saveFiles.Add(saveFile);
            }
        }

        return saveFiles;
    }

    public static SaveFileInformation GetNewestSaveFile()
    {
        return GetAllSaveFiles().FirstOrDefault();
    }

    /// <summary>
    /// Reads only the header by opening the Deflate stream and stopping once Load returns. Names
    /// ending in "old" and missing files give null. Any read failure is logged and also gives null.
    /// </summary>
    private static SaveFileInformation ReadSaveFileInformation(FileInfo fileInfo)
    {
        if (File.Exists(fileInfo.FullName))
        {
            try
            {
                if (fileInfo.FullName.EndsWith("old") is false)
                {
                    using (FileStream stream = File.OpenRead(fileInfo.FullName))
                    using (DeflateStream decompressor = new DeflateStream(stream, CompressionMode.Decompress))
                    {
                        BinaryReader reader = new BinaryReader(decompressor);
                        return SaveFileInformation.Load(fileInfo, reader);
                    }
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);
                return null;
            }
        }

        return null;
    }

    #endregion

    #region Saving/Loading

    /// <summary>
    /// Coroutine that replaces the current world. An existing file leads to destroying the old
    /// world first, because TryLoadWorldFromFile writes straight into Game.Data.World. A missing
    /// path or file instead generates a fresh world from the header's difficulty mode and settings.
    /// </summary>
    public static IEnumerator Load(SaveFileInformation saveFile)
    {
        bool generateNew = true;

        if (!string.IsNullOrEmpty(saveFile.FilePath) && File.Exists(saveFile.FilePath))
        {
            if (Game.Data.World != null)
            {
                Game.Data.World.Destroy();
                Game.Data.World = null;
            }

            if (!TryLoadWorldFromFile(saveFile.FilePath, ref Game.Data.World, out Exception exception))
            {
                UnityEngine.Debug.LogError("Could not load Savefile " + saveFile.GetDisplayName());
                UnityEngine.Debug.LogException(exception);

                UISystem.ShowErrorPopup(LocalizationManager.GetTermTranslation("StartScene/LoadGame/CouldNotLoad"), exception.Message,
                    () =>
                    {
                        SceneManager.LoadScene("Scenes/Startscreen");
                    });
            }

            // A failed load still counts as handled. No world is generated, and the error popup's
            // callback returns to the start screen.
            generateNew = false;
        }

        if (generateNew)
        {
            yield return Game.SceneReferences.StartCoroutine(World.GenerateWorld(saveFile.DifficultyMode, saveFile.DifficultySettings));
        }
    }

    /// <summary>
    /// Copies the current day count into the header before writing, so the listed save shows the
    /// day it was saved at. Does nothing without a save file or a world.
    /// </summary>
    public static void Save(SaveFileInformation saveFile)
    {
        if (saveFile == null)
        {
            return;
        }

        World world = Game.Data.World;

        if (world != null)
        {
            // update info
            saveFile.Days = world.Time.Days;

            SaveWorldToFile(world, saveFile);
        }
    }

    /// <summary>
    /// Rotates up to three autosaves per game id. With fewer than three, a new autosave file is
    /// created. Otherwise the last entry is overwritten, which is the oldest because
    /// GetAllSaveFiles lists newest first.
    /// </summary>
    public static void AutoSave()
    {
        SaveFileInformation saveFile = Game.CurrentSaveFile;
        if (saveFile == null)
        {
            return;
        }

        World world = Game.Data.World;

        if (world != null)
        {
            int maxAutoSaves = 3;

            SaveFileInformation[] saves = GetAllSaveFiles().Where(s => s.Id == saveFile.Id && s.AutoSave).ToList().ToArray();

            if (saves.Count() < maxAutoSaves)
            {
                Save(SaveFileInformation.GenerateAutoSave(saveFile, world.Time.Days));
            }
            else
            {
                Save(saves.Last());
            }
        }
    }

    /// <summary>
    /// Saves file securely with data already converted into byte arrays.
    /// </summary>
    /// <returns>Whether saving the file was successful</returns>
    public static bool SecureSave(string filePath, byte[] data, out Exception exception)
    {
        exception = null;
        try
        {
            if (string.IsNullOrWhiteSpace(filePath))
            {
                exception = new Exception("Secure Save: Game not saved - String empty or null");
                throw exception;
            }
            // With an existing file, the data is written to .tmp first. Only after that succeeds
            // is the old .bak deleted, the current file moved to .bak, and .tmp moved into place.
            if (File.Exists(filePath))
            {
                if (!WriteFile(data, filePath + ".tmp"))
                {
                    exception = new Exception("Could not write temporary file.");
                    throw exception;
                }
                
                if (File.Exists(filePath + ".bak"))
                {
                    File.Delete(filePath + ".bak");
                }

                if (File.Exists(filePath))
                {
                    File.Move(filePath, filePath + ".bak");
                }

                File.Move(filePath + ".tmp", filePath);
            }
            else
            {
                // A first save writes straight to the target path with no temporary copy.
                if(!WriteFile(data, filePath))
                {
                    exception = new Exception("Could not write temporary file.");
                    throw exception; 
                }
            }

            return true;
        }
        catch (Exception e)
        {
            // If the main file is missing, a leftover .tmp is promoted first, otherwise .bak is
            // restored. An existing main file is left as it is.
            if (!File.Exists(filePath) && File.Exists(filePath + ".tmp"))
            {
                File.Move(filePath + ".tmp", filePath);
            }
            else if (!File.Exists(filePath) && File.Exists(filePath + ".bak"))
            {
                File.Move(filePath + ".bak", filePath);
            }

            exception = e;
            return false;
        }
    }

    /// <summary>
    /// Reads the header and then the world from the same decompressing reader, so the order must
    /// match SaveWorldToFile. The world is assigned only if LoadWorld returns.
    /// </summary>
    private static bool TryLoadWorldFromFile(string path, ref World world, out Exception exception)
    {
        try
        {
            FileInfo info = new FileInfo(path);

            using (FileStream stream = File.OpenRead(path))
            using (DeflateStream decompressor = new DeflateStream(stream, CompressionMode.Decompress))
            {
                BinaryReader reader = new BinaryReader(decompressor);

                SaveFileInformation saveFile = SaveFileInformation.Load(info, reader);
                world = World.LoadWorld(reader, saveFile.Version, saveFile.Name);
                exception = null;

                return true;
            }
        }
        catch (Exception e)
        {
            exception = e;
            return false;
        }
    }

    /// <summary>
    /// FileMode.Create truncates any existing file. The header is written before the world, and
    /// disposing the Deflate stream finishes the compressed data.
    /// </summary>
    private static void SaveWorldToFile(World world, SaveFileInformation savefile)
    {
        if (string.IsNullOrWhiteSpace(savefile.FilePath))
        {
            UnityEngine.Debug.LogWarning("Game not saved - Probably Editor Savegame");
            return;
        }

        using (FileStream stream = File.Open(savefile.FilePath, FileMode.Create))
        using (DeflateStream compressor = new DeflateStream(stream, CompressionMode.Compress))
        {
            BinaryWriter writer = new BinaryWriter(compressor);

            savefile.Save(writer);
            world.Save(writer);
        }
    }

    #endregion

    #region Deleting Saves

    /// <summary>
    /// Deletes every listed save whose Id matches, such as a game together with its autosaves, and
    /// any .bak and .tmp next to each one. The list is built before any deletion starts.
    /// </summary>
    public static void DeleteAllSavesWithId(string id)
    {
        foreach (var save in GetAllSaveFiles().Where(s => s.Id == id).ToList())
        {
            if (File.Exists(save.FilePath))
            {
                File.Delete(save.FilePath);
            }

            if (File.Exists(save.FilePath + ".bak"))
            {
                File.Delete(save.FilePath + ".bak");
            }

            if (File.Exists(save.FilePath + ".tmp"))
            {
                File.Delete(save.FilePath + ".tmp");
            }
        }
    }

    /// <summary>
    /// Removes the file and its .bak and .tmp siblings, skipping any that are absent.
    /// </summary>
    public static void DeleteSave(SaveFileInformation save)
    {
        if (File.Exists(save.FilePath))
        {
            File.Delete(save.FilePath);
        }

        if (File.Exists(save.FilePath + ".bak"))
        {
            File.Delete(save.FilePath + ".bak");
        }

        if (File.Exists(save.FilePath + ".tmp"))
        {
            File.Delete(save.FilePath + ".tmp");
        }
    }

    #endregion

    #region Loading SaveFiles

    public static void LoadSave(SaveFileInformation save)
    {
        Game.CurrentSaveFile = save;
        SceneManager.LoadScene("Scenes/Main");
    }

    /// <summary>
    /// Game.CurrentSaveFile becomes null when no readable save exists.
    /// </summary>
    public static void LoadLastSave()
    {
        Game.CurrentSaveFile = GetNewestSaveFile();
        SceneManager.LoadScene("Scenes/Main");
    }

    #endregion

    /// <summary>
    /// Attempts to load save file.
    /// Loads the corresponding ".tmp" file only if the actual file is missing. Otherwise it loads the actual file, and if that fails it tries the ".bak" file.
    /// </summary>
    public static byte[] SecureLoad(string filePath, out bool success, out Exception exception)
    {
        byte[] bytes = null;
        try
        {
            exception = null;
            // A temp file is used only when the main file is missing, as the doc comment describes.
            if (!File.Exists(filePath) && File.Exists(filePath + ".tmp"))
            {
                exception = null;
                bytes = ReadFile(filePath + ".tmp");
            }
            else
            {
                // When the main file exists, .tmp is ignored and a failed read falls back to .bak.
                // Without a backup, bytes stays null and no exception is set, so the caller gets
                // success false with a null exception.
                if (File.Exists(filePath))
                {
                    try
                    {
                        exception = null;
                        bytes = ReadFile(filePath);
                    }
                    catch
                    {
                        UnityEngine.Debug.LogError("Could not load save file... Trying to load backup.");

                        if (File.Exists(filePath + ".bak"))
                        {
                            exception = null;
                            bytes = ReadFile(filePath + ".bak");
                        }
                        else
                        {
                            UnityEngine.Debug.LogError("No backup found.");
                        }
                    }
                }
                else
                {
                    // Neither the main file nor .tmp exists; the catch below reports this with
                    // success false.
                    exception = new FileNotFoundException("Could not find save file.");
                    throw exception;
                }
            }
        }
        catch (Exception e)
        {
            exception = e;
            success = false;
            return bytes;
        }

        // success says only whether some copy was read, not which one.
        if (bytes != null)
        {
            success = true;
        }
        else
        {
            success = false;
        }
        return bytes;
    }

    /// <summary>
    /// Reads the whole file into memory in one call. The array first allocated is replaced by the
    /// result of ReadBytes.
    /// </summary>
    private static byte[] ReadFile(string filePath)
    {
        using FileStream stream = File.OpenRead(filePath);
        BinaryReader reader = new BinaryReader(stream);
        byte[] bytes = new byte[stream.Length];
        bytes = reader.ReadBytes(bytes.Length);
        return bytes;
    }

    /// <summary>
    /// FileMode.Create truncates an existing file. On any failure the partial file is deleted and
    /// false is returned, which SecureSave turns into an exception.
    /// </summary>
    private static bool WriteFile(byte[] data, string filePath)
    {
        try
        {
            using FileStream fileStream = File.Open(filePath, FileMode.Create);
            BinaryWriter writer = new BinaryWriter(fileStream);
            writer.Write(data);
            return true;
        }
        catch
        {
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }

            return false;
        }
    }
}
