/*
 * CreateState turns a SpriteConditionSetting into the wanted values and CreateConditionTypeMask
 * into the parts that count. IsValid then tests a live state, built with the setters, against that
 * pair. Each part sits at its own bit offset, so all setters go through Set, which touches only
 * that part's bits.
 */
using System;

/// <summary>
/// An occupant's look state packed into one uint (layout: SpriteConditionMask/Offset): variant,
/// field type, worker present, state flag, custom flags, damaged. The same type holds a sprite's
/// required condition and the mask of parts that condition names.
/// </summary>
[Serializable]
public struct SpriteCondition
{
    public uint Value;

    public SpriteCondition(uint value)
    {
        Value = value;
    }

    /// <summary>
    /// Masks, then shifts down; with a mask of 0xF0 and offset 4, Value 0x35 yields 3.
    /// </summary>
    private uint Get(SpriteConditionMask mask, SpriteConditionOffset offset) => (Value & (uint) mask) >> (int) offset;

    private void Set(SpriteConditionMask mask, SpriteConditionOffset offset, uint value)
    {
        // Clears the part, then shifts the new value in and masks again, so bits beyond the part's
        // width are dropped instead of spilling into a neighbour: with mask 0xF0, offset 4 and
        // value 0x13, the part stores 0x30.
        Value = (Value & ~(uint) mask) | ((value << (int) offset) & (uint) mask);
    }

    public void SetVariant(ushort variant) => Set(SpriteConditionMask.Variant, SpriteConditionOffset.Variant, variant);
    public void SetField(byte field) => Set(SpriteConditionMask.Field, SpriteConditionOffset.Field, field);
    public void SetDamaged(bool damaged) => Set(SpriteConditionMask.Damaged, SpriteConditionOffset.Damaged, damaged ? 1u : 0u);

    public void SetState(FieldOccupantState state)
    {
        // Stores the sprite state that the occupant state maps to, not the occupant state itself.
        Set(SpriteConditionMask.State, SpriteConditionOffset.State, (uint) ToSpriteState(state));
    }

    public void SetCustomCondition(ECustomCondition condition, bool active)
    {
        var custom = Get(SpriteConditionMask.Custom, SpriteConditionOffset.Custom);
        // The condition flags are part-local bits, as Get returns them; flags not named stay as
        // they were.
        custom = active ? custom | (uint) condition : custom & ~(uint) condition;
        Set(SpriteConditionMask.Custom, SpriteConditionOffset.Custom, custom);
    }

    /// <summary>
    /// True when this state meets the condition in every part the mask names; the state part
    /// matches when the state is one of the condition's states, custom when all its flags are set.
    /// </summary>
    public bool IsValid(SpriteCondition condition, SpriteCondition mask)
    {
        const uint exact = (uint) (SpriteConditionMask.Variant | SpriteConditionMask.Field | SpriteConditionMask.Worker | SpriteConditionMask.Damaged);
        // Variant, field, worker and damaged must equal the condition bit for bit wherever the
        // mask is set.
        if ((Value & mask.Value & exact) != (condition.Value & mask.Value & exact))
            return false;

        var stateMask = mask.Value & (uint) SpriteConditionMask.State;
        // The condition's state part is a set of flags, so one shared bit is enough; if the
        // condition has no state bits under the mask, nothing matches.
        if (stateMask != 0 && (Value & condition.Value & stateMask) == 0)
            return false;

        var customMask = mask.Value & (uint) SpriteConditionMask.Custom;
        var required = condition.Value & customMask;
        // When custom is not masked, required is 0 and this holds.
        return (Value & required) == required;
    }

    public void ApplyMask(SpriteCondition mask)
    {
        Value &= mask.Value;
    }

    /// <summary>The mask of the parts the setting names.</summary>
    public static SpriteCondition CreateConditionTypeMask(SpriteConditionSetting setting)
    {
        var mask = new SpriteCondition();
        // A null setting gives a mask with no bits set, which IsValid accepts for any state.
        if (setting == null)
            return mask;
        if (setting.HasCondition(SpriteConditionType.Variant)) mask.Value |= (uint) SpriteConditionMask.Variant;
        if (setting.HasCondition(SpriteConditionType.Field)) mask.Value |= (uint) SpriteConditionMask.Field;
        if (setting.HasCondition(SpriteConditionType.Worker)) mask.Value |= (uint) SpriteConditionMask.Worker;
        if (setting.HasCondition(SpriteConditionType.State)) mask.Value |= (uint) SpriteConditionMask.State;
        if (setting.HasCondition(SpriteConditionType.Custom)) mask.Value |= (uint) SpriteConditionMask.Custom;
        if (setting.HasCondition(SpriteConditionType.Damaged)) mask.Value |= (uint) SpriteConditionMask.Damaged;
        return mask;
    }

    /// <summary>The condition values the setting asks for.</summary>
    public static SpriteCondition CreateState(SpriteConditionSetting setting)
    {
        var state = new SpriteCondition();
        if (setting == null)
            return state;
        state.SetVariant(setting.Variant);
        // Written with Set rather than SetState because setting.State already is the sprite state
        // and may hold several flags; field, worker and custom stay zero.
        state.Set(SpriteConditionMask.State, SpriteConditionOffset.State, (uint) setting.State);
        state.SetDamaged(setting.Damaged);
        return state;
    }

    private static SpriteConditionFieldOccupantState ToSpriteState(FieldOccupantState state)
    {
        // Several occupant states share one look: Blueprint, Construction and Rebuilding draw as
        // Construction, Destroyed and Delete draw as Destroyed, and any state not listed draws as
        // Complete.
        switch (state)
        {
            case FieldOccupantState.MaterialGather: return SpriteConditionFieldOccupantState.MaterialGather;
            case FieldOccupantState.Blueprint:
            case FieldOccupantState.Construction:
            case FieldOccupantState.Rebuilding: return SpriteConditionFieldOccupantState.Construction;
            case FieldOccupantState.Deconstruction: return SpriteConditionFieldOccupantState.Deconstruction;
            case FieldOccupantState.Destroyed:
            case FieldOccupantState.Delete: return SpriteConditionFieldOccupantState.Destroyed;
            case FieldOccupantState.CleanConstructionSite: return SpriteConditionFieldOccupantState.CleanConstructionSite;
            case FieldOccupantState.Damaged: return SpriteConditionFieldOccupantState.Damaged;
            default: return SpriteConditionFieldOccupantState.Complete;
        }
    }
}
