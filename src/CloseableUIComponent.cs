/// <summary>
/// UI part that can be shown and hidden; visibility is the GameObject's own active state.
/// </summary>
public abstract class CloseableUIComponent : UIComponent
{
    public virtual void Show(bool show)
    {
        gameObject.SetActive(show);
    }

    /// <summary>
    /// The world version is what pop-ups and panels extend; the base only switches visibility.
    /// </summary>
    public virtual void Show(World world, bool show)
    {
        Show(show);
    }

    public virtual bool IsShown()
    {
        return gameObject.activeSelf;
    }
}
