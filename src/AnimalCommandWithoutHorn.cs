using UnityEngine;

/// <summary>
/// A command given without the horn, such as the route at a crossroad.
/// </summary>
[CreateAssetMenu(fileName = "Command", menuName = "Animal/Command")]
public class AnimalCommandWithoutHorn : AnimalCommand
{
}
