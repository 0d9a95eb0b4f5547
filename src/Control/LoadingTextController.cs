using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Settings;

namespace Control
{
    /// <summary>
    /// The text of the loading indicator: "Loading", or "Saving" for a write, followed by dots
    /// that count up while the indicator is shown.
    /// </summary>
    public class LoadingTextController : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI loadingText;

        private const float DotSeconds = 0.4f;

        public void BeginSequence(bool isWriteOperation = false)
        {
            string word = LocalizationSettings.StringDatabase.GetLocalizedString("MivanixLanguagesTable", isWriteOperation ? "Loading_Saving" : "Loading_Loading");
            StopAllCoroutines();
            StartCoroutine(Dots(word));
        }

        private IEnumerator Dots(string word)
        {
            for (int dots = 0; ; dots = (dots + 1) % 4)
            {
                loadingText.text = word + new string('.', dots);
                yield return new WaitForSecondsRealtime(DotSeconds);
            }
        }
    }
}
