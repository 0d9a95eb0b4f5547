using System;
using System.Collections.Generic;

namespace Main
{
    /// <summary>
    /// Results of one assessment type. The last entry is treated as the most recent, so data order
    /// decides what is "last" and "reversed".
    /// </summary>
    public class AssessmentAnalysisElement
    {
        //The type of the assessment the element contains the results of.
        public AssessmentType type;
        //The results of all sessions in the assessment.
        public List<AssessmentAnalysisSessionResult> data;

        public AssessmentAnalysisElement(AssessmentType type)
        {
            this.type = type;
            data = new List<AssessmentAnalysisSessionResult>();
        }

        //Returns the datetime of the most recent result.
        public DateTime GetLastDateTime()
        {
            // Throws on an empty list, so call it only for elements that have results.
            return data[data.Count - 1].dateTime;
        }

        //Returns true if the assessment has multipe results for a single element.
        public bool HasMultiResultOption()
        {
            return type == AssessmentType.Stabilometry ||
                   type == AssessmentType.LimitsOfStability ||
                   type == AssessmentType.mCTSIB ||
                   type == AssessmentType.Stepping;
        }

        //Returns true if the assessment has a result that is independent from the primary setting.
        public bool HasSecondSetting()
        {
            return type == AssessmentType.Stabilometry ||
                   type == AssessmentType.LimitsOfStability ||
                   type == AssessmentType.Stepping;
        }

        //Returns true if there is at least 1 result in the data list that matches the secondSetting.
        public bool HasDataForSettings(int[] secondSetting)
        {
            foreach (var element in data)
            {
                if (element.IsRelevant(secondSetting))
                {
                    return true;
                }
            }
            return false;
        }

        //Returns all the results in a list, reversed for the display in the analysis.
        public List<AssessmentAnalysisSessionResult> GetReversedRelevantData(int[] secondSetting)
        {
            List<AssessmentAnalysisSessionResult> result = new List<AssessmentAnalysisSessionResult>();
            for (int i = data.Count - 1; i >= 0; i--)
            {
                if (data[i].IsRelevant(secondSetting))
                {
                    result.Add(data[i]);
                }
            }
            return result;
        }

        //Returns all the second setting values based on the type.
        public List<int[]> GetSecondSettingsValues()
        {
            // Distinct setting values, ascending. Stabilometry uses pairs of the first two payload
            // parameters; LoS and Stepping use the first parameter alone. Other types return null,
            // which GetSortedDataBySecondarySetting treats as one bucket.
            List<int[]> result = new List<int[]>();

            switch (type)
            {
                case AssessmentType.Stabilometry:
                    //Get all the pose/view options.
                    foreach (var elem in data)
                    {
                        var parameters = elem.resultPayload.GetParameters();
                        // Pairs like {2,1}, {1,3}, {2,1} reduce to {1,3}, {2,1} after the sort.
                        int[] tmp = { parameters[0], parameters[1] };
                        //Add only new options.
                        if (!ListContainsElement(result, tmp))
                        {
                            result.Add(tmp);
                        }
                    }
                    //Sorts the list.
                    SortStabilometryList(result);
                    break;

                case AssessmentType.LimitsOfStability:
                    foreach (var elem in data)
                    {
                        int[] tmp = { elem.resultPayload.GetParameters()[0] };
                        if (!ListContainsElement(result, tmp))
                        {
                            result.Add(tmp);
                        }
                        // Sorting after every add keeps the list ascending; the end result is the
                        // same as one sort after the loop.
                        result.Sort((a, b) => a[0].CompareTo(b[0]));
                    }
                    break;

                case AssessmentType.Stepping:
                    foreach (var elem in data)
                    {
                        int[] tmp = { elem.resultPayload.GetParameters()[0] };
                        if (!ListContainsElement(result, tmp))
                        {
                            result.Add(tmp);
                        }
                        result.Sort((a, b) => a[0].CompareTo(b[0]));
                    }
                    break;

                default:
                    return null;
            }

            return result;
        }

        //Check if a list contains a secific element.
        private bool ListContainsElement(List<int[]> list, int[] elem)
        {
            foreach (int[] listElem in list)
            {
                if (listElem.Length == elem.Length)
                {
                    bool isSame = true;
                    for (int i = 0; i < listElem.Length; i++)
                    {
                        if (listElem[i] != elem[i])
                        {
                            isSame = false;
                            break;
                        }
                    }
                    if (isSame)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        //Returns the data sorted.
        public List<AssessmentAnalysisSessionResult>[] GetSortedDataBySecondarySetting(List<int[]> secondSettingValues)
        {
            // With null settings there is one bucket, and every result goes into it.
            List<AssessmentAnalysisSessionResult>[] result = new List<AssessmentAnalysisSessionResult>[secondSettingValues != null? secondSettingValues.Count: 1];
            
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = new List<AssessmentAnalysisSessionResult>();
            }
            
            for (int i = 0; i < data.Count; i++)
            {
                // A result that matches no setting also lands in bucket 0. One that matches
                // several lands in the first match.
                int sortingIndex = GetSortingIndex(secondSettingValues, data[i]);
                result[sortingIndex].Add(data[i]);
            }

            return result;
        }

        //Returns the correct index for a result to be sorted.
        private int GetSortingIndex(List<int[]> secondSettingValues, AssessmentAnalysisSessionResult element)
        {
            if (secondSettingValues != null)
            {
                for (int i = 0; i < secondSettingValues.Count; i++)
                {
                    if (element.IsRelevant(secondSettingValues[i]))
                    {
                        return i;
                    }
                }
            }
            return 0;
        }

        //Sorts Stabilometry special list, since it needs 2 parameters.
        private void SortStabilometryList(List<int[]> list)
        {
            for (int i = 0; i < list.Count; i++)
            {
                int minIndex = i;
                for (int j = i + 1; j < list.Count; j++)
                {
                    if (list[j][0] < list[minIndex][0] || (list[j][0] == list[minIndex][0] && list[j][1] < list[minIndex][1]))
                    {
                        minIndex = j;
                    }
                }
                if (i != minIndex)
                {
                    int[] temp = list[i];
                    list[i] = list[minIndex];
                    list[minIndex] = temp;
                }
            }
        }
    }
}
