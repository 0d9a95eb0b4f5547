/*
 * Gathers what a patient report needs; part of it is filled by two asynchronous requests. The
 * parameterised constructor stores the patient, then asks the connection timeout handler to list
 * therapy sessions and assessment sessions. It passes TherapyParser and AssessmentParser as result
 * callbacks, together with the UI parent and the discard and skip actions. TherapyParser sums
 * played time per device mode into two formatted durations, and AssessmentParser builds the
 * assessment section. Each parser clears its own busy flag, so ready is true only after both have
 * run, and readers should wait for it before using the durations or assessments.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

namespace Main.Reporting
{
    [System.Serializable]
    public class ReportData
    {
        public string mainTitle;
        public string institutionName;
        public string institutionAddress;
        public string institutionCountry;

        public CurrentPatient currentPatient;

        public string COPTrainingDuration;
        public string TiltTrainingDuration;

        public AssessmentReportData assessments;

        //Training
        public byte[] TremorGraphImage;
        // Reaching gap graph
        public string ReachingGraph3Description;
        public string ReachingGraph4Description;
        public byte[] ReachingGraphImage3;
        public byte[] ReachingGraphImage4;
        //Training
        public string ReachingGraph1Description;
        public string ReachingGraph2Description;
        public byte[] ReachingGraphImage1;
        public byte[] ReachingGraphImage2;
        public byte[] GraphImageBytes;

        public byte[] eyesOpenLogo;
        public byte[] eyesClosedLogo;
        public byte[] hardSurfaceLogo;
        public byte[] softSurfaceLogo;

        public byte[] footerMivanixLogo;
        public byte[] footerEllevikLogo;

        /// <summary>
        /// Label/value pairs; no code in this class writes them.
        /// </summary>
        public List<KeyValuePair<string, string>> TrainingAndReportInfo { get; set; }

        /// <summary>
        /// Both flags start true, so ready stays false until both callbacks have run, whichever of
        /// them finishes first.
        /// </summary>
        bool _assessmentDataIsBeingProcessed = true;
        bool _therapyDataIsBeingProcessed = true;
        public bool ready {
            get {
                return !_assessmentDataIsBeingProcessed && !_therapyDataIsBeingProcessed;
            }
        }

        /// <summary>
        /// Kept for serialization. The field initializers still set both busy flags, so an instance
        /// built this way reports ready as false.
        /// </summary>
        public ReportData() { } //Serializable

        public ReportData(
                CurrentPatient currentPatient, 
                Transform uiParent, 
                Action onDiscard, 
                Action onSkip = null) 
        {
            _assessmentDataIsBeingProcessed = true;
            _therapyDataIsBeingProcessed = true;
            this.currentPatient = currentPatient;
            HandleGeneralData(currentPatient.id);
            // The therapy request is issued before the assessment request, but the order in which
            // they complete depends on the responses.
            HandleTherapyData(currentPatient.id, uiParent, onDiscard, onSkip);
            HandleAssessmentData(currentPatient.id, uiParent, onDiscard, onSkip);
        }

        private void HandleGeneralData(string patientId) {
        }

        private void HandleTherapyData(string patientId, Transform parent, Action onDiscard, Action onSkip) {
            // TherapyParser receives the raw response text. The parent, discard and skip arguments
            // are passed to the handler unchanged.
            Control.LocationPointer.connectionTimeoutHandler.ListTherapySessions(TherapyParser, patientId, parent, onDiscard, onSkip);
        }

        private void TherapyParser(string webResult) {
            TherapyAnalysisResults results = new TherapyAnalysisResults(webResult);
            // Sums timePlayed per mode: Force sessions count toward the COP total and Tilt
            // sessions toward the tilt total. Any other mode is logged and adds nothing. Example:
            // Force 120, Tilt 60 and Force 30 give a COP total of 150 and a tilt total of 60.
            int COPTrainingDurationInSeconds = 0;
            int TiltTrainingDurationInSeconds = 0;
            if (results != null && results.allSessionResults != null) {
                foreach (Control.SessionResult session in results.allSessionResults) {
                    if (session.mivanixMode == (int)DeviceMode.Force) {
                        COPTrainingDurationInSeconds += session.timePlayed;
                    } else if (session.mivanixMode == (int)DeviceMode.Tilt) {
                        TiltTrainingDurationInSeconds += session.timePlayed;
                    } else {
                        Debug.LogError($"Mivanix Mode {(DeviceMode)session.mivanixMode} is not defined.");
                    }
                }
            }
            // Runs even when there were no sessions, so both strings are set from a total of zero
            // rather than left null.
            COPTrainingDuration = Control.EllevikMathf.FormatReportDuration(COPTrainingDurationInSeconds);
            TiltTrainingDuration = Control.EllevikMathf.FormatReportDuration(TiltTrainingDurationInSeconds);
            // Cleared last, so ready cannot turn true before both duration strings are assigned.
            _therapyDataIsBeingProcessed = false;
        }

        private void HandleAssessmentData(string patientId, Transform parent, Action onDiscard, Action onSkip) {
            Control.LocationPointer.connectionTimeoutHandler.ListAssessmentSessions(AssessmentParser, patientId, parent, onDiscard, onSkip);
        }

        private void AssessmentParser(string webResult) {
            // Parses the raw response and wraps it into the report's assessment section.
            AssessmentAnalysisResults results = new AssessmentAnalysisResults(webResult);
            assessments = new AssessmentReportData(results);
            // Cleared after assessments is assigned, so ready implies the assessment data is
            // present.
            _assessmentDataIsBeingProcessed = false;
        }
    }
}
