/// <summary>
/// Seven platforms, numbered from PC (0) to NintendoSwitch (6).
/// </summary>
public enum EGamePlatform
{
    PC,
    SteamDeck,
    Playstation4,
    Playstation5,
    XboxOne,
    XboxSeries,
    NintendoSwitch
}
