/// <summary>
/// A check of a tutorial step against the live world (TutorialObjective and its subtypes).
/// </summary>
public interface ITutorialObjective
{
    void Init();

    void Reset();

    bool IsFulfilled(World world);

    /// <summary>
    /// Latches the first success unless the objective can reset.
    /// </summary>
    bool WasFulfilled(World world);

    bool WasFailed(World world);

    string GetObjectiveText(World world);

    string GetAmountText(World world);
}
