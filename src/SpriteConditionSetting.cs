using System;

/// <summary>
/// A condition on an occupant's look: each part named in Conditions must match (variant, state,
/// damaged). Parts not named always match.
/// </summary>
[Serializable]
public class SpriteConditionSetting
{
    public SpriteConditionType Conditions;
    public ushort Variant;
    public SpriteConditionFieldOccupantState State = SpriteConditionFieldOccupantState.Complete;
    public bool Damaged;

    public bool HasCondition(SpriteConditionType type)
    {
        return (Conditions & type) == type;
    }

    public unsafe bool IsValid(FieldOccupant occupant)
    {
        if (HasCondition(SpriteConditionType.Variant) && occupant.Hot->Variant != Variant)
            return false;

        if (HasCondition(SpriteConditionType.State))
        {
            if (!Enum.TryParse(occupant.State.ToString(), out SpriteConditionFieldOccupantState state) ||
                (State & state) == 0)
                return false;
        }

        if (HasCondition(SpriteConditionType.Damaged) &&
            (occupant.State == FieldOccupantState.Damaged) != Damaged)
            return false;

        return true;
    }
}
