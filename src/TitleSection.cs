/*
 * Sets a plain title and description, hiding the description when it is null or whitespace.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TitleSection : DetailDisplaySection
{
    public TextMeshProUGUI Name;
    public TextMeshProUGUI Description;

    public void Init(string title, string description)
    {
        Enable(true);

        Name.text = title;
        Description.text = description;
        Description.gameObject.SetActive(!string.IsNullOrWhiteSpace(description));
    }
}
