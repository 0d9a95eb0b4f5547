/*
 * Turns analysis results into the data a report needs. The constructor first sets one done flag
 * per assessment type from the results. Then, for each done type, it either keeps the whole
 * analysis element or picks a first and a last session and wraps them in report-data objects. The
 * flags must be set before the per-type readers run: each reader is only called behind its flag,
 * and the limits-of-stability reader indexes its session list on the assumption that it is not
 * empty. The parameterless GetCompletedAssessments later turns the same flags into localized
 * assessment names.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization.Settings; 

namespace Main.Reporting
{
    public class AssessmentReportData
    {
        /// <summary>
        /// Set once in the constructor by the private GetCompletedAssessments; each flag gates the
        /// matching data below and the matching name in the public GetCompletedAssessments.
        /// </summary>
        public bool stabilometryBLDone;
        public bool limitsOfStabilityDone;
        public bool mCTSIBDone;
        public bool symmetryDone;
        public bool steppingDone;
        public bool fiveTimesSitToStandDone;
        public bool rangeOfMotionCOPDone;

        /// <summary>
        /// Whole analysis elements kept as they are; each stays null when its flag is false.
        /// </summary>
        public AssessmentAnalysisElement mCTSIBData;
        public AssessmentAnalysisElement steppingData;
        public AssessmentAnalysisElement fiveTimesSitToStandData;
        public AssessmentAnalysisElement rangeOfMotionCOPData;

        /// <summary>
        /// First and last picked sessions per assessment; a last field stays null when only one
        /// matching session exists, except that limits of stability can fill both from a single
        /// session.
        /// </summary>
        public StabilometryReportData firstStabilometryBLData;
        public StabilometryReportData lastStabilometryBLData;
        public LimitsOfStabilityReportData firstLimitsOfStabilityData;
        public LimitsOfStabilityReportData lastLimitsOfStabilityData;
        public SymmetryReportData firstSymmetryData;
        public SymmetryReportData lastSymmetryData;

        public AssessmentReportData(AssessmentAnalysisResults data)
        {
            GetCompletedAssessments(data);
            if (stabilometryBLDone)
            {
                GetStabilometryData(data);
            }
            if (limitsOfStabilityDone)
            {
                GetLimitsOfStabilityData(data);
            }
            if (mCTSIBDone)
            {
                mCTSIBData = data.GetResults(AssessmentType.mCTSIB);
            }
            if (symmetryDone)
            {
                GetSymmetryData(data);
            }
            if (steppingDone)
            {
                steppingData = data.GetResults(AssessmentType.Stepping);
            }
            if (fiveTimesSitToStandDone)
            {
                fiveTimesSitToStandData = data.GetResults(AssessmentType.FiveTimesSitToStand);
            }
            if (rangeOfMotionCOPDone)
            {
                rangeOfMotionCOPData = data.GetResults(AssessmentType.ROMCOP);
            }
        }

        /// <summary>
        /// Baseline stabilometry counts as done when any entry of the second settings values starts
        /// with 1; every other type counts as done as soon as its element holds at least one
        /// session.
        /// </summary>
        private void GetCompletedAssessments(AssessmentAnalysisResults data)
        {
            List<int[]> stabilometryParameters = data.GetResults(AssessmentType.Stabilometry).GetSecondSettingsValues();
            stabilometryBLDone = false;
            foreach (int[] item in stabilometryParameters)
            {
                if (item[0] == 1)
                {
                    stabilometryBLDone = true;
                    break;
                }
            }

            limitsOfStabilityDone = data.GetResults(AssessmentType.LimitsOfStability).data.Count > 0;
            mCTSIBDone = data.GetResults(AssessmentType.mCTSIB).data.Count > 0;
            symmetryDone = data.GetResults(AssessmentType.Symmetry).data.Count > 0;
            steppingDone = data.GetResults(AssessmentType.Stepping).data.Count > 0;
            fiveTimesSitToStandDone = data.GetResults(AssessmentType.FiveTimesSitToStand).data.Count > 0;
            rangeOfMotionCOPDone = data.GetResults(AssessmentType.ROMCOP).data.Count > 0;
        }

        private void GetStabilometryData(AssessmentAnalysisResults data)
        {
            AssessmentAnalysisElement stabilometryData = data.GetResults(AssessmentType.Stabilometry);
            AssessmentAnalysisSessionResult firstResult = null;
            AssessmentAnalysisSessionResult secondResult = null;

            // Only sessions matching these parameters are taken. The first match is kept and every
            // later match overwrites secondResult, so with matches A, B and C the report compares
            // A with C; with a single match only firstStabilometryBLData is filled.
            int[] parameters = new int[] { 1, 0 };
            foreach (AssessmentAnalysisSessionResult item in stabilometryData.data)
            {
                if (!item.IsRelevant(parameters)) continue;
                {
                    if (firstResult == null)
                    {
                        firstResult = item;
                    }
                    else
                    {
                        secondResult = item;
                    }
                }
            }
            if (firstResult != null)
            {
                firstStabilometryBLData = new StabilometryReportData(firstResult);
            }
            if (secondResult != null)
            {
                lastStabilometryBLData = new StabilometryReportData(secondResult);
            }
        }

        private void GetLimitsOfStabilityData(AssessmentAnalysisResults data)
        {
            AssessmentAnalysisElement losData = data.GetResults(AssessmentType.LimitsOfStability);
            AssessmentAnalysisSessionResult firstResult = null;
            AssessmentAnalysisSessionResult secondResult = null;
            // The last session sets the filter, so only sessions recorded with the same first
            // parameter as the most recent one are compared. The index is valid because this
            // method runs only when the session count is above zero; a null payload is logged and
            // leaves both fields null.
            Assessments.LoSPayload lastPayload = (Assessments.LoSPayload)losData.data[losData.data.Count - 1].resultPayload;
            if (lastPayload == null)
            {
                Debug.LogError("Last payload was null.");
                return;
            }
            int[] parameters = new int[] { lastPayload.GetParameters()[0] };
            // Same first/last pick as for stabilometry: the earliest matching session and the
            // latest matching one.
            foreach (AssessmentAnalysisSessionResult item in losData.data)
            {
                if (firstResult == null && item.IsRelevant(parameters))
                {
                    firstResult = item;
                }
                else if (item.IsRelevant(parameters))
                {
                    secondResult = item;
                }
            }
            // With two matching sessions the report spans them: the first element (index 0) of the
            // earliest session against the last element, with its index, of the latest session.
            if (secondResult != null)
            {
                Assessments.LoSPayloadElement firstResultData = ((Assessments.LoSPayload)firstResult.resultPayload).GetFirstElement();
                firstLimitsOfStabilityData = new LimitsOfStabilityReportData(firstResultData, firstResult.id, 0, firstResult.dateTime);

                Assessments.LoSPayloadElement secondResultData = ((Assessments.LoSPayload)secondResult.resultPayload).GetLastElement();
                int lastIndex = ((Assessments.LoSPayload)secondResult.resultPayload).GetLastIndex();
                lastLimitsOfStabilityData = new LimitsOfStabilityReportData(secondResultData, secondResult.id, lastIndex, secondResult.dateTime);
            }
            else if (firstResult != null)
            {
                // With one matching session the span is taken inside it, first element against
                // last element. The last is only filled when the payload holds more than one
                // limits session, so a single one leaves lastLimitsOfStabilityData null.
                Assessments.LoSPayload payload = (Assessments.LoSPayload)firstResult.resultPayload;
                firstLimitsOfStabilityData = new LimitsOfStabilityReportData(payload.GetFirstElement(), firstResult.id, 0, firstResult.dateTime);

                if (payload.limitsSessions.Count > 1)
                {
                    int lastIndex = payload.GetLastIndex();
                    lastLimitsOfStabilityData = new LimitsOfStabilityReportData(payload.GetLastElement(), firstResult.id, lastIndex, firstResult.dateTime);
                }
            }
        }

        private void GetSymmetryData(AssessmentAnalysisResults data)
        {
            AssessmentAnalysisElement symmetryData = data.GetResults(AssessmentType.Symmetry);

            AssessmentAnalysisSessionResult firstResult = null;
            AssessmentAnalysisSessionResult secondResult = null;

            // No filtering here: every session counts, so the first and the very last session in
            // the list are compared, and a single session fills only firstSymmetryData.
            foreach (AssessmentAnalysisSessionResult item in symmetryData.data)
            {
                if (firstResult == null)
                {
                    firstResult = item;
                }
                else
                {
                    secondResult = item;
                }
            }

            if (firstResult != null)
            {
                firstSymmetryData = new SymmetryReportData(firstResult);
            }
            if (secondResult != null)
            {
                lastSymmetryData = new SymmetryReportData(secondResult);
            }
        }

        /// <summary>
        /// Retrieves a list of localized descriptions for all completed assessments.
        /// </summary>
        /// <returns>A List of strings, where each string is a localized name of a completed assessment.</returns>
        public List<string> GetCompletedAssessments()
        {
            // Names come from a fixed string table and are added in the same order as the flags;
            // an empty list means no assessment was recorded.
            var stringTable = LocalizationSettings.StringDatabase.GetTable("MivanixLanguagesTable");
            List<string> completedAssessments = new List<string>();

            if (this.stabilometryBLDone)
            {
                completedAssessments.Add(stringTable.GetEntry("Report_Stabilometry_BL").GetLocalizedString());
            }
            if (this.limitsOfStabilityDone)
            {
                completedAssessments.Add(stringTable.GetEntry("Assessment_LoS").GetLocalizedString());
            }
            if (this.mCTSIBDone)
            {
                completedAssessments.Add(stringTable.GetEntry("Assessment_mCTSIB").GetLocalizedString());
            }
            if (this.symmetryDone)
            {
                completedAssessments.Add(stringTable.GetEntry("Assessment_Symmetry").GetLocalizedString());
            }
            if (this.steppingDone)
            {
                completedAssessments.Add(stringTable.GetEntry("Assessment_Stepping").GetLocalizedString());
            }
            if (this.fiveTimesSitToStandDone)
            {
                completedAssessments.Add(stringTable.GetEntry("Assessment_5TSTS").GetLocalizedString());
            }
            if (this.rangeOfMotionCOPDone)
            {
                completedAssessments.Add(stringTable.GetEntry("Assessment_ROMCOP").GetLocalizedString());
            }

            return completedAssessments;
        }
    }
}
