/*
 * Holds tuning values as an asset created through the menu entry below. It has no logic, so the
 * resulting layering and worker look depend only on the numbers entered in the asset and on the
 * code that reads them.
 */
using UnityEngine;

/// <summary>
/// Height offsets that keep the overlays of the tools, plots and workers in a fixed order above
/// the ground, and the look of a worker carrying or eating.
/// </summary>
[CreateAssetMenu(fileName = "Render Layer Settings", menuName = "Render Layer Settings")]
public class RenderLayerSettings : ScriptableObject
{
    /// <summary>
    /// The offsets are listed alphabetically, not by height, so the real stacking order is only
    /// visible in the asset's values. Every one starts at 0 in a new asset.
    /// </summary>
    public float BuildingPlacementSpriteYOffset;
    public float BuildingPriorityYOffset;
    public float BuildingRadiusYOffset;
    public float CancelToolHoverYOffset;
    public float CancelToolRectYOffset;
    public float CancelToolYOffset;
    public float DestructionToolHoverYOffset;
    public float DestructionToolRectYOffset;
    public float DestructionToolYOffset;
    public float DisableToolHoverYOffset;
    public float DisableToolRectYOffset;
    public float DisableToolYOffset;
    public float HarvestToolHoverYOffset;
    public float HarvestToolRectYOffset;
    public float HarvestToolYOffset;
    public float PlotAdditionYOffset;
    public float PlotNotPossibleYOffset;
    public float PlotRadiusSpriteYOffset;
    public float PlotRemovalYOffset;
    public float PlotSelectionYOffset;
    public float PlotSpriteYOffset;
    public float PriorityToolAddRemoveYOffset;
    public float PriorityToolFieldYOffset;
    public float PriorityToolHoverFieldYOffset;
    public float PriorityToolHoverStarYOffset;
    public float PriorityToolStarYOffset;
    public float RepairToolHoverYOffset;
    public float RepairToolRectYOffset;
    public float RoadDeconstructionSpriteYOffset;
    public float RoadToolHoverYOffset;
    public float RoadToolYOffset;
    public float SelectedBuildingSpriteYOffset;
    public float WorkerPathSpriteYOffset;
    public float WorkerSelectionSpriteYOffset;
    public float ZoneBlockedSpriteYOffset;

    /// <summary>
    /// Header only adds a Workers heading in the Inspector above the fields that follow. It does
    /// not change how they are serialized.
    /// </summary>
    [Header("Workers")]
    public float WorkerCarryResourceYOffset;
    public float WorkerCarryResourceZOffset;
    /// <summary>
    /// This and the animation speed default to 1, while every other field defaults to 0.
    /// </summary>
    public float WorkerCarryResourceScale = 1f;
    public float WorkerEatingYOffset;
    public float WorkerEatingAnimationHeight;
    public float WorkerEatingAnimationSpeed = 1f;
}
