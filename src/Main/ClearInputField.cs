using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace Main
{
    public class ClearInputField : MonoBehaviour
    {
        [SerializeField] private TMP_InputField inputField; // Reference to the TextMeshPro InputField component that contains the name of the loaded patient
        [SerializeField] private GameObject clear;  // Clear button, shown while the input field holds text
        public void ClearInput()
        {
            inputField.text = "";
        }

        /// <summary>
        /// Polls every frame, so the clear button also follows text changed from code, not only
        /// from typing.
        /// </summary>
        void Update()
        {
            if (inputField.text != "")
            {
                clear.SetActive(true);
            }
            else
            {
                clear.SetActive(false);
            }
        }
    }
}
