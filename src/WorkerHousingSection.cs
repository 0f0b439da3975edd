/*
 * Worker detail section that shows the worker's residence button and, when that residence is a
 * housing building, its calculated quality. If the residence can't be found or lacks the housing
 * function, the building image is hidden and the quality reads "0". The section is hidden for dead
 * workers.
 */
using TMPro;
using UnityEngine;

public class WorkerHousingSection : DetailDisplaySectionWorker
{
    public BuildingDisplayButton BuildingButton;
    public Transform QualityParent;
    public Transform BuildingImage;
    public TextMeshProUGUI QualityTotal;

    public override void Init(World world,  Worker worker) {
        base.Init(world, worker);
        BuildingButton.Init(world);
    }

    public override bool ShouldBeVisible(World world,  Worker worker) {
        return !worker.IsDead;
    }

    public override unsafe void UpdateUi(World world,  Worker worker) {
        BuildingButton.UpdateUi(world, worker.Residence);
        FieldOccupant residence;
        if (world.GetFieldOccupant(worker.Residence, out residence) && residence.HasFunction(BuildingFunction.Housing)) {
            BuildingImage.gameObject.SetActive(true);
            var value = residence.Cold->Housing.CalculatedQuality;
            QualityTotal.text = value.ToString();
        }
        else {
            BuildingImage.gameObject.SetActive(false);
            QualityTotal.text = "0";
        }
    }
}
