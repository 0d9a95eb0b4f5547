/*
 * Enables the next and previous arrow buttons for a report page, and on a click asks the stored
 * report to show the neighbouring chart index.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Main.Reporting
{
    public class ReportNavigationArrows : MonoBehaviour
    {
        [SerializeField]
        private Button _arrowNext;
        [SerializeField]
        private Button _arrowPrevious;

        private int _currentIndex;
        private AssessmentReport _report;

        /// <summary>
        /// Call this before any arrow is used, because until then _report is null and clicks do
        /// nothing. finalIndex is the last valid index, so with currentIndex 0 and finalIndex 2
        /// only next is enabled.
        /// </summary>
        public void SetupAndDisplay(AssessmentReport report, int currentIndex, int finalIndex)
        {
            _report = report;
            _currentIndex = currentIndex;

            bool hasPrevious = _currentIndex > 0;
            bool hasNext = _currentIndex < finalIndex;

            _arrowPrevious.interactable = hasPrevious;
            _arrowNext.interactable = hasNext;
        }

        public void DisplayNext()
        {
            _report?.RetrieveAndDisplayChartData(_currentIndex + 1);
        }

        public void DisplayPrevious()
        {
            _report?.RetrieveAndDisplayChartData(_currentIndex - 1);
        }
    }
}
