using UnityEngine;

namespace Games.Racer
{
    /// <summary>
    /// Sits on the main camera behind the car. The road's triggers tagged LowerCamera,
    /// NormalizeCamera and RaiseCamera ask for a lower, the normal or a higher view; the camera
    /// glides to that height.
    /// </summary>
    public class RacerCameraMovement : MonoBehaviour
    {
        /// <summary>How far below or above its normal height the camera goes.</summary>
        [SerializeField] private float _heightChange = 2f;
        /// <summary>Units per second.</summary>
        [SerializeField] private float _speed = 2f;

        private float _normalHeight;
        private float _targetHeight;

        private void Awake()
        {
            // The height the scene places the camera at is the normal one.
            _normalHeight = transform.localPosition.y;
            _targetHeight = _normalHeight;
        }

        private void Update()
        {
            Vector3 position = transform.localPosition;
            position.y = Mathf.MoveTowards(position.y, _targetHeight, _speed * Time.deltaTime);
            transform.localPosition = position;
        }

        public void LowerCamera()
        {
            _targetHeight = _normalHeight - _heightChange;
        }

        public void NormalizeCamera()
        {
            _targetHeight = _normalHeight;
        }

        public void RaiseCamera()
        {
            _targetHeight = _normalHeight + _heightChange;
        }
    }
}
