/*
 * ScriptableObject asset holding the colours used for default, glossary, occupant and gamepad text
 * links.
 */
using System;
using UnityEngine;

[Serializable]
public class TextSettings : ScriptableObject
{
	[Header("Links")]
	public Color DefaultLinkColor;
	public Color DefaultLinkHoverColor;
	public Color GlossaryLinkColor;
	public Color GlossaryHoverColor;
	public Color OccupantLinkColor;
	public Color OccupantLinkHoverColor;
	public Color GamepadLinkColor;
}
