using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;

namespace Main
{
    /// <summary>
    /// Builds the assessment grid, two cards per column, and filters it by localized name as the
    /// search text changes.
    /// </summary>
    public class AssessmentsList : MonoBehaviour
    {
        [SerializeField] private GameObject Assessment; // Prefab for a single therapy assessment
        [SerializeField] private GameObject AssessmentsColumn; // Prefab for a column in the grid
        [SerializeField] private GameObject verticalAsLayout; // Parent grid container

        [SerializeField] private TMP_InputField searchField; // Assign the Input Field (using TMP_InputField as it's common)
        private int _columnCounter = -1;
        private List<GameObject> _column;

        // Store assessment data and their localized names
        private List<AssessmentType> allAssessments;
        private Dictionary<string, string> assessmentIdToLocalizedName = new Dictionary<string, string>();


        void Start()
        {
            PopulateAssessmentsAndLocalizations();
            // The localized names are fetched synchronously first, so the dictionary is full
            // before the delayed display and the search listener exist.
            StartCoroutine(LoadAssessments()); // Coroutine starts after some time (0.1s).
        }

        /// <summary>
        /// The list order is the display order. Each entry needs a dictionary key below, or it
        /// never appears in search results.
        /// </summary>
        void PopulateAssessmentsAndLocalizations()
        {
            // 1. Populate your source data (List<AssessmentType>)
            allAssessments = new List<AssessmentType>
            {
                AssessmentType.Stabilometry,
                AssessmentType.LimitsOfStability,
                AssessmentType.mCTSIB,
                AssessmentType.Symmetry,
                AssessmentType.Stepping,
                AssessmentType.FiveTimesSitToStand,
                AssessmentType.ROMCOP
            };

            // 2. Populate your localization dictionary
            string tableName = "MivanixLanguagesTable";

            // Clear previous mappings if any (useful if you can change data at runtime)
            assessmentIdToLocalizedName.Clear();

            // Setup each assessment's localized name
            // We use the AssessmentType's string representation (e.g., "Stabilometry") as the key
            // in the dictionary that we search against.
            assessmentIdToLocalizedName[AssessmentType.Stabilometry.ToString()] =
                LocalizationSettings.StringDatabase.GetLocalizedString(tableName, "Assessment_Stabilometry",LocalizationSettings.SelectedLocale);

            // Names are read once for the locale selected at Start; a later locale change does not
            // refresh the search names.
            assessmentIdToLocalizedName[AssessmentType.LimitsOfStability.ToString()] =
                LocalizationSettings.StringDatabase.GetLocalizedString(tableName, "Assessment_LoS", LocalizationSettings.SelectedLocale);

            assessmentIdToLocalizedName[AssessmentType.mCTSIB.ToString()] =
                LocalizationSettings.StringDatabase.GetLocalizedString(tableName, "Assessment_mCTSIB", LocalizationSettings.SelectedLocale);

            assessmentIdToLocalizedName[AssessmentType.Symmetry.ToString()] =
                LocalizationSettings.StringDatabase.GetLocalizedString(tableName, "Assessment_Symmetry", LocalizationSettings.SelectedLocale);

            assessmentIdToLocalizedName[AssessmentType.Stepping.ToString()] =
                LocalizationSettings.StringDatabase.GetLocalizedString(tableName, "Assessment_Stepping", LocalizationSettings.SelectedLocale);

            assessmentIdToLocalizedName[AssessmentType.FiveTimesSitToStand.ToString()] =
                LocalizationSettings.StringDatabase.GetLocalizedString(tableName, "Assessment_5TSTS", LocalizationSettings.SelectedLocale);

            assessmentIdToLocalizedName[AssessmentType.ROMCOP.ToString()] =
                LocalizationSettings.StringDatabase.GetLocalizedString(tableName, "Assessment_ROMCOP", LocalizationSettings.SelectedLocale);
        }

        IEnumerator LoadAssessments()
        {
            yield return new WaitForSeconds(0.1f);

            DisplayAssessments(allAssessments); // Call the display method with all assessments

            // Add listener for when the text changes in the search field
            if (searchField != null)
            {
                // Clear previous listeners to avoid duplicates if Start is called multiple times (less likely for AssessmentsList)
                searchField.onValueChanged.RemoveAllListeners();
                // The argument is ignored; FilterAssessments reads searchField.text itself.
                searchField.onValueChanged.AddListener((string searchTerm) => FilterAssessments());
                // Perform an initial filter check in case the field is pre-populated
                if (!string.IsNullOrEmpty(searchField.text)){
                    FilterAssessments();
                }

            }
            else
            {
                 Debug.LogWarning("AssessmentsList: Search Input Field (TMP_InputField) is not assigned in the Inspector!");
            }
        }

        public void FilterAssessments()
        {
            // Ensure data and search field are available
            if (allAssessments == null || searchField == null || assessmentIdToLocalizedName == null)
            {
                Debug.LogWarning("AssessmentsList: Cannot perform search. Data or searchField is null.");
                return;
            }

            // An empty term matches everything, because Contains("") is true, so clearing the
            // field shows the full list again.
            string searchTerm = searchField.text.ToLower().Trim(); // Get search term, make it lowercase and remove spaces

            List<AssessmentType> filteredList = new List<AssessmentType>();

            // Iterate through all assessments, get their localized name, and check if it matches the search term
            foreach (var assessment in allAssessments)
            {
                string uniqueID = assessment.ToString(); // This is the key we used in the localization dictionary

                // An assessment with no dictionary entry is left out, not shown under its enum
                // name.
                if (assessmentIdToLocalizedName.TryGetValue(uniqueID, out string localizedName)) {
                     // Simple case-insensitive check: does the localized name contain the search term?
                     if (localizedName.ToLower().Contains(searchTerm)) {
                         filteredList.Add(assessment);
                     }
                }
            }

            // Pass the filtered list to the display method
            DisplayAssessments(filteredList);
        }

