/*
 * Shows a debug list of open jobs with a button that starts job processing, and stays inactive
 * until something activates it. While visible, it switches job processing to manual mode and
 * rebuilds the list every frame.
 */
using Assets.Scripts.UI.Components.Debug;
using UnityEngine;

using UnityEngine.UI;
using UnityEngine.EventSystems;
using Assets.Scripts.HelperStructs;
using VoronoiLib;

public class DebugInfoUi : UIComponent
{
    public DebugListItem ItemPrefab;
    public ExposedButton ProcessJobsButton;
    public Transform ListParent;

    public override void Init(World world)
    {
        gameObject.SetActive(false);
    }

    public override void UpdateUi(World world)
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        // Set every frame while the panel is active, so jobs are processed only when the button is
        // pressed.
        Game.Data.DebugData.ManualJobProcessing = true;
        ProcessJobsButton.interactable = !Game.Data.DebugData.ProcessJobs;
        if (ProcessJobsButton.Pressed())
        {
            Game.Data.DebugData.ProcessJobs = true;
        }

        // The list is rebuilt from scratch each frame.
        ListParent.DestroyAllChildren();

        JobSystem.Job previousJobValues = default;
        int numberOfDuplicateJobs = 0;
        DebugListItem item = null;
        
        foreach(JobSystem.Job job in JobSystem.OpenJobs)
        {
            // Consecutive jobs of the same type and roughly equal priority collapse into one row
            // that shows the extra count. Three such jobs in a row produce one row ending in
            // "(2)". Matching jobs that are not adjacent get separate rows.
            if (item != null
                && job.JobType == previousJobValues.JobType 
                && ParabolaMath.ApproxEqual(job.TotalPriority, previousJobValues.TotalPriority))
            {
                numberOfDuplicateJobs++;
                // previousJobValues is left unchanged here, so each job in a run is compared with
                // the run's first job.
                item.Init(previousJobValues.ToString() + " (" + numberOfDuplicateJobs + ")");
            }
            else
            {
                DebugListItem obj = Instantiate(ItemPrefab, ListParent);
                obj.Init(job.ToString());
                item = obj;
                previousJobValues = job;
                numberOfDuplicateJobs = 0;
            }
        }
    }
}
