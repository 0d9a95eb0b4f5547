/*
 * Captures a symmetry session's date and its left and right values, taken from the first two
 * results of the session's NormalAssessmentPayload; any other payload type fails the cast.
 */
using System;
using Assessments;

namespace Main.Reporting
{
    [Serializable]
    public class SymmetryReportData
    {
        public string dateString;
        public float left;
        public float right;

        public SymmetryReportData(AssessmentAnalysisSessionResult element)
        {
            dateString = Control.StringFormatter.ReportDateParser(element.dateTime);
            left = ((NormalAssessmentPayload)element.resultPayload).results[0];
            right = ((NormalAssessmentPayload)element.resultPayload).results[1];
        }
    }
}
