using System;
using UnityEngine;


namespace Photon.Chat.UtilityScripts
{
    /// <summary>Calls Destroy() for this GameObject on Start.</summary>
    public class OnStartDelete : UnityEngine.MonoBehaviour
    {
        /// <summary>
        /// Awake and OnEnable on this object still run before it is removed.
        /// </summary>
        private void Start()
        {
            UnityEngine.Object.Destroy(this.gameObject);
        }
    }
}
