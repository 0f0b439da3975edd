/*
 * Tracks whether the box's close button was pressed: Init hides the box and clears the flag,
 * UpdateUi latches the flag on a press, and callers poll WasClosed and reset it with SetIsClosed.
 */
using TMPro;
using UnityEngine;

public class InfoBox : UIComponent
{
    public ExposedButton CloseButton;
    public TextMeshProUGUI Text;

    bool _isClosed = false;

    public override void Init(World world)
    {
        _isClosed = false;
        SetVisibility(false);
    }

    public override void UpdateUi(World world)
    {
        // Only sets the flag; hiding the box is left to whoever reads WasClosed.
        if (CloseButton.Pressed())
        {
            _isClosed = true;
        }
    }

    public void SetVisibility(bool visible)
    {
        gameObject.SetActive(visible);
    }

    public bool WasClosed()
    {
        return _isClosed;
    }

    public void SetIsClosed(bool closed)
    {
        _isClosed = closed;
    }
}
