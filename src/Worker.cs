/*
 * Holds one villager's whole state: identity, life and needs, employment and home, carried goods,
 * its current, queued and food task chains, and animation and speech. Its queries read that state
 * together with World, such as the speed of the cell it stands on or the job type its employer
 * gives. Save writes the state to a binary stream and Load reads it back in exactly the same
 * order. Load remaps resource ids through SettingsIndexLookup and finds the worker setting by its
 * persistent GUID. Animation, speech, IsEating and HasFollowupTask are not written and load as
 * defaults.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// A villager (World.Workers). Its work is a chain of SubTasks (Task, from SubTaskIndex on) that
/// WorkerSystem runs; NextTask is scheduled to follow and FoodTask interrupts for eating.
/// </summary>
public class Worker
{
    public WorkerID ID;
    public string Name;
    public WorkerSetting Setting;
    public Vector2 Position;
    public Color32 SkinColor;
    public bool Hidden;

    #region Life

    public bool IsDead;
    public double DeathTime;
    public EWorkerDeathReason DeathReason;
    public string LastTaskBeforeDeath;
    /// <summary>0 fed, 1 hungry, 2 starving.</summary>
    public byte Hunger;
    /// <summary>0 healthy, 1 poisoned, 2 badly poisoned.</summary>
    public byte Poison;
    /// <summary>Poison taken in: from PoisonThreshold on poisoned, from 1 on badly poisoned.</summary>
    public float PoisonAmount;
    /// <summary>Share of the ground's poison the worker keeps out, drawn from PoisonResistanceRange.</summary>
    public float PoisonResistance;
    /// <summary>When the worker became badly poisoned.</summary>
    public double BadlyPoisonedTime;
    public double LastMealTime;
    public bool IsEating;
    public bool WaitingForDoctor;
    public WorkerID ServiceWorker;

    #endregion

    #region Work and home

    public FieldOccupantID Employer;
    public FieldOccupantID Residence;
    public bool IsHomeless => Residence == FieldOccupantID.None;
    public ResourceID CarryingResource;
    public int CarryAmount;
    public ResourceID ChargedResource;
    public int RemainingCharges;

    #endregion

    #region Tasks

    public SubTask[] Task;
    public int SubTaskIndex;
    public JobType TaskJobType;
    public float CurrentTaskPriority;
    public float CurrentTaskBasePrio;
    public FieldOccupantID CurrentTaskPriorityOccupant;
    public bool IdleTask;
    public bool HasFollowupTask;

    public SubTask[] NextTask;
    public JobType NextTaskJobType;
    public float NextTaskPriority;
    public float NextTaskBasePrio;
    public FieldOccupantID NextTaskPriorityOccupant;

    public SubTask[] FoodTask;

    #endregion

    #region Animation and speech

    public AnimationType Animation;
    public int AnimationVariantIndex;
    public int FrameVariantIndex;
    public int FrameIndex;
    public float AnimationTime;
    public bool AnimationFlipped;

    public ESpeechBubbleType CurrentSpeechBubble;
    public double LastSpeechBubbleDisplayTime;
    public double NextPossibleSpeechBubbleTime;
    public float InitialSpeechBubbleDelay;

    #endregion

    /// <summary>True when the current chain (from the running step on) holds a step of the type.</summary>
    public bool HasTask(SubTaskType type)
    {
        // Steps before SubTaskIndex have already run, so only the running step and the steps after
        // it count.
        return Contains(Task, SubTaskIndex, type);
    }

    /// <summary>True when the scheduled next chain holds a step of the type.</summary>
    public bool HasFutureTask(SubTaskType type)
    {
        // A queued chain has not started, so it is searched from its first step.
        return Contains(NextTask, 0, type);
    }

    private static bool Contains(SubTask[] tasks, int from, SubTaskType type)
    {
        if (tasks == null)
            return false;
        // Mathf.Max keeps a negative start index from reading outside the array, and null entries
        // are skipped instead of throwing.
        for (int i = Mathf.Max(0, from); i < tasks.Length; i++)
        {
            if (tasks[i] != null && tasks[i].Type == type)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Walking speed in cells per second: the worker type's speed times the speed of the cell it
    /// stands on (roads are faster).
    /// </summary>
    public unsafe float GetMovementSpeed(World world)
    {
        // Without a setting the base speed is 1.
        var speed = Setting != null ? Setting.MovementSpeed : 1f;
        var cell = new GridPosition(Position);
        if (world.InBounds(cell))
        {
            var fieldSpeed = world.Field(cell)->MovementSpeed;
            // The cell's speed multiplies the base, e.g. a base of 1.5 on a cell of 2 gives 3. A
            // zero or negative cell speed is ignored so the worker never stops, and outside the
            // grid the base speed is used alone.
            if (fieldSpeed > 0f)
                speed *= fieldSpeed;
        }

        return speed;
    }

    /// <summary>
    /// The kind of job the worker takes: set by its worker-management employer, else General.
    /// </summary>
    public unsafe WorkerJobType GetWorkerType(World world)
    {
        // An employer that no longer exists, or one without worker management, gives General.
        if (world.GetFieldOccupant(Employer, out var employer) && employer.HasFunction(BuildingFunction.WorkerManagement))
            return employer.Cold->WorkerJobType;
        return WorkerJobType.General;
    }

    #region Saving

    /// <summary>
    /// Every field is written in the order Load reads it, so a field added here must be read at the
    /// same place in Load.
    /// </summary>
    public void Save(BinaryWriter writer)
    {
        writer.Write(ID.ID);
        // Null strings are written as empty ones, so they load back empty, not null.
        writer.Write(Name ?? string.Empty);
        // The setting is stored by its persistent GUID, not by reference; Load looks it up in the
        // settings it is given.
        writer.Write(Setting != null && Setting.PersistentGUID != null ? Setting.PersistentGUID : string.Empty);
        writer.Write(Position.x);
        writer.Write(Position.y);
        writer.Write(SkinColor.r);
        writer.Write(SkinColor.g);
        writer.Write(SkinColor.b);
        writer.Write(SkinColor.a);
        writer.Write(Hidden);
        writer.Write(IsDead);
        writer.Write(DeathTime);
        writer.Write((byte) DeathReason);
        writer.Write(LastTaskBeforeDeath ?? string.Empty);
        writer.Write(Hunger);
        writer.Write(Poison);
        writer.Write(PoisonAmount);
        writer.Write(PoisonResistance);
        writer.Write(BadlyPoisonedTime);
        writer.Write(LastMealTime);
        writer.Write(WaitingForDoctor);
        // Ids are written as their raw ushort values and rebuilt with the same constructors in
        // Load.
        writer.Write(ServiceWorker.ID);
        writer.Write(Employer.ID);
        writer.Write(Residence.ID);
        writer.Write(CarryingResource.ID);
        writer.Write(CarryAmount);
        writer.Write(ChargedResource.ID);
        writer.Write(RemainingCharges);

        // Each chain is written as a count followed by its steps (see SaveTasks).
        SaveTasks(writer, Task);
        writer.Write(SubTaskIndex);
        writer.Write((byte) TaskJobType);
        writer.Write(CurrentTaskPriority);
        writer.Write(CurrentTaskBasePrio);
        writer.Write(CurrentTaskPriorityOccupant.ID);
        writer.Write(IdleTask);
        SaveTasks(writer, NextTask);
        writer.Write((byte) NextTaskJobType);
        writer.Write(NextTaskPriority);
        writer.Write(NextTaskBasePrio);
        writer.Write(NextTaskPriorityOccupant.ID);
        SaveTasks(writer, FoodTask);
    }

    public static Worker Load(BinaryReader reader, uint version, SettingsIndexLookup lookup, WorkerSetting[] workerSettings)
    {
        var worker = new Worker();
        worker.ID = new WorkerID(reader.ReadUInt16());
        worker.Name = reader.ReadString();
        var settingGuid = reader.ReadString();
        // A GUID that matches no setting leaves Setting null, which GetMovementSpeed treats as a
        // base speed of 1.
        worker.Setting = System.Array.Find(workerSettings, s => s != null && s.PersistentGUID == settingGuid);
        // C# evaluates arguments left to right, so x is read before y and the colour bytes are
        // read as r, g, b, a, matching Save.
        worker.Position = new Vector2(reader.ReadSingle(), reader.ReadSingle());
        worker.SkinColor = new Color32(reader.ReadByte(), reader.ReadByte(), reader.ReadByte(), reader.ReadByte());
        worker.Hidden = reader.ReadBoolean();
        worker.IsDead = reader.ReadBoolean();
        worker.DeathTime = reader.ReadDouble();
        worker.DeathReason = (EWorkerDeathReason) reader.ReadByte();
        worker.LastTaskBeforeDeath = reader.ReadString();
        worker.Hunger = reader.ReadByte();
        worker.Poison = reader.ReadByte();
        worker.PoisonAmount = reader.ReadSingle();
        worker.PoisonResistance = reader.ReadSingle();
        worker.BadlyPoisonedTime = reader.ReadDouble();
        worker.LastMealTime = reader.ReadDouble();
        worker.WaitingForDoctor = reader.ReadBoolean();
        worker.ServiceWorker = new WorkerID(reader.ReadUInt16());
        worker.Employer = new FieldOccupantID(reader.ReadUInt16());
        worker.Residence = new FieldOccupantID(reader.ReadUInt16());
        // Saved resource indices are remapped through the lookup to the indices of the current
        // settings.
        worker.CarryingResource = LoadResource(reader, lookup);
        worker.CarryAmount = reader.ReadInt32();
        worker.ChargedResource = LoadResource(reader, lookup);
        worker.RemainingCharges = reader.ReadInt32();

        worker.Task = LoadTasks(reader, lookup);
        // SubTaskIndex is read after the steps because Save wrote it after them.
        worker.SubTaskIndex = reader.ReadInt32();
        worker.TaskJobType = (JobType) reader.ReadByte();
        worker.CurrentTaskPriority = reader.ReadSingle();
        worker.CurrentTaskBasePrio = reader.ReadSingle();
        worker.CurrentTaskPriorityOccupant = new FieldOccupantID(reader.ReadUInt16());
        worker.IdleTask = reader.ReadBoolean();
        worker.NextTask = LoadTasks(reader, lookup);
        worker.NextTaskJobType = (JobType) reader.ReadByte();
        worker.NextTaskPriority = reader.ReadSingle();
        worker.NextTaskBasePrio = reader.ReadSingle();
        worker.NextTaskPriorityOccupant = new FieldOccupantID(reader.ReadUInt16());
        worker.FoodTask = LoadTasks(reader, lookup);
        return worker;
    }

    private static ResourceID LoadResource(BinaryReader reader, SettingsIndexLookup lookup)
    {
        // A negative result from the lookup falls back to resource 0.
        var index = lookup.Resources.GetNewIndex(reader.ReadUInt16());
        return new ResourceID(index < 0 ? 0 : index);
    }

    private static void SaveTasks(BinaryWriter writer, SubTask[] tasks)
    {
        // A count of -1 marks a missing chain, so null and an empty array each load back as they
        // were.
        writer.Write(tasks != null ? tasks.Length : -1);
        if (tasks == null)
            return;
        foreach (var task in tasks)
            task.Save(writer);
    }

    private static SubTask[] LoadTasks(BinaryReader reader, SettingsIndexLookup lookup)
    {
        var count = reader.ReadInt32();
        // The -1 that SaveTasks writes for null restores null, while 0 gives an empty array.
        if (count < 0)
            return null;
        var tasks = new SubTask[count];
        for (int i = 0; i < count; i++)
            tasks[i] = SubTask.Load(reader, lookup);
        return tasks;
    }

    #endregion
}
