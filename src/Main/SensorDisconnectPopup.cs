/*
 * Fills in and shows the disconnection popup: it writes the given sensor name, or an empty string
 * for null, and activates the sensor and exclamation icons.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Main
{
    public class SensorDisconnectPopup : MonoBehaviour
    {
        [Header("UI Elements")]
        [SerializeField] private Image sensorIconDisplay;
        [SerializeField] private TextMeshProUGUI sensorNameText;
        [SerializeField] private GameObject exclamationIcon;

        public void Show(string failedSensorName)
        {
            if (sensorNameText != null)
            {
                sensorNameText.text = failedSensorName ?? ""; 
            }
            
            // The icon is activated without a null check, so it must be assigned.
            sensorIconDisplay.gameObject.SetActive(true); 

            if (exclamationIcon != null)
            {
                exclamationIcon.gameObject.SetActive(true);
            }
        }
    }
}
