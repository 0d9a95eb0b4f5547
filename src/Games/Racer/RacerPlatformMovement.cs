using UnityEngine;

namespace Games.Racer
{
    /// <summary>
    /// Sits on each road chunk. The car stays in place and the road comes to it: the chunk moves
    /// along -z at the spawner's platformSpeed (units per second) and is removed once it is
    /// behind the camera.
    /// </summary>
    public class RacerPlatformMovement : MonoBehaviour
    {
        [SerializeField] private float _destroyBehindZ = -30f;

        private void Update()
        {
            float speed = RacerLocationPointer.mainScript.spawn_script.platformSpeed;
            transform.position -= new Vector3(0, 0, speed * Time.deltaTime);

            if (transform.position.z < _destroyBehindZ)
            {
                Destroy(gameObject);
            }
        }
    }
}
