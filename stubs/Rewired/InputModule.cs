// Stand-in for Rewired's Rewired.Integration.UnityUI.RewiredStandaloneInputModule (the real library is not available here).
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Rewired.Integration.UnityUI
{
    /// <summary>
    /// The input module beside the scene's event system: when the player's submit action goes down
    /// (gamepad A, Return), the selected UI object gets OnSubmit (a button's onClick).
    /// </summary>
    public class RewiredStandaloneInputModule : MonoBehaviour
    {
        public string submitButton = "Submit";

        void Update()
        {
            if (!ReInput.isReady) return;
            GameObject selected = EventSystem.current.currentSelectedGameObject;
            InputAction submit = ReInput.mapping.Actions.FirstOrDefault(a => a.name == submitButton);
            if (selected != null && submit != null && ReInput.players.GetPlayer(0).GetButtonDown(submit.id))
                ExecuteEvents.Execute(selected, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
        }
    }
}
