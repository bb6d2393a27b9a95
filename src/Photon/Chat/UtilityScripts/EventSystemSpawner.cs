using UnityEngine;
using UnityEngine.EventSystems;


namespace Photon.Chat.UtilityScripts {
    /// <summary>Add this script to a Scene and the EventSystem is available.</summary>
    /// <remarks>Photon Triggers are based on Unity's Event System. As there can be only one EventSystem per scene, this is not done in prefabs or code automatically.</remarks>
public class EventSystemSpawner : MonoBehaviour
    {
        /// <summary>
        /// An EventSystem is added only when the scene has none. The StandaloneInputModule lets UI
        /// receive input.
        /// </summary>
        void Start()
        {
            EventSystem esys = FindObjectOfType<EventSystem>();
            if (esys == null)
            {
                GameObject eventSystem = new GameObject("EventSystem");
                eventSystem.AddComponent<EventSystem>();
                eventSystem.AddComponent<StandaloneInputModule>();
            }
        }
    }
}
