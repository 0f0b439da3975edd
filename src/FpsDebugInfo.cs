/*
 * Shows an averaged frames-per-second readout that Show toggles on and off. Frames are counted
 * each update, and the text is refreshed about once per second of real time.
 */
using UnityEngine;
using TMPro;

public class FpsDebugInfo : MonoBehaviour
{
    private float updateInterval = 1f;
    public TextMeshProUGUI Text;

    private bool _runs;

    static FpsDebugInfo _info;
    public void Start()
    {
        // The instance registers itself for the static Show and starts hidden, so Show is usable
        // only after Start has run.
        _info = this;
        gameObject.SetActive(false);
    }

    public static void Show()
    {
        // Show toggles: the active state and _runs flip together.
        _info.gameObject.SetActive(!_info._runs);
        _info._runs = !_info._runs;
    }

    double lastInterval;
    int frames = 0;

    void Update()
    {
        if (_runs)
        {
            ++frames;
            float timeNow = Time.realtimeSinceStartup;
            if (timeNow > lastInterval + updateInterval)
            {
                // The average is frames over elapsed real time. For example, 90 frames over 1.5
                // seconds gives "60.00 fps".
                Text.text = (frames / (timeNow - lastInterval)).ToString("f2") + " fps";
                frames = 0;
                lastInterval = timeNow;
            }

        }
    }

}
