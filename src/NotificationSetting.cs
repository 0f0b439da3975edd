/*
 * Notification asset with a log category, severity, translated message and sound options; Validate
 * passes when sound is off, and fails only when override is on without a SoundEffect.
 */
using UnityEngine;

public class NotificationSetting : ScriptableObjectGUID
{
    public ELogCategory Category;
    public ELogSeverity Severity;
    public TranslationTerm Message;

    public bool NoSoundEffect;
    /// <summary>
    /// True only with override on and sound not suppressed.
    /// </summary>
    private bool ShowOverride => OverrideSoundEffect && !NoSoundEffect;

    [Space]

    public bool OverrideSoundEffect;
    public SoundEffectSetting SoundEffect;


    public bool Validate(SoundEffectSetting effect, ref string message)
    {
        message = "";

        if (NoSoundEffect)
            return true;

        if (OverrideSoundEffect &&
            SoundEffect == null)
        {
            message = "SoundEffect required";
            return false;
        }

        return true;
    }

}
