using System;
using System.Collections;
using System.Collections.Generic;
using Main;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace Control
{
    /// <summary>
    /// The server calls behind ConnectionTimeoutHandler. Each coroutine posts a form to
    /// baseUrl + "mivanix/&lt;name&gt;.php". On a connection failure or timeout it calls the failure
    /// Action (or, for the calls without one, the result handler with null); otherwise it hands
    /// the reply to the result handler. The loading popup it was given is destroyed either way.
    /// </summary>
    public class DatabaseConnection : MonoBehaviour
    {
        /// <summary>Scene setting: the address of the web backend, ending in "/api/".</summary>
        [SerializeField] private string baseUrl = "https://api.vendor.example/api/";

        private const int RequestTimeoutSeconds = 10;
        /// <summary>How often TrySendApiRequestNTimes tries before it gives up.</summary>
        private const int RequestAttempts = 3;

        private void Awake()
        {
            LocationPointer.databaseConnection = this;
        }

        #region Clinician

        /// <summary>
        /// Reply: {"ok":true,"payload":{id, username, name, surname, institution_id,
        /// institution_name}} fills the session fields of DBManager and reports null (success);
        /// {"ok":false,"error":text} reports the text. Any other reply is reported as it is.
        /// </summary>
        public IEnumerator AuthenticateClinicianCoroutine(Clinician clinician, GameObject loadingPopup, Action<string> resultHandler, Action onConnectionError)
        {
            WWWForm form = new WWWForm();
            AddField(form, "username", clinician.username);
            AddField(form, "password", clinician.password);

            yield return Send("authenticate_clinician", form, loadingPopup,
                reply => resultHandler?.Invoke(ReadClinicianLogin(reply)), onConnectionError);
        }

        /// <summary>Reply: "0" when the clinician exists, "No clinicians found!" when not.</summary>
        public IEnumerator DoesClinicianExistCoroutine(Clinician clinician, string institutionId, Action<string> resultHandler, Action onConnectionError)
        {
            WWWForm form = new WWWForm();
            AddField(form, "username", clinician.username);
            AddField(form, "institution_id", institutionId);

            yield return Send("does_clinician_exist", form, null, resultHandler, onConnectionError);
        }

        /// <summary>
        /// Reply: "0", "User already exists!" or "Username, password, and institution ID are
        /// required".
        /// </summary>
        public IEnumerator CreateClinicianCoroutine(Action<string> resultHandler, Action onConnectionError, Clinician clinician, string institutionId, GameObject loadingPopup)
        {
            WWWForm form = new WWWForm();
            AddField(form, "name", clinician.name);
            AddField(form, "surname", clinician.surname);
            AddField(form, "title", clinician.title);
            AddField(form, "institution", clinician.institution);
            AddField(form, "username", clinician.username);
            AddField(form, "password", clinician.password);
            AddField(form, "institution_id", institutionId);

            yield return Send("create_clinician", form, loadingPopup, resultHandler, onConnectionError);
        }

        #endregion

        /// <summary>
        /// Posts the form to baseUrl + apiPath, trying again after a connection failure. When every
        /// attempt fails, the result handler gets null.
        /// </summary>
        public IEnumerator TrySendApiRequestNTimes(string apiPath, WWWForm form, Action<string> resultHandler, string requestName)
        {
            for (int attempt = 1; attempt <= RequestAttempts; attempt++)
            {
                using (UnityWebRequest request = UnityWebRequest.Post(baseUrl + apiPath, form))
                {
                    request.timeout = RequestTimeoutSeconds;
                    yield return request.SendWebRequest();

                    if (request.result != UnityWebRequest.Result.ConnectionError)
                    {
                        resultHandler?.Invoke(request.downloadHandler.text);
                        yield break;
                    }
                    Debug.LogWarning(requestName + ": attempt " + attempt + " of " + RequestAttempts + " failed: " + request.error);
                }
            }
            resultHandler?.Invoke(null);
        }

        #region Patient

        /// <summary>Reply: "0", or an error text that the screen shows as it is.</summary>
        public IEnumerator CreatePatientCoroutine(Action<string> resultHandler, Action onConnectionError, Patient patient, string institutionId, GameObject loadingPopup)
        {
            WWWForm form = GetPatientForm(patient);
            AddField(form, "institution_id", institutionId);

            yield return Send("create_patient", form, loadingPopup, resultHandler, onConnectionError);
        }

        /// <summary>Reply: "0".</summary>
        public IEnumerator UpdatePatientCoroutine(Action<string> resultHandler, Action onConnectionError, Patient patient, GameObject loadingPopup)
        {
            WWWForm form = GetPatientForm(patient);
            AddField(form, "id", patient.id);

            yield return Send("update_patient", form, loadingPopup, resultHandler, onConnectionError);
        }

        /// <summary>Reply: "0".</summary>
        public IEnumerator DeletePatientCoroutine(Action<string> resultHandler, Action onConnectionError, string patientId, GameObject loadingPopup)
        {
            WWWForm form = new WWWForm();
            AddField(form, "id", patientId);

            yield return Send("delete_patient", form, loadingPopup, resultHandler, onConnectionError);
        }

        /// <summary>
        /// Reply: {"ok":true,"payload":[{id, name, surname, date, gender, height, injury, notes}]}.
        /// The list handed on is never null; it is empty when the reply holds no patients.
        /// </summary>
        public IEnumerator ListPatientsCoroutine(Action<List<Patient>> resultHandler, Action onConnectionError, string institutionId, string medicalDeviceProfileIdFilter, GameObject loadingPopup)
        {
            WWWForm form = new WWWForm();
            AddField(form, "institution_id", institutionId);
            AddField(form, "medical_device_profile_id", medicalDeviceProfileIdFilter);

            yield return Send("list_patients", form, loadingPopup, reply =>
            {
                List<Patient> patients = ReadPayload<List<Patient>>(reply);
                resultHandler?.Invoke(patients ?? new List<Patient>());
            }, onConnectionError);
        }

        #endregion

        /// <summary>
        /// Reply: {"ok":true,"payload":{id, name, address, country}}. The institution is kept in
        /// DBManager.completeInstitutionData for the reports; null when the reply holds none.
        /// </summary>
        public IEnumerator GetInstitutionInformationCoroutine(Action<Institution> resultHandler, Action onConnectionError, string institutionId, GameObject loadingPopup)
        {
            WWWForm form = new WWWForm();
            AddField(form, "institution_id", institutionId);

            yield return Send("get_institution_information", form, loadingPopup, reply =>
            {
                Institution institution = ReadPayload<Institution>(reply);
                DBManager.completeInstitutionData = institution;
                resultHandler?.Invoke(institution);
            }, onConnectionError);
        }

        #region TherapyProgram

        /// <summary>
        /// Reply: the programmes separated by tabs, each
        /// id|name|scenarios|difficulties|times|secondSettings|mivanixMode|random|pause; empty when
        /// there are none.
        /// </summary>
        public IEnumerator ListPatientProgramsCoroutine(Action<string> resultHandler, Action onConnectionError, string patientId, GameObject loadingPopup)
        {
            WWWForm form = new WWWForm();
            AddField(form, "patient_id", patientId);

            yield return Send("list_patient_programs", form, loadingPopup, resultHandler, onConnectionError);
        }

        /// <summary>Reply: "0", or "no changes made" when the stored programme is the same.</summary>
        public IEnumerator UpdatePatientProgramCoroutine(Action<string> resultHandler, Action onConnectionError, TherapyProgram program, GameObject loadingPopup)
        {
            WWWForm form = GetProgramForm(program);
            AddField(form, "id", program.id);

            yield return Send("update_patient_program", form, loadingPopup, resultHandler, onConnectionError);
        }

        /// <summary>Reply: "0".</summary>
        public IEnumerator DeletePatientProgramCoroutine(Action<string> resultHandler, Action onConnectionError, string programId, GameObject loadingPopup)
        {
            WWWForm form = new WWWForm();
            AddField(form, "id", programId);

            yield return Send("delete_patient_program", form, loadingPopup, resultHandler, onConnectionError);
        }

        /// <summary>Reply: the new programme's id.</summary>
        public IEnumerator CreatePatientProgramCoroutine(Action<string> resultHandler, Action onConnectionError, string patientId, TherapyProgram program, GameObject loadingPopup)
        {
            WWWForm form = GetProgramForm(program);
            AddField(form, "patient_id", patientId);

            yield return Send("create_patient_program", form, loadingPopup, resultHandler, onConnectionError);
        }

        #endregion

        #region TherapySession

        /// <summary>Posts SessionResult.GetForm(). There is no result handler; the reply is "0".</summary>
        public IEnumerator CreateTherapySessionCoroutine(SessionResult result, Action onConnectionError, GameObject loadingPopup)
        {
            WWWForm form = result.GetForm();

            yield return Send("create_therapy_session", form, loadingPopup, reply =>
            {
                if (reply != "0")
                {
                    Debug.LogWarning("CreateTherapySession: the server replied " + reply);
                }
            }, onConnectionError);
        }

        /// <summary>Reply: the number of therapy sessions as plain text.</summary>
        public IEnumerator GetNumberOfTherapySessionsCoroutine(Action<string> resultHandler, Action onConnectionError, string patientId, GameObject loadingPopup)
        {
            WWWForm form = new WWWForm();
            AddField(form, "patient_id", patientId);

            yield return Send("get_number_of_therapy_sessions", form, loadingPopup, resultHandler, onConnectionError);
        }

        /// <summary>
        /// Reply: difficulty|secondSetting|timeSet|mivanixMode|romX|romY of the latest session of
        /// this scenario in this mode, or empty when there is none. A reply that does not parse is
        /// handed on as null, like no session.
        /// </summary>
        public IEnumerator GetLastTherapySessionForROMCoroutine(Action<ROMSessionResult> resultHandler, Action onConnectionError, string patientId, TherapyScenarios scenario, DeviceMode mivanixMode, GameObject loadingPopup)
        {
            WWWForm form = new WWWForm();
            AddField(form, "patient_id", patientId);
            AddField(form, "scenario_id", ((int)scenario).ToString());
            AddField(form, "mivanix_mode", ((int)mivanixMode).ToString());

            yield return Send("get_last_therapy_session_for_rom", form, loadingPopup, reply =>
            {
                ROMSessionResult lastSession = null;
                if (!string.IsNullOrWhiteSpace(reply))
                {
                    try
                    {
                        lastSession = new ROMSessionResult(reply.Trim());
                    }
                    catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is OverflowException)
                    {
                        Debug.LogWarning("GetLastTherapySessionForROM: reply not understood: " + reply);
                    }
                }
                resultHandler?.Invoke(lastSession);
            }, onConnectionError);
        }

        /// <summary>
        /// Reply: {"ok":true,"payload":"rec\trec..."}, each record the 14 fields of
        /// SessionResult.TryParseWebresultFormat, oldest first.
        /// </summary>
        public IEnumerator ListTherapySessionsCoroutine(Action<string> resultHandler, Action onConnectionError, string patientId, GameObject loadingPopup)
        {
            WWWForm form = new WWWForm();
            AddField(form, "patient_id", patientId);

            yield return Send("list_therapy_sessions", form, loadingPopup, resultHandler, onConnectionError);
        }

        #endregion

        #region AssessmentSessions

        /// <summary>Reply: the number of assessment sessions as plain text.</summary>
        public IEnumerator GetNumberOfAssessmentSessionsCoroutine(Action<string> resultHandler, Action onConnectionError, string patientId, GameObject loadingPopup)
        {
            WWWForm form = new WWWForm();
            AddField(form, "patient_id", patientId);

            yield return Send("get_number_of_assessment_sessions", form, loadingPopup, resultHandler, onConnectionError);
        }

        /// <summary>
        /// Reply: {"ok":true,"payload":"rec\trec..."}, each record
        /// id|patient|institution|clinician|type|yyyy-MM-dd HH:mm:ss|resultJson, oldest first.
        /// </summary>
        public IEnumerator ListAssessmentSessionsCoroutine(Action<string> resultHandler, Action onConnectionError, string patientId, GameObject loadingPopup)
        {
            WWWForm form = new WWWForm();
            AddField(form, "patient_id", patientId);

            yield return Send("list_assessment_sessions", form, loadingPopup, resultHandler, onConnectionError);
        }

        /// <summary>Reply: {"ok":true,"payload":resultJson,"rawPayload":rawJson}, both as JSON strings.</summary>
        public IEnumerator GetCompleteAssessmentSessionCoroutine(Action<string> resultHandler, Action onConnectionError, string dataId, GameObject loadingPopup)
        {
            WWWForm form = new WWWForm();
            AddField(form, "id", dataId);

            yield return Send("get_complete_assessment_session", form, loadingPopup, resultHandler, onConnectionError);
        }

        /// <summary>Stores one assessment; resultHandler runs once the server has answered.</summary>
        public IEnumerator CreateAssessmentSessionCoroutine(Action resultHandler, Action onConnectionError, string patientID, string institutionID, string clinicianID,
            string assessmentScenario, string dateTime, string resultJsonData, string rawJsonData, GameObject loadingPopup)
        {
            WWWForm form = new WWWForm();
            AddField(form, "patient_id", patientID);
            AddField(form, "institution_id", institutionID);
            AddField(form, "clinician_id", clinicianID);
            AddField(form, "assessment_type", assessmentScenario);
            AddField(form, "date_time", dateTime);
            AddField(form, "result_json", resultJsonData);
            AddField(form, "raw_json", rawJsonData);

            yield return Send("create_assessment_session", form, loadingPopup, reply =>
            {
                if (reply != "0")
                {
                    Debug.LogWarning("CreateAssessmentSession: the server replied " + reply);
                }
                resultHandler?.Invoke();
            }, onConnectionError);
        }

        #endregion

        #region License

        /// <summary>
        /// Reply: {"ok":true,"payload":{expiry_date, institution_id, institution_name}} or
        /// {"ok":false,"error":text}; null when the server cannot be reached.
        /// </summary>
        public IEnumerator GetDeviceLicenseCoroutine(Action<string> resultHandler, string uniqueDeviceId)
        {
            WWWForm form = new WWWForm();
            AddField(form, "unique_device_id", uniqueDeviceId);

            yield return Send("get_device_license", form, null, resultHandler, () => resultHandler?.Invoke(null));
        }

        /// <summary>Reply: {"ok":true,"payload":{version, download_link}}; null when the server cannot be reached.</summary>
        public IEnumerator GetLatestAppVersionCoroutine(Action<string> resultHandler)
        {
            WWWForm form = new WWWForm();

            yield return Send("get_latest_app_version", form, null, resultHandler, () => resultHandler?.Invoke(null));
        }

        /// <summary>Reply: "0"; null when the server cannot be reached.</summary>
        public IEnumerator UpdateDeviceVersionCoroutine(Action<string> resultHandler, string uniqueDeviceId, string version)
        {
            WWWForm form = new WWWForm();
            AddField(form, "unique_device_id", uniqueDeviceId);
            AddField(form, "version", version);

            yield return Send("update_device_version", form, null, resultHandler, () => resultHandler?.Invoke(null));
        }

        /// <summary>Reply: "0".</summary>
        public IEnumerator UpdateDeviceServiceFlagCoroutine(Action<string> resultHandler, Action onConnectionError, string uniqueDeviceId, bool serviceRequested, GameObject loadingPopup)
        {
            WWWForm form = new WWWForm();
            AddField(form, "unique_device_id", uniqueDeviceId);
            AddField(form, "service_requested", serviceRequested ? "1" : "0");

            yield return Send("update_device_service_flag", form, loadingPopup, resultHandler, onConnectionError);
        }

        #endregion

        /// <summary>Reply: "0".</summary>
        public IEnumerator CreateBugReportCoroutine(Action<string> resultHandler, Action onConnectionError, string uniqueDeviceId, string bugDescription, GameObject loadingPopup)
        {
            WWWForm form = new WWWForm();
            AddField(form, "unique_device_id", uniqueDeviceId);
            AddField(form, "description", bugDescription);

            yield return Send("create_bug_report", form, loadingPopup, resultHandler, onConnectionError);
        }

        /// <summary>
        /// Posts the form to baseUrl + "mivanix/" + endpoint + ".php" and waits for the answer. The
        /// loading popup is destroyed first; then a connection failure or timeout calls
        /// onConnectionError, and any answer (an HTTP error page too) goes to onReply.
        /// </summary>
        private IEnumerator Send(string endpoint, WWWForm form, GameObject loadingPopup, Action<string> onReply, Action onConnectionError)
        {
            using (UnityWebRequest request = UnityWebRequest.Post(baseUrl + "mivanix/" + endpoint + ".php", form))
            {
                request.timeout = RequestTimeoutSeconds;
                yield return request.SendWebRequest();

                if (loadingPopup != null)
                {
                    Destroy(loadingPopup);
                }

                if (request.result == UnityWebRequest.Result.ConnectionError)
                {
                    Debug.LogWarning(endpoint + ": " + request.error);
                    onConnectionError?.Invoke();
                }
                else
                {
                    onReply?.Invoke(request.downloadHandler.text);
                }
            }
        }

        /// <summary>
        /// WWWForm.AddField does not take null, so a missing value goes out empty and the server
        /// answers with its "required" text.
        /// </summary>
        private static void AddField(WWWForm form, string fieldName, string value)
        {
            form.AddField(fieldName, value ?? "");
        }

        private static WWWForm GetPatientForm(Patient patient)
        {
            WWWForm form = new WWWForm();
            AddField(form, "name", patient.name);
            AddField(form, "surname", patient.surname);
            AddField(form, "date", patient.date);
            AddField(form, "gender", patient.gender);
            AddField(form, "height", patient.height);
            AddField(form, "injury", patient.injury);
            AddField(form, "notes", patient.notes);
            return form;
        }

        /// <summary>The lists go out in the programme list's own format, random and pause as "1"/"0".</summary>
        private static WWWForm GetProgramForm(TherapyProgram program)
        {
            WWWForm form = new WWWForm();
            AddField(form, "name", program.tName);
            AddField(form, "scenarios", program.GetScenariosAsString());
            AddField(form, "difficulties", program.GetDifficultiesAsString());
            AddField(form, "times", program.GetTimesAsString());
            AddField(form, "second_settings", program.GetSecondarySettingsAsString());
            AddField(form, "mivanix_mode", program.mivanixMode);
            AddField(form, "random", program.random ? "1" : "0");
            AddField(form, "pause", program.pause ? "1" : "0");
            return form;
        }

        /// <summary>
        /// The payload of an {"ok":true,"payload":...} reply as a T; null for ok false or a reply
        /// that is not such JSON.
        /// </summary>
        private static T ReadPayload<T>(string reply) where T : class
        {
            try
            {
                JObject json = JObject.Parse(reply);
                return (bool?)json["ok"] == true ? json["payload"]?.ToObject<T>() : null;
            }
            catch (Exception e) when (e is Newtonsoft.Json.JsonException || e is ArgumentException || e is InvalidCastException || e is FormatException)
            {
                Debug.LogWarning("Reply not understood: " + reply);
                return null;
            }
        }

        /// <summary>
        /// Fills the DBManager session fields from a log-in reply and gives null, or gives the
        /// reply's error text. A reply that is not the JSON envelope is given back as it is, so
        /// that it never reads as success.
        /// </summary>
        private static string ReadClinicianLogin(string reply)
        {
            try
            {
                JObject json = JObject.Parse(reply);
                if ((bool?)json["ok"] == true && json["payload"] is JObject clinician)
                {
                    DBManager.clinicianID = (string)clinician["id"];
                    DBManager.username = (string)clinician["username"];
                    DBManager.name = (string)clinician["name"];
                    DBManager.surname = (string)clinician["surname"];
                    DBManager.institutionID = (string)clinician["institution_id"];
                    DBManager.institutionName = (string)clinician["institution_name"];
                    return null;
                }
                return (string)json["error"] ?? reply;
            }
            catch (Exception e) when (e is Newtonsoft.Json.JsonException || e is ArgumentException || e is InvalidCastException || e is FormatException)
            {
                // Not the JSON envelope, e.g. a PHP error page.
                return string.IsNullOrEmpty(reply) ? "Empty reply from the server" : reply;
            }
        }
    }
}
