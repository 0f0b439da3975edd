/*
 * ScriptableObject asset describing one tutorial: title, description and hint texts with gamepad
 * variants, a glossary entry, and two arrays of objectives. SerializeReference lets Requirements
 * and Objectives hold instances of any ITutorialObjective implementation, each serialized with its
 * own fields.
 */
using System.Linq;
using MSLib.Linq;
using UnityEngine;

public class TutorialSetting : ScriptableObjectGUID 
{
    public TranslationTerm Title;
    
    public TranslationTerm Description;
    public TranslationTerm Hint;
    
    public bool HasGamepadAlternative;
    public TranslationTerm GamepadDescription;
    public TranslationTerm GamepadHint;
    
    public GlossaryEntry GlossaryEntry;
    
    [SerializeReference] public ITutorialObjective[] Requirements;
    [SerializeReference] public ITutorialObjective[] Objectives;

    public string GetDescription()
    {
        // The input device is checked on each call, so the text follows the active device; GetHint
        // uses the same rule.
        if (HasGamepadAlternative && UISystem.GetCurrentInputDeviceType() == InputDeviceType.Gamepad)
        {
            return GamepadDescription.ToString();
        }

        return Description.ToString();
    }
    
    public string GetHint()
    {
        if (HasGamepadAlternative && UISystem.GetCurrentInputDeviceType() == InputDeviceType.Gamepad)
        {
            return GamepadHint.ToString();
        }

        return Hint.ToString();
    }

    /// <summary>
    /// Returns false on the first null entry and writes a fixed message; when all entries are set,
    /// message is left untouched. The objectives array must not be null itself, since All throws on
    /// a null source.
    /// </summary>
    public bool Validate(ITutorialObjective[] objectives, ref string message)
    {
        var valid = objectives.All(o => o != null);

        if (!valid)
        {
            message = "Objectives cannot be NULL";
            return false;
        }

        return true;
    }
}
