/*
 * Turns a web response whose "payload" holds tab-separated therapy session records into
 * SessionResult objects. It groups them under one TherapyAnalysisElement per implemented scenario.
 * The parse also keeps the flat list in allSessionResults and its length in sessionNumber; both
 * stay null and zero when parsing yields no list. Queries combine the per-scenario elements by
 * mode: they sum session counts and play time, pick a most-played scenario through a chain of
 * tie-breaks, and find the latest sessions.
 */
using System.Collections.Generic;
using Control;
using UnityEngine;
using Newtonsoft.Json.Linq;

namespace Main
{
    public class TherapyAnalysisResults
    {
        //Data is the sorted List.
        public List<TherapyAnalysisElement> data;
        //The unorganised data in case its needed.
        public List<SessionResult> allSessionResults;
        /// <summary>
        /// Counts every parsed session, including those whose scenario has no element, so it can
        /// exceed Count().
        /// </summary>
        public int sessionNumber;

        public TherapyAnalysisResults(string webResult)
        {
            data = GetSortedTherapyAnalysisList(webResult);
        }

        //Sets up the data in the correct order.
        private List<TherapyAnalysisElement> GetSortedTherapyAnalysisList(string webResult)
        {
            List<TherapyAnalysisElement> list = new List<TherapyAnalysisElement>();
            // Scenarios not implemented get no element; their sessions are left out of data but
            // remain in allSessionResults.
            foreach (TherapyScenarios scenario in System.Enum.GetValues(typeof(TherapyScenarios)))
            {
                if (ScenarioInformation.IsImplemented(scenario))
                {
                    list.Add(new TherapyAnalysisElement(scenario));
                }
            }
            List<SessionResult> allResults = GetAllResults(webResult);
            // GetAllResults gives null for an empty payload or a JSON error; an "ok" of false
            // gives an empty list instead, which sets sessionNumber to 0 and allSessionResults to
            // that empty list.
            if (allResults == null)
            {
                return list;
            }
            sessionNumber = allResults.Count;
            foreach (SessionResult element in allResults)
            {
                foreach (TherapyAnalysisElement listElement in list)
                {
                    if (element.scenario == (int)listElement.scenario)
                    {
                        listElement.AddElement(element);
                        break;
                    }
                }
            }
            allSessionResults = allResults;
            return list;
        }

        //Returns all results from a string from the web.
        private List<SessionResult> GetAllResults(string webResult)
        {
            try
            {
                List<SessionResult> results = new List<SessionResult>();
                JObject jsonObject = JObject.Parse(webResult);
                if ((bool)jsonObject["ok"])
                {
                    string[] resultsArray = ((string)jsonObject["payload"]).Split('\t');
                    if (resultsArray == null)
                    {
                        return null;
                    }
                    // An empty payload string splits into a single empty entry.
                    if (resultsArray.Length == 1 && string.IsNullOrEmpty(resultsArray[0]))
                    {
                        return null;
                    }
                    foreach (string result in resultsArray)
                    {
                        SessionResult element;
                        // Records that fail to parse are skipped without any log.
                        if (SessionResult.TryParseWebresultFormat(result, out element))
                        {
                            results.Add(element);
                        }
                    }
                }
                return results;
            }
            catch (Newtonsoft.Json.JsonException e)
            {
                Debug.LogError(e);
            }
            return null;
        }

        //Returns the number of sessions done on a specific mode.
        public int Count(DeviceMode mode = DeviceMode.None)
        {
            // Sums only grouped sessions, so sessions of unimplemented scenarios are not counted
            // here.
            int result = 0;
            foreach (TherapyAnalysisElement element in data)
            {
                result += element.Count(mode);
            }
            return result;
        }

