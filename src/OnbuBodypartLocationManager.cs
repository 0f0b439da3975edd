using UnityEngine;

/// <summary>
/// The points on the creature's body that world interactions fly to.
/// </summary>
public class OnbuBodypartLocationManager : MonoBehaviour
{
    public Transform NoseTip;
    public Transform Head;
    public Transform Tail;

    public Transform GetLocation(OnbuBodypartLocation location)
    {
        switch (location)
        {
            case OnbuBodypartLocation.NoseTip:
                return NoseTip;
            case OnbuBodypartLocation.Head:
                return Head;
            default:
                return Tail;
        }
    }
}
