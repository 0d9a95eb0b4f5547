/*
 * Fills one report panel for a single assessment result: a date label plus one text field per
 * result value, each followed by a localized unit. SetupObject stores the owning report,
 * configures the navigation arrows, then chooses a layout from the inspector-set assessment type
 * rather than from the payload. Every type except Stepping uses SetupGeneric, which prints each
 * value with one decimal. DestroyObject hands teardown back to the parent, so SetupObject must run
 * first.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;

namespace Main.Reporting
{
    public class AssessmentReportDisplayElement : MonoBehaviour
    {
        [SerializeField] private AssessmentType _assessmentType;
        [SerializeField] private TextMeshProUGUI _dateText;
        [SerializeField] private List<TextMeshProUGUI> _textFields;
        [SerializeField] private List<LocalizedString> _units;
        [SerializeField] private ReportNavigationArrows _navigationArrows;

        private AssessmentReport _parent;

        public void SetupObject(AssessmentReport parent, Assessments.NormalAssessmentPayload dataPayload, int currentIndex, int finalIndex)
        {
            _parent = parent;
            _navigationArrows.SetupAndDisplay(_parent, currentIndex, finalIndex);
            // The branch depends only on the serialized _assessmentType, so the same payload
            // renders differently on panels configured with different types.
            switch (_assessmentType)
            {
                case AssessmentType.mCTSIB:
                    SetupmCTSIB(dataPayload);
                    break;
                case AssessmentType.Symmetry:
                    SetupSymmetry(dataPayload);
                    break;
                case AssessmentType.Stepping:
                    SetupStepping(dataPayload);
                    break;
                case AssessmentType.FiveTimesSitToStand:
                    SetupFiveTimesSitToStand(dataPayload);
                    break;
                case AssessmentType.ROMCOP:
                    SetupROMCOP(dataPayload);
                    break;
                default:
                    Debug.LogError($"Unsupported assessment type: {_assessmentType}");
                    break;
            }
        }

        private void SetupmCTSIB(Assessments.NormalAssessmentPayload dataPayload)
        {
            SetupGeneric(dataPayload);
        }

        private void SetupSymmetry(Assessments.NormalAssessmentPayload dataPayload)
        {
            SetupGeneric(dataPayload);
        }

        private void SetupStepping(Assessments.NormalAssessmentPayload dataPayload)
        {
            // Fields, units and results are all capped to the shortest list; with 3 fields, 2
            // units and 4 results, only the first two fields are written and the third keeps its
            // previous text.
            int displayCount = Mathf.Min(_textFields.Count, _units.Count, dataPayload.results.Length);
            // With nothing to show, the date label is left untouched as well as the value fields.
            if (displayCount == 0)
            {
                Debug.LogError($"AssessmentReportDisplayElement {_assessmentType}: cannot display data");
                return;
            }

            _dateText.text = Control.StringFormatter.DateParser(dataPayload.startDateTime);
            if (displayCount >= 1)
            {
                // An empty LocalizedString yields an empty unit, leaving a trailing space such as
                // "12.3 ".
                string unit0 = _units[0].IsEmpty ? "" : _units[0].GetLocalizedString();
                _textFields[0].text = $"{dataPayload.results[0]:0.0} {unit0}";
            }

            if (displayCount >= 2)
            {
                string unit1 = _units[1].IsEmpty ? "" : _units[1].GetLocalizedString();
                // The "0" format rounds to a whole number, so 7.6 appears as "8", while the first
                // Stepping value keeps one decimal.
                _textFields[1].text = $"{dataPayload.results[1]:0} {unit1}";
            }

            if (displayCount >= 3)
            {
                string unit2 = _units[2].IsEmpty ? "" : _units[2].GetLocalizedString();
                _textFields[2].text = $"{dataPayload.results[2]:0} {unit2}";
            }
        }

        private void SetupFiveTimesSitToStand(Assessments.NormalAssessmentPayload dataPayload)
        {
            SetupGeneric(dataPayload);
        }

        private void SetupROMCOP(Assessments.NormalAssessmentPayload dataPayload)
        {
            SetupGeneric(dataPayload);
        }

        private void SetupGeneric(Assessments.NormalAssessmentPayload dataPayload)
        {
            // Uses the same shortest-list cap as SetupStepping, so a payload with more results
            // than fields is silently truncated.
            int displayCount = Mathf.Min(_textFields.Count, _units.Count, dataPayload.results.Length);
            if (displayCount == 0)
            {
                Debug.LogError($"AssessmentReportDisplayElement {_assessmentType}: cannot display data");
                return;
            }

            _dateText.text = Control.StringFormatter.DateParser(dataPayload.startDateTime);
            for (int i = 0; i < displayCount; i++)
            {
                string unit = _units[i].IsEmpty ? "" : _units[i].GetLocalizedString();
                _textFields[i].text = $"{dataPayload.results[i]:0.0} {unit}";
            }
        }

        public void DestroyObject()
        {
            // _parent is assigned only in SetupObject; calling this before setup dereferences a
            // null reference.
            _parent.DestroyAnalysisImages();
        }
    }
}
