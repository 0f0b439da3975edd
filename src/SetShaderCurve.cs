/*
 * Bakes an AnimationCurve into a 100×1 single-channel texture every frame and publishes it as a
 * global shader texture, so shaders can sample the curve along the horizontal coordinate.
 */
using UnityEngine;

public class SetShaderCurve : MonoBehaviour
{
    public AnimationCurve Curve;
    public string ShaderPropertyName;
    public Texture2D Texture;
    // Start is called before the first frame update
    void Start()
    {
        Texture = new Texture2D(100, 1, TextureFormat.R16, false);
    }

    void Update()
    {
        for(int i = 0, l = Texture.width; i < l; i++)
        {
            // Sample positions run from 0 to 0.99 because i / width never reaches 1; pixel 50
            // holds the curve's value at 0.5.
            float value = Curve.Evaluate((float)i / (float)Texture.width);
            Texture.SetPixel(i, 0, new Color(value, value, value, value));
        }
        Texture.Apply();
        Shader.SetGlobalTexture(ShaderPropertyName, Texture);
    }
}
