/*
 * Opens the settings card two levels above this button, scaling it from zero to full size over 0.4
 * seconds of unscaled time.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Main
{
    /// <summary>
    /// It is used only to open settings menu
    /// </summary>
    public class SettingsButton : MonoBehaviour
    {
        [SerializeField] private GameObject _settingsCard;

        private GameObject _settingsInstance;
        
        public void OpenSettingsCard()
        {
            StartCoroutine(nameof(SettingsCard));
        }

        // Open the settings card
        IEnumerator SettingsCard()
        {
            _settingsInstance = Instantiate(_settingsCard, transform.parent.transform.parent);
            _settingsInstance.transform.localScale = Vector3.zero; // Scale out
            _settingsInstance.transform.LeanScale(new Vector3(1f, 1f, 1f), 0.4f).setEaseOutQuart().setIgnoreTimeScale(true);
            // The button stays disabled for the same 0.4 seconds as the tween, so presses during
            // the animation are ignored.
            transform.GetComponent<Button>().interactable = false;
            yield return new WaitForSecondsRealtime(0.4f);
            transform.GetComponent<Button>().interactable = true;
        }

    }
}
