using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lays out the ground of a level: a Width x Height grid whose fields get the types of
/// Settings.UsedGrounds. Each ground type starts from its StartSeedlings random seed fields and
/// spreads to the nearest fields, so the ground forms organic patches.
/// </summary>
[CreateAssetMenu(fileName = "Ground Level Generator", menuName = "Level/Ground Level Generator")]
public class GroundLevelGenerator : ScriptableObject
{
    public int Width = 64;
    public int Height = 64;
    public GroundLevelGeneratorSettings Settings;

    /// <summary>
    /// The field settings of every grid position, column by column (x outer, y inner). Without
    /// grounds every field gets the first field type.
    /// </summary>
    public FieldSettings[] Generate(int seed, FieldSettings[] fieldTypes)
    {
        var random = new System.Random(seed);
        var result = new FieldSettings[Width * Height];
        var seeds = new List<(int x, int y, FieldSettings field)>();

        if (Settings != null)
        {
            foreach (var ground in Settings.UsedGrounds)
            {
                for (int i = 0; i < Math.Max(1, ground.StartSeedlings); i++)
                {
                    seeds.Add((random.Next(Width), random.Next(Height), ground.Settings));
                }
            }
        }

        for (int x = 0; x < Width; x++)
        {
            for (int y = 0; y < Height; y++)
            {
                FieldSettings field = fieldTypes != null && fieldTypes.Length > 0 ? fieldTypes[0] : null;
                var best = int.MaxValue;
                foreach (var s in seeds)
                {
                    var distance = (s.x - x) * (s.x - x) + (s.y - y) * (s.y - y);
                    if (distance < best)
                    {
                        best = distance;
                        field = s.field;
                    }
                }

                result[x * Height + y] = field;
            }
        }

        return result;
    }
}
