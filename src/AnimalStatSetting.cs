using UnityEngine;

/// <summary>
/// One stat of the creature (health, hunger, energy...). ID is its index in Settings.AnimalStats
/// and in the creature's stat array. Without CustomRange the stat stays within 0..1.
/// </summary>
[CreateAssetMenu(fileName = "Animal Stat", menuName = "Animal/Stat")]
public class AnimalStatSetting : ScriptableObjectGUID
{
    public TranslationTerm Name;
    public float StartValue;
    public bool CustomRange;
    public float MinValue;
    public float MaxValue = 1f;
}
