/*
 * Shows a countdown for a pending global event decision and opens the decision panel from a click
 * or a gamepad north-button release. Init stores the event, and UpdateUi is then called each
 * frame: it refreshes the fill and blink first, then enables the button only when the input device
 * and interaction mode allow it.
 */
using System.Diagnostics;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

public class DecisionTimer : MonoBehaviour

{
    public ExposedButton OpenButton;
    public Image TimeFill;
    public Animator BlinkAnimator;
    /// <summary>
    /// Fraction of remaining time at or below which the hurry-up blink starts.
    /// </summary>
    [Range(0f, 1f)]public float StartBlinkingRate = 0.3f;
    
    /// <summary>
    /// Set once the HurryUp trigger fires, so it fires at most once for each instance; nothing
    /// resets it.
    /// </summary>
    private bool _fastBlink = false;

    internal GlobalEventData EventData;
    public void Init(World world, GlobalEventData decisionEvent)
    {
        EventData = decisionEvent;
        // The sound plays only for a recently started event, e.g. start 10 and now 12 gives 2,
        // which is below 5.
        if (world.Time.Time - decisionEvent.StartTime < 5)
        {
            AudioSystem.PlaySoundEffect(Game.Settings.AudioSettings.DefaultDecision, transform.position);
        }

    }

    public void UpdateUi(World world)
    {
        UpdateTimerAndBlinker(world);
        if (UISystem.GetCurrentInputDeviceType() == InputDeviceType.Gamepad)
        {
            bool enabled = !UISystem.IsAnotherMenuOpen(null, world) &&
                           (world.StateManager.GetCurrentMode() == InteractionMode.Game || world.StateManager.GetCurrentMode() == InteractionMode.UI);
            OpenButton.InputImage.gameObject.SetActive(enabled);
            OpenButton.interactable = enabled;
            OpenButton.InputImage.sprite = UISystem.GetDeivceInputGlyph(RewiredConsts.Action.UI_North);
        }
        else
        {
            OpenButton.interactable = true;
            // The sprite check makes the hide happen once after switching away from gamepad, not
            // every frame.
            if (OpenButton.InputImage.sprite != null)
            {
                OpenButton.InputImage.sprite = null;
                OpenButton.InputImage.gameObject.SetActive(false);
            }
        }


        if (EventData != null && OpenButton.interactable)
        {
            if (OpenButton.Pressed() || (UISystem.GetCurrentInputDeviceType() == InputDeviceType.Gamepad&&UISystem.GetButton(RewiredConsts.Action.UI_North).ReleasedThisFrame(true)))
            {
                if (UISystem.GetCurrentInputDeviceType() == InputDeviceType.Gamepad)
                {
                    Game.SceneReferences.UIRoot.SideInformationHolder.SetNavigation(world, false);
                }
                UISystem.ShowDecisionPanel(world, EventData);
            }
        }
        
    }
    
    private void UpdateTimerAndBlinker(World world)
    {
        if (EventData != null && !EventData.DecisionMade)
        {
            // Remaining fraction is 1 minus elapsed over duration, e.g. duration 20 and elapsed 15
            // give 0.25, which is at or below 0.3, so the blink starts.
            float amount =
                (float) (1 - (world.Time.Time - EventData.StartTime) /
                    EventData.Config.Decision.DecisionDuration);
            TimeFill.fillAmount = amount;
            if (amount <= StartBlinkingRate&&!_fastBlink)
            {
                _fastBlink = true;
                BlinkAnimator.SetTrigger("HurryUp");
            }
        }
    }
}
