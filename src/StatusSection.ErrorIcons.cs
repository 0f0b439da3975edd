/*
 * Keeps _statusIcons, keyed by error, in step with the occupant's errors on each update, reusing
 * icons that are still current.
 */
using System.Collections.Generic;

public partial class StatusSection
{
    /// <summary>
    /// One StatusIcon per error the occupant currently shows (its error list plus this update's
    /// error), created and removed as errors come and go.
    /// </summary>
    private unsafe void UpdateErrorIcons(World world, FieldOccupant occupant)
    {
        if (_statusIcons == null)
            _statusIcons = new Dictionary<ErrorMessage, StatusIcon>();

        var current = new HashSet<ErrorMessage>();
        // Bounded by MaxErrors as well as ErrorCount; the set also merges an UpdateError that is
        // already in the list into one icon.
        for (int i = 0; i < occupant.Cold->ErrorCount && i < ErrorMessageBuffer.MaxErrors; i++)
            current.Add((ErrorMessage) occupant.Cold->ErrorMessages[i]);
        if (occupant.Cold->UpdateError != ErrorMessage.None)
            current.Add(occupant.Cold->UpdateError);

        // Keys are gathered first because a Dictionary can't be changed while it is being
        // enumerated.
        var removed = new List<ErrorMessage>();
        foreach (var pair in _statusIcons)
        {
            if (!current.Contains(pair.Key))
                removed.Add(pair.Key);
        }

        foreach (var error in removed)
        {
            if (_statusIcons[error] != null)
                Destroy(_statusIcons[error].gameObject);
            _statusIcons.Remove(error);
        }

        var icons = Game.Settings.IconSettings.ErrorIcons;
        foreach (var error in current)
        {
            if (_statusIcons.ContainsKey(error))
                continue;
            var icon = Instantiate(StatusIconPrefab, StatusIconsList);
            // Errors without an entry in ErrorIcons keep the prefab's label and sprite.
            if (icons != null && (int) error < icons.Length && icons[(int) error] != null)
            {
                var set = icons[(int) error];
                HelperMethods.SetLocalizedString(icon.Label, set.Description.ToString());
                if (set.FlagIcon != null && set.FlagIcon.Sprite != null)
                    icon.Icon.sprite = set.FlagIcon.Sprite;
            }

            _statusIcons.Add(error, icon);
        }

    }
}
