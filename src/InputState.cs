using UnityEngine;

/// <summary>
/// Per-world pointer state: what the pointer hovers, the drag selection, the selected entity and
/// the interaction mode it was read in.
/// </summary>
public class InputState
{
    public InteractionMode State = InteractionMode.Standard;

    public bool IsOverUI;
    public bool IsUsingUI;
    public bool CanShowPauseMenu = true;

    public GridPosition Hover;
    public bool IsHovering;
    public EntityID HoverEntity;
    public EntityID SelectedEntity;
    public OccupantSettings SelectedBuildableOccupant;

    public bool MouseDown;
    public Vector2 MouseDownPosition;
    public bool MouseClick;
    public Vector2 MouseClickDirection;

    public GridPosition StartSelection;
    public GridPosition EndSelection;
    public bool HasStartSelection;
    public bool SelectionInProgress;

    public bool NegationActive;
    /// <summary>Priority the priority tool sets: 0 none .. 3 high.</summary>
    public byte SelectedPriority;
    public byte PositivePriority = 3;
    /// <summary>Size of the ground paint brush (debug tool) in cells.</summary>
    public GridPosition PaintBrushSize = new GridPosition(1, 1);

    public float NothingSelectedTime;

    public bool IsNothingSelected()
    {
        return SelectedEntity == EntityID.None && !HasStartSelection && State == InteractionMode.Standard;
    }

    /// <summary>
    /// Drops the selection, the drag and the pressed pointer.
    /// </summary>
    public void Reset()
    {
        SelectedEntity = EntityID.None;
        HasStartSelection = false;
        SelectionInProgress = false;
        MouseDown = false;
        MouseClick = false;
        StartSelection = default;
        EndSelection = default;
    }
}
