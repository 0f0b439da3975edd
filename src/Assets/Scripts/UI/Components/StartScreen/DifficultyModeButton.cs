/*
 * Start-screen entry for one difficulty mode. Init fills in the localized name, the description
 * and the image, and must run before UpdateUi. Each UpdateUi call greys the labels when the button
 * is not interactable, reports a press to the parent panel via SelectMode, and sets the toggle
 * from the parent's current selection.
 */
using Assets.Scripts.Components.StartScreen;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Components.StartScreen
{
  public class DifficultyModeButton : MonoBehaviour
  {
    public TextMeshProUGUI NameLabel;
    public TextMeshProUGUI DescriptionLabel;
    [Space]
    public Color NameDisabledColor;
    public Color DescriptionDisabledColor;
    [Space]
    public Image ModeImage;
    public ExposedButton Button;

    private StartGamePanel _parent;
    private DifficultyModeSetting _mode;
    private Color _nameColor;
    private Color _descriptionColor;

    public void Init(StartGamePanel parentPanel, DifficultyModeSetting mode)
    {
      _parent = parentPanel;
      _mode = mode;
      HelperMethods.SetLocalizedString(NameLabel, mode.Name.ToString());
      HelperMethods.SetLocalizedString(DescriptionLabel, mode.Description.ToString());
      ModeImage.sprite = mode.Image;

      // Label colors are read after Init assigns the text, so the editor colors become the enabled
      // colors that UpdateUi restores.
      _nameColor = NameLabel.color;
      _descriptionColor = DescriptionLabel.color;
    }

    public void UpdateUi()
    {
      if (Button.interactable)
      {
        NameLabel.color = _nameColor;
        DescriptionLabel.color = _descriptionColor;
      }
      else
      {
        NameLabel.color = NameDisabledColor;
        DescriptionLabel.color = DescriptionDisabledColor;
      }

      if (Button.Pressed())
        _parent.SelectMode(_mode);

      Button.Toggle(_parent.IsModeSelected(_mode));
    }
  }
}
