using System;
using I2.Loc;

/// <summary>
/// A localisation key as set in the settings; ToString gives the translation in the current
/// language (the key itself when it has none).
/// </summary>
[Serializable]
public struct TranslationTerm
{
    public string Term;

    public TranslationTerm(string term)
    {
        Term = term;
    }

    public bool IsEmpty => string.IsNullOrEmpty(Term);

    public override string ToString()
    {
        return Translate(true);
    }

    /// <summary>The translation without the right-to-left fix, for texts that are fixed as a whole later.</summary>
    public string ToStringNoRTL()
    {
        return Translate(false);
    }

    private string Translate(bool fixForRtl)
    {
        if (string.IsNullOrEmpty(Term))
            return string.Empty;
        var translation = LocalizationManager.GetTranslation(Term, fixForRtl);
        return string.IsNullOrEmpty(translation) ? Term : translation;
    }

    public static implicit operator string(TranslationTerm term) => term.ToString();
}