        // Takes an optional list of assessments to filter the display
        private void DisplayAssessments(List<AssessmentType> assessmentsToShow)
        {
            // If no list is provided (e.g., on initial load without search), use the full list
            if (assessmentsToShow == null) {
                 assessmentsToShow = allAssessments;
            }

            // Clear existing layout children if rebuilding the list dynamically (important for filtering)
            if (verticalAsLayout != null) {
                 // Iterate over the children of verticalAsLayout.transform
                 // The variable 'child' will implicitly be of type Transform due to the non-generic enumerator
                 foreach (object itemInLayout in verticalAsLayout.transform)
                 {
                     // Cast the Transform (child) to a GameObject to pass to Destroy
                     Destroy(((Transform)itemInLayout).gameObject);
                 }
            }

            // Initialize column list for dynamic instantiation
            _column = new List<GameObject>();
            _columnCounter = -1;

            // Instantiate cards for the filtered/all therapy assessments
            // Iterate through the list we decided to display
            for (int i = 0; i < assessmentsToShow.Count; i++)
            {
                // Create a new column at index divisible by 2
                if (i % 2 == 0) // Use 'i' as the loop variable
                {
                    _columnCounter++;
                    if (AssessmentsColumn != null && verticalAsLayout != null) {
                         _column.Add(Instantiate(AssessmentsColumn, verticalAsLayout.transform));
                    } else {
                         Debug.LogError("AssessmentsList: 'AssessmentsColumn' or 'verticalAsLayout' is not assigned in the Inspector. Cannot create UI columns.");
                         // Cards and columns already built stay in place; the remaining items are
                         // not shown.
                         return; // Exit if essential UI elements for layout are missing
                    }
                }

                // Ensure _columnCounter is valid before accessing the list
                if (_columnCounter < 0 || _columnCounter >= _column.Count || _column[_columnCounter] == null)
                {
                    Debug.LogError($"AssessmentsList: Invalid column index ({_columnCounter}) or column is null when trying to instantiate card for item at index {i}.");
                    continue; // Skip this item if column is invalid
                }

                try
                {
                    // Instantiate the card prefab into the current column
                    // IMPORTANT: Parent the card to the layout group (_column[_columnCounter].transform)
                    if (Assessment != null && _column[_columnCounter] != null) {
                        GameObject cardObj = Instantiate(Assessment, _column[_columnCounter].transform);

                        // Get the script component on the instantiated card object
                        AssessmentButton assessmentScript  = cardObj.GetComponent<AssessmentButton>();
                        if (assessmentScript  != null)
                        {
                            // Pass the data from the correct list using index 'i'
                            assessmentScript .SetData(assessmentsToShow[i]);
                        }
                        else
                        {
                            Debug.LogError($"AssessmentsList: 'Assessment' prefab is missing the 'AssessmentButton' component! Cannot set data for card at index {i}.");
                        }
                        // Runs even when the AssessmentButton component is missing. A missing
                        // Button throws, and the catch below logs it.
                        SetButtonScene(cardObj.GetComponent<Button>(), assessmentsToShow[i]); // Pass the data from the correct list using index 'i'
                    }
                    else {
                         Debug.LogError("AssessmentsList: 'Assessment' prefab or current column is null. Cannot instantiate card.");
                    }
                }
                catch (System.Exception ex)
                {
                    // Log specific error details for instantiation failures.
                    // Access the data from the correct list for the error log
                    Debug.LogError($"AssessmentsList: Error processing or instantiating assessment card at index {i} for data \"{assessmentsToShow[i]}\". Exception: {ex.Message}");

                    // Clean up if instantiation failed
                    // Check if the column is empty (contains no children at all, not just active ones) and remove if necessary
                    if (_column.Count > 0 && _columnCounter >= 0 && _columnCounter < _column.Count && _column[_columnCounter].transform.childCount == 0 && i % 2 == 0) // Use index 'i'
                    {
                         // Only an empty column just created for this item (i even) is removed.
                         Destroy(_column[_columnCounter]); // Destroy the empty column prefab instance
                         _column.RemoveAt(_columnCounter); // Remove from our list
                         _columnCounter--; // Decrement counter since we removed a column
                    }
                }
            }
        }

        // Assigns the scene to open when the button is clicked
        private void SetButtonScene(Button button, AssessmentType assessmentType)
        {
            // Get the scene name
            string sceneToOpen = Control.ScenarioInformation.GetAssessmentSceneName(assessmentType);

            // Add the listener
            button.onClick.AddListener(() => { OpenScene(sceneToOpen); });
        }

        private void OpenScene(string sceneName)
        {
            // The assessment scene is added on top of the menu scene, which stays loaded; the menu
            // camera is turned off first.
            Control.LocationPointer.menuController.EnableCamera(false);
            SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);
        }
    }
}
