/// <summary>
/// Eight ring menu sectors, clockwise from Top (0) to TopLeft (7).
/// </summary>
public enum ERingMenuSector
{
    Top,
    TopRight,
    Right,
    BottomRight,
    Bottom,
    BottomLeft,
    Left,
    TopLeft
}
