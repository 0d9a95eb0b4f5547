/*
 * Displays a full limits-of-stability report page: a date label, navigation arrows, and one data
 * panel plus one graph per session. Sessions are matched by index, so _data[i], _graphs[i] and the
 * raw payload's session i must all exist for every processed session. The text panels are filled
 * immediately, and the graphs are filled after the end of the frame by a coroutine.
 */
using System.Collections;
using Assessments;
using TMPro;
using UnityEngine;

namespace Main.Reporting
{
    public class LimitsOfStabilityImages : MonoBehaviour
    {
        [SerializeField] private LimitsOfStabilityGraph[] _graphs;
        [SerializeField] private LimitsOfStabilityData[] _data;
        [SerializeField] private TextMeshProUGUI _dateText;
        [SerializeField] private ReportNavigationArrows _navigationArrows;

        private AssessmentReport _parent;

        public void SetupObject(AssessmentReport parent, LoSPayload dataPayload, LoSRawDataPayload rawDataPayload, int currentIndex, int finalIndex)
        {
            _parent = parent;
            SetDateText(dataPayload);
            _navigationArrows.SetupAndDisplay(_parent, currentIndex, finalIndex);
            // The coroutine runs on this MonoBehaviour, so it stops if this object is disabled or
            // destroyed before it finishes.
            StartCoroutine(PopulateDataAndGraphs(dataPayload, rawDataPayload));
        }

        private IEnumerator PopulateDataAndGraphs(LoSPayload dataPayload, LoSRawDataPayload rawDataPayload)
        {
            for (int i = 0; i < dataPayload.limitsSessions.Count; i++)
                _data[i].FillData(dataPayload.limitsSessions[i]);

            // The graphs begin filling only after the current frame ends, one end-of-frame after
            // the text panels are written.
            yield return new WaitForEndOfFrame();

            for (int i = 0; i < dataPayload.limitsSessions.Count; i++)
                _graphs[i].FillDataSlowly(dataPayload.limitsSessions[i], rawDataPayload.limitsSessions[i]);
        }

        public void DestroyObject()
        {
            _parent.DestroyAnalysisImages();
        }

        private void SetDateText(LoSPayload dataPayload)
        {
            // An empty or missing session list clears the date and logs a warning, but SetupObject
            // still goes on to set the arrows and start the coroutine.
            if (dataPayload.limitsSessions == null || dataPayload.limitsSessions.Count <= 0)
            {
                _dateText.text = string.Empty;
                Debug.LogWarning("LimitsOfStabilityImages: No startDateTime found in payload to display.");
                return;
            }

            // The date shown comes from the element returned by GetFirstElement, so later
            // sessions' dates are not displayed.
            System.DateTime dateTime = dataPayload.GetFirstElement().startDateTime;
            _dateText.text = Control.StringFormatter.DateParser(dateTime);
        }
    }
}
