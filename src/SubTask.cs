using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// One step of a worker's task chain (Worker.Task, run in order by WorkerSystem). The factory
/// methods fill the fields their step needs; Grab/Place reserve the slot right away and keep the
/// slot's Version, so the later take/put only succeeds while the reservation is still valid.
/// </summary>
public unsafe class SubTask
{
    public SubTaskType Type;
    /// <summary>Occupant the step works on (None for plain moves).</summary>
    public FieldOccupantID Target;
    /// <summary>Where to walk (Move) or the cell of the step.</summary>
    public Vector2 Position;
    public GridPosition GridPosition;
    public ResourceID Resource;
    public int Amount;
    public int SlotVersion;
    public WorkType WorkType;
    public AnimationType AnimationType;
    /// <summary>Wait/employment delay in seconds.</summary>
    public float Duration;
    /// <summary>Move: walk only if not already there; Wait/Employment: the worker is hidden (inside).</summary>
    public bool Hidden;
    /// <summary>Grab from a construction site (the worker waits for a follow-up task).</summary>
    public bool ConstructionResource;
    /// <summary>Occupant id reserved for a stack this step spawns.</summary>
    public FieldOccupantID ReservedID;

    /// <summary>Runtime state, set by WorkerSystem.</summary>
    public bool Started;
    public double StartTime;
    public List<Vector2> Path;

    #region Factories

    public static SubTask Move(Vector2 position)
    {
        return new SubTask { Type = SubTaskType.Move, Position = position, GridPosition = new GridPosition(position) };
    }

    /// <summary>
    /// Walk to the occupant's door nearest to the worker.
    /// </summary>
    public static SubTask Move(Worker worker, FieldOccupant occupant)
    {
        var door = occupant.CalculateDoorPosition(worker.Position);
        return new SubTask { Type = SubTaskType.Move, Target = occupant.ID, Position = door, GridPosition = occupant.Position };
    }

    /// <summary>
    /// Walk to the occupant unless the worker already is there (inside it); the worker stays hidden.
    /// </summary>
    public static SubTask MoveHiddenIfNecessary(Worker worker, FieldOccupant occupant)
    {
        var task = Move(worker, occupant);
        task.Hidden = true;
        return task;
    }

    public static SubTask GrabResource(World world, ResourceSlot* slot, GridPosition slotPosition, int amount, bool constructionResource = false)
    {
        slot->ReserveResources(world, FieldOccupantID.None, amount);
        return new SubTask
        {
            Type = SubTaskType.GrabResource, GridPosition = slotPosition, Position = slotPosition.ToVector2, Resource = slot->ResourceID,
            Amount = amount, SlotVersion = slot->Version, ConstructionResource = constructionResource,
            Target = world.Field(slotPosition)->OccupantID
        };
    }

    public static SubTask PlaceResource(World world, ResourceSlot* slot, GridPosition slotPosition, int amount)
    {
        slot->ReserveStorage(world, FieldOccupantID.None, amount);
        return new SubTask
        {
            Type = SubTaskType.PlaceResource, GridPosition = slotPosition, Position = slotPosition.ToVector2, Resource = slot->ResourceID,
            Amount = amount, SlotVersion = slot->Version, Target = world.Field(slotPosition)->OccupantID
        };
    }

    /// <summary>Drops what the worker carries.</summary>
    public static SubTask DiscardResource(ResourceID resource, int amount)
    {
        return new SubTask { Type = SubTaskType.DiscardResource, Resource = resource, Amount = amount };
    }

    public static SubTask Delete(FieldOccupantID occupant)
    {
        return new SubTask { Type = SubTaskType.DeleteOccupant, Target = occupant };
    }

    public static SubTask SpawnResourceStack(GridPosition position, ResourceID resource, int amount, FieldOccupantID reservedId)
    {
        return new SubTask
        {
            Type = SubTaskType.SpawnResourceStack, GridPosition = position, Position = position.ToVector2, Resource = resource, Amount = amount,
            ReservedID = reservedId
        };
    }

    public static SubTask StartEmployment(FieldOccupant occupant, float delay, bool hidden)
    {
        return new SubTask { Type = SubTaskType.StartEmployment, Target = occupant.ID, GridPosition = occupant.Position, Duration = delay, Hidden = hidden };
    }

    public static SubTask EndEmployment(FieldOccupant occupant, float delay, bool hidden)
    {
        return new SubTask { Type = SubTaskType.EndEmployment, Target = occupant.ID, GridPosition = occupant.Position, Duration = delay, Hidden = hidden };
    }

