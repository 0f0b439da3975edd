/*
 * Draws a gamepad cursor as a UI Image placed at the screen centre. Its sprite depends on the
 * interaction mode, a standard, hover or action state, and a negation flag. SetCursor hides the
 * image outside Strategy camera mode and looks up the first matching GamepadCursorModification,
 * using GetCursor to pick that modification's sprite. When no modification matches, it falls back
 * to the default sprites.
 */
using TalraDor.Linq;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
[CreateAssetMenu(fileName = "GamepadCursorSettings", menuName = "GamepadCursorSettings")]
public class GamepadCursorSettings : ScriptableObject
{
    public Sprite DefaultCursor;
    public Sprite DefaultHoverCursor;
    public System.Collections.Generic.List<GamepadCursorModification> CursorModifications;
    public Vector2 TopRightOffset;
    public Vector2 TopLeftOffset;
    public Vector2 BottomLeftOffset;
    public Vector2 BottomRightOffset;

    public float ToolTipShowDelay;
    public float ToolTipFadeTime;

    public enum CursorState {
        Standard,
        Hover,
        Action
    }

    private CursorState _modState = CursorState.Standard;

    public void SetModState(CursorState state)
    {
        _modState = state;
    }

    public CursorState GetModState() => _modState;

    public void HideCursor(Image image)
    {
        image.gameObject.SetActive(false);
    }

    public void SetCursor(Image image, InteractionMode mode, bool negativ, CursorState state = CursorState.Standard)
    {
        // When World is null, this check is skipped and a cursor is still chosen.
        if (Game.Data.World != null && Game.Data.World.CameraMovement.CameraMode != CameraMode.Strategy)
        {
            HideCursor(image);
            return;
        }

        var cursorMod = CursorModifications.FirstOrDefault(c => c.Mode == mode);
        Sprite cursor;
        if (cursorMod != null)
        {
            if (cursorMod.HideCursor)
            {
                HideCursor(image);
                cursor = null;
            }
            else
            {
                // Uses the stored _modState, not the state argument, so any SetModState call on
                // this asset affects later calls. The argument only matters when no modification
                // matches.
                cursor = GetCursor(cursorMod, _modState, negativ);
            }
        } else
        {
            cursor = state == CursorState.Hover ? DefaultHoverCursor : DefaultCursor;
        }

        // The image is only changed when its sprite would differ or its visibility no longer
        // matches, so repeated calls with the same result do nothing.
        if ((cursor != null && image.sprite != cursor) || (cursor != null && !image.IsActive()) || (cursor == null && image.IsActive()))
        {
            if(cursor == null)
            {
                HideCursor(image);
                return;
            }

            Vector2 center = new Vector2(Screen.width, Screen.height) / 2;
            image.gameObject.SetActive(true);
            image.sprite = cursor;
            image.SetNativeSize();
            // Shifts the image so the sprite's own pivot lands on the centre. Take a 32 by 32
            // sprite with its pivot at the top-left, in a rect pivoted at its middle. This gives
            // (0.5 - 0, 0.5 - 1) times (32, 32) = (16, -16), which puts the top-left corner at the
            // centre when one rect unit is one pixel.
            Vector2 spriteOffset = (image.rectTransform.pivot - (image.sprite.pivot / image.sprite.rect.size)) * image.rectTransform.rect.size;
            image.transform.position = center + spriteOffset;
        }
    }

    /// <summary>
    /// Negation sprites are used only when negate is set and the modification is Negatable. Action
    /// tries its action sprite, then the hover sprite, then the plain sprite. Hover tries the hover
    /// sprite, then the plain sprite. A null result makes SetCursor hide the image.
    /// </summary>
    private Sprite GetCursor(GamepadCursorModification mod, CursorState mode, bool negate)
    {
        Sprite cursor;

        switch (mode)
        {
            case CursorState.Hover:
                if (!negate || !mod.Negatable)
                    cursor = mod.HoverCursor != null ? mod.HoverCursor : mod.Cursor;
                else
                    cursor = mod.NegationHoverCursor != null ? mod.NegationHoverCursor : mod.NegationCursor;
                break;
            case CursorState.Action:
                if (!negate || !mod.Negatable)
                    cursor = mod.ActionTriggeredCursor != null ? mod.ActionTriggeredCursor : mod.HoverCursor != null ? mod.HoverCursor : mod.Cursor;
                else
                    cursor = mod.NegationActionTriggeredCursor != null ? mod.NegationActionTriggeredCursor : mod.NegationHoverCursor != null ? mod.NegationHoverCursor : mod.NegationCursor;
                break;
            case CursorState.Standard:
                if (!negate || !mod.Negatable)
                    cursor = mod.Cursor;
                else
                    cursor = mod.NegationCursor;
                break;
            default:
                if (!negate || !mod.Negatable)
                    cursor = mod.Cursor;
                else
                    cursor = mod.NegationCursor;
                break;
        }

        return cursor;
    }
}

[System.Serializable]
public class GamepadCursorModification
{
    public InteractionMode Mode;

    public bool HideCursor = false;
    public bool Negatable = false;

    public Sprite ActionTriggeredCursor;
    public Sprite HoverCursor;
    public Sprite Cursor;
    public Sprite NegationActionTriggeredCursor;
    public Sprite NegationHoverCursor;
    public Sprite NegationCursor;
}
