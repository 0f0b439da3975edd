/// <summary>
/// Shared runtime state. World may be null, and the Steam overlay handler checks for that.
/// </summary>
public class RuntimeData
{
	public World World;
	public EGamePlatform Platform;

	public DebugData DebugData;

    //Is the player playing for the first time?
	public bool FirstTimePlaying;

    //Is it her first time playing this session
	public bool FirstSessionStart;

    //We're not allowed to start saving/loading when the game hasn't finished loading yet
	public bool FinishedLoading;

    //The last time when autosave was completed
	public double LastAutosaveTime;
}
