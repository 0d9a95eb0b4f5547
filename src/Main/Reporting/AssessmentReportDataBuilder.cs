/*
 * Turns a list of session results into chart series, one data point per session in list order, so
 * points line up with the date labels. AddAllData dispatches on the assessment type. For
 * stabilometry, limits of stability, mCTSIB and Stepping, selectedDataListIndex chooses which
 * element of each results array is plotted. Symmetry, sit-to-stand and ROMCOP use fixed indices.
 * Legend names come from the passed string table. Where a session has no value, Data(0, false)
 * keeps its slot, and an unknown type logs and returns null.
 */
using Assessments;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization.Tables;

namespace Main.Reporting
{
    public static class AssessmentReportDataBuilder
    {
        /// <summary>
        /// Returns the array the report passes to ScrollChart.FillChart. It returns null, after an
        /// error log, for any type without a case.
        /// </summary>
        public static ChartUtil.Series[] AddAllData(AssessmentType type, List<AssessmentAnalysisSessionResult> results, int selectedDataListIndex, StringTable stringTable)
        {
            switch (type)
            {
                case AssessmentType.Stabilometry:
                    return AddStabilometryResults(results, selectedDataListIndex, stringTable);
                case AssessmentType.LimitsOfStability:
                    return AddLimitsOfStabilityResults(results, selectedDataListIndex, stringTable);
                case AssessmentType.mCTSIB:
                    return AddmCTSIBResults(results, selectedDataListIndex, stringTable);
                case AssessmentType.Symmetry:
                    return AddSymmetryResults(results, stringTable);
                case AssessmentType.Stepping:
                    return AddSteppingResults(results, selectedDataListIndex, stringTable);
                case AssessmentType.FiveTimesSitToStand:
                    return AddFiveTimesSitToStandResults(results, stringTable);
                case AssessmentType.ROMCOP:
                    return AddROMCOPResults(results, stringTable);
                default:
                    Debug.LogError($"Type {type} is not defined.");
                    return null;
            }
        }

        /// <summary>
        /// Builds four series in a fixed order: elems[0] to elems[3] map to hard surface eyes open,
        /// hard eyes closed, soft eyes open and soft eyes closed. Each series' colorIndex equals
        /// its position.
        /// </summary>
        private static ChartUtil.Series[] AddStabilometryResults(List<AssessmentAnalysisSessionResult> results, int selectedDataListIndex, StringTable stringTable)
        {
            List<ChartUtil.Data> eyesOpenHard = new List<ChartUtil.Data>();
            List<ChartUtil.Data> eyesClosedHard = new List<ChartUtil.Data>();
            List<ChartUtil.Data> eyesOpenSoft = new List<ChartUtil.Data>();
            List<ChartUtil.Data> eyesClosedSoft = new List<ChartUtil.Data>();

            foreach (var result in results)
            {
                var elems = result.GetStabilometryResults();
                eyesOpenHard.Add(GetStabilometryData(elems[0], selectedDataListIndex));
                eyesClosedHard.Add(GetStabilometryData(elems[1], selectedDataListIndex));
                eyesOpenSoft.Add(GetStabilometryData(elems[2], selectedDataListIndex));
                eyesClosedSoft.Add(GetStabilometryData(elems[3], selectedDataListIndex));
            }

            return new ChartUtil.Series[]
            {
                new ChartUtil.Series { name = stringTable.GetEntry("Legend_Stabilometry_HardSurfaceEyesOpen").GetLocalizedString(), show = true, colorIndex = 0, data = eyesOpenHard },
                new ChartUtil.Series { name = stringTable.GetEntry("Legend_Stabilometry_HardSurfaceEyesClosed").GetLocalizedString(), show = true, colorIndex = 1, data = eyesClosedHard },
                new ChartUtil.Series { name = stringTable.GetEntry("Legend_Stabilometry_SoftSurfaceEyesOpen").GetLocalizedString(), show = true, colorIndex = 2, data = eyesOpenSoft },
                new ChartUtil.Series { name = stringTable.GetEntry("Legend_Stabilometry_SoftSurfaceEyesClosed").GetLocalizedString(), show = true, colorIndex = 3, data = eyesClosedSoft }
            };
        }

        /// <summary>
        /// A null element becomes Data(0, false) instead of being skipped, so the series keeps one
        /// point per session.
        /// </summary>
        private static ChartUtil.Data GetStabilometryData(AssessmentElement elem, int selectedDataListIndex)
        {
            if (elem == null)
            {
                return new ChartUtil.Data(0, false);
            }
            else
            {
                // For example, a selectedDataListIndex of 2 plots elem.results[2].
                return new ChartUtil.Data(elem.results[selectedDataListIndex]);
            }
        }

        private static ChartUtil.Series[] AddLimitsOfStabilityResults(List<AssessmentAnalysisSessionResult> results, int selectedDataListIndex, StringTable stringTable)
        {
            // The array has length 1, so only the first score of each session is plotted; the
            // loops below would handle a larger array unchanged.
            var sets = new List<ChartUtil.Data>[1];
            for (var i = 0; i < sets.Length; i++)
            {
                sets[i] = new List<ChartUtil.Data>();
            }

            foreach (var result in results)
            {
                var scores = result.GetLimitsOfStabilityResults();
                for (int i = 0; i < sets.Length; i++)
                {
                    // Add result if there was an assessment of that type
                    // Otherwise add an empty point
                    if (scores.Count > i)
                    {
                        // Plots the selected entry of that score, for example scores[0].results[1]
                        // when selectedDataListIndex is 1.
                        sets[i].Add(new ChartUtil.Data(scores[i].results[selectedDataListIndex]));
                    }
                    else
                    {
                        // Keeps one point per session even when that session returned fewer
                        // scores.
                        sets[i].Add(new ChartUtil.Data(0, false));
                    }
                }
            }

            var measurementSeries = new ChartUtil.Series
            {
                name = stringTable.GetEntry("Legend_LoS_Measurement").GetLocalizedString(),
                show = true,
                colorIndex = 0,
                data = sets[0]
            };

            return new ChartUtil.Series[]
            {
                measurementSeries
            };
        }

