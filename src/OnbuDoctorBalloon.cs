/*
 * A world interaction that may always start and flies to the body part named by BodypartLocation,
 * or stays at its start point when the scene lacks that point.
 */
using System.IO;
using UnityEngine;

/// <summary>
/// Balloon that carries a doctor from the building to a part of the creature's body.
/// </summary>
public class OnbuDoctorBalloon : AnimalWorldInteraction
{
    public OnbuBodypartLocation BodypartLocation;

    protected override bool CanStart(World world)
    {
        return true;
    }

    protected override Vector3 GetTargetPoint(World world)
    {
        var manager = Game.SceneReferences.OnbuBodypartLocationManager;
        var target = manager != null ? manager.GetLocation(BodypartLocation) : null;
        return target != null ? target.position : StartPoint;
    }

    public override void Save(BinaryWriter writer)
    {
        base.Save(writer);
        writer.Write((byte) BodypartLocation);
    }

    protected override void Load(BinaryReader reader, uint version)
    {
        base.Load(reader, version);
        // Read after the base state and as one byte, so it must match the order and width that
        // Save writes.
        BodypartLocation = (OnbuBodypartLocation) reader.ReadByte();
    }
}
