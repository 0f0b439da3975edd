/*
 * Glossary asset with a localized title and description, an image, and a category with an order;
 * GetDescription returns the gamepad text only when an alternative is flagged and a gamepad is the
 * current input device.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class GlossaryEntry : ScriptableObjectGUID
{
    public TranslationTerm Title;
    public TranslationTerm Description;
    public bool HasGamepadAlternative;
    public TranslationTerm GamepadDescription;
    public Sprite Image;
    public GlossaryCategoryType Category;
    public int OrderInCategory;

    public string GetDescription()
    {
        if (HasGamepadAlternative &&
            UISystem.GetCurrentInputDeviceType() == InputDeviceType.Gamepad)
        {
            return GamepadDescription.ToString();
        }

        return Description.ToString();
    }
}