        private static ChartUtil.Series[] AddmCTSIBResults(List<AssessmentAnalysisSessionResult> results, int selectedDataListIndex, StringTable stringTable)
        {
            var scoreResults = new List<ChartUtil.Data>();

            foreach (var result in results)
            {
                var score = result.GetmCTSIBResults();
                // Each session must return an mCTSIB result whose results array has an entry at
                // selectedDataListIndex.
                scoreResults.Add(new ChartUtil.Data(score.results[selectedDataListIndex]));
            }

            // The legend follows the selected index: 0 is the score and 1 to 4 are the condition
            // times. Any other index gives an empty legend name.
            var scoreSeries = new ChartUtil.Series
            {
                name = selectedDataListIndex switch
                {
                    0 => stringTable.GetEntry("Legend_mCTSIB_Score").GetLocalizedString(),
                    1 => stringTable.GetEntry("Legend_mCTSIB_Condition1Time").GetLocalizedString(),
                    2 => stringTable.GetEntry("Legend_mCTSIB_Condition2Time").GetLocalizedString(),
                    3 => stringTable.GetEntry("Legend_mCTSIB_Condition3Time").GetLocalizedString(),
                    4 => stringTable.GetEntry("Legend_mCTSIB_Condition4Time").GetLocalizedString(),
                    _ => "",
                },
                show = true,
                colorIndex = 0,
                data = scoreResults,
            };

            return new ChartUtil.Series[]
            {
                scoreSeries
            };
        }

        private static ChartUtil.Series[] AddSymmetryResults(List<AssessmentAnalysisSessionResult> results, StringTable stringTable)
        {
            var leftResults = new List<ChartUtil.Data>();
            var rightResults = new List<ChartUtil.Data>();

            foreach (var result in results)
            {
                var symmetry = result.GetSymmetryResults();
                // Index 0 is plotted as the left series and index 1 as the right, with colorIndex
                // 0 and 1.
                leftResults.Add(new ChartUtil.Data(symmetry.results[0]));
                rightResults.Add(new ChartUtil.Data(symmetry.results[1]));
            }

            return new ChartUtil.Series[]
            {
                new ChartUtil.Series { name = stringTable.GetEntry("Legend_Symmetry_LeftData").GetLocalizedString(), show = true, colorIndex = 0, data = leftResults },
                new ChartUtil.Series { name = stringTable.GetEntry("Legend_Symmetry_RightData").GetLocalizedString(), show = true, colorIndex = 1, data = rightResults },
            };
        }

        private static ChartUtil.Series[] AddSteppingResults(List<AssessmentAnalysisSessionResult> results, int selectedDataListIndex, StringTable stringTable)
        {
            var scoreResults = new List<ChartUtil.Data>();

            foreach (var result in results)
            {
                var stepping = result.GetSteppingResults();
                // The same selected index is used for every session, so the series shows one
                // measure across sessions.
                scoreResults.Add(new ChartUtil.Data(stepping.results[selectedDataListIndex]));
            }

            var scoreSeries = new ChartUtil.Series
            {
                name = selectedDataListIndex == 0 ? stringTable.GetEntry("Legend_Stepping_Tempo").GetLocalizedString() : stringTable.GetEntry("Legend_Stepping_NumberOfSteps").GetLocalizedString(),
                show = true,
                colorIndex = 0,
                data = scoreResults,
            };

            return new ChartUtil.Series[]
            {
                scoreSeries
            };
        }

        private static ChartUtil.Series[] AddFiveTimesSitToStandResults(List<AssessmentAnalysisSessionResult> results, StringTable stringTable)
        {
            var timeResults = new List<ChartUtil.Data>();

            foreach (var result in results)
            {
                var sitToStand = result.GetFiveTimesSitToStandResults();
                // Only results[0] is plotted, so this type has a single series and ignores the
                // result dropdown.
                timeResults.Add(new ChartUtil.Data(sitToStand.results[0]));
            }

            return new ChartUtil.Series[]
            {
                new ChartUtil.Series { name = stringTable.GetEntry("Legend_FTSTS_Time").GetLocalizedString(), show = true, colorIndex = 0, data = timeResults },
            };
        }

        private static ChartUtil.Series[] AddROMCOPResults(List<AssessmentAnalysisSessionResult> results, StringTable stringTable)
        {
            var mlResults = new List<ChartUtil.Data>();
            var apResults = new List<ChartUtil.Data>();

            foreach (var result in results)
            {
                var romcop = result.GetROMCOPResults();
                // results[0] goes to the ML series and results[1] to the AP series, in legend
                // order.
                mlResults.Add(new ChartUtil.Data(romcop.results[0]));
                apResults.Add(new ChartUtil.Data(romcop.results[1]));
            }

            return new ChartUtil.Series[]
            {
                new ChartUtil.Series { name = stringTable.GetEntry("Legend_ROMCOP_MLData").GetLocalizedString(), show = true, colorIndex = 0, data = mlResults },
                new ChartUtil.Series { name = stringTable.GetEntry("Legend_ROMCOP_APData").GetLocalizedString(), show = true, colorIndex = 1, data = apResults },
            };
        }
    }
}
