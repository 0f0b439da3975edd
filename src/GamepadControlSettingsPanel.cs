/*
 * A settings sub-panel with no state. Every override is empty except UpdateUi, which only calls
 * the base, and WasChanged always returns false, so this panel never reports changes.
 */
using Assets.Scripts.UI.Components.SettingsDisplay;

public class GamepadControlSettingsPanel : SubSettingsPanel
{
    public override void ApplySettings()
    {
    }


    public override void Init()
    {
    }

    public override void ResetToDefaultSettings()
    {
    }

    public override void ResetWasChanged()
    {
    }

    public override void RevertSettings()
    {
    }

    public override void UpdateUi(World world)
    {
        base.UpdateUi(world);
    }

    public override bool WasChanged()
    {
        return false;
    }
}
