/*
 * Asset holding a regular and a bold font configuration. Each has a main TextMeshPro font and
 * separate font lists for default text and for Japanese, traditional and simplified Chinese,
 * Korean and Arabic.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Assets.Scripts.Settings
{
    [Serializable]
    public class LanguageSettings : ScriptableObject
    {
        public FontOrder RegularFontOrder;

        public FontOrder BoldFontOrder;
    }

    [Serializable]
    public class FontOrder
    {
        public TMP_FontAsset MainFont;

        public List<TMP_FontAsset> DefaultFontOrder;

        public List<TMP_FontAsset> JapaneseFontOrder;

        public List<TMP_FontAsset> ChineseTraditionalFontOrder;

        public List<TMP_FontAsset> ChineseSimplifiedFontOrder;

        public List<TMP_FontAsset> KoreanFontOrder;

        public List<TMP_FontAsset> ArabicFontOrder;
    }
}
