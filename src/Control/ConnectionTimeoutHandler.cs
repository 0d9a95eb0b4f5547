/*
 * Wraps each backend request made through LocationPointer.databaseConnection in a coroutine
 * started on this MonoBehaviour, and adds a shared loading indicator and a no-connection popup
 * around it. A typical request method builds a retry action that calls the same method again with
 * the same arguments. It creates the loading popup under the given parent if none is referenced,
 * then starts the matching coroutine and hands it the result callback, a connection-error action
 * and the loading popup. The error action opens one of three popup prefabs: retry only, discard
 * plus retry, or discard plus skip plus retry. While a popup is alive, later failures only add
 * their retry action to it. Awake publishes the instance in LocationPointer, and
 * Begin/EndExternalLoadingContext bracket nested calls so that those calls do not create their own
 * loading popup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;
using Main;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.Events;
using Newtonsoft.Json;
using System.Net.Http;

namespace Control
{
    /// <summary>
    /// Popup state lives in fields, so all requests running on one instance share a single loading
    /// indicator and a single no-connection popup.
    /// </summary>
    public class ConnectionTimeoutHandler : MonoBehaviour
    {
        /// <summary>
        /// Retry-only popup prefab. It must carry a NoConnectionPopup component, because
        /// ShowLogoutRetryPopup reads that component with GetComponent and calls Initialize on it
        /// straight away.
        /// </summary>
        [SerializeField] private GameObject logoutRetryPopupPrefab;
        /// <summary>
        /// Discard-plus-retry popup prefab. Initialize receives the retry action and an optional
        /// discard action, which is null when CreateBugReport opens this popup.
        /// </summary>
        [SerializeField] private GameObject discardRetryPopupPrefab;
        /// <summary>
        /// Three-choice popup prefab, used only by the overloads that take onDiscard and onSkip.
        /// </summary>
        [SerializeField] private GameObject discardSkipRetryPopupPrefab;
        /// <summary>
        /// Loading indicator prefab. It must carry a LoadingTextController, because BeginSequence
        /// is called on it right after instantiation.
        /// </summary>
        [SerializeField] private GameObject loadingPopupPrefab;

        /// <summary>
        /// Holds the single no-connection popup currently shown, whichever prefab it came from. No
        /// code here sets it back to null. Unity's overloaded == reports a destroyed object as
        /// null, so once the popup object is destroyed, the next failure creates a new popup.
        /// </summary>
        private NoConnectionPopup activePopup;
        /// <summary>
        /// Holds the loading popup shared by every request that starts while it exists, and each
        /// request passes this reference to its coroutine. Only EndExternalLoadingContext clears
        /// it. Otherwise it reads as null again only after the object is destroyed, by the same
        /// Unity null rule.
        /// </summary>
        private GameObject activeLoadingPopup;
        /// <summary>
        /// While true, request methods skip creating a loading popup and pass the coroutine
        /// whatever activeLoadingPopup holds, which may be null. AuthenticateClinician does not
        /// read this flag.
        /// </summary>
        private bool _suppressLoadingIndicator;

        StringTable stringTable;
        private const string BaseApiUrl = "https://api.vendor.example/api/";

        private void Awake()
        {
            // Stores this instance in a static field so other components can reach the request
            // methods through LocationPointer. If several instances run Awake, the last assignment
            // wins.
            LocationPointer.connectionTimeoutHandler = this;
        }

        /// <summary>
        /// Called by parent flows that own their own loading indicator. While active,
        /// nested API calls skip showing their own loading popup.
        /// </summary>
        public void BeginExternalLoadingContext()
        {
            // activeLoadingPopup is left as it is, so a popup already referenced still goes to the
            // coroutines of nested calls.
            _suppressLoadingIndicator = true;
        }

        /// <summary>
        /// Ends a context opened by BeginExternalLoadingContext and clears the reference
        /// to the parent's loading popup.
        /// </summary>
        public void EndExternalLoadingContext()
        {
            _suppressLoadingIndicator = false;
            // Only the reference is dropped and the object is not destroyed here. The next request
            // made outside a context creates its own popup.
            activeLoadingPopup = null;
        }

        /// <summary>
        /// Opens the retry-only popup. If any popup is already alive, it queues onRetry on that
        /// popup instead of stacking a second one. Example: two list requests fail together; the
        /// first creates the popup and the second only adds its retry action.
        /// </summary>
        private void ShowLogoutRetryPopup(Transform parent, Action onRetry)
        {
            if (activePopup == null)
            {
                GameObject popupObject = Instantiate(logoutRetryPopupPrefab, parent);
                activePopup = popupObject.GetComponent<NoConnectionPopup>();
                activePopup.Initialize(onRetry);
            }
            else
            {
                // The existing popup keeps its original prefab and buttons, which may be the
                // discard or the three-choice kind. Only the retry action is added to it.
                activePopup.AddRetryAction(onRetry);
            }
        }

        /// <summary>
        /// Follows the same reuse rule as ShowLogoutRetryPopup. onDiscard reaches the popup only
        /// through Initialize, so the onDiscard of a caller that finds a popup already showing is
        /// not attached.
        /// </summary>
        private void ShowDiscardRetryPopup(Transform parent, Action onRetry, Action onDiscard = null)
        {
            if (activePopup == null)
            {
                GameObject popupObject = Instantiate(discardRetryPopupPrefab, parent);
                activePopup = popupObject.GetComponent<NoConnectionPopup>();
                activePopup.Initialize(onRetry, onDiscard);
            }
            else
            {
                activePopup.AddRetryAction(onRetry);
            }
        }
        /// <summary>
        /// Three-choice variant. onDiscard and onSkip are passed only when this call creates the
        /// popup; when a popup already exists they are dropped and only onRetry is queued.
        /// </summary>
        private void ShowDSRPopup(Transform parent, Action onRetry, Action onDiscard, Action onSkip)
        {
            if (activePopup == null)
            {
                GameObject popupObject = Instantiate(discardSkipRetryPopupPrefab, parent);
                activePopup = popupObject.GetComponent<NoConnectionPopup>();
                activePopup.Initialize(onRetry, onDiscard, onSkip);
            }
            else
            {
                activePopup.AddRetryAction(onRetry);
            }
        }


        #region Clinician

        public void AuthenticateClinician(Action<string> resultHandler, Clinician clinician, Transform parent)
        {
            // A retry goes back through this method with the same arguments. It therefore repeats
            // the loading-popup check and starts a fresh coroutine.
            Action retryAction = () => AuthenticateClinician(resultHandler, clinician, parent);

            // This check ignores _suppressLoadingIndicator, unlike the other request methods.
            // Authentication therefore shows a loading popup even inside an external loading
            // context, unless a popup is already referenced.
            if (activeLoadingPopup == null)
            {
                activeLoadingPopup = Instantiate(loadingPopupPrefab, parent);
                activeLoadingPopup.GetComponent<LoadingTextController>().BeginSequence();
            }

            // The loading popup comes before the callbacks here, not last as in the other
            // coroutines. The final action opens the retry-only popup when the connection fails.
            StartCoroutine(LocationPointer.databaseConnection.AuthenticateClinicianCoroutine(clinician, activeLoadingPopup, resultHandler,
                () => ShowLogoutRetryPopup(parent, retryAction)));
        }

        /// <summary>
        /// Used only on CreateClinician's retry path. It reads the institution from
        /// Main.DBManager.institutionID instead of taking it as a parameter, and it creates no
        /// loading popup.
        /// </summary>
        private void DoesClinicianExist(Action<string> resultHandler, Clinician clinician, Transform parent)
        {
            Action retryAction = () => DoesClinicianExist(resultHandler, clinician, parent);

            StartCoroutine(LocationPointer.databaseConnection.DoesClinicianExistCoroutine(clinician, Main.DBManager.institutionID, 
            resultHandler, () => ShowLogoutRetryPopup(parent, retryAction)));
        }

        /// <summary>
        /// No loading indicator is created here, and the create coroutine gets null as its last
        /// argument. onCreateFailed is the create's failure path: it asks whether the clinician
        /// exists before deciding what to offer.
        /// </summary>
        public void CreateClinician(Clinician clinician, string institutionId, Transform parent, Action<string> resultHandlerCallback, Action onDiscard)
        {
            // Repeats the whole create with the original arguments, not just the existence check.
            Action retryAction = () => CreateClinician(clinician, institutionId, parent, resultHandlerCallback, onDiscard);

            // Handles the reply from an existence check that itself had to be retried. A reply
            // starting with "No clinicians found!" means the create did not land, so the create
            // runs again at once without asking. Any other non-null reply goes to the caller, and
            // a null reply also runs the create again.
            Action<string> onRetriedExistenceReply = (errorMessage) => {
                if (errorMessage != null && errorMessage.StartsWith("No clinicians found!"))
                {
                    retryAction?.Invoke();
                }
                else if(errorMessage != null)
                { 
                    resultHandlerCallback?.Invoke(errorMessage);
                }
                else
                {
                    retryAction?.Invoke();
                }
            };

            // Handles the reply from the first existence check. "No clinicians found!" opens the
            // discard/retry popup, whose retry creates the clinician again. Any other reply, null
            // included, goes to resultHandlerCallback, so null is handled differently here than in
            // onRetriedExistenceReply.
            Action<string> onExistenceReply = (errorMessage) => {
                if (errorMessage != null && errorMessage.StartsWith("No clinicians found!"))
                {
                    ShowDiscardRetryPopup(parent, retryAction, onDiscard);
                }
                else
                { 
                    resultHandlerCallback?.Invoke(errorMessage);
                }
            };

            // If this existence request cannot connect, the retry-only popup's retry calls
            // DoesClinicianExist. That call uses DBManager's institution, not institutionId, and
            // its reply goes through onRetriedExistenceReply.
            Action onCreateFailed = () => StartCoroutine(LocationPointer.databaseConnection.DoesClinicianExistCoroutine(clinician, institutionId, 
            (errorMessage) => onExistenceReply?.Invoke(errorMessage), 
            () => ShowLogoutRetryPopup(parent, () => DoesClinicianExist(
                (errorMessage) => onRetriedExistenceReply?.Invoke(errorMessage)
            , clinician, parent))));

            // Success reaches resultHandlerCallback directly. onCreateFailed is the only route
            // into the existence check.
            StartCoroutine(LocationPointer.databaseConnection.CreateClinicianCoroutine(resultHandlerCallback,
            onCreateFailed, clinician, institutionId, null));
        }
        #endregion

        #region ProgramTemplates
        public void ListProgramTemplates(Action<string> resultHandlerCallback)
        {
            WWWForm form = new WWWForm();

            Debug.Log("TODO - check for timeout");

            // Sends an empty form and creates neither a loading popup nor a no-connection popup,
            // so failure handling is left to the coroutine.
            StartCoroutine(LocationPointer.databaseConnection.TrySendApiRequestNTimes("mivanix/list_program_templates.php", form, resultHandlerCallback, "ListProgramTemplates"));
        }

        #endregion

        #region Patient
        public void CreatePatient(Action<string> handleResultCallback, Patient newPatient, string institutionId, Transform parent)
        {
            Action retryAction = () => CreatePatient(handleResultCallback, newPatient, institutionId, parent);

            // Reuses any referenced loading popup instead of stacking another, and creates none
            // while an external loading context is active.
            if (activeLoadingPopup == null && !_suppressLoadingIndicator)
            {
                activeLoadingPopup = Instantiate(loadingPopupPrefab, parent);
                // Write requests start the sequence with BeginSequence(true). List and get
                // requests call BeginSequence() with no argument.
                activeLoadingPopup.GetComponent<LoadingTextController>().BeginSequence(true);
            }

            // Argument order for this coroutine is result callback, failure action, payload, and
            // the loading popup last.
            StartCoroutine(LocationPointer.databaseConnection.CreatePatientCoroutine(
            handleResultCallback,
            () => ShowLogoutRetryPopup(parent, retryAction),
            newPatient, institutionId, activeLoadingPopup));
        }

        public void UpdatePatient(Action<string> handleResultCallback, Patient patient, Transform parent)
        {
            Action retryAction = () => UpdatePatient(handleResultCallback, patient, parent);

            // Same guard as CreatePatient. A retry sees the popup created by the first attempt
            // while that object still exists.
            if (activeLoadingPopup == null && !_suppressLoadingIndicator)
            {
                activeLoadingPopup = Instantiate(loadingPopupPrefab, parent);
                activeLoadingPopup.GetComponent<LoadingTextController>().BeginSequence(true);
            }

            StartCoroutine(LocationPointer.databaseConnection.UpdatePatientCoroutine(
            handleResultCallback,
            () => ShowLogoutRetryPopup(parent, retryAction),
            patient, activeLoadingPopup));
        }

        public void DeletePatient(Action<string> resultHandlerCallback, string patientId, Transform parent)
        {
            // Captures only the id, so a retry sends the same delete again.
            Action retryAction = () => DeletePatient(resultHandlerCallback, patientId, parent);

            if (activeLoadingPopup == null && !_suppressLoadingIndicator)
            {
                activeLoadingPopup = Instantiate(loadingPopupPrefab, parent);
                activeLoadingPopup.GetComponent<LoadingTextController>().BeginSequence(true);
            }

            StartCoroutine(LocationPointer.databaseConnection.DeletePatientCoroutine(resultHandlerCallback,
            () => ShowLogoutRetryPopup(parent, retryAction),
            patientId, activeLoadingPopup));
        }

        /// <summary>
        /// When callers omit the filter, the default value shown here is used. retryAction captures
        /// the filter actually used, so a retry repeats the same query.
        /// </summary>
        public void ListPatients(Action<List<Patient>> resultHandlerCallback, string institutionId, Transform parent, string medicalDeviceProfileIdFilter="KNEQ0001")
        {
            Action retryAction = () => ListPatients(resultHandlerCallback, institutionId, parent, medicalDeviceProfileIdFilter);

            if (activeLoadingPopup == null && !_suppressLoadingIndicator)
            {
                activeLoadingPopup = Instantiate(loadingPopupPrefab, parent);
                activeLoadingPopup.GetComponent<LoadingTextController>().BeginSequence();
            }

            StartCoroutine(LocationPointer.databaseConnection.ListPatientsCoroutine(resultHandlerCallback,
            () => ShowLogoutRetryPopup(parent, retryAction),
            institutionId, medicalDeviceProfileIdFilter, activeLoadingPopup));
        }
        #endregion

        /// <summary>
        /// The result arrives typed as Institution rather than as a string. Failure handling
        /// matches the patient requests.
        /// </summary>
        public void GetInstitutionInformation(Action<Institution> resultHandlerCallback, string institutionId, Transform parent)
        {
            Action retryAction = () => GetInstitutionInformation(resultHandlerCallback, institutionId, parent);

            if (activeLoadingPopup == null && !_suppressLoadingIndicator)
            {
                activeLoadingPopup = Instantiate(loadingPopupPrefab, parent);
                activeLoadingPopup.GetComponent<LoadingTextController>().BeginSequence();
            }

            StartCoroutine(LocationPointer.databaseConnection.GetInstitutionInformationCoroutine(resultHandlerCallback,
            () => ShowLogoutRetryPopup(parent, retryAction),
            institutionId, activeLoadingPopup));
        }

        #region TherapyProgram
        public void ListPatientPrograms(Action<string> resultHandlerCallback, string patientId, Transform parent)
        {
            Action retryAction = () => ListPatientPrograms(resultHandlerCallback, patientId, parent);

            // This is a read, so BeginSequence below is called without an argument.
            if (activeLoadingPopup == null && !_suppressLoadingIndicator)
            {
                activeLoadingPopup = Instantiate(loadingPopupPrefab, parent);
                activeLoadingPopup.GetComponent<LoadingTextController>().BeginSequence();
            }


            StartCoroutine(LocationPointer.databaseConnection.ListPatientProgramsCoroutine(resultHandlerCallback,
                () => ShowLogoutRetryPopup(parent, retryAction),
                patientId, activeLoadingPopup));
        }

        public void UpdatePatientProgram(Action<string> resultHandlerCallback, TherapyProgram program, Transform parent)
        {
            Action retryAction = () => UpdatePatientProgram(resultHandlerCallback, program, parent);

            // Write request: the loading sequence starts with true, and failure offers only the
            // retry-only popup.
            if (activeLoadingPopup == null && !_suppressLoadingIndicator)
            {
                activeLoadingPopup = Instantiate(loadingPopupPrefab, parent);
                activeLoadingPopup.GetComponent<LoadingTextController>().BeginSequence(true);
            }


            StartCoroutine(LocationPointer.databaseConnection.UpdatePatientProgramCoroutine(resultHandlerCallback,
                () => ShowLogoutRetryPopup(parent, retryAction),
                program, activeLoadingPopup));
        }

        public void DeletePatientProgram(Action<string> resultHandlerCallback, string programId, Transform parent)
        {
            Action retryAction = () => DeletePatientProgram(resultHandlerCallback, programId, parent);

            // Same write pattern as UpdatePatientProgram, keyed by the program id.
            if (activeLoadingPopup == null && !_suppressLoadingIndicator)
            {
                activeLoadingPopup = Instantiate(loadingPopupPrefab, parent);
                activeLoadingPopup.GetComponent<LoadingTextController>().BeginSequence(true);
            }


            StartCoroutine(LocationPointer.databaseConnection.DeletePatientProgramCoroutine(resultHandlerCallback,
                () => ShowLogoutRetryPopup(parent, retryAction),
                programId, activeLoadingPopup));

        }

        public void CreatePatientProgram(Action<string> resultHandlerCallback, string patientId, TherapyProgram program, Transform parent)
        {
            // Both patientId and program are captured, so a retry creates the same program for the
            // same patient.
            Action retryAction = () => CreatePatientProgram(resultHandlerCallback, patientId, program, parent);

            if (activeLoadingPopup == null && !_suppressLoadingIndicator)
            {
                activeLoadingPopup = Instantiate(loadingPopupPrefab, parent);
                activeLoadingPopup.GetComponent<LoadingTextController>().BeginSequence(true);
            }


            StartCoroutine(LocationPointer.databaseConnection.CreatePatientProgramCoroutine(resultHandlerCallback,
                () => ShowLogoutRetryPopup(parent, retryAction),
                patientId, program, activeLoadingPopup));
        }
        #endregion

        #region TherapySession
        /// <summary>
        /// No result callback is taken, so only failure is handled here. A failure offers retry or
        /// an exit to the previous menu.
        /// </summary>
        public void CreateTherapySession(SessionResult result, Transform parent)
        {
            Action retryAction = () => CreateTherapySession(result, parent);

            if (activeLoadingPopup == null && !_suppressLoadingIndicator)
            {
                activeLoadingPopup = Instantiate(loadingPopupPrefab, parent);
                activeLoadingPopup.GetComponent<LoadingTextController>().BeginSequence(true);
            }

            // Backing out of a failed save returns the clinician to the previous menu.
            Action exitAction = () => LocationPointer.menuController.ButtonPrevousMenu(true);

            
            // Retry sends the same SessionResult again. Discard runs exitAction instead.
            Action onConnectionError = () => ShowDiscardRetryPopup(parent, retryAction, exitAction);

            StartCoroutine(LocationPointer.databaseConnection.CreateTherapySessionCoroutine(result, onConnectionError, activeLoadingPopup));
            
        }

        /// <summary>
        /// Read request that uses the retry-only popup on failure.
        /// </summary>
        public void GetNumberOfTherapySessions(Action<string> parserCallback, string patientId, Transform parent)
        {
            Action retryAction = () => GetNumberOfTherapySessions(parserCallback, patientId, parent);

            if (activeLoadingPopup == null && !_suppressLoadingIndicator)
            {
                activeLoadingPopup = Instantiate(loadingPopupPrefab, parent);
                activeLoadingPopup.GetComponent<LoadingTextController>().BeginSequence();
            }

            StartCoroutine(LocationPointer.databaseConnection.GetNumberOfTherapySessionsCoroutine(parserCallback, 
            () => ShowLogoutRetryPopup(parent, retryAction),
            patientId, activeLoadingPopup));
        }

        /// <summary>
        /// Loads the most recent therapy session matching the given scenario and device mode,
        /// used for the ROM range display.
        /// </summary>
        public void GetLastTherapySessionForROM(Action<ROMSessionResult> setupCallback, string patientId, TherapyScenarios scenario, DeviceMode mivanixMode, Transform parent)
        {
            Action retryAction = () => GetLastTherapySessionForROM(setupCallback, patientId, scenario, mivanixMode, parent);

            if (activeLoadingPopup == null && !_suppressLoadingIndicator)
            {
                activeLoadingPopup = Instantiate(loadingPopupPrefab, parent);
                activeLoadingPopup.GetComponent<LoadingTextController>().BeginSequence();
            }

            // Uses the same exit as CreateTherapySession, so a failed ROM lookup can be abandoned
            // as well as retried.
            Action exitAction = () => LocationPointer.menuController.ButtonPrevousMenu(true);
            Action onConnectionError = () => ShowDiscardRetryPopup(parent, retryAction, exitAction);

            // setupCallback receives a typed ROMSessionResult. The scenario and mode are passed
            // through as given.
            StartCoroutine(LocationPointer.databaseConnection.GetLastTherapySessionForROMCoroutine(setupCallback, onConnectionError, patientId, scenario, mivanixMode, activeLoadingPopup));
        }


        /// <summary>
        /// Plain overload: a failure offers only the retry-only popup.
        /// </summary>
        public void ListTherapySessions(Action<string> parserCallback, string patientId, Transform parent)
        {
            Action retryAction = () => ListTherapySessions(parserCallback, patientId, parent);

            if (activeLoadingPopup == null && !_suppressLoadingIndicator)
            {
                activeLoadingPopup = Instantiate(loadingPopupPrefab, parent);
                activeLoadingPopup.GetComponent<LoadingTextController>().BeginSequence();
            }

            Action onConnectionError = () => ShowLogoutRetryPopup(parent, retryAction);

            StartCoroutine(LocationPointer.databaseConnection.ListTherapySessionsCoroutine(parserCallback, onConnectionError, 
            patientId, activeLoadingPopup));
            
        }


        /// <summary>
        /// Overload for flows that can give up on a failed load or move past it. Failure opens the
        /// three-choice popup with the caller's onDiscard and onSkip. Retry re-enters this
        /// overload, so the choices stay available on later failures.
        /// </summary>
        public void ListTherapySessions(Action<string> parserCallback, string patientId, Transform parent, Action onDiscard, Action onSkip)
        {
            Action retryAction = () => ListTherapySessions(parserCallback, patientId, parent, onDiscard, onSkip);

            if (activeLoadingPopup == null && !_suppressLoadingIndicator)
            {
                activeLoadingPopup = Instantiate(loadingPopupPrefab, parent);
                activeLoadingPopup.GetComponent<LoadingTextController>().BeginSequence();
            }

            Action onConnectionError = () => ShowDSRPopup(parent, retryAction, onDiscard, onSkip);

            StartCoroutine(LocationPointer.databaseConnection.ListTherapySessionsCoroutine(parserCallback, onConnectionError,
            patientId, activeLoadingPopup));
        }
        #endregion

        #region AssessmentSessions
        /// <summary>
        /// Same read pattern as GetNumberOfTherapySessions, for assessment sessions.
        /// </summary>
        public void GetNumberOfAssessmentSessions(Action<string> parserCallback, string patientId, Transform parent)
        {
            Action retryAction = () => GetNumberOfAssessmentSessions(parserCallback, patientId, parent);

            if (activeLoadingPopup == null && !_suppressLoadingIndicator)
            {
                activeLoadingPopup = Instantiate(loadingPopupPrefab, parent);
                activeLoadingPopup.GetComponent<LoadingTextController>().BeginSequence();
            }

            Action onConnectionError = () => ShowLogoutRetryPopup(parent, retryAction);

            StartCoroutine(LocationPointer.databaseConnection.GetNumberOfAssessmentSessionsCoroutine(parserCallback, 
            onConnectionError, patientId, activeLoadingPopup));
        }

        /// <summary>
        /// Plain overload: a failure offers only the retry-only popup.
        /// </summary>
        public void ListAssessmentSessions(Action<string> parserCallback, string patientId, Transform parent)
        {
            Action retryAction = () => ListAssessmentSessions(parserCallback, patientId, parent);

            if (activeLoadingPopup == null && !_suppressLoadingIndicator)
            {
                activeLoadingPopup = Instantiate(loadingPopupPrefab, parent);
                activeLoadingPopup.GetComponent<LoadingTextController>().BeginSequence();
            }

            Action onConnectionError = () => ShowLogoutRetryPopup(parent, retryAction);

            StartCoroutine(LocationPointer.databaseConnection.ListAssessmentSessionsCoroutine(parserCallback, 
            onConnectionError, patientId, activeLoadingPopup));
        }
        /// <summary>
        /// Three-choice overload, mirroring the ListTherapySessions pair. Retry keeps onDiscard and
        /// onSkip attached.
        /// </summary>
        public void ListAssessmentSessions(Action<string> parserCallback, string patientId, Transform parent, Action onDiscard, Action onSkip)
        {
            Action retryAction = () => ListAssessmentSessions(parserCallback, patientId, parent, onDiscard, onSkip);

            if (activeLoadingPopup == null && !_suppressLoadingIndicator)
            {
                activeLoadingPopup = Instantiate(loadingPopupPrefab, parent);
                activeLoadingPopup.GetComponent<LoadingTextController>().BeginSequence();
            }

            Action onConnectionError = () => ShowDSRPopup(parent, retryAction, onDiscard, onSkip);

            StartCoroutine(LocationPointer.databaseConnection.ListAssessmentSessionsCoroutine(parserCallback, onConnectionError,
            patientId, activeLoadingPopup));
        }

        /// <summary>
        /// Loads one assessment session by its data id, and retries with the same id.
        /// </summary>
        public void GetCompleteAssessmentSession(Action<string> parserCallback, string dataId, Transform parent)
        {
            Action retryAction = () => GetCompleteAssessmentSession(parserCallback, dataId, parent);

            if (activeLoadingPopup == null && !_suppressLoadingIndicator)
            {
                activeLoadingPopup = Instantiate(loadingPopupPrefab, parent);
                activeLoadingPopup.GetComponent<LoadingTextController>().BeginSequence();
            }

            Action onConnectionError = () => ShowLogoutRetryPopup(parent, retryAction);

            StartCoroutine(LocationPointer.databaseConnection.GetCompleteAssessmentSessionCoroutine(parserCallback, onConnectionError, 
            dataId, activeLoadingPopup));
        }

        /// <summary>
        /// Three-choice overload of GetCompleteAssessmentSession.
        /// </summary>
        public void GetCompleteAssessmentSession(Action<string> parserCallback, string dataId, Transform parent, Action onDiscard, Action onSkip)
        {
            Action retryAction = () => GetCompleteAssessmentSession(parserCallback, dataId, parent, onDiscard, onSkip);

            if (activeLoadingPopup == null && !_suppressLoadingIndicator)
            {
                activeLoadingPopup = Instantiate(loadingPopupPrefab, parent);
                activeLoadingPopup.GetComponent<LoadingTextController>().BeginSequence();
            }

            Action onConnectionError = () => ShowDSRPopup(parent, retryAction, onDiscard, onSkip);

            StartCoroutine(LocationPointer.databaseConnection.GetCompleteAssessmentSessionCoroutine(parserCallback, onConnectionError,
            dataId, activeLoadingPopup));
        }

        /// <summary>
        /// resultHandler is a plain Action. It is the coroutine's completion callback and also the
        /// popup's discard action, so discarding after a failure continues the flow the same way a
        /// success does.
        /// </summary>
        public void CreateAssessmentSession(Action resultHandler, string patientID, string institutionID, string clinicianID, string assessmentScenario, 
            string dateTime, string resultJsonData, string rawJsonData, Transform parent)
        {
            Action retryAction = () => CreateAssessmentSession(resultHandler, patientID, institutionID, clinicianID, 
            assessmentScenario, dateTime, resultJsonData, rawJsonData, parent);

            if (activeLoadingPopup == null && !_suppressLoadingIndicator)
            {
                activeLoadingPopup = Instantiate(loadingPopupPrefab, parent);
                activeLoadingPopup.GetComponent<LoadingTextController>().BeginSequence(true);
            }

            // Retry re-sends every captured field, including both JSON strings.
            Action onConnectionError = () => ShowDiscardRetryPopup(parent, retryAction, resultHandler);

            StartCoroutine(LocationPointer.databaseConnection.CreateAssessmentSessionCoroutine(resultHandler, 
            onConnectionError, patientID, institutionID, clinicianID, assessmentScenario, dateTime, resultJsonData, rawJsonData, 
            activeLoadingPopup));
        }
        #endregion

        #region License
        public void GetDeviceLicense(Action<string> resultHandlerCallback, string uniqueDeviceId)
        {
            // The license and version requests create no loading popup and no retry popup. Any
            // failure handling is left to the coroutine.
            StartCoroutine(LocationPointer.databaseConnection.GetDeviceLicenseCoroutine(
                resultHandlerCallback, uniqueDeviceId));
        }
        
        public void GetLatestAppVersion(Action<string> resultHandlerCallback)
        {
            StartCoroutine(LocationPointer.databaseConnection.GetLatestAppVersionCoroutine(resultHandlerCallback));
        }

        public void UpdateDeviceVersion(Action<string> resultHandlerCallback, string uniqueDeviceId, string version)
        {
            // Takes neither a parent nor a retry action, so no popup can be shown from here.
            StartCoroutine(LocationPointer.databaseConnection.UpdateDeviceVersionCoroutine(resultHandlerCallback, uniqueDeviceId, version));
        }

        /// <summary>
        /// Write request: a failure offers discard, which runs onDiscard, or a retry with the same
        /// flag value.
        /// </summary>
        public void UpdateDeviceServiceFlag(Action<string> resultHandlerCallback, string uniqueDeviceId, bool serviceRequested, Transform parent, Action onDiscard)
        {
            Action retryAction = () => UpdateDeviceServiceFlag(resultHandlerCallback, uniqueDeviceId, serviceRequested, parent, onDiscard);

            if (activeLoadingPopup == null && !_suppressLoadingIndicator)
            {
                activeLoadingPopup = Instantiate(loadingPopupPrefab, parent);
                activeLoadingPopup.GetComponent<LoadingTextController>().BeginSequence(true);
            }

            Action onConnectionError = () => ShowDiscardRetryPopup(parent, retryAction, onDiscard);

            StartCoroutine(LocationPointer.databaseConnection.UpdateDeviceServiceFlagCoroutine(resultHandlerCallback,
            onConnectionError, 
            uniqueDeviceId, serviceRequested, 
            activeLoadingPopup));
        }
        #endregion

        public void CreateBugReport(Action<string> resultHandlerCallback, string uniqueDeviceId, string bugDescription, Transform parent)
        {
            // Retry re-sends the same description for the same device.
            Action retryAction = () => CreateBugReport(resultHandlerCallback, uniqueDeviceId, bugDescription, parent);

            if (activeLoadingPopup == null && !_suppressLoadingIndicator)
            {
                activeLoadingPopup = Instantiate(loadingPopupPrefab, parent);
                activeLoadingPopup.GetComponent<LoadingTextController>().BeginSequence(true);
            }

            // No discard action is given, so onDiscard takes its null default and Initialize
            // receives null for it.
            Action onConnectionError = () => ShowDiscardRetryPopup(parent, retryAction);
            StartCoroutine(LocationPointer.databaseConnection.CreateBugReportCoroutine(resultHandlerCallback, onConnectionError,
            uniqueDeviceId, bugDescription, activeLoadingPopup));
        }

    }
}
