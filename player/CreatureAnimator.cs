/*
 * Builds an animator controller in code: three named layers, each with states that carry a length
 * in seconds, and transitions that either wait for a named trigger or fire once the source state
 * has run through. Build appends all states first, then all transitions, through three helpers
 * that each add one record, so the order of calls decides each layer's default state and which
 * transition matches first.
 */
using UnityEngine;

namespace Player
{
    /// <summary>
    /// The creature's animator controller in its plain form: the states AnimalSystem reads by name and
    /// the triggers it sets to move between them (base layer), the horn call/refuse reactions (call
    /// layer) and the sneeze (neck layer). Lengths are in seconds.
    /// </summary>
    public static class CreatureAnimator
    {
        /// <summary>
        /// Returns a new controller on every call; the layer numbers 0, 1 and 2 used below index
        /// LayerNames, so a new layer needs both a name there and its own index.
        /// </summary>
        public static RuntimeAnimatorController Build()
        {
            var controller = new RuntimeAnimatorController { LayerNames = new[] { "Base Layer", "Call Layer", "Neck Layer" } };

            // The first state of a layer is its default: a new creature starts asleep.
            State(controller, 0, "Onbu_Sleeping", 2f);
            State(controller, 0, "Onbu_Sitting", 2f);
            State(controller, 0, "Onbu_GetUp", 3f);
            State(controller, 0, "Onbu_Standing", 1f);
            State(controller, 0, "Onbu_StartWalking", 2f);
            State(controller, 0, "Movement_BlendTree", 1f);
            State(controller, 0, "Onbu_StopWalking_1", 2f);
            State(controller, 0, "Onbu_SitDown", 3f);
            State(controller, 0, "Onbu_Eat", 5f);
            State(controller, 0, "Onbu_EatSitting", 5f);
            State(controller, 0, "Onbu_Shake", 10f);
            State(controller, 0, "Onbu_ShakeSitting", 10f);
            // No transition leaves Onbu_Die, so once entered the base layer stays there.
            State(controller, 0, "Onbu_Die", 3f);
            State(controller, 1, "Call_Idle", 1f);
            State(controller, 1, "Call", 2f);
            State(controller, 1, "Refuse", 2f);
            State(controller, 2, "Neck_Idle", 1f);
            State(controller, 2, "Sneeze", 2f);

            // Any state first, as the engine checks those first; per state the first matching trigger wins.
            Trigger(controller, 0, null, "Die", "Onbu_Die");
            // A shaken sleeper does not go back to sleep: ShakeSitting's exit transition leads to
            // Onbu_Sitting.
            Trigger(controller, 0, "Onbu_Sleeping", "Shake", "Onbu_ShakeSitting");
            Trigger(controller, 0, "Onbu_Sleeping", "WakeUp", "Onbu_Sitting");
            Trigger(controller, 0, "Onbu_Sitting", "Shake", "Onbu_ShakeSitting");
            Trigger(controller, 0, "Onbu_Sitting", "Sleep", "Onbu_Sleeping");
            Trigger(controller, 0, "Onbu_Sitting", "Eat", "Onbu_EatSitting");
            // Standing up is one trigger: Sitting, StandUp, then Onbu_GetUp for its 3 s, then
            // Onbu_Standing through GetUp's exit transition with no further trigger.
            Trigger(controller, 0, "Onbu_Sitting", "StandUp", "Onbu_GetUp");
            Exit(controller, 0, "Onbu_GetUp", "Onbu_Standing");
            Trigger(controller, 0, "Onbu_Standing", "Shake", "Onbu_Shake");
            Trigger(controller, 0, "Onbu_Standing", "Eat", "Onbu_Eat");
            Trigger(controller, 0, "Onbu_Standing", "StartWalking", "Onbu_StartWalking");
            Trigger(controller, 0, "Onbu_Standing", "SitDown", "Onbu_SitDown");
            Exit(controller, 0, "Onbu_StartWalking", "Movement_BlendTree");
            Trigger(controller, 0, "Movement_BlendTree", "Shake", "Onbu_Shake");
            Trigger(controller, 0, "Movement_BlendTree", "Eat", "Onbu_Eat");
            Trigger(controller, 0, "Movement_BlendTree", "StandStill", "Onbu_StopWalking_1");
            Exit(controller, 0, "Onbu_StopWalking_1", "Onbu_Standing");
            Exit(controller, 0, "Onbu_SitDown", "Onbu_Sitting");
            // Neither eating state has an exit transition, so eating lasts until StopEating, not
            // the 5 s length; eating begun while walking ends in Standing, not back in the walk.
            Trigger(controller, 0, "Onbu_Eat", "StopEating", "Onbu_Standing");
            Trigger(controller, 0, "Onbu_EatSitting", "StopEating", "Onbu_Sitting");
            Exit(controller, 0, "Onbu_Shake", "Onbu_Standing");
            Exit(controller, 0, "Onbu_ShakeSitting", "Onbu_Sitting");
            // Refuse is added before Call, so if both triggers are set while idle, Refuse is the
            // one taken.
            Trigger(controller, 1, "Call_Idle", "Refuse", "Refuse");
            Trigger(controller, 1, "Call_Idle", "Call", "Call");
            Exit(controller, 1, "Call", "Call_Idle");
            Exit(controller, 1, "Refuse", "Call_Idle");
            Trigger(controller, 2, "Neck_Idle", "Sneeze", "Sneeze");
            Exit(controller, 2, "Sneeze", "Neck_Idle");
            return controller;
        }

        private static void State(RuntimeAnimatorController controller, int layer, string name, float length)
        {
            controller.States.Add(new AnimatorControllerState { Layer = layer, Name = name, Length = length });
        }

        private static void Trigger(RuntimeAnimatorController controller, int layer, string from, string trigger, string to)
        {
            controller.Transitions.Add(new AnimatorControllerTransition { Layer = layer, From = from, Trigger = trigger, To = to });
        }

        private static void Exit(RuntimeAnimatorController controller, int layer, string from, string to)
        {
            // Leaves Trigger unset; ExitTime 1 makes the transition fire when the source state
            // completes rather than on a trigger.
            controller.Transitions.Add(new AnimatorControllerTransition { Layer = layer, From = from, To = to, ExitTime = 1f });
        }
    }
}
