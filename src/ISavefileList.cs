using UnityEngine;

/// <summary>
/// A panel that lists save files and keeps one of them selected; null stands for the "new save"
/// entry.
/// </summary>
public interface ISavefileList
{
    SaveFileInformation SelectedSave { get; }

    void SetSelectedSave(RectTransform target, SaveFileInformation save, bool scroll);
}
