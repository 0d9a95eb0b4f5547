/*
 * Drives the range-of-motion panel. Two ROMSetter steppers hold the ML and AP step indices, and
 * each change calls UpdateRom, which resizes the preview square and passes both indices to the
 * shared movement object. Start seeds the steppers from the last stored ROM values and picks
 * labels per device mode: 5 cm plus 5 cm per step normally, or 3° plus 3° per step in tilt mode,
 * so step 2 reads 15 cm or 9°.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Control.Positioning
{
    public class ROMController : MonoBehaviour
    {
        [SerializeField] private Button _backButton;
        [SerializeField] private Button _forwardButton;
        [SerializeField] private Button _centerButton;

        [SerializeField] private Image _deviceModeImage;
        [SerializeField] private Sprite[] _deviceModeIcons;
        [SerializeField] private ROMSetter _MLSetter;
        [SerializeField] private ROMSetter _APSetter;
        [SerializeField] private RectTransform _ROMSquare;

        private void Start()
        {
            SetCorrectDeviceModeIcon();

            // Index 0 is the ML step and index 1 is the AP step.
            int[] values = LocationPointer.movement.GetLastROMValues();

            float baseValue = 5;
            float valuePerStep = 5;
            string suffix = " cm";

            if (LocationPointer.movement.deviceMode == DeviceMode.Tilt)
            {
                baseValue = 3.0f;
                valuePerStep = 3.0f;
                suffix = "°";
            }

            _MLSetter.Setup(values[0], this, baseValue, valuePerStep, suffix);
            _APSetter.Setup(values[1], this, baseValue, valuePerStep, suffix);

            UpdateRom();
        }

        private void SetCorrectDeviceModeIcon()
        {
            _deviceModeImage.gameObject.SetActive(true);

            // Icons are indexed 0 force, 1 tandem, 2 tilt; any other mode keeps the current
            // sprite.
            switch (LocationPointer.movement.deviceMode)
            {
                case DeviceMode.Force:
                    _deviceModeImage.sprite = _deviceModeIcons[0];
                    break;
                case DeviceMode.Tandem:
                    _deviceModeImage.sprite = _deviceModeIcons[1];
                    break;
                case DeviceMode.Tilt:
                    _deviceModeImage.sprite = _deviceModeIcons[2];
                    break;
            }
        }


        public void SetupObject(UnityEngine.Events.UnityAction backButtonCall, UnityEngine.Events.UnityAction forwardButtonCall)
        {
            _backButton.onClick.AddListener(backButtonCall);
            _forwardButton.onClick.AddListener(forwardButtonCall);
            _centerButton.onClick.AddListener(ButtonCenter);
        }

        /// <summary>
        /// SetupObject only adds listeners, so this clears all three buttons first, which swaps the
        /// actions instead of stacking them.
        /// </summary>
        public void UpdateObject(UnityEngine.Events.UnityAction backButtonCall, UnityEngine.Events.UnityAction forwardButtonCall)
        {
            _backButton.onClick.RemoveAllListeners();
            _forwardButton.onClick.RemoveAllListeners();
            _centerButton.onClick.RemoveAllListeners();

            SetupObject(backButtonCall, forwardButtonCall);
        }

        public void RestoreLastROM(SessionResult result)
        {

        }

        public void UpdateRom()
        {
            // Each side is (step + 1) times 298.54 / 3, so step 0 gives about 99.5 units and step
            // 5 about 597.1.
            _ROMSquare.sizeDelta = new Vector2((_MLSetter.value + 1) * 298.54f / 3.0f, (_APSetter.value + 1) * 298.54f / 3.0f);
            LocationPointer.movement.UpdateMaxPositionDistance(_MLSetter.value, _APSetter.value);
        }

        /// <summary>
        /// Returns the width only, which is the ML side of the square.
        /// </summary>
        public float GetSize()
        {
            return _ROMSquare.sizeDelta.x;
        }

        public void ButtonCenter()
        {
            LocationPointer.movement.ResetCenter();
        }
    }
}
