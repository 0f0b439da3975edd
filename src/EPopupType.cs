/// <summary>
/// Two pop-up kinds: Info (0), the default, and Decision (1).
/// </summary>
public enum EPopupType
{
    Info,
    Decision
}
