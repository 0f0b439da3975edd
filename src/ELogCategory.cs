/// <summary>
/// Group of a notification in the log (colours per category).
/// </summary>
public enum ELogCategory
{
    General,
    Village,
    Onbu,
    Event
}
