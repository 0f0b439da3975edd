/*
 * Runs the two-way direction command for the animal: each UI frame it shows a cooldown timer and a
 * description, and it plays an accept or reject animation after a choice. A press on the north
 * button (Button) or the south button (SouthButton) goes to ButtonPressed. That either makes the
 * choice at once or, when Twitch decisions are on and connected, opens a 30-second viewer poll and
 * decides in its callback. DecidePath does the trust roll, starts the cooldown, records the
 * command time and writes the selected path into the world map.
 */
using System;
using System.Collections.Generic;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Init must run before UpdateUi so the labels, images and any remaining cooldown are set up.
/// </summary>
public class DirectionCommandButton : AnimalInteractionButton
{
    public ExposedButton SouthButton;

    public AnimalCommandWithoutHorn CommandNorth;
    public AnimalCommandWithoutHorn CommandSouth;

    public TextMeshProUGUI NorthLabel;
    public TextMeshProUGUI SouthLabel;
    
    public AnimationCurve RejectTransparency;
    public AnimationCurve AcceptTransparency;
    public AnimationCurve VerticalAcceptenceMovement;
    
    public Image AcceptedImage;
    public Image RejectedImage;

    public TextMeshProUGUI WarningLabel;
    
    public TranslationTerm DirectionPollQuestion;

    public float AnimationDuration;
    public float RejectionShowDuration;

    private bool _accepted;
    private bool _showDecisionAnimation;
    private string _timer;
    
    private NotificationSetting _reason;

    /// <summary>
    /// True until a direction has been chosen without a poll being involved; it is set again on a
    /// rejected trust roll.
    /// </summary>
    private bool _onbuDecides;

    public void Init(World world)
    {
        _onbuDecides = true;
        NorthLabel.text = CommandNorth.Name.ToString();
        SouthLabel.text = CommandSouth.Name.ToString();
        AcceptedImage.gameObject.SetActive(false);
        RejectedImage.gameObject.SetActive(false);
        Fill.fillAmount = 0;

        // If no future path is selected yet, the cooldown resumes from the last direction command
        // time using the north command's cooldown length.
        if (!world.WorldMap.IsFuturePathSelected)
        {
            SetOnCoolDown(world.Animal.LastCommandDirectionTime, CommandNorth.Cooldown, force: false);
        }
    }

    public bool OnbuDecides()
    {
        return _onbuDecides;
    }

    public override float GetButtonWidth()
    {
        return GetComponent<RectTransform>().rect.width;
    }

    public override void UpdateData(World world)
    {
        base.UpdateData(world);
        // Once the cooldown has run out, any leftover accept or reject image is cleared.
        if (!IsOnCooldown(world))
        {
            HideStates();
        }
    }

    public override void UpdateUi(World world, params ResourceAggregator[] aggregators)
    {
        base.UpdateUi(world, aggregators);
        string desc = CommandNorth.Description.ToString();

        float timeSinceStart = (float)(world.Time.Time - _startTime);

        // Force-obey restarts the cooldown with zero length, so no waiting applies while it is
        // active.
        if (StatusEffectSystem.GetForceObey(world))
        {
            SetOnCoolDown(world.Animal.LastCommandDirectionTime, 0.0f, force: false);
        }

        // The debug no-upkeep flag turns off cooldown gating entirely.
        bool onCooldown = !Game.Data.DebugData.NoAnimalUpkeep && IsOnCooldown(world);

        if (onCooldown && _showDecisionAnimation && timeSinceStart < AnimationDuration)
        {
            // progress runs from 0 to 1 over AnimationDuration. The curves map it to alpha and to
            // a vertical offset, which is scaled by the button's own y position and lowered by
            // half the accepted image's height.
            float progress = timeSinceStart / AnimationDuration;
            
            if (_accepted)
            {
                float imageSlotAdjust = AcceptedImage.rectTransform.sizeDelta.y * 0.5f;
                AcceptedImage.gameObject.SetActive(true);
                AcceptedImage.transform.position = new Vector3(gameObject.transform.position.x, gameObject.transform.position.y - imageSlotAdjust + VerticalAcceptenceMovement.Evaluate(progress) * gameObject.transform.position.y, gameObject.transform.position.z);
                AcceptedImage.color = new Color(AcceptedImage.color.r, AcceptedImage.color.g, AcceptedImage.color.b, AcceptTransparency.Evaluate(progress));
            }
            else
            {
                RejectedImage.gameObject.SetActive(true);
                RejectedImage.color = new Color(RejectedImage.color.r, RejectedImage.color.g, RejectedImage.color.b, RejectTransparency.Evaluate(progress));
            }
        }
        else
        {
            HideStates();
        }

        // timeLeft is the cooldown length minus the time since it started. It is floored to whole
        // seconds for display, so 12.7 s left reads as 12 s.
        var timeLeft = _cooldown - (world.Time.Time - _startTime);
        if (onCooldown && timeLeft > 0)
        {
            string timerText = HelperMethods.GetTotalTimeMinSecString(new TimeSpan(0, 0, Mathf.FloorToInt((float) timeLeft)));
            timerText = LocalizationManager.FixRTL_IfNeeded(timerText);
            _timer = timerText;
        }
        else
        {
            _timer = string.Empty;
            // Clearing _reason at the end of the cooldown makes the description fall back to the
            // north command's text.
            _reason = null;
        }

        // While a decision notification is pending, its message replaces the command description.
        desc = _reason == null ? desc : _reason.Message.ToString();

        HelperMethods.SetLocalizedString(DescriptionLabel, desc);
        WarningLabel.text = _timer;
        WarningLabel.gameObject.SetActive(!string.IsNullOrEmpty(_timer));
        Button.interactable = !onCooldown;
        SouthButton.interactable = !onCooldown;
        
        if (Button.Pressed() && !onCooldown)
        {
            ButtonPressed(world, true);
        }
        
        if (SouthButton.Pressed() && !onCooldown)
        {
            ButtonPressed(world, false);
        }
    }

