/*
 * Spins the wheel about z at -(200 + 50 × platform speed) degrees per second, so speed 5 gives
 * -450, and speed 0 none.
 */
using UnityEngine;

namespace Games.Racer
{
    public class RacerWheelSpinning : MonoBehaviour
    {
        public RacerSpawnObjects spawn_script;
        
        // Update is called once per frame
        void Update()
        {
            float speed = spawn_script.platformSpeed;

            if (speed != 0f)
                speed = -(200 + (speed*50));

            this.transform.Rotate(new Vector3(0f, 0f, speed) * Time.deltaTime);
        }
    }
}
