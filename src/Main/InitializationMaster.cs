using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Main
{
    public class InitializationMaster : MonoBehaviour
    {
        [SerializeField] private Button initializationButton;
        public void InitializeButtonClick()
        {
            StartCoroutine(InitializationCoroutine());
        }

        /// <summary>
        /// The button is never re-enabled here. If this object is disabled during the wait, the
        /// coroutine stops and the menu does not change.
        /// </summary>
        private IEnumerator InitializationCoroutine()
        {
            // 1. Immediately disable the button to prevent multiple clicks
            initializationButton.interactable = false;

            // 2. Execute core logic
            Control.LocationPointer.movement.deviceMode = DeviceMode.Force;
            Control.LocationPointer.movement.ResetOffset();

            // 3. Wait for 0.75 seconds
            yield return new WaitForSeconds(0.75f);

            // 4. Enter the next interface only after the waiting is complete.
            Control.LocationPointer.menuController.ButtonNextMenu(MenusList.Main);
        }
    }
}
