/*
 * Each frame enables the assessment and therapy buttons only while the shared movement component
 * reports the board as initialized; Initialize switches it to Force mode and resets its offset.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Main
{
    public class InitializationHandler : MonoBehaviour
    {
        [SerializeField] Button _assessmentButton, _therapyButton;

        void Update()
        {
            _assessmentButton.interactable = Control.LocationPointer.movement.boardInitialized;
            _therapyButton.interactable = Control.LocationPointer.movement.boardInitialized;
        }
        public void Initialize()
        {
            Control.LocationPointer.movement.deviceMode = DeviceMode.Force;
            Control.LocationPointer.movement.ResetOffset();
        }
    }
}
