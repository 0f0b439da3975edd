using System;

/// <summary>
/// How severe an occupant's error is; selects the flag drawn behind the error icon.
/// </summary>
public enum ErrorType : byte
{
    Info,
    Warning,
    Critical
}

/// <summary>
/// The icons of one ErrorMessage: the flag type it is drawn on and its icon.
/// </summary>
[Serializable]
public class ErrorIconSet
{
    public ErrorType Type;
    public SpriteData FlagIcon;
    public TranslationTerm Description;
}
