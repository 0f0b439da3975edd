/*
 * Music asset listing intro layers, an intro cross-fade time and main layers; HasIntro flags
 * whether an intro is present.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;

public class MusicSetting : ScriptableObject
{
	public bool							            HasIntro;
	public float						            IntroCrossFadeTime;
    public List<MusicLayer>				            IntroLayers;
    public List<MusicLayer>				            Layers;
}
