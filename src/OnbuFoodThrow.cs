using UnityEngine;

/// <summary>
/// Food thrown from a catapult into the creature's mouth; it flies after the start delay and
/// ends the creature's food throw when it lands.
/// </summary>
public class OnbuFoodThrow : AnimalWorldInteraction
{
    protected override bool CanStart(World world)
    {
        return world.Time.Time - world.Animal.FoodThrowTime >= Game.Settings.AnimalStatSettings.FoodThrowStartDelay;
    }

    /// <summary>
    /// The mouth sits elsewhere while the creature rests than while it walks.
    /// </summary>
    protected override Vector3 GetTargetPoint(World world)
    {
        var target = world.Animal.MovementState == AnimalMovementState.Resting ||
                     world.Animal.MovementState == AnimalMovementState.Sleeping
            ? Game.SceneReferences.FoodThrowTargetResting
            : Game.SceneReferences.FoodThrowTargetWalking;
        return target != null ? target.position : StartPoint;
    }

    protected override void OnArrived(World world)
    {
        world.Animal.FoodThrowStarted = false;
    }
}
