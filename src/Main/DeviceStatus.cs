using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace Main
{
    /// <summary>
    /// Shows battery and signal icons through a three-state machine (NoSignal, Initializing,
    /// Active), advanced once per frame in LateUpdate.
    /// </summary>
    public class DeviceStatus : MonoBehaviour
    {
        [SerializeField] Image _batteryIcon, _signalIcon;
        [SerializeField] List<Sprite> _battery, _signal;
        [SerializeField] Sprite _noSignal, _loadingSignal, _emptyBattery;

        // Sensor state tracking
        private SensorState _sensorState = SensorState.NoSignal;
        private float _initializationTimer = 0f;
        private const float InitializationDuration = 1f; // Actual 1-second initialization period

        private void Awake()
        {
            // Registers in Awake so other scripts can reach it from their own Start.
            Control.LocationPointer.deviceStatus = this;
            // Initialize state based on console state
            if (ConnectionMonitor.instance != null)
            {
                bool isConsoleConnected = ConnectionMonitor.instance.isSensorConnected;
                // If the console is already connected, the state starts as Active and skips the
                // initializing delay.
                _sensorState = isConsoleConnected ? SensorState.Active : SensorState.NoSignal;
            }
        }

        private void LateUpdate()
        {
            UpdateDeviceStatus();
        }

        // Core logic of state maintenance
        private void UpdateDeviceStatus()
        {
            // Until qTCommunication exists, the state does not advance and the icons keep their
            // current sprites.
            if (Control.LocationPointer.qTCommunication == null)
                return;

            bool isPlateDetected = Control.LocationPointer.qTCommunication.presentPlate;
            bool isConsoleActive = ConnectionMonitor.instance != null ? ConnectionMonitor.instance.isSensorConnected : false;
            Control.SensorStatus sensorStatus = Control.LocationPointer.qTCommunication.sensorStatus;

            // State machine maintenance
            switch (_sensorState)
            {
                // A detected plate with an active console goes straight to Active; a plate without
                // one goes through Initializing.
                case SensorState.NoSignal:
                    if (isPlateDetected)
                    {
                        // If the plateboard is detected and the triggered console state is True, it is considered to be fully connected.
                        if (isConsoleActive)
                        {
                            _sensorState = SensorState.Active;
                            DisplaySensorStatus(_batteryIcon, _signalIcon, sensorStatus);
                        }
                        else
                        {
                            _sensorState = SensorState.Initializing;
                            _initializationTimer = 0f;
                            DisplayInitializingStatus(_batteryIcon, _signalIcon);
                        }
                    }
                    else
                    {
                        DisplayNoSignal(_batteryIcon, _signalIcon);
                    }
                    break;

                case SensorState.Initializing:
                    // Uses scaled time, so with Time.timeScale at 0 the state stays in
                    // Initializing.
                    _initializationTimer += Time.deltaTime;
                    // After one second the state becomes Active whether or not the plate or
                    // console is still present; plate loss is only checked once Active.
                    if (_initializationTimer >= InitializationDuration)
                    {
                        _sensorState = SensorState.Active;
                        DisplaySensorStatus(_batteryIcon, _signalIcon, sensorStatus);
                    }
                    else
                    {
                        DisplayInitializingStatus(_batteryIcon, _signalIcon);
                    }
                    break;

                case SensorState.Active:
                    // If the plateboard is not detected, the signal is interrupted directly
                    if (!isPlateDetected)
                    {
                        _sensorState = SensorState.NoSignal;
                        DisplayNoSignal(_batteryIcon, _signalIcon);
                    }
                    else
                    {
                        DisplaySensorStatus(_batteryIcon, _signalIcon, sensorStatus);
                    }
                    break;
            }
        }

        // UI update
        private void DisplayNoSignal(Image batteryIcon, Image signalIcon)
        {
            batteryIcon.sprite = _noSignal;
            batteryIcon.color = new Color32(186, 26, 26, 255);
            signalIcon.enabled = false;
        }

        private void DisplayInitializingStatus(Image batteryIcon, Image signalIcon)
        {
            batteryIcon.sprite = _loadingSignal;
            batteryIcon.color = new Color32(7, 17, 22, 255);
            signalIcon.enabled = false;
        }

        private void DisplaySensorStatus(Image batteryIcon, Image signalIcon, Control.SensorStatus sensor)
        {
            batteryIcon.color = new Color32(7, 17, 22, 255);
            signalIcon.enabled = true;

            // Power level of icon
            if (sensor.batteryStatus <= 12f)
            {
                batteryIcon.sprite = _battery[0];
            }
            else if (sensor.batteryStatus > 12f && sensor.batteryStatus <= 24f)
            {
                batteryIcon.sprite = _battery[1];
            }
            else if (sensor.batteryStatus > 24f && sensor.batteryStatus <= 36f)
            {
                batteryIcon.sprite = _battery[2];
            }
            else if (sensor.batteryStatus > 36f && sensor.batteryStatus <= 48f)
            {
                batteryIcon.sprite = _battery[3];
            }
            else if (sensor.batteryStatus > 48f && sensor.batteryStatus <= 60f)
            {
                batteryIcon.sprite = _battery[4];
            }
            else if (sensor.batteryStatus > 60f && sensor.batteryStatus <= 72f)
            {
                batteryIcon.sprite = _battery[5];
            }
            else if (sensor.batteryStatus > 72f && sensor.batteryStatus <= 84f)
            {
                batteryIcon.sprite = _battery[6];
            }
            else if (sensor.batteryStatus > 84f && sensor.batteryStatus <= 100f)
            {
                batteryIcon.sprite = _battery[7];
            }

            // Signal strength with smoothing
            HandleSmoothRSSITransition(signalIcon, sensor.rssiStatus);
        }

        /// <summary>
        /// Hysteresis stops the icon flickering near a threshold. Example: level 2 shown and RSSI
        /// 183 keeps level 2, although the standard mapping gives level 1.
        /// </summary>
        private void HandleSmoothRSSITransition(Image signalIcon, float currentRSSI)
        {
            // If the wireless mode is turned off and the plateboard is detected, the level 3 signal is displayed fixedly.
            if (!Control.LocationPointer.qTCommunication.wirelessMode && Control.LocationPointer.qTCommunication.presentPlate)
            {
                signalIcon.sprite = _signal[3];
                return;
            }

            // Tolerance zone rule: When the current signal level and the RSSI value fall within the corresponding tolerance zone, maintain the current display
            bool isInExtendedRange =
                (signalIcon.sprite == _signal[3] && currentRSSI > 195f) ||
                (signalIcon.sprite == _signal[2] && currentRSSI > 180f && currentRSSI <= 200f) ||
                (signalIcon.sprite == _signal[1] && currentRSSI > 160f && currentRSSI <= 185f);

            if (!isInExtendedRange)
            {
                // Normal signal level conversion
                signalIcon.sprite = GetStandardRSSISprite(currentRSSI);
            }
        }

        /// <summary>
        /// Higher RSSI means a stronger signal. _signal needs 4 sprites, from index 0 (weakest) to
        /// 3 (strongest).
        /// </summary>
        private Sprite GetStandardRSSISprite(float currentRSSI)
        {
            if (currentRSSI > 200f)
                return _signal[3];
            else if (currentRSSI > 185f && currentRSSI <= 200f)
                return _signal[2];
            else if (currentRSSI > 165f && currentRSSI <= 185f)
                return _signal[1];
            else
                return _signal[0];
        }

        /// <summary>
        /// Only one state is tracked, so this maps NoSignal to NotAllOn, Initializing to
        /// SomeInitializing and Active to AllActive.
        /// </summary>
        public AggregateSensorState GetAggregateState()
        {
            // Let's first check the conditions with the fewest ON statuses.
            bool isAnySensorOff = false;
            if (_sensorState == SensorState.NoSignal)
            {
                return AggregateSensorState.NotAllOn;
            }
            // Because we have already checked, we can also check which one is not there.
            if (_sensorState == SensorState.Initializing)
            {
                isAnySensorOff = true;
            }

            // Since we finished checking if any sensor was turned off earlier,
            // and we are in the stage of whether anyone is still initializing.
            if (isAnySensorOff)
            {
                return AggregateSensorState.SomeInitializing;
            }

            // If the execution reaches this point, it means that all sensors meet the criteria.
            return AggregateSensorState.AllActive;
        }

        public enum AggregateSensorState
        {
            AllActive,         // All sensors are connected (AllActive).
            SomeInitializing,    // Some sensors are initializing.
            NotAllOn           // Some sensors are not powered on.
        }


        private enum SensorState
        {
            NoSignal,     // No signal state
            Initializing, // Initialize status
            Active        // Active status
        }

        /// <summary>
        /// True only while the state is Active.
        /// </summary>
        public bool SensorStatusCheck()
        {
            return GetAggregateState() == AggregateSensorState.AllActive;
        }
    }
}