    private void ButtonPressed(World world, bool north)
    {
        
        // Poll path: the map shows path hovering while the poll is open. The first option means
        // obey; a poll that returns invalid falls back to the normal trust roll.
        if (GameSettings.Instance.TwitchOnbuDecisions && TwitchManager.Instance.IsConnected())
        {
            world.WorldMap.IsHoveringPath = true;

            List<string> decision = new List<string>()
            {
                LocalizationManager.GetTranslation("Common/Buttons/Yes"),
                LocalizationManager.GetTranslation("Common/Buttons/No")
            };
            
            // Under a right-to-left language the poll options are the plain strings "Yes" and "No"
            // instead of translations.
            if (LocalizationManager.IsRight2Left)
            {
                decision = new List<string>()
                {
                    "Yes",
                    "No"
                };
            }

            string pollQuestion = DirectionPollQuestion.ToStringNoRTL();
            LocalizationManager.ApplyLocalizationParams(ref pollQuestion, "Streamer", TwitchManager.Instance.GetBroadcasterInfo().display_name);
            pollQuestion = LocalizationManager.FixRTL_IfNeeded(pollQuestion);
            Game.SceneReferences.UIRoot.TwitchPollPopup.Show(Game.Data.World, pollQuestion, decision, 30.0f, (valid, winner) =>
            {
                if (valid)
                {
                    _accepted = DecidePath(world, north, true, winner == 0);
                }
                else
                {
                    _accepted = DecidePath(world, north, false);
                }

                _showDecisionAnimation = true;
                // A rejection is reported with the low-trust notification whether a trust roll or
                // the poll caused it.
                _reason = _accepted
                    ? Game.Settings.Notifications.OnbuAcceptCommand
                    : Game.Settings.Notifications.OnbuRejectionLowTrust;
                UISystem.ShowNotification(world, _reason);
                world.WorldMap.IsHoveringPath = false;
            });

            return;
        }
            
        _accepted = DecidePath(world, north);
        _showDecisionAnimation = true;
        _reason = _accepted ? Game.Settings.Notifications.OnbuAcceptCommand : Game.Settings.Notifications.OnbuRejectionLowTrust;
        UISystem.ShowNotification(world, _reason);

        // Only the direct path switches back to Standard interaction mode here; the poll path
        // returns before this.
        world.StateManager.ChangeInteractionMode(world, InteractionMode.Standard);
    }
    
    /// <summary>
    /// With predecided the poll result is used. Otherwise the command is accepted under debug
    /// no-upkeep or force-obey, or when a random roll from the north command's trust range is no
    /// higher than the animal's Trust stat. An accept starts a cooldown only as long as the
    /// animation; a reject uses the full command cooldown.
    /// </summary>
    private bool DecidePath(World world, bool north, bool predecided = false, bool result = false)
    {
        bool accepted = predecided
            ? result
            : Game.Data.DebugData.NoAnimalUpkeep ||
              StatusEffectSystem.GetForceObey(world) ||
              CommandNorth.GetTrustCheckRange(world).Random() <=
              world.Animal.Stats[(int)AnimalSystem.Trust];
        
        double startTime = world.Time.Time;
        
        SetOnCoolDown(startTime, accepted ? AnimationDuration : CommandNorth.Cooldown, force: false);
        world.Animal.LastCommandDirectionTime = startTime;

        var targetDir = north;
        // Only after a poll is the path flipped on a No. For example, with north pressed and the
        // poll answering No, the bottom path is selected and IsFuturePathSelected is still set
        // true. Without a poll, the pressed direction is written even on a rejection, but it is
        // not marked as selected.
        world.WorldMap.IsTopPathSelected = predecided ? (accepted ? targetDir : !targetDir) : targetDir;
        world.WorldMap.IsFuturePathSelected = predecided || accepted;

        _onbuDecides = !accepted && !predecided;
        return accepted;
    }
    
    /// <summary>
    /// Resets both decision images and ends the animation, so the next accept or reject starts from
    /// a hidden state.
    /// </summary>
    private void HideStates()
    {
        AcceptedImage.gameObject.SetActive(false);
        RejectedImage.gameObject.SetActive(false);
        AcceptedImage.fillAmount = 0;
        _showDecisionAnimation = false;
    }
}
