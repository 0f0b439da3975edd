using System.Runtime.CompilerServices;

/// <summary>
/// Error messages (as byte values of ErrorMessage) shown over an occupant; FixedElementField is
/// the first.
/// </summary>
[InlineArray(OccupantSettings.MAX_ERROR_COUNT)]
public struct ErrorMessageBuffer
{
    public const int MaxErrors = OccupantSettings.MAX_ERROR_COUNT;
    public byte FixedElementField;
}
