/*
 * Maps a whole-number slider onto the LimitAmount entries and shows the chosen limit, with one
 * extra top position that means unlimited.
 */
using I2.Loc;
using TMPro;
using UnityEngine;

public class ProductionLimit : MonoBehaviour
{
    public TextMeshProUGUI MaxAmountLabel;

    public ExposedSlider Slider;
    public int[] LimitAmount;

    public void Start()
    {
        Slider.minValue = 0;
        Slider.maxValue = LimitAmount.Length;
        Slider.wholeNumbers = true;
    }

    public void Update()
    {
        // maxValue equals LimitAmount.Length, so the top position falls through to the unlimited
        // text: with 3 entries, values 0–2 show numbers and 3 shows unlimited.
        if ((int)Slider.value < LimitAmount.Length)
        {
            int limitAmount = LimitAmount[(int) Slider.value];
            MaxAmountLabel.text = limitAmount.ToString();
        }
        else
        {
            MaxAmountLabel.text = LocalizationManager.GetTranslation("MainScene/ProductionLimitDisplay/unlimited");
        }
    }
}
