/*
 * Turns one limits-of-stability assessment payload into display strings for a report row. The
 * constructor stores the session id and index, formats the date, then fetches the localisation
 * table once and hands it to each private formatter. Each formatter reads a label entry, rounds or
 * maps the raw value, and joins label, number and unit. parameters[0] feeds the limit and
 * results[0] to results[4] feed the five averages in that fixed order, so the payload needs at
 * least one parameter and five results. Apart from index, every field holds finished text, so no
 * lookups are needed after construction.
 */
using System;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;
using Assessments;

namespace Main.Reporting
{
    [Serializable]
    public class LimitsOfStabilityReportData
    {
        public string sessionId;
        public int index;
        public string dateString;
        public string limit;
        public string averageRT;
        public string averageMVL;
        public string averageEPE;
        public string averageMXE;
        public string averageDCL;

        public LimitsOfStabilityReportData(LoSPayloadElement payloadElement, string sessionId, int index, DateTime dateTime)
        {
            this.sessionId = sessionId;
            this.index = index;

            // Looked up once by name and shared by every formatter below, rather than each
            // formatter fetching the table again.
            StringTable stringTable = LocalizationSettings.StringDatabase.GetTable("MivanixLanguagesTable");
            dateString = Control.StringFormatter.ReportDateParser(dateTime);

            // The positions are fixed: any change to the payload layout must be matched here, or
            // the wrong value lands under a label.
            limit = GetLimitString(payloadElement.parameters[0], stringTable);
            averageRT = GetAverageRTString(payloadElement.results[0], stringTable);
            averageMVL = GetAverageMVLString(payloadElement.results[1], stringTable);
            averageEPE = GetAverageEPEString(payloadElement.results[2], stringTable);
            averageMXE = GetAverageMXEString(payloadElement.results[3], stringTable);
            averageDCL = GetAverageDCLString(payloadElement.results[4], stringTable);
        }

        /// <summary>
        /// Maps the limit setting to a percentage: 2 gives 75 and 3 gives 100. Every other value,
        /// including 0, 1 or a negative number, falls back to 50. Example: limitValue 3 yields the
        /// label, " : ", then "100%".
        /// </summary>
        private string GetLimitString(int limitValue, StringTable stringTable)
        {
            string limitLabel = stringTable.GetEntry("Label_Limit").GetLocalizedString();
            int percentage;
            switch (limitValue)
            {
                case 2:
                    percentage = 75;
                    break;
                case 3:
                    percentage = 100;
                    break;
                default:
                    percentage = 50;
                    break;
            }

            return $"{limitLabel} : {percentage}%";
        }

        private string GetAverageRTString(float averageRTValue, StringTable stringTable)
        {
            string averageReactionTimeLabel = stringTable.GetEntry("Label_Result_Average_RT").GetLocalizedString();
            // The float is widened to double, rounded to two decimals with halves going away from
            // zero, and cast back to float. Example: 1.236 becomes 1.24. Default float formatting
            // then drops trailing zeros, so 1.50 prints as 1.5.
            float averageReactionTime = (float)Math.Round(averageRTValue, 2, MidpointRounding.AwayFromZero);
            string averageReactionTimeUnit = stringTable.GetEntry("Result_Value_Seconds").GetLocalizedString();
            // The seconds unit follows the number with no space, whereas the velocity string below
            // puts a space before its unit.
            return $"{averageReactionTimeLabel} {averageReactionTime}{averageReactionTimeUnit}";
        }

        private string GetAverageMVLString(float averageMVLValue, StringTable stringTable)
        {
            string averageMaxVelocityLabel = stringTable.GetEntry("Label_Result_Average_MVL").GetLocalizedString();
            float averageMaxVelocity = (float)Math.Round(averageMVLValue, 2, MidpointRounding.AwayFromZero);
            string averageMaxVelocityUnit = stringTable.GetEntry("Result_Deg_Per_Sec").GetLocalizedString();
            return $"{averageMaxVelocityLabel} {averageMaxVelocity} {averageMaxVelocityUnit}";
        }

        /// <summary>
        /// The three percentage formatters share one pattern: round to two decimals, then append
        /// "%" directly after the number with no unit entry from the table.
        /// </summary>
        private string GetAverageEPEString(float averageEPEValue, StringTable stringTable)
        {
            string averageEndPointExcursionLabel = stringTable.GetEntry("Label_Result_Average_EPE").GetLocalizedString();
            float averageEndPointExcursionPercentage = (float)Math.Round(averageEPEValue, 2, MidpointRounding.AwayFromZero);
            return $"{averageEndPointExcursionLabel} {averageEndPointExcursionPercentage}%";
        }

        private string GetAverageMXEString(float averageMXEValue, StringTable stringTable)
        {
            string averageMaxExcursionLabel = stringTable.GetEntry("Label_Result_Average_MXE").GetLocalizedString();
            float averageMaxExcursionPercentage = (float)Math.Round(averageMXEValue, 2, MidpointRounding.AwayFromZero);
            return $"{averageMaxExcursionLabel} {averageMaxExcursionPercentage}%";
        }

        private string GetAverageDCLString(float averageDCLValue, StringTable stringTable)
        {
            string averageDirectionalControlLabel = stringTable.GetEntry("Label_Result_Average_DCL").GetLocalizedString();
            float averageDirectionalControlPercentage = (float)Math.Round(averageDCLValue, 2, MidpointRounding.AwayFromZero);
            return $"{averageDirectionalControlLabel} {averageDirectionalControlPercentage}%";
        }
    }
}
