/*
 * Keeps the whole file in memory as an ordered list of key/value pairs per section. Open parses
 * each line into that store through GetSection and SetEntry, the WriteValue overloads turn values
 * into text and store them through the same SetEntry, and Close rebuilds the text from the store.
 * Section and key lookups ignore case. Reads and writes work in memory even without Open, but
 * Close writes only when Open gave a path and a WriteValue followed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

/// <summary>
/// Reads and writes a settings file of "[Section]" headers and "Key=Value" lines. Open loads
/// the file (a missing file starts empty), the Read/Write calls work on the loaded copy and
/// Close writes it back if anything was written. Numbers use the invariant culture.
/// </summary>
public class IniParser
{
    /// <summary>
    /// Set by Open and cleared by Close; null means Close has nowhere to write.
    /// </summary>
    private string _path;
    /// <summary>
    /// Set by any WriteValue, even one that stores the value already present.
    /// </summary>
    private bool _dirty;
    // Sections and keys keep the order they were read or first written in.
    private readonly List<string> _sectionOrder = new List<string>();
    /// <summary>
    /// Each section's entries in file order; the comparer makes "Audio" and "audio" one section.
    /// </summary>
    private readonly Dictionary<string, List<KeyValuePair<string, string>>> _sections =
        new Dictionary<string, List<KeyValuePair<string, string>>>(StringComparer.OrdinalIgnoreCase);

    public void Open(string path)
    {
        _path = path;
        _dirty = false;
        _sectionOrder.Clear();
        _sections.Clear();
        // A missing file leaves every read at its default value until something is written.
        if (!File.Exists(path))
        {
            return;
        }

        // Keys before the first header go into the unnamed section, "".
        string section = "";
        foreach (string rawLine in File.ReadAllLines(path, Encoding.UTF8))
        {
            string line = rawLine.Trim();
            // Lines starting with ; or # are comments and are not stored, so Close does not write
            // them back.
            if (line.Length == 0 || line.StartsWith(";") || line.StartsWith("#"))
            {
                continue;
            }
            if (line.StartsWith("[") && line.EndsWith("]"))
            {
                // E.g. "[ Audio ]" gives section "Audio".
                section = line.Substring(1, line.Length - 2).Trim();
                // Registered even with no keys, so an empty section is written back.
                GetSection(section, true);
                continue;
            }
            int separator = line.IndexOf('=');
            // Skips lines with no '=' and lines with an empty key such as "=5".
            if (separator <= 0)
            {
                continue;
            }
            // Splits at the first '=', so "a=b=c" gives key "a" and value "b=c"; a repeated key
            // overwrites the earlier value in place.
            SetEntry(section, line.Substring(0, separator).Trim(), line.Substring(separator + 1).Trim());
        }
    }

    public void Close()
    {
        if (_path != null && _dirty)
        {
            StringBuilder builder = new StringBuilder();
            foreach (string section in _sectionOrder)
            {
                // The unnamed section is written without a header line.
                if (section.Length > 0)
                {
                    builder.Append('[').Append(section).Append(']').Append('\n');
                }
                foreach (KeyValuePair<string, string> entry in _sections[section])
                {
                    builder.Append(entry.Key).Append('=').Append(entry.Value).Append('\n');
                }
                builder.Append('\n');
            }
            string directory = Path.GetDirectoryName(_path);
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }
            // UTF-8 without a byte order mark; Open reads it back as UTF-8.
            File.WriteAllText(_path, builder.ToString(), new UTF8Encoding(false));
        }
        // Cleared even when nothing was written, so a second Close does nothing until the next
        // Open.
        _dirty = false;
        _path = null;
    }

    public void WriteValue(string section, string key, string value)
    {
        // Line breaks would split the entry when the file is read back.
        SetEntry(section, key, (value ?? "").Replace("\r", "").Replace("\n", " "));
        _dirty = true;
    }

    public void WriteValue(string section, string key, bool value)
    {
        WriteValue(section, key, value ? "true" : "false");
    }

    public void WriteValue(string section, string key, int value)
    {
        WriteValue(section, key, value.ToString(CultureInfo.InvariantCulture));
    }

    public void WriteValue(string section, string key, float value)
    {
        // "R" round-trips, so ReadValue parses back the same float.
        WriteValue(section, key, value.ToString("R", CultureInfo.InvariantCulture));
    }

    public string ReadValue(string section, string key, string defaultValue)
    {
        List<KeyValuePair<string, string>> entries = GetSection(section, false);
        if (entries != null)
        {
            foreach (KeyValuePair<string, string> entry in entries)
            {
                // Keys compare ignoring case, as in SetEntry.
                if (string.Equals(entry.Key, key, StringComparison.OrdinalIgnoreCase))
                {
                    return entry.Value;
                }
            }
        }
        return defaultValue;
    }

    public bool ReadValue(string section, string key, bool defaultValue)
    {
        // The cast picks the string overload; null means the key is absent.
        string value = ReadValue(section, key, (string)null);
        if (value == null)
        {
            return defaultValue;
        }
        if (bool.TryParse(value, out bool result))
        {
            return result;
        }
        // Numbers also count: "0" reads false, "2" true; other text gives the default.
        if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int number))
        {
            return number != 0;
        }
        return defaultValue;
    }

    public int ReadValue(string section, string key, int defaultValue)
    {
        string value = ReadValue(section, key, (string)null);
        return value != null && int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int result)
            ? result
            : defaultValue;
    }

    public float ReadValue(string section, string key, float defaultValue)
    {
        string value = ReadValue(section, key, (string)null);
        return value != null && float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out float result)
            ? result
            : defaultValue;
    }

    private List<KeyValuePair<string, string>> GetSection(string section, bool create)
    {
        // A null section name means the unnamed section.
        section = section ?? "";
        if (_sections.TryGetValue(section, out List<KeyValuePair<string, string>> entries))
        {
            return entries;
        }
        if (!create)
        {
            return null;
        }
        entries = new List<KeyValuePair<string, string>>();
        _sections.Add(section, entries);
        _sectionOrder.Add(section);
        return entries;
    }

    private void SetEntry(string section, string key, string value)
    {
        List<KeyValuePair<string, string>> entries = GetSection(section, true);
        for (int i = 0; i < entries.Count; i++)
        {
            if (string.Equals(entries[i].Key, key, StringComparison.OrdinalIgnoreCase))
            {
                // Keeps the key's first spelling, so writing "volume" over "Volume" leaves
                // "Volume" in the file.
                entries[i] = new KeyValuePair<string, string>(entries[i].Key, value);
                return;
            }
        }
        entries.Add(new KeyValuePair<string, string>(key, value));
    }
}
