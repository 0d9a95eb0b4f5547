/*
 * Lists the current patient's reports as buttons, three per column, and switches between therapy
 * and assessment reports with a dropdown. Start sets the dropdown from which session counts are
 * above zero, loads once, then subscribes to later changes. ChangeReportMode clears the layout and
 * asks the connection handler for therapy sessions (value 0) or assessment sessions (any other
 * value). TherapyParser or AssessmentParser then parses the reply and builds the grid. Each tile
 * is told which analysis menu to open next.
 */
using System.Collections.Generic;
using Control;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Lean.Gui;

namespace Main
{
    public class ReportsList : MonoBehaviour
    {
        private List<GameObject> _column;
        private int _columnCounter = -1;
        
        [SerializeField] private GameObject _report;
        [SerializeField] private GameObject _reportColumn;
        [SerializeField] private GameObject _verticalReportsLayout;
        [SerializeField] private GameObject loading;
        [SerializeField] private GameObject _reportFeedback;
        [SerializeField] private TMP_Dropdown reportMode;
        /// <summary>
        /// PlayerPrefs key holding the dropdown index the user last picked.
        /// </summary>
        private const string REPORT_MODE_PREF_KEY = "LastSelectedReportMode";


        private void Start() {
            int defaultModeIndex;

            // Only a patient with both kinds of sessions gets a switchable dropdown, restored from
            // PlayerPrefs with 1 (assessment) as the default. In every other case the dropdown is
            // locked: assessments only gives 1, therapies only gives 0, and neither gives 1.
            if (LocationPointer.currentPatient.assessmentSessionNumber > 0 &&
                LocationPointer.currentPatient.therapySessionNumber > 0) {
                defaultModeIndex = PlayerPrefs.GetInt(REPORT_MODE_PREF_KEY, 1);
            }
            else if (LocationPointer.currentPatient.assessmentSessionNumber > 0) {
                defaultModeIndex = 1; 
                reportMode.interactable = false;
            }
            else if (LocationPointer.currentPatient.therapySessionNumber > 0) {
                defaultModeIndex = 0;
                reportMode.interactable = false;
            }
            else {
                defaultModeIndex = 1;
                reportMode.interactable = false;
            }

            // The value is set before the listener below is added, so this initial choice is not
            // saved to PlayerPrefs. The one load comes from the explicit ChangeReportMode call.
            reportMode.value = defaultModeIndex;
            reportMode.RefreshShownValue();
            
            ChangeReportMode();
            

            // Each user change is saved first, then the list reloads.
            reportMode.onValueChanged.AddListener(delegate(int _) {
                SaveReportModePreference();
                ChangeReportMode();
            });
        }

        public void ChangeReportMode()
        {
            if (loading != null) loading.SetActive(true);

            foreach (Transform child in _verticalReportsLayout.transform) {
                Destroy(child.gameObject);
            }
            // _column is not reset here; each parser replaces it when it builds.
            _columnCounter = -1;

            // With no sessions of either kind, no request is made, the layout stays empty and only
            // the loading indicator is hidden.
            if (LocationPointer.currentPatient.assessmentSessionNumber > 0 || LocationPointer.currentPatient.therapySessionNumber > 0) {
                if (reportMode.value == 0) { 
                    LocationPointer.connectionTimeoutHandler.ListTherapySessions(TherapyParser, LocationPointer.currentPatient.id, LocationPointer.menuController.transform);
                } else { 
                    LocationPointer.connectionTimeoutHandler.ListAssessmentSessions(AssessmentParser, LocationPointer.currentPatient.id, LocationPointer.menuController.transform);
                }
            } else {
                loading.SetActive(false);
            }
        }

        private void SaveReportModePreference()
        {
            PlayerPrefs.SetInt(REPORT_MODE_PREF_KEY, reportMode.value);
            PlayerPrefs.Save(); 
        }
        
        /// <summary>
        /// Callback for ListTherapySessions. It clears the layout again before filling, so the grid
        /// holds only this reply's items, taken from GetTherapiesWithData with DeviceMode.None.
        /// </summary>
        private void TherapyParser(string webResult)
        {
            TherapyAnalysisResults therapyAnalysisResults = new TherapyAnalysisResults(webResult);

            if (loading != null)
            {
                loading.SetActive(false);
            }
        
            _column = new List<GameObject>();
            List<TherapyAnalysisElement> therapyAnalysisElementsList; 
            
            if (_verticalReportsLayout != null)
            {
                foreach (Transform child in _verticalReportsLayout.transform)
                {
                    Destroy(child.gameObject);
                }
            }
            
            therapyAnalysisElementsList = therapyAnalysisResults.GetTherapiesWithData(DeviceMode.None);
            
            _column = new List<GameObject>();
            _columnCounter = -1;
            for (int i = 0; i < therapyAnalysisElementsList.Count; i++)
            {
                // Columns start at indexes 0, 3, 6 and so on; for example, eight reports give
                // columns of 3, 3 and 2.
                if (i % 3 == 0)
                {
                    _columnCounter++;
                    _column.Add(Instantiate(_reportColumn, _verticalReportsLayout.transform));
                }
                    
                GameObject newReport = Instantiate(_report, _column[_columnCounter].transform);
                ReportButton reportButton = newReport.GetComponent<ReportButton>();
            
                // Assign needed data
                reportButton.SetData(therapyAnalysisElementsList[i]);
            
                ButtonController button = newReport.GetComponent<ButtonController>();
                // Sets the menu that this tile's ButtonController moves to, while
                // ReportButton.SelectReport passes along the element.
                button.nextMenu = MenusList.TherapyAnalysis;
            }
        }

        /// <summary>
        /// Callback for ListAssessmentSessions. An empty data list clears the layout and resets the
        /// column state, then returns before any column is made.
        /// </summary>
        private void AssessmentParser(string webResult)
        {
            AssessmentAnalysisResults assessmentAnalysisResults = new AssessmentAnalysisResults(webResult);

            if (loading != null)
            {
                loading.SetActive(false);
            }

            if (assessmentAnalysisResults.data.Count <= 0)
            {
                Debug.LogWarning("AssessmentParser: No assessments to parse.");
                if (_verticalReportsLayout != null)
                {
                    foreach (Transform child in _verticalReportsLayout.transform)
                    {
                        Destroy(child.gameObject);
                    }
                }

                if (_column != null)
                {
                    _column.Clear();
                }

                _columnCounter = -1;
                return;
            }

            if (_verticalReportsLayout != null)
            {
                foreach (Transform child in _verticalReportsLayout.transform)
                {
                    Destroy(child.gameObject);
                }
            }

            _column = new List<GameObject>();
            _columnCounter = -1;
            
            // The tiles come from GetAssessmentsWithData, not directly from the data list checked
            // above.
            List<AssessmentAnalysisElement> assessmentAnalysisElementsList = assessmentAnalysisResults.GetAssessmentsWithData();
            for (int i = 0; i < assessmentAnalysisElementsList.Count; i++)
            {
                if (i % 3 == 0)
                {
                    _columnCounter++;
                    _column.Add(Instantiate(_reportColumn, _verticalReportsLayout.transform));
                }
                    
                GameObject newReport = Instantiate(_report, _column[_columnCounter].transform);
                ReportButton reportButton = newReport.GetComponent<ReportButton>();
            
                // Assign needed data
                reportButton.SetData(assessmentAnalysisElementsList[i]);

                ButtonController button = newReport.GetComponent<ButtonController>();
                // Assessment tiles lead to the assessment analysis menu instead of the therapy
                // one.
                button.nextMenu = MenusList.AssessmentAnalysis;
            }
        }
    }
}
