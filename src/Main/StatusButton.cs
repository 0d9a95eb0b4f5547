/*
 * Toggles a status card under this button. The first press creates the card, grows it to 1.5 scale
 * and moves it up to local y 130. The next press shrinks it to zero, moves it back and destroys
 * it. _statusOpen records which of the two the next press does, and the button is disabled for
 * each 0.5-second tween.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Main
{
    /// <summary>
    /// Class used to call the Status Card
    /// </summary>
    public class StatusButton : MonoBehaviour
    {
        [SerializeField] private GameObject statusCard;

        private GameObject _statusInstance;
        private bool _statusOpen = false;
        
        public void OpenStatusCard()
        {
            StartCoroutine(nameof(StatusCard));
        }

        // Open the status card
        IEnumerator StatusCard()
        {
            // Open if is close
            if (!_statusOpen)
            {
                _statusOpen = true;
                _statusInstance = Instantiate(statusCard, transform);
                // The card starts at the anchor point with zero scale, so it appears to grow out
                // of the button.
                _statusInstance.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
                _statusInstance.transform.localScale = Vector3.zero; // Scale out
                _statusInstance.transform.LeanScale(new Vector3(1.5f,1.5f,1.5f), 0.5f).setEaseOutQuart().setIgnoreTimeScale(true);
                _statusInstance.transform.LeanMoveLocalY(130, 0.5f).setEaseOutQuart().setIgnoreTimeScale(true);
                transform.GetComponent<Button>().interactable = false;
                yield return new WaitForSecondsRealtime(0.5f);
                transform.GetComponent<Button>().interactable = true;
            }
            else
            {
                // The flag flips before the closing tween, so the state already reads closed while
                // the card is still shrinking. The disabled button keeps a press from reopening it
                // in the meantime.
                _statusOpen = false;
                _statusInstance.transform.LeanScale(Vector3.zero, 0.5f).setEaseOutQuart().setIgnoreTimeScale(true);
                _statusInstance.transform.LeanMoveLocalY(0, 0.5f).setEaseOutQuart().setIgnoreTimeScale(true);
                transform.GetComponent<Button>().interactable = false;
                yield return new WaitForSecondsRealtime(0.5f);
                Destroy(_statusInstance);
                transform.GetComponent<Button>().interactable = true;
            }
        }

    }
}
