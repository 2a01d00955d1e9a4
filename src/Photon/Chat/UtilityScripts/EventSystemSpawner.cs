using UnityEngine;
using UnityEngine.EventSystems;

namespace Photon.Chat.UtilityScripts
{
    public class EventSystemSpawner : MonoBehaviour
    {
        /// <summary>
        /// Called by Unity when the object becomes enabled and active. This function is the first entry point in the execution of a script.
        /// access the current EventSystem (safely) and create it if there is none
        /// </summary>
        void OnEnable()
        {
            // FindObjectOfType finds only active objects, so an inactive EventSystem does not stop
            // a new one being created. Without an EventSystem, UI pointer events are not
            // delivered.
            if (FindObjectOfType<EventSystem>() == null)
            {
                var eventSystem = new GameObject("EventSystem");
                {
                    eventSystem.AddComponent<EventSystem>(); // add event system
                    eventSystem.AddComponent<StandaloneInputModule>(); // add input module    
                }
            }
        }
    }
}