    /// <summary>Marks the plant as being collected by this worker.</summary>
    public static SubTask StartPlantCollection(FieldOccupant occupant)
    {
        return new SubTask { Type = SubTaskType.CollectPlant, Target = occupant.ID, GridPosition = occupant.Position, Position = occupant.Position.ToVector2 };
    }

    /// <summary>Puts the plantation's chosen seed's plant on the cell (FieldOccupantSystem.PlantSeed).</summary>
    public static SubTask SpawnOccupant(FieldOccupant plantation, GridPosition cell)
    {
        return new SubTask { Type = SubTaskType.SpawnOccupant, Target = plantation.ID, GridPosition = cell, Position = cell.ToVector2 };
    }

    /// <summary>Gathers inside the building for the duration, then adds the yield (FieldOccupantSystem.GatherResources).</summary>
    public static SubTask GatherResource(FieldOccupant building, float duration)
    {
        return new SubTask { Type = SubTaskType.GatherResource, Target = building.ID, GridPosition = building.Position, Duration = duration, Hidden = true };
    }

    public static SubTask Wait(float duration, bool hidden)
    {
        return new SubTask { Type = SubTaskType.Wait, Duration = duration, Hidden = hidden };
    }

    public static SubTask WaitForFollowupTask()
    {
        return new SubTask { Type = SubTaskType.WaitForFollowupTask };
    }

    /// <summary>Works on the occupant's current work.</summary>
    public static SubTask Work(FieldOccupantID occupant, WorkType workType)
    {
        return new SubTask { Type = SubTaskType.Work, Target = occupant, WorkType = workType, AnimationType = AnimationType.Work };
    }

    /// <summary>Works on whatever stands on the cell, with the given animation.</summary>
    public static SubTask Work(GridPosition position, WorkType workType, AnimationType animationType)
    {
        return new SubTask
        {
            Type = SubTaskType.Work, GridPosition = position, Position = position.ToVector2, WorkType = workType,
            AnimationType = animationType
        };
    }

    #endregion

    /// <summary>
    /// The step as shown in the worker's detail panel.
    /// </summary>
    public string GetDescription(World world)
    {
        var key = Type == SubTaskType.Work ? "Work/" + WorkType : Type.ToString();
        var text = I2.Loc.LocalizationManager.GetTranslation("MainScene/Worker/Task/" + key);
        if (string.IsNullOrEmpty(text))
            text = Type == SubTaskType.Work ? WorkType.ToString() : Type.ToString();
        if (world.GetFieldOccupant(Target, out var occupant))
            text += " (" + occupant.Settings.Name + ")";
        return text;
    }

    public void Save(BinaryWriter writer)
    {
        writer.Write((byte) Type);
        writer.Write(Target.ID);
        writer.Write(Position.x);
        writer.Write(Position.y);
        writer.Write(GridPosition.X);
        writer.Write(GridPosition.Y);
        writer.Write(Resource.ID);
        writer.Write(Amount);
        writer.Write(SlotVersion);
        writer.Write((byte) WorkType);
        writer.Write((byte) AnimationType);
        writer.Write(Duration);
        writer.Write(Hidden);
        writer.Write(ConstructionResource);
        writer.Write(ReservedID.ID);
        writer.Write(Started);
        writer.Write(StartTime);
    }

    public static SubTask Load(BinaryReader reader, SettingsIndexLookup lookup)
    {
        var task = new SubTask
        {
            Type = (SubTaskType) reader.ReadByte(),
            Target = new FieldOccupantID(reader.ReadUInt16()),
            Position = new Vector2(reader.ReadSingle(), reader.ReadSingle()),
            GridPosition = new GridPosition(reader.ReadInt32(), reader.ReadInt32()),
        };
        var resource = lookup.Resources.GetNewIndex(reader.ReadUInt16());
        task.Resource = new ResourceID(resource < 0 ? 0 : resource);
        task.Amount = reader.ReadInt32();
        task.SlotVersion = reader.ReadInt32();
        task.WorkType = (WorkType) reader.ReadByte();
        task.AnimationType = (AnimationType) reader.ReadByte();
        task.Duration = reader.ReadSingle();
        task.Hidden = reader.ReadBoolean();
        task.ConstructionResource = reader.ReadBoolean();
        task.ReservedID = new FieldOccupantID(reader.ReadUInt16());
        task.Started = reader.ReadBoolean();
        task.StartTime = reader.ReadDouble();
        return task;
    }
}
