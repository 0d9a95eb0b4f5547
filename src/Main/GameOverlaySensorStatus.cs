/*
 * Registers this object's transform as the monitor's popup canvas, if the monitor already exists.
 */
using UnityEngine;

namespace Main
{
    public class GameOverlaySensorStatus : MonoBehaviour
    {
        private void Awake()
        {
            if (ConnectionMonitor.instance != null)
            {
                ConnectionMonitor.instance.RegisterUiCanvas(this.transform);
            }
        }
    }
}
