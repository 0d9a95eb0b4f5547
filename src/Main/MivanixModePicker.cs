using Control;
using UnityEngine;

namespace Main
{
    /// <summary>
    /// Attached to individual buttons within an Mivanix mode pop-up, this script triggers the 
    /// global mode change and saves the user's preference.
    /// </summary>
    public class MivanixModePicker : MonoBehaviour
    {
        // The specific mode this button is intended to select (Force or Tilt)
        [Tooltip("Set the specific Mivanix mode this button should select.")]
        public DeviceMode mode;

        /// <summary>
        /// The method to be called by a UI Button's OnClick event to select this mode.
        /// </summary>
        public void ButtonAction()
        {
            // Notify the main controller to update the UI and device state
            if (LocationPointer.mivanixModeButton != null)
            {
                // When no MivanixModeButton is registered, the device mode is not changed, but the
                // preference is still saved.
                LocationPointer.mivanixModeButton.ChangeMivanixMode(mode);
            }

            // Persist the user's preference
            PlayerPrefs.SetInt("LastUsedDeviceMode", (int)mode);
            // The stored value is the enum's integer value, so reordering DeviceMode changes what
            // saved preferences mean.
            PlayerPrefs.Save();
        }
    }
}
