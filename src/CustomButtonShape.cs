using UnityEngine;
using UnityEngine.UI;

public class CustomButtonShape : MonoBehaviour
{
    // Use this for initialization
    private void Start()
    {
        // Clicks only register where the image's alpha is at least 0.1, so transparent corners do
        // not catch input; the texture must be readable for this.
        GetComponent<Image>().alphaHitTestMinimumThreshold = 0.1f;
    }

    // Update is called once per frame
    private void Update()
    {
    }
}
