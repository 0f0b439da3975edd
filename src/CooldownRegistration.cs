using System.IO;

/// <summary>
/// Cooldown of one creature mission (Animal.AnimalMissionCooldowns): started at StartTime for
/// Cooldown seconds; Delayed while a requesting building (Requester) holds it back.
/// </summary>
public class CooldownRegistration
{
    public double StartTime;
    public double Cooldown;
    public bool Delayed;
    public FieldOccupantID Requester;

    public bool IsActive(double time) => Delayed || time < StartTime + Cooldown;

    public void Write(BinaryWriter writer)
    {
        writer.Write(StartTime);
        writer.Write(Cooldown);
        writer.Write(Delayed);
        writer.Write(Requester.ID);
    }

    public static CooldownRegistration Load(BinaryReader reader, uint version)
    {
        return new CooldownRegistration
        {
            StartTime = reader.ReadDouble(),
            Cooldown = reader.ReadDouble(),
            Delayed = reader.ReadBoolean(),
            Requester = new FieldOccupantID(reader.ReadUInt16()),
        };
    }
}
