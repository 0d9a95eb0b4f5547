using System;
using System.Collections.Generic;
using System.Globalization;
using Control;
using Main;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Assessments
{
    /// <summary>
    /// Leads one assessment scene: setup, then positioning, then the runner (currentAssessment),
    /// whose results are shown here. Each result the user saves is kept, and all of them are
    /// stored as one session when the assessment is left; the scene is then unloaded and the menu
    /// camera given back.
    /// </summary>
    public class AssessmentUI : MonoBehaviour
    {
        /// <summary>
        /// The runner of this scene. It registers itself from its Awake.
        /// </summary>
        [System.NonSerialized] public AbstractAssessment currentAssessment;

        [Header("Panels")]
        [SerializeField] private AssessmentSetup _setup;
        [SerializeField] private AssessmentPositioning _positioning;
        [SerializeField] private GameObject _resultsPanel;

        /// <summary>
        /// Element i shows results[i].
        /// </summary>
        [Header("Results")]
        [SerializeField] private List<TextMeshProUGUI> _resultTexts;
        [SerializeField] private Button _saveButton;
        [SerializeField] private Button _repeatButton;

        [Header("Graphs")]
        [SerializeField] private StabilometryGraph _stabilometryGraph;
        [SerializeField] private LimitsOfStabilityGraph _limitsOfStabilityGraph;
        [SerializeField] private SymmetryGraph _symmetryGraph;

        private AssessmentElement _shownResults;

        /// <summary>
        /// The session collected so far: null until results are saved, then filled as each
        /// result is saved.
        /// </summary>
        private ResultPayload _payload;
        private object _rawPayload;
        private DateTime _sessionStart;

        private void Awake()
        {
            _saveButton.onClick.RemoveAllListeners();
            _repeatButton.onClick.RemoveAllListeners();

            _saveButton.onClick.AddListener(ButtonSave);
            _repeatButton.onClick.AddListener(ButtonRepeat);
        }

        public void ShowPositioning(AssessmentElement assessmentData)
        {
            _setup.gameObject.SetActive(false);
            _positioning.gameObject.SetActive(true);
            _positioning.ShowPositioning(assessmentData);
        }

        public void ShowSettings()
        {
            _positioning.gameObject.SetActive(false);
            _setup.gameObject.SetActive(true);
        }

        /// <summary>
        /// The only way a runner starts.
        /// </summary>
        public void StartAssessment()
        {
            _positioning.gameObject.SetActive(false);
            currentAssessment.SetupAssessment();
        }

        /// <summary>
        /// Saving is offered only when enableSaving is true; repeating is always offered.
        /// </summary>
        public void ShowResults(AssessmentElement data, bool enableSaving)
        {
            _shownResults = data;

            for (int i = 0; i < _resultTexts.Count && i < data.results.Length; i++)
            {
                _resultTexts[i].text = data.results[i].ToString("0.0");
            }

            if (data.type == AssessmentType.Symmetry)
            {
                _symmetryGraph.FillData(data.results[0], data.results[1]);
            }

            _saveButton.interactable = enableSaving;
            _resultsPanel.SetActive(true);
        }

        /// <summary>
        /// Adds the shown results to the session, then goes on to the runner's next trial or, when
        /// it has none, leaves the assessment.
        /// </summary>
        private void ButtonSave()
        {
            AddToSession(_shownResults);
            _resultsPanel.SetActive(false);

            if (currentAssessment.continueAssessmentOnSave)
            {
                currentAssessment.ContinueAssessment();
            }
            else
            {
                SaveAndExitAssessment(currentAssessment.GetAssessmentType());
            }
        }

        /// <summary>
        /// Drops the shown results and sets the runner up again for the same trial.
        /// </summary>
        private void ButtonRepeat()
        {
            _resultsPanel.SetActive(false);
            currentAssessment.SetupAssessment();
        }

        /// <summary>
        /// Stores the session collected and leaves. With nothing saved, or in offline mode,
        /// nothing is stored.
        /// </summary>
        public void SaveAndExitAssessment(AssessmentType type)
        {
            if (_payload == null || DBManager.IsOfflineModeActive)
            {
                ExitAssessment();
                return;
            }

            LocationPointer.connectionTimeoutHandler.CreateAssessmentSession(ExitAssessment,
                LocationPointer.currentPatient.id, DBManager.institutionID, DBManager.clinicianID,
                currentAssessment.GetAssessmentID(),
                _sessionStart.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                JsonConvert.SerializeObject(_payload), JsonConvert.SerializeObject(_rawPayload), transform);
        }

        /// <summary>
        /// The session's date is the first saved result's start. The parameters are copied as
        /// they are now, since a runner may go on writing to the element it continues from.
        /// </summary>
        private void AddToSession(AssessmentElement data)
        {
            if (_payload == null)
            {
                _sessionStart = data.startDateTime;
            }
            int[] parameters = (int[])data.parameters?.Clone();

            switch (data.type)
            {
                case AssessmentType.Stabilometry:
                    AddStabilometryTrial(data, parameters);
                    break;
                case AssessmentType.LimitsOfStability:
                    AddLimitsOfStabilityTrial(data, parameters);
                    break;
                default:
                    // One result per session, and no raw data.
                    _payload = new NormalAssessmentPayload
                    {
                        parameters = parameters,
                        results = data.results,
                        startDateTime = data.startDateTime
                    };
                    break;
            }
        }

        /// <summary>
        /// The trial goes to the condition named by its trial number, parameters[3].
        /// </summary>
        private void AddStabilometryTrial(AssessmentElement trial, int[] parameters)
        {
            if (_payload == null)
            {
                _payload = new StabilometryPayload();
                _rawPayload = new StabilometryRawDataPayload();
            }
            StabilometryPayload payload = (StabilometryPayload)_payload;
            StabilometryRawDataPayload rawPayload = (StabilometryRawDataPayload)_rawPayload;

            StabilometryPayloadElement element = new StabilometryPayloadElement
            {
                parameters = parameters,
                results = trial.results,
                startDateTime = trial.startDateTime
            };

            switch (parameters[3])
            {
                case 1:
                    payload.SolidSurfaceEyesOpen = element;
                    rawPayload.SolidSurfaceEyesOpen = trial.stabilometryLoggedPositions;
                    break;
                case 2:
                    payload.SolidSurfaceEyesClosed = element;
                    rawPayload.SolidSurfaceEyesClosed = trial.stabilometryLoggedPositions;
                    break;
                case 3:
                    payload.SoftSurfaceEyesOpen = element;
                    rawPayload.SoftSurfaceEyesOpen = trial.stabilometryLoggedPositions;
                    break;
                case 4:
                    payload.SoftSurfaceEyesClosed = element;
                    rawPayload.SoftSurfaceEyesClosed = trial.stabilometryLoggedPositions;
                    break;
            }
        }

        /// <summary>
        /// Trials are kept in the order they were saved, in both payloads.
        /// </summary>
        private void AddLimitsOfStabilityTrial(AssessmentElement trial, int[] parameters)
        {
            if (_payload == null)
            {
                _payload = new LoSPayload { limitsSessions = new List<LoSPayloadElement>() };
                _rawPayload = new LoSRawDataPayload { limitsSessions = new List<LoSRawDataPayloadElement>() };
            }

            ((LoSPayload)_payload).limitsSessions.Add(new LoSPayloadElement
            {
                parameters = parameters,
                results = trial.results,
                startDateTime = trial.startDateTime,
                losExtraResults = trial.losExtraResults
            });
            ((LoSRawDataPayload)_rawPayload).limitsSessions.Add(new LoSRawDataPayloadElement
            {
                segmentData = trial.limitsOfStabilityLoggedPositions,
                losPointReached = trial.losPointReached
            });
        }

        /// <summary>
        /// The scene this UI is in was loaded additively over the menu, whose camera was turned off.
        /// </summary>
        private void ExitAssessment()
        {
            SceneManager.UnloadSceneAsync(gameObject.scene);
            LocationPointer.menuController.EnableCamera(true);
        }

        public void FillStabilometryGraphData(Vector2[] positions, int sampleCount)
        {
            _stabilometryGraph.FillData(positions, sampleCount);
        }

        public void InitialiseLOSGraph()
        {
            _limitsOfStabilityGraph.InitialiseGraph();
        }

        public void FillLOSLineGraphData(List<LoggedPosition> loggedPositions, int direction, float patientHeight, float percentage, bool pointReached)
        {
            _limitsOfStabilityGraph.FillLineData(loggedPositions, direction, patientHeight, percentage, pointReached);
        }
    }
}
