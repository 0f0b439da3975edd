/// <summary>
/// Kinds of glossary category, declared in order from General to Events.
/// </summary>
public enum GlossaryCategoryType
{
    General,
    Buildings,
    Plants,
    Resources,
    Onbu,
    Events
}
