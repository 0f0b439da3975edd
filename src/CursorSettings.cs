/*
 * Chooses and applies the mouse cursor for an interaction mode, falling back to default and hover
 * cursors. It also stores corner offsets and tooltip timings, which the code here does not read.
 */
using TalraDor.Linq;
using UnityEngine;

[System.Serializable]
[CreateAssetMenu(fileName = "CursorSettings", menuName = "CursorSettings")]
public class CursorSettings : ScriptableObject
{
    public Texture2D DefaultCursor;
    public Vector2 DefaultCursorHotspot;
    public Texture2D DefaultHoverCursor;
    public Vector2 DefaultHoverCursorHotspot;
    public System.Collections.Generic.List<CursorModification> CursorModifications;

    public Vector2 TopRightOffset;
    public Vector2 TopLeftOffset;
    public Vector2 BottomLeftOffset;
    public Vector2 BottomRightOffset;

    public float ToolTipShowDelay;
    public float ToolTipFadeTime;

    public void SetCursor(InteractionMode mode, bool hover = false, bool negative = false)
    {
        // Takes the first modification whose Mode matches. When one is found, the hover flag is
        // ignored, and a negative request falls back to the mode's normal cursor if NegativCursor
        // is unset.
        var cursorMod = CursorModifications.FirstOrDefault(c => c.Mode == mode);
        if (cursorMod != null)
        {
            if(negative && cursorMod.NegativCursor != null)
            {
                // CursorMode.Auto lets Unity use a hardware cursor where the platform supports it.
                Cursor.SetCursor(cursorMod.NegativCursor, cursorMod.NegativCursorHotspot, CursorMode.Auto);
                return;
            }

            Cursor.SetCursor(cursorMod.Cursor, cursorMod.CursorHotspot, CursorMode.Auto);

        } 
        else if(hover)
        {
            Cursor.SetCursor(DefaultHoverCursor, DefaultHoverCursorHotspot, CursorMode.Auto);
        }
        else
        {
            Cursor.SetCursor(DefaultCursor, DefaultCursorHotspot, CursorMode.Auto);
        }
    }
}

[System.Serializable]
public class CursorModification
{
    public InteractionMode Mode;
    public Vector2 CursorHotspot;
    public Texture2D Cursor;
    public Vector2 NegativCursorHotspot;
    public Texture2D NegativCursor;
}
