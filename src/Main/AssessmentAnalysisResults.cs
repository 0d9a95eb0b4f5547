/*
 * Turns a web response into per-type groups of assessment session results. The response is a JSON
 * object whose "payload" string holds tab-separated session records. The constructor first builds
 * one empty AssessmentAnalysisElement for every AssessmentType except None. It then parses each
 * record and appends it to the element of the same type, so each element's data keeps payload
 * order. Callers afterwards either keep only the types that have results or look up a single type.
 */
using System.Collections.Generic;
using Main;
using UnityEngine;
using Newtonsoft.Json.Linq;
using Assessments;

namespace Main
{
    public class AssessmentAnalysisResults
    {
        //Data is the sorted List.
        public List<AssessmentAnalysisElement> data;

        public AssessmentAnalysisResults(string webResult)
        {
            data = GetSortedAssessmentAnalysisList(webResult);
        }

        private List<AssessmentAnalysisElement> GetSortedAssessmentAnalysisList(string webResult)
        {
            List<AssessmentAnalysisElement> list = new List<AssessmentAnalysisElement>();

            // Enum.GetValues returns the values sorted by their numeric value, so data always has
            // one entry per type in that order, even for types with no results.
            foreach (AssessmentType type in System.Enum.GetValues(typeof(AssessmentType)))
            {
                if (type != AssessmentType.None)
                {
                    list.Add(new AssessmentAnalysisElement(type));
                }
            }

            List<AssessmentAnalysisSessionResult> allResults = GetAllResults(webResult);

            foreach (AssessmentAnalysisSessionResult element in allResults)
            {
                foreach (AssessmentAnalysisElement listElement in list)
                {
                    // The break stops at the first matching element; a result whose type has no
                    // element, such as None, is added nowhere and silently dropped.
                    if (element.type == listElement.type)
                    {
                        listElement.data.Add(element);
                        break;
                    }
                }
            }

            return list;
        }

        private List<AssessmentAnalysisSessionResult> GetAllResults(string webResult)
        {
            List<AssessmentAnalysisSessionResult> results = new List<AssessmentAnalysisSessionResult>();
            try
            {
                // JsonSerializationException from payload deserialization inside the result
                // constructor is also a JsonException, so it lands in the catch below with the
                // results gathered so far kept.
                JObject jsonObject = JObject.Parse(webResult);
                if ((bool)jsonObject["ok"])
                {
                    // Consecutive or trailing tabs produce empty strings, which the next check
                    // skips.
                    string[] resultsArray = ((string)jsonObject["payload"]).Split('\t');

                    foreach (string result in resultsArray)
                    {
                        if (result == "") continue;
                        AssessmentAnalysisSessionResult element = new AssessmentAnalysisSessionResult(result);
                        results.Add(element);
                    }
                }
            }
            catch (Newtonsoft.Json.JsonException e)
            {
                Debug.LogError(e);
            }
            return results;
        }

        //Returns a list of assessments with at least one data.
        public List<AssessmentAnalysisElement> GetAssessmentsWithData()
        {
            List<AssessmentAnalysisElement> result = new List<AssessmentAnalysisElement>();

            foreach (AssessmentAnalysisElement aae in data)
            {
                if (aae.data.Count > 0)
                {
                    result.Add(aae);
                }
            }

            return result;
        }

        //Returns the results for a specific assessment.
        public AssessmentAnalysisElement GetResults(AssessmentType type)
        {
            foreach (AssessmentAnalysisElement aae in data)
            {
                if (aae.type == type)
                {
                    return aae;
                }
            }

            // Every type except None has an element, so this is reached only for None or an
            // unnamed enum value.
            Debug.LogError(string.Format("Results of type {0} were not found.", type));
            return null;
        }
    }
}
