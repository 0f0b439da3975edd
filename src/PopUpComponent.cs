/*
 * Fades pop-up windows in and out and coordinates them through a static registry. Init registers
 * each instance; Show(true) checks CanShow, may close other pop-ups, switches input and pause
 * state and fades in. Show(false) checks CanClose, restores input and pause once nothing else is
 * open, fades out and stamps the shared close time. The registry, close time and unpause flag are
 * shared by every pop-up, so one window's close blocks closes in the others for 0.2 seconds.
 * InitPopUp must come before Show, since every check reads Options.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public abstract class PopUpComponent : CloseableUIComponent
{
    public float FadeInTime = 0.15f;
    public float FadeOutTime = 0.3f;
    /// <summary>
    /// Shared across all pop-ups; set only when an AutoPause pop-up paused the game itself, so a
    /// close never unpauses a game that was already paused.
    /// </summary>
    private static bool _unPauseOnClose = false;
    /// <summary>
    /// Unscaled time of the latest close by any pop-up, read by CanClose and the open checks as a
    /// 0.2 second guard.
    /// </summary>
    private static float _lastTimePopUpClosed;
    private static readonly List<PopUpComponent> PopUps = new List<PopUpComponent>();
    private static readonly float _timeToCloseNext = 0.2f; //<will make sure a popup cant close then next one immediately open
    protected PopUpWindowOption Options;
    protected List<CloseableUIComponent> Children;
    public VerticalNavigator Navigator;
    protected CanvasGroup _canvasGroup;
    private bool _blending;
    private bool _blendIn;
    /// <summary>
    /// Action id passed to UISystem.EnablePopUpAction when LockAllKeys locks and unlocks input; -1
    /// until InitPopUp sets it.
    /// </summary>
    private int _action = -1;

    #region Setup

    /// <summary>
    /// This function __MUST__ be called on right when it's enabled. Otherwise certain functions may not operate exactly right.
    /// </summary>
    /// <param name="options"></param>
    public void InitPopUp(int action, PopUpWindowOption options)
    {
        Options = options;
        _action = action;
    }

    /// <summary>
    /// Returns true when popup is shown or has started blend in process.
    /// </summary>
    /// <returns></returns>
    public override bool IsShown()
    {
        // True when shown and not fading, or while fading in; a pop-up that is fading out already
        // reports closed.
        return base.IsShown() && !_blending || (_blending && _blendIn);
    }

    /// <summary>
    /// Call this version manually, don't count on time to update, <see cref="UIComponent.Init(World)"/>.
    /// </summary>
    /// <param name="world"></param>
    public override void Init(World world)
    {
        if (world == null)
            return;

        // The CanvasGroup may sit on this object or on a child; without one, Show skips fading.
        CanvasGroup group = gameObject.GetComponent<CanvasGroup>();
        if (group == null)
        {
            group = gameObject.GetComponentInChildren<CanvasGroup>();
        }
        if (group != null)
        {
            _canvasGroup = group;
        }

        // The check keeps repeated Init calls from adding duplicate entries to the shared list.
        if (!PopUps.Contains(this))
            PopUps.Add(this);

        if(Navigator != null)
        {
            Navigator.Init();
        }
    }

    public override void UpdateUi(World world)
    {
        if (UISystem.GetCurrentInputDeviceType() == InputDeviceType.Gamepad &&
            Navigator != null)
        {
            Navigator.UpdateUI();
        }

        // Releasing the Reset action closes the pop-up, subject to the same CanClose rules as any
        // other close.
        if((UISystem.GetButton(GameActions.Action.Reset).ReleasedThisFrame()) && CanClose())
        {
            Show(world, false);
        }
    }
    #endregion

    #region Management

    public bool CanClose()
    {
        // Example: if any pop-up closed at 10.0 s, this stays false until unscaled time passes
        // 10.2 s; it is also false while another stackable pop-up is shown, or, for a Parent
        // pop-up, while a child is shown.
        return IsShown() && _lastTimePopUpClosed + _timeToCloseNext < Time.unscaledTime && !AnyStackableOpen() &&  (!Options.HasFlag(PopUpWindowOption.Parent) || !AnyChildOpen());
    }

    public bool CanShow()
    {
        // Stackable pop-ups may always show. Others may show when no other pop-up is shown; if
        // some are, AutoCloseOther allows it only when none of them is Unclosable, and every other
        // case refuses.
        bool can = Options.HasFlag(PopUpWindowOption.Stackable);
        if (!can)
        {
            var popups = GetOtherOpePopUps();
            if (popups != null && popups.Count() > 0)
            {
                if (Options.HasFlag(PopUpWindowOption.AutoCloseOther))
                    can = !popups.Any(p => p.Options.HasFlag(PopUpWindowOption.Unclosable));
                else if (Options.HasFlag(PopUpWindowOption.AllClosed))
                    can = false;
            }
            else
                can = true; //if thereare no other popups
        }

        return can;
    }

    protected IEnumerator BlendInOrOut(bool show)
    {
        _blending = true;
        _blendIn = show;
        float startAlpha = show ? 0 : 1;
        float targetAlpha = show ? 1 : 0; ;

        _canvasGroup.alpha = startAlpha;
        float alphaProgress = 0;

        // Progress grows by frame time divided by fade time: 0.15 s at 60 fps adds about 0.11 per
        // frame, so a fade in takes roughly nine frames. Lerp clamps at the target, which ends the
        // loop.
        while (show ? _canvasGroup.alpha < targetAlpha : _canvasGroup.alpha > targetAlpha && gameObject != null)
        {
            _canvasGroup.alpha = Mathf.Lerp(startAlpha, targetAlpha, alphaProgress);
            alphaProgress += Time.unscaledDeltaTime * (1f / (show ? FadeInTime : FadeOutTime));
            yield return true;
        }
        // The active state is set only after the fade, so a fade out stays visible until alpha
        // reaches zero.
        _blending = false;
        gameObject.SetActive(show);
    }

    protected bool AnyChildOpen()
    {
        if (Children != null && Children.Count > 0)
        {
            return Children.Any(c => c.IsShown());
        }
        return false;
    }

    protected bool AnyOtherPopUpOpen()
    {
        // The grace period also counts as open, so a close right after another close does not yet
        // restore input or unpause.
        return PopUps.Any(p => p != this && p.IsShown()) || _lastTimePopUpClosed + _timeToCloseNext > Time.unscaledTime;
    }

    protected bool AnyStackableOpen()
    {
        return PopUps.Any(p => p != this && p.IsShown() && p.Options.HasFlag(PopUpWindowOption.Stackable));
    }

    protected IEnumerable<PopUpComponent> GetOtherOpePopUps()
    {
        return PopUps.Where(p => p != this && p.IsShown());
    }

    public bool TryCloseOtherPopUps(World world)
    {
        bool allClosed = true;
        UISystem.CloseAllNonFullPopups(this, world);
        // Each Show(false) stamps the close time, which would make the next CanClose fail within
        // 0.2 s. The stamp is therefore reset before every check, and the latest real close is
        // restored at the end.
        float previousClose = _lastTimePopUpClosed;
        float latestClose = previousClose;
        foreach (var popup in PopUps)
        {
            if (popup.gameObject != gameObject && popup.IsShown())
            {
                if (!popup.Options.HasFlag(PopUpWindowOption.Unclosable))
                {
                    _lastTimePopUpClosed = previousClose;
                    if (popup.CanClose())
                    {
                        popup.Show(world, false);
                        latestClose = _lastTimePopUpClosed;
                    }
                    else
                    {
                        // A refused close counts as a failure unless this pop-up is itself fading
                        // out.
                        if( !_blending || (_blending && _blendIn) )
                            allClosed = false;
                    }
                }
                else
                    allClosed = false;
            }
        }
        _lastTimePopUpClosed = latestClose;
        return allClosed;
    }

    public void OnDestroy()
    {
        // Keeps the static registry from holding destroyed pop-ups.
        PopUps.Remove(this);
    }
    #endregion

    #region PublicStaticPopUpFunctions

    public static bool TryCloseAllPopUps(World world)
    {
        bool allClosed = true;
        float previousClose = _lastTimePopUpClosed;
        float latestClose = previousClose;
        foreach (var popup in PopUps)
        {
            if (popup.IsShown())
            {
                if (!popup.Options.HasFlag(PopUpWindowOption.Unclosable))
                {
                    // Reset so the close just made does not block this one through the 0.2 s
                    // guard.
                    _lastTimePopUpClosed = previousClose;
                    popup.Show(world, false);
                    // Still shown means CanClose refused; a pop-up fading out reports not shown
                    // and counts as closed.
                    if (popup.IsShown())
                        allClosed = false;
                    else
                        latestClose = _lastTimePopUpClosed;
                }
                else
                    allClosed = false;
            }
        }
        _lastTimePopUpClosed = latestClose;
        return allClosed;
    }

    public static bool AnyPopUpOpen()
    {
        return PopUps.Any(p => p != null && p.IsShown()) || _lastTimePopUpClosed + _timeToCloseNext > Time.unscaledTime; ;
    }

    /// <summary>
    /// Clears the lists, but should only be use if your sure everything has been closed out, used on world switch to main menu.
    /// </summary>
    public static void ClearPopUpsAndActions()
    {
        PopUps.Clear();
    }


    public static PopUpComponent GetOpenPopUp()
    {
        // Returns the first shown pop-up in registration order, or null when none is shown.
        return PopUps.FirstOrDefault(p => p != null && p.IsShown());
    }
    #endregion

    #region AbstractFunctions
    public override void Show(World world, bool show)
    {
        if (show)
        {
            if (!CanShow())
                return;

            // Showing is abandoned if any other pop-up could not be closed.
            if (Options.HasFlag(PopUpWindowOption.AutoCloseOther) && !TryCloseOtherPopUps(world))
                return;

            if (!Options.HasFlag(PopUpWindowOption.KeepInteractionMode))
                world.StateManager.ChangeInteractionMode(world, InteractionMode.Standard);

            if (Options.HasFlag(PopUpWindowOption.Unclosable))
                UISystem.EnableMouseInteraction(world, true);

            UISystem.SetMenuInputActionMaps(); //enable Mouse action map if not already

            if (Options.HasFlag(PopUpWindowOption.LockAllKeys))
                UISystem.EnablePopUpAction(false, _action);

            // Pauses only a running game and remembers that it did, so the matching close unpauses
            // it.
            if (Options.HasFlag(PopUpWindowOption.AutoPause) && !world.Time.IsPaused)
            {
                _unPauseOnClose = true;
                TimeSystem.Pause(world, true, false);
            }


            base.Show(world, show);

            // Fading needs the object active after base.Show; a running fade out is stopped so two
            // coroutines do not fight over alpha.
            if (_canvasGroup != null && gameObject.activeSelf == true)
            {
                if (_blending && !_blendIn)
                    StopAllCoroutines();
                StartCoroutine(BlendInOrOut(true));
            }
        }
        else
        {
            if (!CanClose())
                return;

            // Input maps and pause are restored only when no other pop-up is open.
            if (!AnyOtherPopUpOpen())
            {
                UISystem.SetSpecificGeneralInputActionMap(world.CameraMovement.CameraMode);
                if (Options.HasFlag(PopUpWindowOption.AutoPause) && _unPauseOnClose)
                {
                    TimeSystem.Pause(world, false);
                    _unPauseOnClose = false;
                }
            }

            if (Options.HasFlag(PopUpWindowOption.LockAllKeys))
                UISystem.EnablePopUpAction(true, _action);


            // With a CanvasGroup, the fade out deactivates the object when it ends; otherwise
            // base.Show hides it at once.
            if (_canvasGroup != null && gameObject.activeSelf == true)
            {
                if (_blending && _blendIn)
                    StopAllCoroutines();
                StartCoroutine(BlendInOrOut(false));
            }
            else
                base.Show(world, show);

            // Starts the 0.2 s guard read by CanClose and the open checks of every pop-up.
            _lastTimePopUpClosed = Time.unscaledTime;
        }
    }
    #endregion
    public bool HasOption(PopUpWindowOption option)
    {
        return Options.HasFlag(option);
    }
}
