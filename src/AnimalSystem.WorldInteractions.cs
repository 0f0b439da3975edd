/// <summary>
/// The creature's world interactions (thrown food, doctor balloons), advanced once per creature
/// update.
/// </summary>
public static partial class AnimalSystem
{
    private static void UpdateAnimalWorldInteractions(World world)
    {
        var interactions = world.Animal.AnimalWorldInteractions;
        // Backwards, because a finished interaction removes itself from the list.
        for (int i = interactions.Count - 1; i >= 0; i--)
        {
            if (i < interactions.Count)
            {
                interactions[i].UpdateInteraction(world);
            }
        }
    }
}
