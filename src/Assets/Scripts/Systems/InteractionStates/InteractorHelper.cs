/*
 * Returns Interactors flag sets: plant, building and worker combined, or resource stacks alone for
 * Occupants.
 */
namespace Assets.Scripts.Systems.InteractionStates
{
  public static class InteractorHelper
  {
    public static Interactors AllInteractors()
    {
      return Interactors.Plant | Interactors.Building | Interactors.Worker;
    }

    public static Interactors Occupants()
    {
      return Interactors.ResourceStack;
    }
  }
}
