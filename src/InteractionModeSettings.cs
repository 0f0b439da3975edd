/*
 * Visual settings asset for the interaction tools. It holds sprites and tint colors for selection,
 * building radius, worker selection and movement, placement, blocked zones, highlighting, roads,
 * animal regions, destruction, cancel, priority, enable and disable, repair, harvesting and plots.
 * Several of these tools also get a ring menu setting. Fields are grouped by tool in declaration
 * order and carry no logic of their own.
 */
using System;
using Assets.Scripts;
using UnityEngine;
using Utilities;

/// <summary>
/// Defines the Settings for one of the <see cref="InteractionMode"/>
/// </summary>
[Serializable]
public class InteractionModeSettings : ScriptableObject
{
    /// <summary>
    /// Many images here and in later groups come with a NoAA sibling declared right after them;
    /// both fields of a pair describe the same role.
    /// </summary>
    public SpriteData SelectionImage;
    public SpriteData SelectionImageNoAA;
    public Color SelectionColor;

    /// <summary>
    /// Three radius tints: one for the building's own radius, one for other radii and one for an
    /// unusable radius.
    /// </summary>
    public SpriteData BuildingRadiusImage;
    public Color BuildingRadiusColor;
    public Color BuildingOtherRadiusColor;
    public Color BuildingRadiusUnusableColor;

    /// <summary>
    /// Ring menu settings appear here for the general and information menus, and again inside the
    /// deconstruction, priority, disable, repair and harvest groups.
    /// </summary>
    public RingMenuSetting GeneralRingMenu;
    public RingMenuSetting InformationRingMenu;

    public SpriteData WorkerSelectionImage;
    public Color WorkerSelectionColor;
    public SpriteData WorkerMovementImage;
    public SpriteData PlacementImage;
    /// <summary>
    /// Free, occupied and blocked tints for placement fields; roads have their own set of three
    /// below.
    /// </summary>
    public Color FieldFreeColor;
    public Color FieldOccupiedColor;
    public Color FieldBlockedColor;

    public SpriteData ZoneBlockedImage;
    public Color ZoneBlockedColor;
    public Color HighlightedColor;
    public SpriteData HighlightedImage;

    public SpriteData RoadPlacementImage;
    public Color RoadFieldFreeColor;
    public Color RoadFieldOccupiedColor;
    public Color RoadFieldBlockedColor;

    public SpriteData AnimalRegionImage;
    public Color AnimalRegionColor;

    public SpriteData DestructionToolDefaultImage;
    public SpriteData DestructionToolActiveImage;
    public SpriteData DestructionToolPassiveImage;
    public Color DestructionToolDefaultColor;
    public Color DestructionToolActiveColor;
    public Color DestructionToolPassiveColor;
    public Color ReverseDestructionToolColor;
    public RingMenuSetting DeconstructionRingMenu;

    public SpriteData CancelToolDefaultImage;
    public SpriteData CancelToolActiveImage;
    public Color CancelToolDefaultColor;
    public Color CancelToolActiveColor;
    public Color CancelToolPossibleColor;

    /// <summary>
    /// The priority tool has a default image plus one image per level (high, middle, low); the star
    /// colors below follow the same three levels.
    /// </summary>
    public SpriteData PriorityToolDefaultImage;
    public SpriteData PriorityToolHighImage;
    public SpriteData PriorityToolMiddleImage;
    public SpriteData PriorityToolLowImage;
    public SpriteData PriorityFieldImage;
    public SpriteData PriorityFieldImageNoAA;

    public Color PriorityStarHighColor;
    public Color PriorityStarMiddleColor;
    public Color PriorityStarLowColor;
    public Color PriorityToolDefaultColor;
    public Color AddPriorityColor;
    public Color RemovePriorityColor;
    public RingMenuSetting PriorityRingMenu;

    /// <summary>
    /// Enable and disable share one group and one ring menu, as do repair and don't-repair below.
    /// </summary>
    public Color EnableColor;
    public Color DisableColor;
    public SpriteData DisableImage;
    public SpriteData DisableImageNoAA;
    public SpriteData DisableDefaultImage;
    public SpriteData DisableDefaultImageNoAA;
    public RingMenuSetting DisEnableRingMenu;

    public Color RepairColor;
    public Color DontRepairColor;
    public SpriteData RepairImage;
    public SpriteData RepairImageNoAA;
    public SpriteData RepairDefaultImage;
    public SpriteData RepairDefaultImageNoAA;
    public RingMenuSetting RepairRingMenu;

    public SpriteData HarvestingToolDefaultImage;
    public SpriteData HarvestingToolHarvestImage;
    public SpriteData HarvestingToolHarvestImageNoAA;
    public Color HarvestingToolDefaultColor;
    public Color HarvestingToolHarvestColor;
    public Color HarvestingToolRemoveHarvestColor;
    public RingMenuSetting HarvestRingMenu;

    /// <summary>
    /// The plot group covers plot and plot-selection images, and tints for adding, removing,
    /// selecting, occupied and not-possible states.
    /// </summary>
    public SpriteData PlotImage;
    public SpriteData PlotImageNoAA;
    public SpriteData PlotSelectionImage;
    public SpriteData PlotSelectionImageNoAA;
    public Color AddPlotColor;
    public Color RemovePlotColor;
    public Color PlotSelectionRectangleColor;
    public Color PlotColor;
    public Color NotPossibleToPlotColor;
    public Color PlotOccupiedColor;
}
