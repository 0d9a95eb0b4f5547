/*
 * Keeps one persistent monitor that polls LocationPointer.qTCommunication.presentPlate each frame.
 * When the plate goes from present to absent, it sets a paused flag and shows a popup under the
 * canvas the current scene registered. Nothing is polled until some scene calls RegisterUiCanvas.
 * Every scene load reruns the initial check, and loading the main menu scene also drops the
 * canvas, so monitoring stops there. While paused, each frame looks for the plate again, and
 * ResumeGame hides the popup and marks the sensor connected.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Control;

namespace Main
{
    public class ConnectionMonitor : MonoBehaviour
    {
        public static ConnectionMonitor instance { get; private set; }

        [Header("Assign in Inspector")]
        [SerializeField] private GameObject _disconnectionPopupPrefab;

        [Header("Scene Management")]
        [SerializeField] private string _mainMenuSceneName = "MainMenu";

        public bool isSensorConnected { get; private set; }

        private Transform _uiCanvasTransform;
        private GameObject _popupInstance;

        /// <summary>
        /// Starts true so that, if the initial check found no communication object, a later first
        /// reading of an absent plate still counts as a disconnection.
        /// </summary>
        private bool _lastFrameSensorConnected = true;
        private bool _isPausedByConnectionLoss;
        private bool _initialCheckPerformed;

        private void Awake()
        {
            if (instance == null)
            {
                instance = this;
                DontDestroyOnLoad(gameObject);
            }
            else
            {
                Destroy(gameObject);
            }
        }

        private void OnEnable()
        {
            SceneManager.sceneLoaded += OnSceneLoaded;
        }

        private void OnDisable()
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;
        }

        /// <summary>
        /// Unity raises sceneLoaded after the new scene's Awake calls, so a canvas registered in
        /// the main menu scene is cleared again here.
        /// </summary>
        private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            if (scene.name == _mainMenuSceneName)
            {
                _uiCanvasTransform = null;
            }
            _initialCheckPerformed = false;
        }

        public void RegisterUiCanvas(Transform canvasTransform)
        {
            _uiCanvasTransform = canvasTransform;
        }

        private void Update()
        {
            // Without a canvas neither disconnection nor reconnection is checked, and the paused
            // flag keeps its value.
            if (_uiCanvasTransform == null) return;

            if (!_initialCheckPerformed)
            {
                InitialSensorCheck();
                _initialCheckPerformed = true;
            }

            if (_isPausedByConnectionLoss)
            {
                CheckForReconnection();
            }
            else
            {
                CheckForDisconnection();
            }
        }
        
        private void InitialSensorCheck()
        {
            // If this returns early, the check is still marked done, and later frames fall back to
            // CheckForDisconnection.
            if (LocationPointer.qTCommunication == null) return;

            bool currentStatus = LocationPointer.qTCommunication.presentPlate;
            isSensorConnected = currentStatus;
            _lastFrameSensorConnected = currentStatus;

            if (!currentStatus)
            {
                TriggerPauseAndPopup();
            }
        }

        private void CheckForDisconnection()
        {
            if (LocationPointer.qTCommunication == null) return;

            bool currentStatus = LocationPointer.qTCommunication.presentPlate;
            isSensorConnected = currentStatus;

            // Only the edge from present to absent triggers; a plate that stays absent does not
            // reopen the popup each frame.
            if (_lastFrameSensorConnected == true && currentStatus == false)
            {
                TriggerPauseAndPopup();
                _lastFrameSensorConnected = currentStatus;
            }
            else
            {
                _lastFrameSensorConnected = currentStatus;
            }
        }

        /// <summary>
        /// Triggers the connection loss state (pause flag and UI).
        /// Separated so it can be called both from the regular and the initial check.
        /// </summary>
        private void TriggerPauseAndPopup()
        {
            _isPausedByConnectionLoss = true;

            // Without a canvas or prefab only the flag is set, and no popup appears.
            if (_uiCanvasTransform != null && _disconnectionPopupPrefab != null)
            {
                // A popup destroyed with its old scene's canvas compares equal to null, so a fresh
                // one is created under the current canvas.
                if (_popupInstance == null)
                    _popupInstance = Instantiate(_disconnectionPopupPrefab, _uiCanvasTransform);

                _popupInstance.SetActive(true);
                
                var popupScript = _popupInstance.GetComponent<SensorDisconnectPopup>();
                if (popupScript != null)
                {
                    popupScript.Show("Mivanix");
                }
            }
        }

        private void CheckForReconnection()
        {
            if (LocationPointer.movement == null) return;

            if (LocationPointer.qTCommunication.presentPlate)
            {
                ResumeGame();
            }
        }

        public void ResumeGame()
        {
            if (_popupInstance != null)
                _popupInstance.SetActive(false);

            _isPausedByConnectionLoss = false;
            // Marked connected without rereading the plate; the next CheckForDisconnection reads
            // the real state.
            isSensorConnected = true;
            _lastFrameSensorConnected = true;
        }
    }
}
