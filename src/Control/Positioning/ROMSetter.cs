/*
 * Handles one axis of the ROM panel: an integer step between MinValue and MaxValue, shown as a bar
 * height and a label and changed by two buttons. Setup must run first, since it binds the buttons
 * and sets the controller that each change notifies through UpdateRom.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Control.Positioning
{
    public class ROMSetter : MonoBehaviour
    {
        [SerializeField] private RectTransform _selectedRomBar;
        [SerializeField] private Button _increaseButton;
        [SerializeField] private Button _decreaseButton;
        [SerializeField] private TextMeshProUGUI _romText;

        private float _baseValue;
        private float _valuePerStep;
        private string _unitSuffix;

        [NonSerialized] public ROMController controller;
        [NonSerialized] public int value;

        /// <summary>
        /// Steps run from 0 to 5.
        /// </summary>
        private const int MinValue = 0;
        private const int MaxValue = 5;

        public void Setup(int startingValue, ROMController controller, float baseValue, float valuePerStep, string unitSuffix)
        {

            // Listeners are cleared first so that repeated Setup calls do not stack handlers.
            _increaseButton.onClick.RemoveAllListeners();
            _decreaseButton.onClick.RemoveAllListeners();

            _increaseButton.onClick.AddListener(IncreaseSetter);
            _decreaseButton.onClick.AddListener(DecreaseSetter);

            this.controller = controller;

            value = startingValue;
            _baseValue = baseValue;
            _valuePerStep = valuePerStep;
            _unitSuffix = unitSuffix;

            SetROMBarSize();
            UpdateTextDisplay();

            // Out-of-range start values are clamped and the matching button is disabled; a value
            // strictly inside the range leaves both buttons' interactable state as it was.
            if (value <= MinValue)
            {
                value = MinValue;
                _decreaseButton.interactable = false;
            }
            else if (value >= MaxValue)
            {
                value = MaxValue;
                _increaseButton.interactable = false;
            }
        }

        private void SetROMBarSize()
        {
            // Height is 30 plus 94 per step, so step 0 gives 30 and step 5 gives 500.
            _selectedRomBar.sizeDelta = new Vector2(40, 30 + value * 470.0f / MaxValue);
        }

        private void UpdateTextDisplay()
        {
            if (_romText != null)
            {
                // With base 5, 5 per step and suffix " cm", step 3 shows "20 cm".
                float displayValue = _baseValue + (value * _valuePerStep);
                _romText.text = $"{displayValue}{_unitSuffix}";
            }
        }

        private void IncreaseSetter()
        {
            // Moving up always leaves room to go down, so the other button is re-enabled before
            // the limit check.
            _decreaseButton.interactable = true;

            if (value < MaxValue)
            {
                value++;
                SetROMBarSize();
                UpdateTextDisplay();
                controller.UpdateRom();
            }

            if (value >= MaxValue)
            {
                _increaseButton.interactable = false;
            }
        }

        private void DecreaseSetter()
        {
            _increaseButton.interactable = true;

            // At 0 the value stays unchanged and UpdateRom is not called.
            if (value > MinValue)
            {
                value--;
                SetROMBarSize();
                UpdateTextDisplay();
                controller.UpdateRom();
            }

            if (value <= MinValue)
            {
                _decreaseButton.interactable = false;
            }
        }
    }
}
