/// <summary>
/// Base for a ring menu's actions with eight directional slots. Subclasses supply Init and one
/// handler per slot, and each handler gets the world and the current CameraMode. Each slot also has
/// an IsToggled query that defaults to false and an IsClickable query that defaults to true, so a
/// subclass overrides only the slots that differ. Reset and NoAction are shared fallbacks.
/// </summary>
public abstract class RingmenuActions
{
    /// <summary>
    /// False unless passed to the constructor; readonly, so it cannot change after construction.
    /// </summary>
    public readonly bool HasToggles;
    public readonly RingMenuSetting Setting;

    public RingmenuActions(RingMenuSetting setting, bool hasToggles = false)
    {
        Setting = setting;
        HasToggles = hasToggles;
    }

    public abstract void Init(World world);

    public abstract void RingTop(World world, CameraMode mode);
    public abstract void RingTopLeft(World world, CameraMode mode);
    public abstract void RingLeft(World world, CameraMode mode);
    public abstract void RingBottomLeft(World world, CameraMode mode);
    public abstract void RingBottom(World world, CameraMode mode);
    public abstract void RingBottomRight(World world, CameraMode mode);
    public abstract void RingRight(World world, CameraMode mode);
    public abstract void RingTopRight(World world, CameraMode mode);

    public virtual bool IsToggledRingTop(World world)
    {
        return false;
    }

    public virtual bool IsToggledRingTopLeft(World world)
    {
        return false;
    }

    public virtual bool IsToggledRingLeft(World world)
    {
        return false;
    }

    public virtual bool IsToggledRingBottomLeft(World world)
    {
        return false;
    }

    public virtual bool IsToggledRingBottom(World world)
    {
        return false;
    }

    public virtual bool IsToggledRingBottomRight(World world)
    {
        return false;
    }

    public virtual bool IsToggledRingRight(World world)
    {
        return false;
    }

    public virtual bool IsToggledRingTopRight(World world)
    {
        return false;
    }

    public virtual bool IsClickableRingTop(World world)
    {
        return true;
    }

    public virtual bool IsClickableRingTopLeft(World world)
    {
        return true;
    }

    public virtual bool IsClickableRingLeft(World world)
    {
        return true;
    }

    public virtual bool IsClickableRingBottomLeft(World world)
    {
        return true;
    }

    public virtual bool IsClickableRingBottom(World world)
    {
        return true;
    }

    public virtual bool IsClickableRingBottomRight(World world)
    {
        return true;
    }

    public virtual bool IsClickableRingRight(World world)
    {
        return true;
    }

    public virtual bool IsClickableRingTopRight(World world)
    {
        return true;
    }

    /// <summary>
    /// Switches back to standard interaction mode, then shows the ring menu again; an override
    /// skips both steps unless it calls base.
    /// </summary>
    public virtual void Reset(World world)
    {
        world.StateManager.ChangeInteractionMode(world, InteractionMode.Standard);
        Game.SceneReferences.UIRoot.RingMenu.Show(world, true);
    }

    public virtual void NoAction(World world)
    {
    }
}
