using System;
using UnityEngine;

/// <summary>
/// One sprite frame as the renderer draws it: its rectangle in the atlas texture (UVRect: u min,
/// u max, v min, v max), size and pivot in world units. Init computes these from Sprite.
/// </summary>
[Serializable]
public class SpriteData
{
    public const float PixelsPerUnit = 100f;

    public Sprite Sprite;
    public byte TextureIndex;

    [NonSerialized] public bool Initialized;
    [NonSerialized] public Vector4 UVRect;
    [NonSerialized] public Vector3 Scale;
    [NonSerialized] public Vector3 Pivot;
    [NonSerialized] public Vector3 FlippedPivot;

    public void Init()
    {
        if (Sprite != null && Sprite.texture != null && Sprite.texture.width > 0 && Sprite.texture.height > 0)
        {
            var rect = Sprite.rect;
            float width = Sprite.texture.width, height = Sprite.texture.height;
            UVRect = new Vector4(rect.xMin / width, rect.xMax / width, rect.yMin / height, rect.yMax / height);
            Scale = new Vector3(rect.width / PixelsPerUnit, rect.height / PixelsPerUnit, 1f);
            Pivot = new Vector3(Sprite.pivot.x / PixelsPerUnit, Sprite.pivot.y / PixelsPerUnit, 0f);
            FlippedPivot = new Vector3((rect.width - Sprite.pivot.x) / PixelsPerUnit, Sprite.pivot.y / PixelsPerUnit, 0f);
        }
        else
        {
            UVRect = new Vector4(0f, 1f, 0f, 1f);
            Scale = Vector3.one;
            Pivot = new Vector3(0.5f, 0f, 0f);
            FlippedPivot = Pivot;
        }

        Initialized = true;
    }
}
