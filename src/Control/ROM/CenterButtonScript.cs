/*
 * Button handler that re-centres the shared movement input through ResetCenter.
 */
using UnityEngine;

namespace Control.ROM
{
    public class CenterButtonScript : MonoBehaviour
    {
        public void ClickCenter()
        {
            LocationPointer.movement.ResetCenter();
        }
    }
}
