/*
 * Four difficulty flags that Save writes as booleans in a fixed order; Load must read them back in
 * that same order, gated by the save's format version.
 */
using System;
using System.IO;

[Serializable]
public struct DifficultySettings
{
    public bool NoVillagerDeath;
    public bool NoOnbuDeath;
    public bool NoSaves;
	public bool HasTutorial;

	public void Save(BinaryWriter writer)
    {
        writer.Write(NoVillagerDeath);
        writer.Write(NoOnbuDeath);
        writer.Write(NoSaves);
		writer.Write(HasTutorial);
    }

    public static DifficultySettings Load(BinaryReader reader, uint version)
    {
        DifficultySettings diff = new DifficultySettings();

        // Older saves lack these fields, so they keep the default false; a version-100 save reads
        // three flags and leaves HasTutorial false.
        if (version >= 85)
        {
            diff.NoVillagerDeath = reader.ReadBoolean();
            diff.NoOnbuDeath = reader.ReadBoolean();
            diff.NoSaves = reader.ReadBoolean();
        }

		if (version >= 114)
		{
			diff.HasTutorial = reader.ReadBoolean();
		}

		return diff;
    }
}
