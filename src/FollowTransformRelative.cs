/*
 * Makes this camera trail Target at the offset it had in Awake and face LookAtPoint. MainLights
 * are off and HeadCamLight on only while this camera renders.
 */
using UnityEngine;

public class FollowTransformRelative : MonoBehaviour
{
    public Transform Target;
    public Transform LookAtPoint;
    Vector3 Offset;

    public Light[] MainLights;
	public Light HeadCamLight;

	public void Awake()
    {
        Offset = transform.position - Target.transform.position;
		HeadCamLight.enabled = false;
    }

    public void Update()
    {
        // The factor 10 * unscaled delta closes about a sixth of the gap per frame at 60 fps, and
        // it keeps moving while the game is paused.
        transform.position = Vector3.Lerp(transform.position, Target.position + Offset, 10 * Time.unscaledDeltaTime);
        transform.LookAt(LookAtPoint);
    }

	void OnPreCull()
	{
		foreach (var light in MainLights)
			light.enabled = false;

		HeadCamLight.enabled = true;
    }

	void OnPostRender()
	{
		foreach (var light in MainLights)
			light.enabled = true;

		HeadCamLight.enabled = false;
	}
}
