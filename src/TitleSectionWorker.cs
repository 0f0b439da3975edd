/*
 * Shows a worker's name with a button to rename it through the shared input popup.
 */
using I2.Loc;
using TMPro;
using UnityEngine;

public class TitleSectionWorker : DetailDisplaySectionWorker
{
    public TextMeshProUGUI Name;
    public ExposedButton ChangeNameButton;

    public override void Init(World world, Worker worker)
    {
        Name.text = worker.Name;
    }

    public override bool ShouldBeVisible(World world, Worker worker)
    {
        return true;
    }

    public override void UpdateUi(World world, Worker worker)
    {
        if (ChangeNameButton.Pressed())
        {
            Game.SceneReferences.UIRoot.GlobalInputPopup.Show(world, LocalizationManager.GetTermTranslation("MainScene/DetailDisplay/ChangeWorkerName"), worker.Name, true, (yes, newName) =>
            {
                if (yes)
                {
                    worker.Name = newName;
                }
            });
        }

        // Re-reading the name each update shows a rename on the next refresh after the popup
        // closes.
        Name.text = worker.Name;
    }
}
