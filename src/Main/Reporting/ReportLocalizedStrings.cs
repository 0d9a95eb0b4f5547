/*
 * Turns an assessment type, plus its numeric settings or a result index, into entries of one
 * shared string table for report labels. The LocalizedString factories return references that are
 * resolved later, while the Y-axis helpers fetch the table and resolve the text at once. For types
 * that have titles, result titles and Y-axis units line up by index: position i in the list from
 * GetLocalizedStringForResults is the metric whose unit GetYAxisTitle returns for index i. Types
 * with no case here give null or an empty string instead of throwing.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;

namespace Main.Reporting
{
    using UnityEngine.Localization.Settings;

    /// <summary>
    /// Maps assessment types and their settings to entries in "MivanixLanguagesTable". Key strings
    /// must match the table entries exactly.
    /// </summary>
    public static class ReportLocalizedStrings
    {
        /// <summary>
        /// value[0] picks the setting, and for two Stabilometry stances value[1] picks the side, so
        /// value needs two elements whenever value[0] is 2 or 3. A shorter array throws
        /// IndexOutOfRangeException, and an empty one throws for every handled type. Unknown
        /// value[0] codes fall back to a default entry instead of failing. Types outside the three
        /// handled here return null, which callers must check.
        /// </summary>
        public static LocalizedString GetLocalizedStringForSecondSetting(AssessmentType type, int[] value)
        {
            switch (type)
            {
                case AssessmentType.Stabilometry:
                    // Stance code 1, or anything unrecognised, is both legs; 2 is tandem and 3 is
                    // single leg. Example: {3, 1} gives Left_Leg, while {3, 0} or {3, 2} give
                    // Right_Leg, because only 1 selects the left side.
                    switch (value[0])
                    {
                        case 1:
                        default:
                            return new LocalizedString("MivanixLanguagesTable", "Both_Legs");
                        case 2:
                            if(value[1] == 1)
                                return new LocalizedString("MivanixLanguagesTable", "Tandem_Left_Front");
                            else
                                return new LocalizedString("MivanixLanguagesTable", "Tandem_Right_Front");
                        case 3:
                            if (value[1] == 1)
                                return new LocalizedString("MivanixLanguagesTable", "Left_Leg");
                            else
                                return new LocalizedString("MivanixLanguagesTable", "Right_Leg");
                    }

                case AssessmentType.LimitsOfStability:
                    // Codes 1, 2 and 3 map to the 50, 75 and 100 limit entries; any other code,
                    // including 0, gets the 50 entry.
                    switch (value[0])
                    {
                        case 1:
                        default:
                            return new LocalizedString("MivanixLanguagesTable", "LoS_Limit_50");
                        case 2:
                            return new LocalizedString("MivanixLanguagesTable", "LoS_Limit_75");
                        case 3:
                            return new LocalizedString("MivanixLanguagesTable", "LoS_Limit_100");
                    }

                case AssessmentType.Stepping:
                    // Here value[0] is a duration in seconds rather than a code. Only 20 to 60 in
                    // steps of ten have entries, and any other number, such as 45, gets the
                    // 60-second label.
                    switch (value[0])
                    {
                        case 20:
                            return new LocalizedString("MivanixLanguagesTable", "Stepping_20_Sec");
                        case 30:
                            return new LocalizedString("MivanixLanguagesTable", "Stepping_30_Sec");
                        case 40:
                            return new LocalizedString("MivanixLanguagesTable", "Stepping_40_Sec");
                        case 50:
                            return new LocalizedString("MivanixLanguagesTable", "Stepping_50_Sec");
                        default:
                        case 60:
                            return new LocalizedString("MivanixLanguagesTable", "Stepping_60_Sec");
                    }

                // Other types, including mCTSIB, have no second-setting label, so null comes back.
                default:
                    return null;
            }
        }

        /// <summary>
        /// Builds a new list on each call, in display order: Stabilometry, LimitsOfStability and
        /// mCTSIB give five titles, and Stepping gives two. The order matters because a title's
        /// index is the index passed to GetYAxisTitle for the matching chart; for example,
        /// Stabilometry index 3 is the ellipse area, whose unit is square centimetres.
        /// </summary>
        public static List<LocalizedString> GetLocalizedStringForResults(AssessmentType type)
        {
            List<LocalizedString> titles = new List<LocalizedString>();
            switch (type)
            {
                case AssessmentType.Stabilometry:
                    titles.Add(new LocalizedString("MivanixLanguagesTable", "Analysis_Stabilometry_Path"));
                    titles.Add(new LocalizedString("MivanixLanguagesTable", "Analysis_Stabilometry_ML_Sway"));
                    titles.Add(new LocalizedString("MivanixLanguagesTable", "Analysis_Stabilometry_AP_Sway"));
                    titles.Add(new LocalizedString("MivanixLanguagesTable", "Analysis_Stabilometry_Ellipse_Area"));
                    titles.Add(new LocalizedString("MivanixLanguagesTable", "Analysis_Stabilometry_Velocity"));
                    break;

                case AssessmentType.LimitsOfStability:
                    titles.Add(new LocalizedString("MivanixLanguagesTable", "Analysis_LoS_Reaction_Time"));
                    titles.Add(new LocalizedString("MivanixLanguagesTable", "Analysis_LoS_Movement_Velocity"));
                    titles.Add(new LocalizedString("MivanixLanguagesTable", "Analysis_LoS_EPE"));
                    titles.Add(new LocalizedString("MivanixLanguagesTable", "Analysis_LoS_MXE"));
                    titles.Add(new LocalizedString("MivanixLanguagesTable", "Analysis_LoS_Direction_Control"));
                    break;

                case AssessmentType.mCTSIB:
                    titles.Add(new LocalizedString("MivanixLanguagesTable", "Analysis_mCTSIB_Total_Score"));
                    titles.Add(new LocalizedString("MivanixLanguagesTable", "Analysis_mCTSIB_condition_1"));
                    titles.Add(new LocalizedString("MivanixLanguagesTable", "Analysis_mCTSIB_condition_2"));
                    titles.Add(new LocalizedString("MivanixLanguagesTable", "Analysis_mCTSIB_condition_3"));
                    titles.Add(new LocalizedString("MivanixLanguagesTable", "Analysis_mCTSIB_condition_4"));
                    break;

                case AssessmentType.Stepping:
                    titles.Add(new LocalizedString("MivanixLanguagesTable", "Analysis_stepping_tempo"));
                    titles.Add(new LocalizedString("MivanixLanguagesTable", "Analysis_stepping_number_of_steps"));
                    break;

                // Unlisted types return null, not an empty list, so a caller that loops over the
                // result must guard against null.
                default:
                    return null;
            }

            return titles;
        }

        /// <summary>
        /// Dispatches on type to the per-type helpers, which resolve the unit text straight from
        /// the table. Symmetry, FiveTimesSitToStand and ROMCOP ignore index and give one unit for
        /// every chart.
        /// </summary>
        public static string GetYAxisTitle(AssessmentType type, int index)
        {
            var stringTable = LocalizationSettings.StringDatabase.GetTable("MivanixLanguagesTable");

            switch (type)
            {
                case AssessmentType.Stabilometry:
                    return GetStabilometryYaxisTitle(index);

                case AssessmentType.LimitsOfStability:
                    return GetLimitsOfStabilityYaxisTitle(index);

                case AssessmentType.mCTSIB:
                    return GetmCTSIBYaxisTitle(index);

                case AssessmentType.Symmetry:
                    return "%";

                case AssessmentType.Stepping:
                    return GetSteppingYaxisTitle(index);

                // HurdleStep and BalanceConfidence, like any type without a case, break out of the
                // switch and reach the error log below, which returns an empty title.
                case AssessmentType.HurdleStep:
                    break;

                case AssessmentType.FiveTimesSitToStand:
                    return stringTable.GetEntry("Result_Value_Seconds").GetLocalizedString();

                case AssessmentType.ROMCOP:
                    return stringTable.GetEntry("Result_Value_Centimeters").GetLocalizedString();

                case AssessmentType.BalanceConfidence:
                    break;
            }

            // Only unhandled types are logged here. An out-of-range index for a handled type gets
            // an empty string from its helper and is never logged.
            Debug.LogError($"Type {type} or index {index} aren't defined.");
            return "";
        }

        /// <summary>
        /// Indices 0 to 2 are lengths (path and the two sway axes), 3 is an area and 4 is a
        /// velocity, matching the order of the result titles.
        /// </summary>
        public static string GetStabilometryYaxisTitle(int index)
        {
            var stringTable = LocalizationSettings.StringDatabase.GetTable("MivanixLanguagesTable");

            switch (index)
            {
                case 0:
                    return stringTable.GetEntry("Result_Value_Centimeters").GetLocalizedString();
                case 1:
                    return stringTable.GetEntry("Result_Value_Centimeters").GetLocalizedString();
                case 2:
                    return stringTable.GetEntry("Result_Value_Centimeters").GetLocalizedString();
                case 3:
                    return stringTable.GetEntry("Result_Cm_Square").GetLocalizedString();
                case 4:
                    return stringTable.GetEntry("Result_Cm_Per_Sec").GetLocalizedString();
                default:
                    return "";
            }
        }

        /// <summary>
        /// Index 0 is reaction time in seconds and 1 is movement velocity in degrees per second.
        /// Indices 2 to 4 are percentages, so those three return a literal sign with no table
        /// lookup.
        /// </summary>
        public static string GetLimitsOfStabilityYaxisTitle(int index)
        {
            var stringTable = LocalizationSettings.StringDatabase.GetTable("MivanixLanguagesTable");

            switch (index)
            {
                case 0:
                    return stringTable.GetEntry("Result_Value_Seconds").GetLocalizedString();
                case 1:
                    return stringTable.GetEntry("Result_Deg_Per_Sec").GetLocalizedString();
                case 2:
                    return "%";
                case 3:
                    return "%";
                case 4:
                    return "%";
                default:
                    return "";
            }
        }

        

        /// <summary>
        /// Index 0 is the total score; 1 to 4 are the four conditions, all in seconds.
        /// </summary>
        public static string GetmCTSIBYaxisTitle(int index)
        {
            var stringTable = LocalizationSettings.StringDatabase.GetTable("MivanixLanguagesTable");

            switch (index)
            {
                case 0:
                    return stringTable.GetEntry("Result_Value_Score").GetLocalizedString();
                case 1:
                    return stringTable.GetEntry("Result_Value_Seconds").GetLocalizedString();
                case 2:
                    return stringTable.GetEntry("Result_Value_Seconds").GetLocalizedString();
                case 3:
                    return stringTable.GetEntry("Result_Value_Seconds").GetLocalizedString();
                case 4:
                    return stringTable.GetEntry("Result_Value_Seconds").GetLocalizedString();
                default:
                    return "";
            }
        }

        /// <summary>
        /// Index 0 is tempo in steps per minute and 1 is the step count; any other index gets an
        /// empty title.
        /// </summary>
        public static string GetSteppingYaxisTitle(int index)
        {
            var stringTable = LocalizationSettings.StringDatabase.GetTable("MivanixLanguagesTable");

            switch (index)
            {
                case 0:
                    return stringTable.GetEntry("Result_Value_Steps_Per_Min").GetLocalizedString();
                case 1:
                    return stringTable.GetEntry("Result_Value_Number").GetLocalizedString();
                default:
                    return "";
            }
        }
    }
}
