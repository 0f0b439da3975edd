using System.IO;
using UnityEngine;

/// <summary>
/// Something a creature mission sends from a building to the creature (thrown food, a doctor
/// balloon). It waits until it may start, travels from StartPoint to its target on the creature
/// over Duration seconds of game time, and then removes itself. Saved with the creature's data.
/// </summary>
public abstract class AnimalWorldInteraction : MonoBehaviour
{
    private enum InteractionType : byte
    {
        FoodThrow,
        DoctorBalloon
    }

    public Vector3 StartPoint;
    public FieldOccupantID OccupantId;
    public float Duration = 3f;
    /// <summary>
    /// Height of the arc at the middle of the way.
    /// </summary>
    public float ArcHeight = 2f;

    public bool Started { get; protected set; }
    public bool Finished { get; protected set; }
    protected double StartTime;

    protected abstract bool CanStart(World world);
    protected abstract Vector3 GetTargetPoint(World world);

    /// <summary>
    /// Called when the interaction reaches the creature, before it is removed.
    /// </summary>
    protected virtual void OnArrived(World world)
    {
    }

    /// <summary>
    /// Runs once per frame from the creature's update.
    /// </summary>
    public void UpdateInteraction(World world)
    {
        if (Finished)
        {
            return;
        }

        if (!Started)
        {
            if (!CanStart(world))
            {
                return;
            }
            Started = true;
            StartTime = world.Time.Time;
            transform.position = StartPoint;
            gameObject.SetActive(true);
        }

        float progress = Duration > 0 ? Mathf.Clamp01((float) (world.Time.Time - StartTime) / Duration) : 1f;
        var target = GetTargetPoint(world);
        var position = Vector3.Lerp(StartPoint, target, progress);
        position.y += Mathf.Sin(progress * Mathf.PI) * ArcHeight;
        transform.position = position;

        if (progress >= 1f)
        {
            Finished = true;
            OnArrived(world);
            CleanUp();
        }
    }

    /// <summary>
    /// A loaded interaction that had already started continues from where it was.
    /// </summary>
    public virtual void InitAfterLoad(World world)
    {
        if (Started)
        {
            transform.position = StartPoint;
        }
    }

    /// <summary>
    /// Removes the interaction from the creature's list and destroys its object.
    /// </summary>
    public void CleanUp()
    {
        var world = Game.Data.World;
        if (world != null && world.Animal.AnimalWorldInteractions != null)
        {
            world.Animal.AnimalWorldInteractions.Remove(this);
        }
        Destroy(gameObject);
    }

    public virtual void Save(BinaryWriter writer)
    {
        writer.Write((byte) (this is OnbuDoctorBalloon ? InteractionType.DoctorBalloon : InteractionType.FoodThrow));
        writer.Write(StartPoint);
        writer.Write(OccupantId.ID);
        writer.Write(Duration);
        writer.Write(Started);
        writer.Write(StartTime);
    }

    protected virtual void Load(BinaryReader reader, uint version)
    {
        StartPoint = reader.ReadVector3();
        OccupantId = new FieldOccupantID(reader.ReadUInt16());
        Duration = reader.ReadSingle();
        Started = reader.ReadBoolean();
        StartTime = reader.ReadDouble();
    }

    public static AnimalWorldInteraction LoadAndInstantiate(BinaryReader reader, uint version)
    {
        var type = (InteractionType) reader.ReadByte();
        var settings = Game.Settings.AnimalStatSettings;
        AnimalWorldInteraction interaction = type == InteractionType.DoctorBalloon
            ? (AnimalWorldInteraction) Instantiate(settings.DoctorBallonPrefab)
            : Instantiate(settings.FoodThrowPrefab);
        interaction.Load(reader, version);
        interaction.gameObject.SetActive(false);
        return interaction;
    }
}
