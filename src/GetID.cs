/*
 * Works out which entity is under the mouse each frame. The camera renders into a fixed-width
 * render texture whose colours encode entity IDs, and the pixel under the scaled mouse position is
 * turned into an EntityID. That value is stored as world.Input.HoverEntity. Without compute
 * shaders the pixel is read on the CPU. Otherwise a one-thread kernel copies it into a buffer that
 * is read back asynchronously when supported, and synchronously if not.
 */
using UnityEngine;
using UnityEngine.Rendering;

using Utilities;


[RequireComponent(typeof(Camera))]
public class GetID : MonoBehaviour{

    /// <summary>
    /// Kernel 0 reads IDTexture at the mouse coordinates and writes the colour into the position
    /// buffer.
    /// </summary>
    public ComputeShader ComputeShader;
    private Camera _camera;
    private Texture2D _texture;
    private RenderTexture _renderTexture;
    /// <summary>
    /// One Vector4 that seeds the buffer and receives it in the synchronous readback path.
    /// </summary>
    private Vector4[] _positions;

    /// <summary>
    /// Only one readback is in flight at a time; a new dispatch starts only after this one is done.
    /// </summary>
    AsyncGPUReadbackRequest _currentRequest;

    /// <summary>
    /// Lets the very first frame dispatch before any readback request has been made.
    /// </summary>
    private bool _firstFrame = false;
	
    void Awake()
	{
        _camera = GetComponent<Camera>();
        _texture = new Texture2D(1, 1, TextureFormat.ARGB32, false, true);
        _texture.filterMode = FilterMode.Point;
        _positions = new Vector4[1];
        _firstFrame = true;
    }
	
	void LateUpdate(){
        World world = Game.Data?.World;
        if (world != null) {

            // Example: a 1920×1080 screen gives height round(720 / 1.778) = 405, and ratio 720 /
            // 1920 = 0.375.
            int width = 720;
            int height =Mathf.RoundToInt( 720 / ((float)Screen.width / Screen.height));

            float ratio = 720f/Screen.width;


            // Rebuilt when the aspect ratio changes the target size; the old texture is destroyed
            // first.
            if (_renderTexture == null || _renderTexture.width != width || _renderTexture.height != height)
            {
                if (_renderTexture != null)
                {
                    Destroy(_renderTexture);
                }
                _renderTexture = new RenderTexture(width, height, 16, RenderTextureFormat.ARGB32);
                _renderTexture.filterMode = FilterMode.Point;
                _renderTexture.enableRandomWrite = true;
                _camera.targetTexture = _renderTexture;
            }

            Vector2 mousePos = UISystem.GetMousePosition();
            // Only samples when the mouse is inside the window, so HoverEntity keeps its last
            // value otherwise.
            if (mousePos.x >= 0 && mousePos.x < Screen.width && mousePos.y >= 0 && mousePos.y < Screen.height)
            {
                // if no compute shaders then read on the main thread
                if (!SystemInfo.supportsComputeShaders)
                {
                    RenderTexture.active = _renderTexture;
                    Vector3 mousePosNew = new Vector3(mousePos.x, mousePos.y, 0);
                    // The y coordinate is flipped before scaling for ReadPixels in this path.
                    mousePosNew.y = Screen.height - mousePosNew.y;
                    mousePosNew = mousePosNew * ratio;
                    //do this to avoid errors on the first call
                    mousePosNew = Utilities.MathUtil.Clamp(mousePosNew, Vector3.zero, new Vector3(_renderTexture.width - 1,_renderTexture.height - 1));
                    _texture.ReadPixels(new Rect(mousePosNew.x, mousePosNew.y, 1, 1), 0, 0);
                    RenderTexture.active = null;
                    Color col = _texture.GetPixel(0, 0);

                    world.Input.HoverEntity = EntityID.FromColor(col);
                }
                else
                {
                    if (_firstFrame || _currentRequest.done || !SystemInfo.supportsAsyncGPUReadback)
                    {
						_firstFrame = false;
						Vector3 mousePosNew = new Vector3(mousePos.x, mousePos.y, 0) * ratio;

						mousePosNew = Utilities.MathUtil.Clamp(mousePosNew, Vector3.zero, new Vector3(width - 1, height - 1));
                        //Get a single pixel from the RenderTexture
                        using (ComputeBuffer positionBuffer = new ComputeBuffer(_positions.Length, 16)) 
                        {
                            positionBuffer.SetData(_positions);
                            ComputeShader.SetBuffer(0, "position", positionBuffer);
                            ComputeShader.SetTexture(0, "IDTexture", _renderTexture);
                            ComputeShader.SetFloats("mouse", new float[] { mousePosNew.x, mousePosNew.y });

                            ComputeShader.Dispatch(0, 1, 1, 1);
                            if (SystemInfo.supportsAsyncGPUReadback)
                            {
                                // The callback runs on a later frame and updates HoverEntity only
                                // if the request succeeded and returned data.
                                _currentRequest = AsyncGPUReadback.Request(positionBuffer, (AsyncGPUReadbackRequest req) =>
                                {
                                    if (!req.hasError)
                                    {
                                        var data = req.GetData<Vector4>();
                                        if(data.Length > 0)
                                        {
                                            Vector4 result = data[0];
                                            world.Input.HoverEntity = EntityID.FromColor(new Color(result.x, result.y, result.z, result.w));
                                        }
                                    }
                                });
                            }
                            else
                            {
                                positionBuffer.GetData(_positions);
                                Vector4 result = _positions[0];
                                world.Input.HoverEntity = EntityID.FromColor(new Color(result.x, result.y, result.z, result.w));
                            }

                        }

                    }
                }

            }
        }

    }
}
