/*
 * Worker detail section for a living worker's employer, carried resource and remaining charges.
 * UpdateUi shows the workplace button and navigator only when the employer is found. It shows the
 * carried resource when CarryAmount is above zero. For employers with limited charges it shows the
 * charged resource and the number of charges left.
 */
using System.Linq;
using UnityEngine;

public class WorkerWorkplaceSection : DetailDisplaySectionWorker
{
    public GameObject WorkPlaceParent;
    public BuildingDisplayButton WorkplaceButton;

    public GameObject CarryResourceParent;
    public ResourceBox CarryingResource;

    public GameObject ChargesParent;
    public ResourceBox ChargesDisplay;

    public override void Init(World world, Worker worker) {
        base.Init(world, worker);
        WorkplaceButton.Init(world);
        Enable(true);
    }

    public override bool ShouldBeVisible(World world, Worker worker) {
        if (worker.IsDead) {
            return false;
        }
        return true;
    }

    public override unsafe void UpdateUi(World world, Worker worker) {
        var hasEmployer = world.GetFieldOccupant(worker.Employer, out var employer);

        WorkPlaceParent.gameObject.SetActive(hasEmployer);
        WorkplaceButton.SelectBuildingButton.SetActive(hasEmployer);
        if (hasEmployer) {
            WorkplaceButton.UpdateUi(world, worker.Employer);
        }

        Navigator.gameObject.SetActive(hasEmployer);

        if (worker.CarryAmount > 0) {
            CarryResourceParent.SetActive(true);
            CarryingResource.InitCarryResource(world, worker.CarryingResource);
            CarryingResource.UpdateUiWorker(world, worker);
        }
        else {
            CarryResourceParent.SetActive(false);
        }

        if (hasEmployer && FieldOccupantUtil.HasLimitedCharges(employer)) {
            //Has limited charges
            ChargesParent.SetActive(true);
            var resource = worker.ChargedResource;
            // A default ResourceID marks a worker with no charged resource. The display then uses
            // the building's WorkerRecharge setting: a single resource directly, or for a group
            // the first resource in settings order that belongs to it.
            if (resource == default(ResourceID)) {
                resource = worker.ChargedResource;
                if (resource == default(ResourceID)) {
                    //Use the building worker recharge settings
                    var recharge = employer.Settings.Building.WorkerRecharge;
                    if (recharge.Type == ResourceType.Resource) {
                        resource = recharge.Resource.ResourceID;
                    }
                    else if (recharge.Type == ResourceType.ResourceGroup) {
                        resource = Game.Settings.Resources.FirstOrDefault(r => r.IsInGroup(recharge.ResourceGroup.ID)).ResourceID;
                    }
                }

                //We do not have charged resource but the building has, so we use the building's settings
                ChargesDisplay.InitCustomAmount(world, resource, worker.RemainingCharges);
            }
            else if (worker.ChargedResource != ChargesDisplay.ResourceId) {
                // The display is re-initialized only when the charged resource differs from the
                // one it shows; otherwise only the amount text is updated.
                ChargesDisplay.InitCustomAmount(world, worker.ChargedResource, worker.RemainingCharges);
            }
            else {
                ChargesDisplay.UpdateAmount(worker.RemainingCharges.ToString());
            }

            // UpdateCustomAmount receives true when 1 or 0 charges remain, and false at 2 or more.
            ChargesDisplay.UpdateCustomAmount(worker.RemainingCharges <= 1);
        }
        else {
            ChargesParent.SetActive(false);
        }
    }
}
