/*
 * Holds one assessment session parsed from a pipe-separated record and turns its JSON payload into
 * AssessmentElement objects for display. The constructor reads the ids, a numeric type and a
 * timestamp, then deserializes the payload into the payload class matching the type. IsRelevant
 * passes second-setting filtering to the payload for the three types that have such a setting.
 * Each Get...Results method first checks the type, logging an error and returning null on a
 * mismatch, then copies parameters, start time and results into a new AssessmentElement.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Assessments;
using Control;
using UnityEngine;
using Newtonsoft.Json;

namespace Main
{
    public class AssessmentAnalysisSessionResult
    {
        //Fields that come from result string.
        public string id;
        public string patientID;
        public string clinicianID;
        public string institutionID;
        public AssessmentType type;
        public DateTime dateTime;

        //Results with multiple elements like time analysis porpuse are saved here.
        public ResultPayload resultPayload;

        public AssessmentAnalysisSessionResult(string data)
        {
            // Split cuts at every '|', so the JSON payload in the seventh field must itself
            // contain no '|'; a record with fewer than seven fields throws
            // IndexOutOfRangeException. Note the field order: institution comes before clinician.
            string[] parameters = data.Split('|');

            id = parameters[0];
            patientID = parameters[1];
            institutionID = parameters[2];
            clinicianID = parameters[3];
            // int.Parse throws FormatException on non-numeric text, but a number with no named
            // enum member casts without error; GetResultPayload then returns null for it.
            type = (AssessmentType)int.Parse(parameters[4]);
            // The timestamp must match the pattern exactly, 24-hour clock with zero-padded fields,
            // or FormatException is thrown; the parsed value has DateTimeKind.Unspecified.
            dateTime = DateTime.ParseExact(parameters[5], "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            resultPayload = GetResultPayload(parameters[6], type);
        }

        //Returns the formated string in the date.
        public string GetDateTimeString()
        {
            // Produces day, month abbreviation and year as plain numbers, so a single-digit day
            // has no leading zero.
            string monthString = StringFormatter.GetShortMonthString(dateTime.Month);
            return string.Format("{0} {1} {2}", dateTime.Day, monthString, dateTime.Year);
        }

        //Deserializes the json in the correct object.
        private ResultPayload GetResultPayload(string data, AssessmentType type)
        {
            // The payload class chosen here must match the casts in IsRelevant and the
            // Get...Results methods; five types share NormalAssessmentPayload, and any other type,
            // None included, gets null.
            switch (type)
            {
                case AssessmentType.Stabilometry:
                    return JsonConvert.DeserializeObject<StabilometryPayload>(data);
                case AssessmentType.LimitsOfStability:
                    return JsonConvert.DeserializeObject<LoSPayload>(data);

                case AssessmentType.mCTSIB:
                case AssessmentType.Symmetry:
                case AssessmentType.Stepping:
                case AssessmentType.FiveTimesSitToStand:
                case AssessmentType.ROMCOP:
                    return JsonConvert.DeserializeObject<NormalAssessmentPayload>(data);
                default:
                    return null;
            }
        }

        //Returns if the element is in the second settings.
        public bool IsRelevant(int[] secondSetting)
        {
            // Types without a second setting count as relevant to every filter, including a null
            // secondSetting, since it is never read for them.
            switch (type)
            {
                case AssessmentType.Stabilometry:
                    return ((StabilometryPayload)resultPayload).IsRelevant(secondSetting);
                case AssessmentType.LimitsOfStability:
                    return ((LoSPayload)resultPayload).IsRelevant(secondSetting);
                case AssessmentType.Stepping:
                    return ((NormalAssessmentPayload)resultPayload).IsRelevant(secondSetting);
            }
            return true;
        }

        //Returns the 4 different poses in an assessment element format for Stabilometry.
        public AssessmentElement[] GetStabilometryResults()
        {
            if (type != AssessmentType.Stabilometry)
            {
                Debug.LogError(string.Format("Current type is {0}, but it should be Stabilometry.", type));
                return null;
            }
            // Always four slots in pose order 1 to 4; a slot is null when that pose has no payload
            // or no parameters, so callers must check each entry.
            AssessmentElement[] result = new AssessmentElement[4];
            StabilometryPayload jsonPayload = (StabilometryPayload)resultPayload;

            result[0] = GetStabilometryElement(jsonPayload.SolidSurfaceEyesOpen, 1);
            result[1] = GetStabilometryElement(jsonPayload.SolidSurfaceEyesClosed, 2);
            result[2] = GetStabilometryElement(jsonPayload.SoftSurfaceEyesOpen, 3);
            result[3] = GetStabilometryElement(jsonPayload.SoftSurfaceEyesClosed, 4);

            return result;
        }

        //Transform json element in Stabilometry Assessment Element.
        private AssessmentElement GetStabilometryElement(StabilometryPayloadElement payloadElement, int poseParameter)
        {
            if (payloadElement == null || payloadElement.parameters == null)
            {
                return null;
            }
            // The first three values feed SetStabilometry; the pose number is passed in so the
            // payload can return the parameters for that pose.
            int[] sessionParameters = ((StabilometryPayload)resultPayload).GetParameters(poseParameter);

            AssessmentElement result = new AssessmentElement(type);
            result.startDateTime = payloadElement.startDateTime;
            result.SetStabilometry(sessionParameters[0], sessionParameters[1], sessionParameters[2]);
            // Written after SetStabilometry, so this pose number is what stays in slot 3.
            result.parameters[3] = poseParameter;

            // The payload's results array must hold at least six values; the final argument is
            // passed as null.
            result.SaveStabilometryResults(payloadElement.results[0],
                                           payloadElement.results[1],
                                           payloadElement.results[2],
                                           payloadElement.results[3],
                                           payloadElement.results[4],
                                           payloadElement.results[5], null);
            return result;
        }

        //Returns all results for LoS in an assessment element.
        public List<AssessmentElement> GetLimitsOfStabilityResults()
        {
            if (type != AssessmentType.LimitsOfStability)
            {
                Debug.LogError(string.Format("Current type is {0}, but it should be LimitsOfStability.", type));
                return null;
            }
            // One element per limitsSessions entry, in payload order; a payload with no sessions
            // gives an empty list.
            List<AssessmentElement> data = new List<AssessmentElement>();
            LoSPayload jsonPayload = (LoSPayload)resultPayload;
            foreach (var session in jsonPayload.limitsSessions)
            {
                AssessmentElement element = new AssessmentElement(type);
                element.startDateTime = session.startDateTime;
                // The session's first two parameters configure the element before its five results
                // are saved.
                element.SetLimitsOfStability(session.parameters[0], session.parameters[1]);

                element.SaveLimitsOfStabilityResults(session.results[0], 
                                                     session.results[1], 
                                                     session.results[2], 
                                                     session.results[3], 
                                                     session.results[4], null);
                // The extra results are attached as given, alongside the five standard values
                // saved above.
                element.losExtraResults = session.losExtraResults;
                data.Add(element);
            }
            return data;
        }

        //Returns mCTSIB element.
        public AssessmentElement GetmCTSIBResults()
        {
            if (type != AssessmentType.mCTSIB)
            {
                Debug.LogError(string.Format("Current type is {0}, but it should be mCTSIB.", type));
                return null;
            }
            AssessmentElement result = new AssessmentElement(type);
            NormalAssessmentPayload jsonPayload = (NormalAssessmentPayload)resultPayload;

            result.startDateTime = jsonPayload.startDateTime;
            // mCTSIB needs at least five result values in the payload.
            result.SavemCTSIBResults(jsonPayload.results[0],
                                     jsonPayload.results[1],
                                     jsonPayload.results[2],
                                     jsonPayload.results[3],
                                     jsonPayload.results[4]);
            return result;
        }

        //Returns the Symmetry element.
        public AssessmentElement GetSymmetryResults()
        {
            if (type != AssessmentType.Symmetry)
            {
                Debug.LogError(string.Format("Current type is {0}, but it should be Symmetry.", type));
                return null;
            }
            AssessmentElement result = new AssessmentElement(type);
            NormalAssessmentPayload jsonPayload = (NormalAssessmentPayload)resultPayload;

            result.startDateTime = jsonPayload.startDateTime;
            // Symmetry reads only the first two results.
            result.SaveSymmetryResults(jsonPayload.results[0],
                                       jsonPayload.results[1]);
            return result;
        }

        //Returns the Stepping element.
        public AssessmentElement GetSteppingResults()
        {
            if (type != AssessmentType.Stepping)
            {
                Debug.LogError(string.Format("Current type is {0}, but it should be Stepping.", type));
                return null;
            }
            AssessmentElement result = new AssessmentElement(type);
            NormalAssessmentPayload jsonPayload = (NormalAssessmentPayload)resultPayload;
            // Unlike mCTSIB and Symmetry, Stepping also carries a setting, taken from the
            // payload's first parameter.
            result.SetStepping(jsonPayload.parameters[0]);
            result.startDateTime = jsonPayload.startDateTime;
            result.SaveSteppingResults(jsonPayload.results[0], jsonPayload.results[1],
                                       jsonPayload.results[2]);
            return result;
        }

        //Returns the 5TSTS element.
        public AssessmentElement GetFiveTimesSitToStandResults()
        {
            if (type != AssessmentType.FiveTimesSitToStand)
            {
                Debug.LogError(string.Format("Current type is {0}, but it should be FiveTimesSitToStand.", type));
                return null;
            }
            AssessmentElement result = new AssessmentElement(type);
            NormalAssessmentPayload jsonPayload = (NormalAssessmentPayload)resultPayload;
            // Only one parameter and one result are read for this type.
            result.SetFTSTS(jsonPayload.parameters[0]);
            result.startDateTime = jsonPayload.startDateTime;
            result.Save5TSTSResults(jsonPayload.results[0]);
            return result;
        }

        //Returns the ROm Cop element.
        public AssessmentElement GetROMCOPResults()
        {
            if (type != AssessmentType.ROMCOP)
            {
                Debug.LogError(string.Format("Current type is {0}, but it should be ROMCOP.", type));
                return null;
            }
            AssessmentElement result = new AssessmentElement(type);
            NormalAssessmentPayload jsonPayload = (NormalAssessmentPayload)resultPayload;
            result.startDateTime = jsonPayload.startDateTime;
            // ROMCOP reads two results and sets no parameters.
            result.SaveROMCOPResults(jsonPayload.results[0], jsonPayload.results[1]);
            return result;
        }
    }
}
