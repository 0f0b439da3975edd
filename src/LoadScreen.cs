/*
 * Loading screen that advances a fill bar every frame and rotates localized tips. Tip terms are
 * loaded once in Awake from the TipIdentifier category. A new random tip replaces the current one
 * only after MinimumTimeForTipVisibility seconds of unscaled time.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using TMPro;
using I2.Loc;
public class LoadScreen : MonoBehaviour
{
    public Image Fill;
    public bool ShowTips;
    public TextMeshProUGUI TipLabel;
    public string TipIdentifier;
    public float MinimumTimeForTipVisibility;

    private List<string> _tips;

    int _current = -1;

    private float _lastTipTime;

    public void Awake()
    {
        _tips = LocalizationManager.GetTermsList(TipIdentifier);
        Reset();
    }

    public void Update()
    {
        if (ShowTips)
        {
            // The bar grows 0.1 per frame until it reaches 0.9, then 0.01 per frame, and stops
            // once it is at least 0.99. Example: starting from 0, about nine frames bring it to
            // 0.9. The bar moves only while ShowTips is true.
            if (Fill.fillAmount < 0.9)
            {
                Fill.fillAmount += 0.1f;
            }
            else if (Fill.fillAmount < 0.99)
            {
                Fill.fillAmount += 0.01f;
            }
            SetRandomTip();
        }
    }

    public void Reset()
    {
        Fill.fillAmount = 0.0f;
        if (ShowTips)
        {
            SetRandomTip();
        }
    }

    void SetRandomTip()
    {
        if (_tips.Count <= 0)
        {
            TipLabel.text = "";
            return;
        }
        // _current is -1 only before the first pick, so the first tip is set without waiting.
        if (_current == -1 || Time.unscaledTime - _lastTipTime >= MinimumTimeForTipVisibility)
        {
            _lastTipTime = Time.unscaledTime;
            int randomTip = _current;
            // Up to ten draws try to avoid repeating the current tip; with only one tip, that tip
            // is picked again.
            for (int i = 0; randomTip == _current && i < 10; i++)
            {
                randomTip = UnityEngine.Random.Range(0, _tips.Count);
            }
            _current = randomTip;
            TipLabel.text = LocalizationManager.GetTermTranslation(_tips[randomTip]);
        }
    }
}
