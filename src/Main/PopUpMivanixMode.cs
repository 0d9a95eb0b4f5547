using UnityEngine;

namespace Main
{
    /// <summary>
    /// Attached to the pop-up panel displayed on the TherapyEdit screen to allow 
    /// the user to select the Mivanix device mode (Force/Tilt) for the plan.
    /// It acts as a receiver, forwarding the selection back to the main EditTherapyProgram script.
    /// </summary>
    public class PopUpMivanixMode : MonoBehaviour
    {
        /// <summary>
        /// Whoever opens the pop-up must assign this. Otherwise selections only log an error.
        /// </summary>
        public EditTherapyProgram parentScript { get; set; }

        /// <summary>
        /// The function called by UI Buttons/Toggles to select a specific mode.
        /// </summary>
        /// <param name="modeValue">The integer value corresponding to the DeviceMode enum.</param>
        public void SelectMivanixMode(int modeValue)
        {
            if (parentScript != null)
            {
                // Convert the integer back to the strong DeviceMode enum type before forwarding.
                DeviceMode selectedMode = (DeviceMode)modeValue;
                // The cast does not validate. Button arguments must match DeviceMode's integer
                // values, or an undefined value is forwarded.
                parentScript.SelectMivanixMode(selectedMode);
            }
            else
            {
                Debug.LogError("Parent script (EditTherapyProgram) is not assigned to the popup!");
            }
        }
    }
}
