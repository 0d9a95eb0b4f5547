/*
 * Turns a stabilometry assessment session into report text. StabilometryReportData casts the
 * session payload to a stabilometry payload and builds one element per eye/surface condition. A
 * condition stays null when the payload has no data for it. Each StabilometryReportDataElement
 * fetches the localisation table once, then formats duration, path, two sway values, ellipse area
 * and velocity from fixed positions in the payload's parameters and results arrays. GetAllDataList
 * hands those six strings back as a list in a fixed order.
 */
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;
using Assessments;
using System.Collections.Generic;

namespace Main.Reporting
{
    public class StabilometryReportData
    {
        public StabilometryReportDataElement solidSurfaceEyesOpen;
        public StabilometryReportDataElement solidSurfaceEyesClosed;
        public StabilometryReportDataElement softSurfaceEyesOpen;
        public StabilometryReportDataElement softSurfaceEyesClosed;
        public string sessionId;
        public string dateString;

        public StabilometryReportData(AssessmentAnalysisSessionResult sessionResult)
        {
            sessionId = sessionResult.id;
            dateString = Control.StringFormatter.ReportDateParser(sessionResult.dateTime);

            // The direct cast requires a stabilometry session; any other payload type throws
            // InvalidCastException here.
            SetMeasurements((StabilometryPayload)sessionResult.resultPayload);
        }


        /// <summary>
        /// Each condition is optional, and a missing one leaves its field null, so readers of the
        /// four fields must check for null.
        /// </summary>
        private void SetMeasurements(StabilometryPayload payload)
        {
            if (payload.SolidSurfaceEyesOpen != null)
            {
                solidSurfaceEyesOpen = new StabilometryReportDataElement(payload.SolidSurfaceEyesOpen);
            }

            if (payload.SolidSurfaceEyesClosed != null)
            {
                solidSurfaceEyesClosed = new StabilometryReportDataElement(payload.SolidSurfaceEyesClosed);
            }

            if (payload.SoftSurfaceEyesOpen != null)
            {
                softSurfaceEyesOpen = new StabilometryReportDataElement(payload.SoftSurfaceEyesOpen);
            }

            if (payload.SoftSurfaceEyesClosed != null)
            {
                softSurfaceEyesClosed = new StabilometryReportDataElement(payload.SoftSurfaceEyesClosed);
            }
        }
    }

    [System.Serializable]
    public class StabilometryReportDataElement
    {
        public string duration;
        public string path;
        public string MLSway;
        public string APSway;
        public string ellipseArea;
        public string velocity;

        public StabilometryReportDataElement(StabilometryPayloadElement payloadElement)
        {
            StringTable stringTable = LocalizationSettings.StringDatabase.GetTable("MivanixLanguagesTable");
            // parameters[2] is the set time and results[5] the completed time; results[0] to
            // results[4] give path, ML sway, AP sway, ellipse area and velocity. The element
            // therefore needs at least three parameters and six results.
            duration = GetDurationString(payloadElement.parameters[2], payloadElement.results[5], stringTable);
            path = GetPathString(payloadElement.results[0], stringTable);
            MLSway = GetMLSwayString(payloadElement.results[1], stringTable);
            APSway = GetAPSwayString(payloadElement.results[2], stringTable);
            ellipseArea = GetEllipseAreaString(payloadElement.results[3], stringTable);
            velocity = GetVelocityString(payloadElement.results[4], stringTable);
        }

        private string GetDurationString(float setTime, float completedTime, StringTable stringTable)
        {
            string durationPrefix = stringTable.GetEntry("Report_Stabilometry_Duration_Short").GetLocalizedString();
            string secondSuffix = stringTable.GetEntry("Result_Value_Seconds").GetLocalizedString();
            // Completed time is rounded up to whole seconds, while set time is printed unrounded.
            // Example: completedTime 29.2 with setTime 30 gives "30/30" plus units, so a run a
            // fraction short still reads as full length.
            string splitTimeString = $"{(int)Mathf.Ceil(completedTime)}{secondSuffix}";
            string totalTimeString = $"{setTime}{secondSuffix}";

            return $"{durationPrefix} {splitTimeString}/{totalTimeString}";
        }

        private string GetPathString(float path, StringTable stringTable)
        {
            string pathPrefix = stringTable.GetEntry("Report_Stabilometry_Path_Short").GetLocalizedString();
            string centimeterSuffix = stringTable.GetEntry("Result_Value_Centimeters").GetLocalizedString();
            // The float is promoted to double and the rounded double is printed directly, with no
            // cast back to float. Example: 12.347 prints as 12.35, and 3.10 prints as 3.1.
            string pathString = $"{System.Math.Round(path, 2, System.MidpointRounding.AwayFromZero)}";

            return $"{pathPrefix} {pathString} {centimeterSuffix}";
        }

        private string GetMLSwayString(float MLSway, StringTable stringTable)
        {
            string MLSwayPrefix = stringTable.GetEntry("Report_Stabilometry_MLSway_Short").GetLocalizedString();
            string centimeterSuffix = stringTable.GetEntry("Result_Value_Centimeters").GetLocalizedString();
            string MLSwayString = $"{System.Math.Round(MLSway, 2, System.MidpointRounding.AwayFromZero)}";

            return $"{MLSwayPrefix} {MLSwayString} {centimeterSuffix}";
        }

        private string GetAPSwayString(float APSway, StringTable stringTable)
        {
            string APSwayPrefix = stringTable.GetEntry("Report_Stabilometry_APSway_Short").GetLocalizedString();
            string centimeterSuffix = stringTable.GetEntry("Result_Value_Centimeters").GetLocalizedString();
            string APSwayString = $"{System.Math.Round(APSway, 2, System.MidpointRounding.AwayFromZero)}";

            return $"{APSwayPrefix} {APSwayString} {centimeterSuffix}";
        }

        private string GetEllipseAreaString(float ellipseArea, StringTable stringTable)
        {
            // The area uses the squared-centimetre unit entry, and velocity below uses centimetres
            // per second; the other three measures share the plain centimetre entry.
            string ellipseAreaPrefix = stringTable.GetEntry("Report_Stabilometry_ElipseArea_Short").GetLocalizedString();
            string centimeterSquaredSuffix = stringTable.GetEntry("Result_Cm_Square").GetLocalizedString();
            string ellipseAreaString = $"{System.Math.Round(ellipseArea, 2, System.MidpointRounding.AwayFromZero)}";

            return $"{ellipseAreaPrefix} {ellipseAreaString} {centimeterSquaredSuffix}";
        }

        private string GetVelocityString(float velocity, StringTable stringTable)
        {
            string velocityPrefix = stringTable.GetEntry("Report_Stabilometry_Velocity_Short").GetLocalizedString();
            string centimetersPerSecondSuffix = stringTable.GetEntry("Result_Cm_Per_Sec").GetLocalizedString();
            string velocityString = $"{System.Math.Round(velocity, 2, System.MidpointRounding.AwayFromZero)}";

            return $"{velocityPrefix} {velocityString} {centimetersPerSecondSuffix}";
        }

        /// <summary>
        /// Builds a new list on each call, so callers can reorder or edit it without changing the
        /// element's fields.
        /// </summary>
        public List<string> GetAllDataList()
        {
            List<string> list = new List<string>();
            list.Add(duration);
            list.Add(path);
            list.Add(MLSway);
            list.Add(APSway);
            list.Add(ellipseArea);
            list.Add(velocity);
            return list;
        }
    }
}
