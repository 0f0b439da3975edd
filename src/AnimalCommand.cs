/// <summary>
/// A command the player gives the creature. The creature obeys when a value drawn from the trust
/// check range is at most its trust.
/// </summary>
public abstract class AnimalCommand : ScriptableObjectGUID
{
    public TranslationTerm Name;
    public TranslationTerm Description;
    public float Cooldown;
    public Range TrustCheckRange;

    public Range GetTrustCheckRange(World world)
    {
        return TrustCheckRange;
    }
}
