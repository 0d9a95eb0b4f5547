using Control;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Main
{
    /// <summary>
    /// Sessions of one scenario in the order added. The force and tilt lists together always hold
    /// every session of allResults exactly once.
    /// </summary>
    public class TherapyAnalysisElement
    {
        //The scenario of the element.
        public TherapyScenarios scenario;
        //A list with all the sessions data.
        public List<SessionResult> allResults;
        //A sublist with the sessions played in force/pressure mode.
        public List<SessionResult> forceResults;
        //A sublist with the sessions played in tilt mode.
        public List<SessionResult> tiltResults;
        public TherapyAnalysisElement(TherapyScenarios scenario)
        {
            this.scenario = scenario;
            allResults = new List<SessionResult>();
            forceResults = new List<SessionResult>();
            tiltResults = new List<SessionResult>();
        }

        //Add an element to the lists, first in the general list, 
        //afterwards in the correct sublist depending on the mode.
        public void AddElement(SessionResult element)
        {
            allResults.Add(element);
            // Mode 0 is force; any other stored value, not only tilt, goes to the tilt list.
            if (element.mivanixMode == 0)
            {
                forceResults.Add(element);
            }
            else
            {
                tiltResults.Add(element);
            }
        }

        //Returns the last element player on a mode.
        public SessionResult GetLastSession(DeviceMode deviceMode = DeviceMode.None)
        {
            // None or any undefined mode uses all sessions.
            List<SessionResult> list;
            switch (deviceMode)
            {
                case DeviceMode.Force:
                    list = forceResults;
                    break;
                case DeviceMode.Tilt:
                    list = tiltResults;
                    break;
                default:
                    list = allResults;
                    break;
            }
            // The last added session counts as the latest. Returns null when the mode has none.
            return list.Count > 0 ? list[list.Count - 1] : null;
        }

        //Returns the last date time played on a mode.
        public DateTime GetLastDateTime(DeviceMode deviceMode = DeviceMode.None)
        {
            SessionResult lastSession = GetLastSession(deviceMode);
            if (lastSession != null)
            {
                return lastSession.GetDateTime();
            }
            Debug.LogError(string.Format("There were no results for mode {0}.", deviceMode));
            // MinValue loses every "later than" comparison, so an empty mode never wins on
            // recency.
            return DateTime.MinValue;
        }

        //Get the total score obtained for a specific mode.
        public int GetTotalScore(DeviceMode deviceMode = DeviceMode.None)
        {
            List<SessionResult> list = allResults;
            switch (deviceMode)
            {
                case DeviceMode.Force:
                    list = forceResults;
                    break;
                case DeviceMode.Tilt:
                    list = tiltResults;
                    break;
            }
            int result = 0;
            foreach (SessionResult session in list)
            {
                result += session.score;
            }
            return result;
        }

        //Get the total time played for a specific mode.
        public int GetTotalPlayedTime(DeviceMode deviceMode = DeviceMode.None)
        {
            List<SessionResult> list = allResults;
            switch (deviceMode)
            {
                case DeviceMode.Force:
                    list = forceResults;
                    break;
                case DeviceMode.Tilt:
                    list = tiltResults;
                    break;
            }
            int result = 0;
            foreach (SessionResult session in list)
            {
                result += session.timePlayed;
            }
            return result;
        }

        //Get the avarage score for a specific mode.
        public float GetAverageScore(DeviceMode deviceMode = DeviceMode.None)
        {
            List<SessionResult> list = allResults;
            switch (deviceMode)
            {
                case DeviceMode.Force:
                    list = forceResults;
                    break;
                case DeviceMode.Tilt:
                    list = tiltResults;
                    break;
            }
            // A mode with no sessions gives 0/0 in float, which is NaN.
            return (float)GetTotalScore(deviceMode) / list.Count;
        }

        //Get the avarage time for a specific mode.
        public float GetAverageTime(DeviceMode deviceMode = DeviceMode.None)
        {
            List<SessionResult> list = allResults;
            switch (deviceMode)
            {
                case DeviceMode.Force:
                    list = forceResults;
                    break;
                case DeviceMode.Tilt:
                    list = tiltResults;
                    break;
            }
            // 125 s over 2 sessions gives 62.5. A mode with no sessions gives 0/0 in float, which
            // is NaN.
            return (float)GetTotalPlayedTime(deviceMode) / list.Count;
        }

        //Returns the total number of sessions for a specific mode.
        public int Count(DeviceMode deviceMode = DeviceMode.None)
        {
            // Unlike the other methods, an undefined mode logs an error and returns 0 instead of
            // falling back to all sessions.
            switch (deviceMode)
            {
                case DeviceMode.Force:
                    return forceResults.Count;
                case DeviceMode.Tilt:
                    return tiltResults.Count;
                case DeviceMode.None:
                    return allResults.Count;
            }
            Debug.LogError(string.Format("Device mode {0} wans not defined.", deviceMode));
            return 0;
        }

        //Returns true if there are sessions for a specific mode and difficulty settings.
        public bool HasDataForSettings(DeviceMode mode, Difficulty difficulty)
        {
            List<SessionResult> list = allResults;
            if (mode == DeviceMode.Force)
            {
                list = forceResults;
            }
            else if (mode == DeviceMode.Tilt)
            {
                list = tiltResults;
            }

            // ALL with an empty list falls through to the loop, finds nothing and returns false.
            if (difficulty == Difficulty.ALL && list.Count > 0)
            {
                return true;
            }
            else
            {
                foreach (SessionResult element in list)
                {
                    if (element.difficulty == (int)difficulty)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        //Returns the relevant data for a specific mode and difficulty setting.
        public List<SessionResult> GetRelevantData(DeviceMode mode, Difficulty difficulty)
        {
            List<SessionResult> result = new List<SessionResult>();
            List<SessionResult> list = allResults;
            if (mode == DeviceMode.Force)
            {
                list = forceResults;
            }
            else if (mode == DeviceMode.Tilt)
            {
                list = tiltResults;
            }

            foreach (SessionResult element in list)
            {
                // ALL keeps every session of the chosen list.
                if (difficulty == Difficulty.ALL || element.difficulty == (int)difficulty)
                {
                    result.Add(element);
                }
            }

            return result;
        }

        //Returns the relevan data for a specific mode and difficulty setting in reversed order (newest first).
        public List<SessionResult> GetReversedRelevantData(DeviceMode mode, Difficulty difficulty)
        {
            List<SessionResult> result = new List<SessionResult>();
            List<SessionResult> list = allResults;
            if (mode == DeviceMode.Force)
            {
                list = forceResults;
            }
            else if (mode == DeviceMode.Tilt)
            {
                list = tiltResults;
            }

            // Walks backwards so the last added, newest session comes first.
            for (int i = list.Count - 1; i >= 0; i--)
            {
                if (difficulty == Difficulty.ALL || list[i].difficulty == (int)difficulty)
                {
                    result.Add(list[i]);
                }
            }

            return result;
        }
    }
}
