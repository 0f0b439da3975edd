using UnityEngine;

/// <summary>
/// An animated sprite: its frames and how it is drawn.
/// </summary>
[CreateAssetMenu(fileName = "Sprite Settings", menuName = "Sprite Settings")]
public class SpriteSettings : ScriptableObject
{
    public SpriteData[] Frames;
    public float FramesPerSecond = 8f;
    public Vector3 Scale = Vector3.one;
    public bool Flat;
    public bool Selectable = true;
}
