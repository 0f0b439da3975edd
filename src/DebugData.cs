/// <summary>
/// Debug switches (Game.Data.DebugData), all off in a normal game; set from the debug console
/// and debug panels.
/// </summary>
public struct DebugData
{
    public bool HideInteractions;
    public bool NoAnimalUpkeep;
    public bool NoWorkerUpkeep;
    public bool FreeBuilding;
    public bool UnlockTimeScale;
    public bool ShowSteamDeckFont;
    public bool ForceMovementState;
    public AnimalMovementState ForcedState;
    /// <summary>Jobs are assigned only when ProcessJobs is raised (one step at a time).</summary>
    public bool ManualJobProcessing;
    public bool ProcessJobs;
}
