/// <summary>
/// Anti-aliasing values under the names the renderer compares with.
/// </summary>
public static class EAntiAliasing
{
    public const EAntiAliasingMode NoAA = EAntiAliasingMode.Off;
}
