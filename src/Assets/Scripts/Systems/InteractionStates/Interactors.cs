/*
 * Flags-marked enum of interactor kinds, with None as zero.
 */
using System;

namespace Assets.Scripts.Systems.InteractionStates
{
    [Flags]
    public enum Interactors
    {
        None = 0,
        Plant = 1,
        Building = 2,
        ResourceStack = 3,
        Worker = 4
    }
}
