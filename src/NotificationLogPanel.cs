/*
 * Scrollable notification log that mirrors the world's saved notification list as rows created
 * from a prefab. Init rebuilds the rows and drops saved entries that have no setting.
 * AddNotification appends a row, evicts the oldest row past MaxCount and flags a sound. UpdateUi
 * plays at most one flagged sound per frame, clears the flags, and handles gamepad focus and
 * scrolling. Auto-scroll to the newest row is skipped while the mouse is over the log or the UI is
 * hidden.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class NotificationLogPanel : UIComponent
{
    /// <summary>
    /// The oldest row is at the front and the newest at the back, in the order rows are added.
    /// </summary>
    LinkedList<NotificationLogEntry> _entries;

    public NotificationLogEntry EntryPrefab;
    public RectTransform EntryContainer;
    public int MaxCount;
    public ScrollRect ScrollRect;
    public SelectableNavigator Navigator;

    /// <summary>
    /// Set in UpdateUi from the mouse hovering over the log, and read by AddNotification to decide
    /// whether to auto-scroll.
    /// </summary>
    bool _isUserScrolling;
    bool _normalSoundThisFrame;
    bool _warningSoundThisFrame;
    NotificationSetting _overrideNotification;

    private bool _hasFocus;

    public override void Init(World world)
    {
        FillLogEntries(world);
        Navigator.enabled = false;
        this.Navigator.Init();
    }

    public override void UpdateUi(World world)
    {
        _isUserScrolling = InputSystem.IsMouseOverLogfile(world);

        // Priority is warning, then a setting's own sound, then the normal sound. For example, a
        // warning and a normal notification arriving in the same frame play only the warning
        // sound.
        if (_warningSoundThisFrame)
        {
            AudioSystem.PlaySoundEffect(Game.Settings.AudioSettings.DefaultNotificationWarning, world.Input.Hover.ToWorldPosition);
        }
        else if (_overrideNotification != null)
        {
            AudioSystem.PlaySoundEffect(_overrideNotification.SoundEffect, world.Input.Hover.ToWorldPosition);
        }
        else if (_normalSoundThisFrame)
        {
            AudioSystem.PlaySoundEffect(Game.Settings.AudioSettings.DefaultNotificationNormal, world.Input.Hover.ToWorldPosition);
        }

        if (_hasFocus)
        {
            // Releasing the Reset action leaves focus mode.
            if (UISystem.GetButton(GameActions.Action.Reset).ReleasedThisFrame())
            {
                SetLogFocus(world, false);
            }
            float axisRaw = UISystem.GetAxis(GameActions.Action.SelectionVertical);
            if (axisRaw != 0)
            {
                ScrollRect.content.localPosition = new Vector3(
                    ScrollRect.content.localPosition.x,
                    ScrollRect.content.localPosition.y + (Time.unscaledDeltaTime * -axisRaw * Game.Settings.DeviceInputSettings.GamepadScrollMultiplier),
                    ScrollRect.content.localPosition.z
                    );
            }
        }

        _normalSoundThisFrame = false;
        _warningSoundThisFrame = false;
        _overrideNotification = null;
    }

    public bool HasEntries()
    {
        return _entries.Count > 0;
    }

    public void ToggleFocus(World world)
    {
        SetLogFocus(world, !_hasFocus);
    }

    public void SetLogFocus(World world, bool enable)
    {
        // 0 is the bottom of the scroll range, where the newest rows are.
        ScrollRect.verticalNormalizedPosition = 0.0f;
        _hasFocus = enable;
        // While the log has focus, the settings action maps and the navigator are enabled so the
        // rows can be browsed.
        UISystem.EnableSettingsActionMaps(world, enable);
        Navigator.enabled = enable;
    }

    void FillLogEntries(World world)
    {
        _entries = new LinkedList<NotificationLogEntry>();
        foreach (Transform child in EntryContainer)
        {
            Destroy(child.gameObject);
        }

        // remove old notification data from saves (not valid anymore)
        var invalidNotifications = new List<NotificationData>();
        // Entries without a setting are collected and removed only after the loop, so the list is
        // not changed while it is being enumerated.
        var validNotifications = world.Notifications.NotificationEntries.ToList();
        foreach (var notification in validNotifications)
        {
            if (notification.Setting == null)
            {
                invalidNotifications.Add(notification);
            }
            else
            {
                AddNotification(world, notification);
            }
        }

        foreach (var notification in invalidNotifications)
        {
            world.Notifications.NotificationEntries.Remove(notification);
        }
    }

    public void AddNotification(World world, NotificationData data)
    {
        // Null until Init has run FillLogEntries, so calls made before that are ignored.
        if (_entries == null)
        {
            return;
        }

        if (_entries.Count >= MaxCount)
        {
            // Example: with MaxCount 50 and 50 rows, the first row and its world record are
            // removed before the 51st is added, which keeps the count at 50.
            LinkedListNode<NotificationLogEntry> entry = _entries.First;
            UISystem.RemoveNotification(world, entry.Value.NotificationData);
            _entries.RemoveFirst();
            Destroy(entry.Value.gameObject);
        }

        // Only flags are set here; the sound itself plays in the next UpdateUi.
        if (data.Setting.OverrideSoundEffect && !data.Setting.NoSoundEffect)
        {
            _overrideNotification = data.Setting;
        }
        else if (!data.Setting.NoSoundEffect)
        {
            switch (data.Setting.Severity)
            {
                case ELogSeverity.Warning: _warningSoundThisFrame = true; break;
                default: _normalSoundThisFrame = true; break;
            }
        }

        NotificationLogEntry entry2 = Instantiate(EntryPrefab, EntryContainer);
        entry2.Init(this, world, data);
        _entries.AddLast(entry2);

        if (!_isUserScrolling && !Game.SceneReferences.UIRoot.UIHidden)
        {
            StartCoroutine(AutoScroll());
        }
    }

    IEnumerator AutoScroll()
    {
        // Rebuilding first lets the content size include the new row. Waiting two end-of-frame
        // steps gives the layout time to settle before scrolling to the bottom.
        LayoutRebuilder.ForceRebuildLayoutImmediate(EntryContainer);
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        ScrollRect.verticalNormalizedPosition = 0;
    }
}
