/*
 * Asset that lists the available controller glyph sets.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "ControllerGlyphSettings", menuName = "ControllerGlyphSettings")]
public class ControllerGlyphSettings : ScriptableObject
{
    public List<ControlerGlyphSetSetting> ControllerGlyphSets;
}
