/*
 * Shows the current patient's therapy programs as cards laid out two per column. Start and
 * RefreshLists ask the connection handler for the list, and ResultHandler receives it as one
 * string of tab-separated records, each made of pipe-separated fields. ResultHandler keeps the raw
 * records in currentTPs and builds the cards. CallSearch later rebuilds the cards from those
 * stored records, keeping only those whose second field contains the search text. Both builders
 * share _column and _columnCounter, clear the layout first, and reset the counter to -1 so the
 * first card opens a new column.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Main
{
    public class TherapyProgramList : MonoBehaviour
    {
        [SerializeField] private GameObject therapyProgram, therapyProgramColumn;
        [SerializeField] private GameObject _noTherapyProgrammsText;
        [SerializeField] private GameObject verticalTpLayout;
        [SerializeField] private TMP_InputField searchField;
        [SerializeField] private Button addTherapyProgramButton;

        /// <summary>
        /// Column objects created in the current build, and the index of the one cards go into; -1
        /// means no column yet, so the next card opens one.
        /// </summary>
        private List<GameObject> _column;
        private int _columnCounter = -1;
        /// <summary>
        /// Raw records from the last response; stays null until a response arrives, and CallSearch
        /// does nothing while it is null.
        /// </summary>
        private string[] currentTPs;
        [SerializeField] private GameObject loading;

        void Start()
        {
            if (loading != null) loading.SetActive(true);
            if (Control.LocationPointer.currentPatient != null && !string.IsNullOrEmpty(Control.LocationPointer.currentPatient.id))
            {
                // The request completes later through ResultHandler, which hides the loading
                // indicator. The grandparent transform is passed along too, so this object must
                // sit at least two levels deep.
                Control.LocationPointer.connectionTimeoutHandler.ListPatientPrograms(ResultHandler, Control.LocationPointer.currentPatient.id, transform.parent.parent);
                addTherapyProgramButton.interactable = true;
            }
            else
            {
                // Without a patient in offline mode no request is made and adding programs is
                // disabled; since currentTPs stays null, searching does nothing either.
                if (DBManager.IsOfflineModeActive)
                {
                    addTherapyProgramButton.interactable = false;
                    if (loading != null) loading.SetActive(false);
                }
                else {
                    Debug.LogError("TherapyProgramList.Start: Current patient or patient ID is null/empty. Cannot list programs.");
                    if (loading != null) loading.SetActive(false);
                }
            }
        }

        public void RefreshLists()
        {
            if (loading != null) loading.SetActive(true);
            // Unity's Destroy takes effect at the end of the frame; ResultHandler clears the
            // layout again when the new response arrives, so no old column outlives the refresh.
            if (verticalTpLayout != null)
            {
                foreach (Transform child in verticalTpLayout.transform) Destroy(child.gameObject);
            }
            _column?.Clear(); _columnCounter = -1;
            if (Control.LocationPointer.currentPatient != null && !string.IsNullOrEmpty(Control.LocationPointer.currentPatient.id))
            {
                Control.LocationPointer.connectionTimeoutHandler.ListPatientPrograms(ResultHandler, Control.LocationPointer.currentPatient.id, transform.parent.parent);
            }
            else
            {
                Debug.LogError("TherapyProgramList.RefreshLists: Current patient or patient ID is null/empty. Cannot list programs.");
                if (loading != null) loading.SetActive(false);
            }
        }
        private void ResultHandler(string result)
        {
            _noTherapyProgrammsText.SetActive(false);
            if (loading != null) loading.SetActive(false);
            // A blank response counts as no programs; storing an empty record array makes a later
            // search show the no-programs text too.
            if (string.IsNullOrWhiteSpace(result))
            {
                Debug.Log("TherapyProgramList.ResultHandler: Received null or empty result from server for patient programs.");
                currentTPs = new string[0];
                if (verticalTpLayout != null)
                {
                    foreach (Transform child in verticalTpLayout.transform) Destroy(child.gameObject);
                }
                _column = new List<GameObject>();
                _noTherapyProgrammsText.SetActive(true);
                return;
            }

            // Records are split on tabs; blank records, such as one after a trailing tab, are
            // skipped below and take no place in the column layout.
            string[] webResult = result.Split('\t');
            currentTPs = webResult;

            if (verticalTpLayout != null)
            {
                foreach (Transform child in verticalTpLayout.transform) Destroy(child.gameObject);
            }
            _column = new List<GameObject>();
            _columnCounter = -1;
            int entries = 0;

            for (int i = 0; i < webResult.Length; i++)
            {
                if (!string.IsNullOrWhiteSpace(webResult[i]))
                {
                    // A new column opens on every second non-blank entry. Five entries give three
                    // columns holding two, two and one cards.
                    if (entries++ % 2 == 0)
                    {
                        _columnCounter++;
                        if (therapyProgramColumn != null && verticalTpLayout != null)
                        {
                            _column.Add(Instantiate(therapyProgramColumn, verticalTpLayout.transform));
                        }
                        else
                        {
                            Debug.LogError("therapyProgramColumn or verticalTpLayout is not assigned in the Inspector.");
                            return;
                        }
                    }
                    string[] tpListElement = webResult[i].Split('|');
                    // Nine fields are passed to TherapyProgram in their order, and extra fields
                    // are ignored. Since the column is opened before this check, a short record
                    // still uses a card slot, so its column may hold fewer than two cards.
                    int expectedFields = 9;
                    if (tpListElement.Length < expectedFields)
                    {
                        Debug.LogError($"TherapyProgramList.ResultHandler: Malformed program data at webResult index {i}. Expected {expectedFields} fields, but got {tpListElement.Length}. Data: \"{webResult[i]}\"");
                        continue;
                    }

                    try
                    {
                        // _column and _columnCounter grow together above, so this only catches a
                        // mismatch between them.
                        if (_columnCounter < 0 || _columnCounter >= _column.Count) {
                            Debug.LogError($"TherapyProgramList.ResultHandler: _columnCounter is out of bounds. Skipping item at webResult index {i}.");
                            continue;
                        }
                        if (therapyProgram != null && _column[_columnCounter] != null)
                        {
                            GameObject newCardGO = Instantiate(therapyProgram, _column[_columnCounter].transform);
                            TherapyProgramButton newCard = newCardGO.GetComponent<TherapyProgramButton>();
                            if (newCard != null)
                            {
                                TherapyProgram program = new TherapyProgram(
                                tpListElement[0], tpListElement[1], tpListElement[2], tpListElement[3],
                                tpListElement[4], tpListElement[5], tpListElement[6], tpListElement[7],
                                tpListElement[8]);
                                newCard.SetData(program);
                            }
                            else
                            {
                                Debug.LogError($"TherapyProgram prefab does not have a TherapyProgramButton component. Card at webResult index {i}.");
                            }
                        }
                        else
                        {
                            Debug.LogError("therapyProgram prefab or current column is null. Cannot instantiate card.");
                        }
                    }
                    catch (System.Exception ex)
                    {
                        // A failure in one card is logged and the loop carries on with the next
                        // record.
                        Debug.LogError($"Error instantiating card at webResult index {i} for data \"{webResult[i]}\". Exception: {ex}");
                    }
                }
            }
        }

        /// <summary>
        /// Matching is a case-insensitive substring test on the second field. An empty search text
        /// matches every record, since IndexOf of an empty string returns 0, so clearing the field
        /// restores the full list.
        /// </summary>
        public void CallSearch()
        {
            _noTherapyProgrammsText.SetActive(false);
            if (verticalTpLayout == null || currentTPs == null) return;

            foreach (Transform child in verticalTpLayout.transform) Destroy(child.gameObject);
            _column = new List<GameObject>(); _columnCounter = -1;
            int cardsPlaced = 0;

            // The no-programs text appears only when there are no records at all, not when the
            // filter matches none.
            if (currentTPs.Length == 0)
            {
                _noTherapyProgrammsText.SetActive(true);
            }

            for (int i = 0; i < currentTPs.Length; i++)
            {
                if (string.IsNullOrWhiteSpace(currentTPs[i])) continue;

                // Records with fewer than two fields are skipped before matching, as they have no
                // second field to test.
                string[] tp = currentTPs[i].Split('|');
                if (tp.Length <= 1 || tp[1].IndexOf(searchField.text, System.StringComparison.OrdinalIgnoreCase) < 0)
                    continue; 

                // Columns here follow cardsPlaced, which rises only after a card is set up; a
                // match that fails after its column opened leaves that column empty, and the next
                // match opens another.
                if (cardsPlaced % 2 == 0)
                {
                    _columnCounter++;
                    // Without a column prefab the search stops, keeping the cards placed so far.
                    if (therapyProgramColumn != null)
                    {
                        _column.Add(Instantiate(therapyProgramColumn, verticalTpLayout.transform));
                    } else return;
                }

                int expectedFields = 9;
                if (tp.Length < expectedFields)
                {
                    Debug.LogError($"TherapyProgramList.CallSearch: Malformed program data at currentTPs index {i}. Expected {expectedFields} fields, got {tp.Length}. Data: \"{currentTPs[i]}\"");
                    continue; 
                }

                if (_columnCounter >= 0 && _columnCounter < _column.Count)
                {
                    try
                    {
                        if (therapyProgram != null && _column[_columnCounter] != null)
                        {
                            GameObject newCardGO = Instantiate(therapyProgram, _column[_columnCounter].transform);
                            TherapyProgramButton newCard = newCardGO.GetComponent<TherapyProgramButton>();
                            if (newCard != null)
                            {
                                TherapyProgram program = new TherapyProgram(
                                    tp[0], tp[1], tp[2], tp[3],
                                    tp[4], tp[5], tp[6], tp[7],
                                    tp[8]);
                                newCard.SetData(program);
                                cardsPlaced++;
                            }
                        }
                    }
                    catch (System.Exception ex)
                    {
                        Debug.LogError($"Error processing program data in CallSearch at index {i}: \"{currentTPs[i]}\". Exception: {ex}");
                        continue;
                    }
                }
            }
        }
    }
}
