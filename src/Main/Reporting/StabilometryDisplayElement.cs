/*
 * Shows one stabilometry assessment from a report: four test conditions, solid or soft surface
 * with eyes open or closed, each with a time label, a data panel and a graph. SetupObject fills
 * the date and the navigation arrows at once, then a coroutine fills the labels and panels, waits
 * 0.4 s and starts the graphs drawing. Each condition is handled only when its payload entry is
 * non-null. The summary and raw payloads are checked separately, so a condition can show numbers
 * without a graph, or the reverse.
 */
using System.Collections;
using Assessments;
using Control;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Settings;

namespace Main.Reporting
{
    public class StabilometryDisplayElement : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _dateText;
        [SerializeField] private TextMeshProUGUI _solidSurfaceEyesOpenTime;
        [SerializeField] private TextMeshProUGUI _solidSurfaceEyesClosedTime;
        [SerializeField] private TextMeshProUGUI _softSurfaceEyesOpenTime;
        [SerializeField] private TextMeshProUGUI _softdSurfaceEyesClosedTime;

        [SerializeField] private StabilometryData _solidSurfaceEyesOpenData;
        [SerializeField] private StabilometryData _solidSurfaceEyesClosedData;
        [SerializeField] private StabilometryData _softSurfaceEyesOpenData;
        [SerializeField] private StabilometryData _softdSurfaceEyesClosedData;

        [SerializeField] private StabilometryGraph _solidSurfaceEyesOpenGraph;
        [SerializeField] private StabilometryGraph _solidSurfaceEyesClosedGraph;
        [SerializeField] private StabilometryGraph _softSurfaceEyesOpenGraph;
        [SerializeField] private StabilometryGraph _softdSurfaceEyesClosedGraph;

        [SerializeField] private ReportNavigationArrows _navigationArrows;

        /// <summary>
        /// Set in SetupObject; DestroyObject relies on it, so it must not run first.
        /// </summary>
        private AssessmentReport _parent;

        public void SetupObject(AssessmentReport parent, StabilometryPayload dataPayload, StabilometryRawDataPayload rawDataPayload, int currentIndex, int finalIndex)
        {
            _parent = parent;
            SetDateText(dataPayload);
            // currentIndex and finalIndex are passed unchanged to the arrows, together with the
            // parent report.
            _navigationArrows.SetupAndDisplay(_parent, currentIndex, finalIndex);
            // Started as a coroutine so that the 0.4 s delay does not block setup.
            StartCoroutine(PopulateDataAndGraphs(dataPayload, rawDataPayload));
        }

        private IEnumerator PopulateDataAndGraphs(StabilometryPayload dataPayload, StabilometryRawDataPayload rawDataPayload)
        {
            // In this part we asign the time of the test and the data
            // to display it in the screen.
            if (dataPayload.SolidSurfaceEyesOpen != null)
            {
                SetTimeText(_solidSurfaceEyesOpenTime, dataPayload.SolidSurfaceEyesOpen);
                _solidSurfaceEyesOpenData.FillData(dataPayload.SolidSurfaceEyesOpen);
            }
            if (dataPayload.SolidSurfaceEyesClosed != null)
            {
                SetTimeText(_solidSurfaceEyesClosedTime, dataPayload.SolidSurfaceEyesClosed);
                _solidSurfaceEyesClosedData.FillData(dataPayload.SolidSurfaceEyesClosed);
            }
            if (dataPayload.SoftSurfaceEyesOpen != null)
            {
                SetTimeText(_softSurfaceEyesOpenTime, dataPayload.SoftSurfaceEyesOpen);
                _softSurfaceEyesOpenData.FillData(dataPayload.SoftSurfaceEyesOpen);
            }
            if (dataPayload.SoftSurfaceEyesClosed != null)
            {
                SetTimeText(_softdSurfaceEyesClosedTime, dataPayload.SoftSurfaceEyesClosed);
                _softdSurfaceEyesClosedData.FillData(dataPayload.SoftSurfaceEyesClosed);
            }

            // A scaled wait that counts game time, so with Time.timeScale at 0 the graphs would
            // not start.
            yield return new WaitForSeconds(0.4f);
            // In this part we asign the raw data
            // to paint it in the graphs in the screen.
            if (rawDataPayload.SolidSurfaceEyesOpen != null)
            {
                _solidSurfaceEyesOpenGraph.FillDataSlowly(rawDataPayload.SolidSurfaceEyesOpen);
            }
            if (rawDataPayload.SolidSurfaceEyesClosed != null)
            {
                _solidSurfaceEyesClosedGraph.FillDataSlowly(rawDataPayload.SolidSurfaceEyesClosed);
            }
            if (rawDataPayload.SoftSurfaceEyesOpen != null)
            {
                _softSurfaceEyesOpenGraph.FillDataSlowly(rawDataPayload.SoftSurfaceEyesOpen);
            }
            if (rawDataPayload.SoftSurfaceEyesClosed != null)
            {
                _softdSurfaceEyesClosedGraph.FillDataSlowly(rawDataPayload.SoftSurfaceEyesClosed);
            }
        }

        private void SetTimeText(TextMeshProUGUI text, StabilometryPayloadElement payloadElement)
        {
            // Activated only here, so the labels of conditions missing from the payload keep
            // whatever visibility they had in the scene.
            text.gameObject.SetActive(true);
            // Index 5 of results and index 2 of parameters are shown as seconds; both must be long
            // enough, or this throws.
            float seconds = payloadElement.results[5];
            float max = payloadElement.parameters[2];
            string secondsText = LocalizationSettings.StringDatabase.GetTable("MivanixLanguagesTable").GetEntry("Result_Value_Seconds").GetLocalizedString();
            // F0 rounds to whole seconds, so 27.6 and 30 give "28", the suffix, "/30" and the
            // suffix again, with the suffix taken from the localized table entry.
            text.text = $"{seconds:F0}{secondsText}/{max:F0}{secondsText}";
        }

        public void DestroyObject()
        {
            _parent.DestroyAnalysisImages();
        }

        /// <summary>
        /// Uses the start time of the first condition present, in the order solid open, solid
        /// closed, soft open, soft closed; with none present, the label is cleared and a warning is
        /// logged.
        /// </summary>
        private void SetDateText(StabilometryPayload dataPayload)
        {
            System.DateTime startDateTimeValue;
            if (dataPayload.SolidSurfaceEyesOpen != null)
            {
                startDateTimeValue = dataPayload.SolidSurfaceEyesOpen.startDateTime;
            }
            else if (dataPayload.SolidSurfaceEyesClosed != null)
            {
                startDateTimeValue = dataPayload.SolidSurfaceEyesClosed.startDateTime;
            }
            else if (dataPayload.SoftSurfaceEyesOpen != null)
            {
                startDateTimeValue = dataPayload.SoftSurfaceEyesOpen.startDateTime;
            }
            else if (dataPayload.SoftSurfaceEyesClosed != null)
            {
                startDateTimeValue = dataPayload.SoftSurfaceEyesClosed.startDateTime;
            }
            else
            {
                _dateText.text = string.Empty;
                Debug.LogWarning("StabilometryDisplayElement: No startDateTime found in payload to display.");
                return;
            }
            _dateText.text = Control.StringFormatter.DateParser(startDateTimeValue);
        }
    }
}
