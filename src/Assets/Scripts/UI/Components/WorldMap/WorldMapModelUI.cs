/*
 * Places a name label over a world map model. Init links the label and the model both ways, scales
 * the label and takes its text from the location setting, else the event setting, else an empty
 * string. Each UpdateUi then moves the label to the model's position plus the configured offset
 * and shows the mission marker while the model's tile has a mission started.
 */
using TMPro;
using UnityEngine;

namespace Assets.Scripts.UI.Components.WorldMap
{
    /// <summary>
    /// Name label that floats above a world map location or event marker.
    /// </summary>
    public class WorldMapModelUI : MonoBehaviour
    {
        public TextMeshProUGUI NameLabel;
        public GameObject MissionRunningMarker;

        private WorldMapModel _model;

        public void Init(WorldMapModel model)
        {
            _model = model;
            model.Ui = this;
            var settings = Game.Settings.WorldMapSettings;
            transform.localScale = settings.LocationUiScale;

            string name = model.LocationSetting != null ? model.LocationSetting.Name.ToString()
                : model.EventSetting != null ? model.EventSetting.Name.ToString() : string.Empty;
            HelperMethods.SetLocalizedString(NameLabel, name);
        }

        public void UpdateUi(World world)
        {
            if (_model == null)
            {
                return;
            }

            transform.position = _model.transform.position + Game.Settings.WorldMapSettings.LocationUiOffset;
            MissionRunningMarker.SetActive(_model.Tile != null && _model.Tile.MissionStarted);
        }
    }
}
