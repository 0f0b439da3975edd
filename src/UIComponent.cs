/*
 * Abstract base for UI behaviours set up by Init and refreshed by UpdateUi.
 */
using UnityEngine;

public abstract class UIComponent : MonoBehaviour
{

    public abstract void Init(World world);
    public abstract void UpdateUi(World world);
}
