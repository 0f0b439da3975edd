/// <summary>
/// Five report categories, numbered from Bug (0) to PerformanceIssue (4).
/// </summary>
public enum EBugCategory
{
    Bug,
    Feedback,
    Gamepad,
    GraphicGlitch,
    PerformanceIssue
}
