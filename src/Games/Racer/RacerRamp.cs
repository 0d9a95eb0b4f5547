/*
 * Disables the stones collider once something in the ramp's trigger is above the ramp.
 */
using UnityEngine;

namespace Games.Racer
{
    public class RacerRamp : MonoBehaviour
    {
        [SerializeField] private Collider stonesCollider;

        private void OnTriggerStay(Collider other)
        {
            if (other.transform.position.y > this.transform.position.y) {
                stonesCollider.enabled = false;
            }
        }

    }
}