        //Returns the most played scenario in a specific mode.
        public TherapyScenarios GetMostPlayedScenario(DeviceMode mode = DeviceMode.None)
        {
            // With sessions present but none in the requested mode, every element ties at zero
            // time and zero count, each GetLastDateTime call logs an error and returns
            // DateTime.MinValue, and the first scenario in data is returned.
            if (sessionNumber == 0)
            {
                return TherapyScenarios.None;
            }

            //First checks what's the max time played.
            int maxTimePlayed = 0;
            // Tie-breaks run in order: most play time, then most sessions, then latest session.
            // Example: A has 300 s over 3 sessions, B 300 s over 5, C 120 s; A and B tie on time,
            // and B wins on count.
            foreach (TherapyAnalysisElement elem in data)
            {
                int timePlayed = elem.GetTotalPlayedTime(mode);
                if (timePlayed > maxTimePlayed)
                {
                    maxTimePlayed = timePlayed;
                }
            }
            //Returns the therapies with max time played.
            List<TherapyAnalysisElement> maxTimePlayedElements = new List<TherapyAnalysisElement>();
            foreach (TherapyAnalysisElement elem in data)
            {
                if (elem.GetTotalPlayedTime(mode) == maxTimePlayed)
                {
                    maxTimePlayedElements.Add(elem);
                }
            }

            //Gets the max number of sessions in this filtered list.
            int maxNumberOfSessions = 0;
            foreach (TherapyAnalysisElement elem in maxTimePlayedElements)
            {
                int numberOfSessions = elem.Count(mode);
                if (numberOfSessions > maxNumberOfSessions)
                {
                    maxNumberOfSessions = numberOfSessions;
                }
            }
            //Gets the elements with the max number of sessions.
            List<TherapyAnalysisElement> maxNumberOfSessionsElements = new List<TherapyAnalysisElement>();
            foreach (TherapyAnalysisElement elem in maxTimePlayedElements)
            {
                if (elem.Count(mode) == maxNumberOfSessions)
                {
                    maxNumberOfSessionsElements.Add(elem);
                }
            }

            //Gets the element that was played last.
            TherapyAnalysisElement maxRecentElement = maxNumberOfSessionsElements[0];
            foreach (TherapyAnalysisElement elem in maxNumberOfSessionsElements)
            {
                // The strict comparison keeps the earlier element in enum order when last dates
                // are equal.
                if (elem.GetLastDateTime(mode) > maxRecentElement.GetLastDateTime(mode))
                {
                    maxRecentElement = elem;
                }
            }

            return maxRecentElement.scenario;
        }

        //Returns the total time played for a specific mode in seconds.
        public int GetTotalPlayTime(DeviceMode mode = DeviceMode.None)
        {
            int result = 0;
            foreach (TherapyAnalysisElement elem in data)
            {
                result += elem.GetTotalPlayedTime(mode);
            }
            return result;
        }

        //Returns the total time played in a specific mode in a string.
        public string GetTotalPlayTimeString(DeviceMode mode = DeviceMode.None)
        {
            // Example: 3725 s gives TotalHours of about 1.03, which prints "1h 2min"; seconds are
            // dropped, so 59 s prints "0min".
            System.TimeSpan t = System.TimeSpan.FromSeconds(GetTotalPlayTime(mode));
            if (t.TotalHours >= 1)
            {
                return string.Format("{0}h {1}min", (int)t.TotalHours, t.Minutes);
            }
            else
            {
                return string.Format("{0}min", t.Minutes);
            }
        }

        //Returns last session data for a scenario and a mode.
        public SessionResult GetLastSessionData(TherapyScenarios scenario, DeviceMode mode)
        {
            // Returns null both when the scenario has no element and when the element has no
            // session in that mode.
            foreach (TherapyAnalysisElement element in data)
            {
                if (element.scenario == scenario)
                {
                    return element.GetLastSession(mode);
                }
            }
            return null;
        }

        //Returns last session data for a mode.
        public SessionResult GetLastSessionData(DeviceMode mode = DeviceMode.None)
        {
            if (allSessionResults == null)
            {
                return null;
            }
            // Scans from the end of the payload order; this overload also sees sessions of
            // unimplemented scenarios. A session matches when its mivanixMode equals the mode's
            // integer value.
            for (int i = allSessionResults.Count - 1; i >= 0; i--)
            {
                if (mode == DeviceMode.None || (int)mode == allSessionResults[i].mivanixMode)
                {
                    return allSessionResults[i];
                }
            }
            return null;
        }

        //Returns a list of therapies with at least one session for a certain mode.
        public List<TherapyAnalysisElement> GetTherapiesWithData(DeviceMode mode = DeviceMode.None)
        {
            List<TherapyAnalysisElement> result = new List<TherapyAnalysisElement>();
            foreach (TherapyAnalysisElement elem in data)
            {
                // An undefined mode makes Count log an error and return 0, so no therapy is
                // included.
                if (elem.Count(mode) > 0)
                {
                    result.Add(elem);
                }
            }
            return result;
        }
    }
}
