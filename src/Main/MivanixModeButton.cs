using System.Collections.Generic;
using Control;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

namespace Main
{
    /// <summary>
    /// Manages the main UI button that allows changing the Mivanix movement mode (Force vs. Tilt).
    /// It handles displaying a confirmation pop-up and updating the UI and device state.
    /// </summary>
    public class MivanixModeButton : MonoBehaviour
    {
        [Header("UI Components")]
        [SerializeField] private GameObject mivanixModeButton;
        [SerializeField] private GameObject mivanixModePopUp;

        [Header("Mode Assets")]
        [SerializeField] private Sprite[] mivanixModeIcons;
        [SerializeField] private List<LocalizedString> mivanixModeLocalizedStrings;

        // Tracks the currently active pop-up instance
        private GameObject _insPopUp;

        /// <summary>
        /// Called when the script instance is being loaded.
        /// Registers itself with the LocationPointer for easy global access.
        /// </summary>
        private void Awake()
        {
            // Registers this instance so MivanixModePicker can reach it through LocationPointer. If
            // a second instance wakes, it replaces the first.
            LocationPointer.mivanixModeButton = this;
        }

        /// <summary>
        /// Called on the first frame update.
        /// Initializes the button's state to the last used mode, or defaults to 'Force'.
        /// </summary>
        private void Start()
        {
            // On initial load, set the mode based on the previous menu's state or default to Force
            if (LocationPointer.menuController.previousSelectedDeviceMode == DeviceMode.None)
            {
                // If no mode was previously selected, default to Force
                ChangeMivanixMode(DeviceMode.Force);
            }
            else
            {
                // Restoring the previous mode also pushes it to the device and writes the same
                // value back to menuController.
                ChangeMivanixMode(LocationPointer.menuController.previousSelectedDeviceMode);
            }
        }

        /// <summary>
        /// Displays a pop-up asking the user to confirm the mode change.
        /// </summary>
        public void ShowChangeMivanixMode()
        {
            if (mivanixModePopUp != null)
            {
                // The pop-up is made a sibling of this button. The reference is kept so
                // ChangeMivanixMode can close it. Opening it twice overwrites the reference, so the
                // earlier pop-up is no longer tracked.
                _insPopUp = Instantiate(mivanixModePopUp, transform.parent);
            }
        }

        /// <summary>
        /// Updates the UI to reflect the selected Mivanix mode and communicates the change to the device.
        /// </summary>
        /// <param name="mode">The new DeviceMode to set (Force or Tilt).</param>
        public void ChangeMivanixMode(DeviceMode mode)
        {
            // Save the selection for persistence across menu navigation
            LocationPointer.menuController.previousSelectedDeviceMode = mode;

            // Update the button's icon and text based on the selected mode
            Transform uiChild = mivanixModeButton.transform.GetChild(0);
            // This depends on the prefab layout: the first child holds the text at index 0 and the
            // icon at index 1.
            TextMeshProUGUI buttonText = uiChild.GetChild(0).GetComponent<TextMeshProUGUI>();
            Image buttonIcon = uiChild.GetChild(1).GetComponent<Image>();

            // In both lists index 0 is Force and index 1 is Tilt. Any other mode, such as None,
            // leaves the text and icon as they were, but it is still applied to the device below.
            switch (mode)
            {
                case DeviceMode.Force:
                    buttonText.text = mivanixModeLocalizedStrings[0].GetLocalizedString();
                    buttonIcon.sprite = mivanixModeIcons[0];
                    break;
                case DeviceMode.Tilt:
                    buttonText.text = mivanixModeLocalizedStrings[1].GetLocalizedString();
                    buttonIcon.sprite = mivanixModeIcons[1];
                    break;
            }

            // Apply the mode change to the Mivanix device controller
            LocationPointer.movement.deviceMode = mode;

            // Close the pop-up if it is currently open
            if (_insPopUp != null)
            {
                // Destroy takes effect at the end of the frame, not immediately.
                Destroy(_insPopUp);
            }
        }
    }
}
