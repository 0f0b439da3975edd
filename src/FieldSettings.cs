/*
 * Asset pairing a field colour with a texture.
 */
using UnityEngine;

[System.Serializable]
[CreateAssetMenu(fileName = "Field Setting", menuName = "Field Setting")]
public class FieldSettings : ScriptableObjectGUID
{
    public Color TextureColor;
    public Texture2D Texture;

    /// <summary>
    /// Passes when the Texture field is null or readable; otherwise it fails with a message.
    /// </summary>
    public bool Validate(Texture2D texture, ref string message)
    {
        if (Texture != null && !Texture.isReadable)
        {
            message = "Texture has to be readable";
            return false;
        }

        return true;
    }
}
