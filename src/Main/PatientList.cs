/*
 * Shows the institution's patients as buttons, three per column, and narrows them with a search on
 * name or surname. Half a second after start, the screen asks the connection handler for the
 * patient list. The reply goes to HandlePatientList, which caches it in currentPatientList and
 * builds the grid. CallSearch later rebuilds the grid from that cached list without making a new
 * request, so the reply must have arrived first. Both paths share _column and _columnCounter and
 * reset them before filling.
 */
using System;
using System.Collections.Generic;
using Control;
using TMPro;
using UnityEngine;

namespace Main
{
    public class PatientList : MonoBehaviour
    {
        [SerializeField] private GameObject patient;
        [SerializeField] private GameObject patientColumn;
        [SerializeField] private GameObject _noPatientsText;
        [SerializeField] private GameObject verticalPatientsLayout;
        [SerializeField] private TMP_InputField searchField;
        [SerializeField] private GameObject loading;

        /// <summary>
        /// _column holds the columns made in the current fill, and _columnCounter indexes the last
        /// one. It starts at -1 so that the first increment points at index 0.
        /// </summary>
        private List<GameObject> _column;
        private int _columnCounter = -1;
        
        List<Patient> currentPatientList = null;

        // Start is called before the first frame update
        void Start()
        {
            // Invoke counts its delay in scaled time, so a time scale of zero would hold the
            // request back.
            Invoke(nameof(FillPatients), 0.5f);
        }

        // Listing all patients
        private void FillPatients()
        {
            LocationPointer.connectionTimeoutHandler.ListPatients(HandlePatientList, DBManager.institutionID, transform.parent.parent, "KNEQ0001");
        }

        /// <summary>
        /// Callback for ListPatients. It keeps the list for later searches, then lays out the grid
        /// and hides the loading indicator.
        /// </summary>
        private void HandlePatientList(List<Patient> patientList)
        {
            // Handle the list of patients
            loading.SetActive(false);
            currentPatientList = patientList;
            _column = new List<GameObject>();
            _columnCounter = -1;
            for (int i = 0; i < patientList.Count; i++)
            {
                // A new column starts at indexes 0, 3, 6 and so on, so each column holds up to
                // three buttons. For example, five patients give columns of 3 and 2.
                if (i % 3 == 0)
                {
                    _columnCounter++;
                    _column.Add(Instantiate(patientColumn, verticalPatientsLayout.transform));
                }
                GameObject newPatient = Instantiate(patient, _column[_columnCounter].transform);
                PatientButton patientButton = newPatient.GetComponent<PatientButton>();
                
                // Assign needed data
                patientButton.SetData(patientList[i]);
            }
            
            // Only shown when there are no patients
            _noPatientsText.SetActive(patientList.Count <= 0);
        }
        
        /// <summary>
        /// Rebuilds the grid from the cached list, keeping patients whose name or surname contains
        /// the search text, ignoring case. An empty search text matches every patient, because
        /// IndexOf with an empty string returns 0.
        /// </summary>
        public void CallSearch()
        {

            // Clear container
            foreach (Transform child in verticalPatientsLayout.transform)
            {
                Destroy(child.gameObject);
            }
            _column = new List<GameObject>();
            _columnCounter = -1;
            // matchCount counts only matches, so columns hold matches alone; seven matches give
            // columns of 3, 3 and 1.
            int matchCount = 0;
            for (int i = 0; i < currentPatientList.Count; i++)
            {
                // Check if search matches
                if (currentPatientList[i].name.IndexOf(searchField.text, StringComparison.OrdinalIgnoreCase) < 0 &&
                    currentPatientList[i].surname.IndexOf(searchField.text, StringComparison.OrdinalIgnoreCase) < 0)
                {
                    continue;
                }

                if (matchCount % 3 == 0)
                {
                    _columnCounter++;
                    _column.Add(Instantiate(patientColumn, verticalPatientsLayout.transform));
                }
                GameObject newPatient = Instantiate(patient, _column[_columnCounter].transform);
                PatientButton patientButton = newPatient.GetComponent<PatientButton>();
                
                // Assign needed data
                patientButton.SetData(currentPatientList[i]);
                matchCount++;
            }
            
            // Only should occur after the successful search change
            _noPatientsText.SetActive(matchCount <= 0);
        }
    }
}
