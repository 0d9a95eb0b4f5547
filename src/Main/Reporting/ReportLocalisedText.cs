/*
 * Static accessors for the fixed headings and labels of the report. Each method builds a new
 * LocalizedString against the same table and resolves it on the spot. The text is therefore in
 * whatever locale is selected at call time, and nothing is cached between calls. Keys are paired
 * with methods by hand and often do not match the method name, so the key string, not the name,
 * decides what text appears.
 */
using UnityEngine.Localization;

namespace Main.Reporting {
    public static class ReportLocalisedText {
        /// <summary>
        /// The other report classes repeat this name as a literal when they call
        /// StringDatabase.GetTable, so renaming the table means changing every one of those
        /// literals too.
        /// </summary>
        private const string languageTable = "MivanixLanguagesTable";

        /// <summary>
        /// A new LocalizedString is built on every call; a report that calls these accessors many
        /// times repeats the lookup each time.
        /// </summary>
        public static string MivanixReport() {
            return new LocalizedString(languageTable, "Mivanix_Report").GetLocalizedString();
        }

        public static string PatientInformation() {
            return new LocalizedString(languageTable, "Patient_Information").GetLocalizedString();
        }

        /// <summary>
        /// Uses a general Label_ key rather than a Report_ key; Duration and Notes below do the
        /// same.
        /// </summary>
        public static string Name() {
            return new LocalizedString(languageTable, "Label_Name").GetLocalizedString();
        }

        public static string BirthYear() {
            return new LocalizedString(languageTable, "Birth_Year").GetLocalizedString();
        }

        public static string InjuryType() {
            return new LocalizedString(languageTable, "Injury_Type").GetLocalizedString();
        }

        public static string Admitted() {
            return new LocalizedString(languageTable, "Admitted").GetLocalizedString();
        }

        public static string ReportInformation() {
            return new LocalizedString(languageTable, "Report_Information").GetLocalizedString();
        }

        public static string ReportDate() {
            return new LocalizedString(languageTable, "Report_Date").GetLocalizedString();
        }

        public static string TotalCOPTrainingDuration() {
            return new LocalizedString(languageTable, "Report_Total_COP_Duration").GetLocalizedString();
        }

        public static string TotalTiltTrainingDuration() {
            return new LocalizedString(languageTable, "Report_Total_Tilt_Duration").GetLocalizedString();
        }

        public static string AssessmentsCompleted() {
            return new LocalizedString(languageTable, "Assessments_Completed").GetLocalizedString();
        }

        /// <summary>
        /// Reads the Report_Stabilometry_BL entry.
        /// </summary>
        public static string StabilometryBL() {
            return new LocalizedString(languageTable, "Report_Stabilometry_BL").GetLocalizedString();
        }

        /// <summary>
        /// Symmetry, LimitsOfStability, Stepping and mCTSIB read Assessment_ keys, while the
        /// range-of-motion and short forms read Report_ keys.
        /// </summary>
        public static string Symmetry() {
            return new LocalizedString(languageTable, "Assessment_Symmetry").GetLocalizedString();
        }

        public static string RangeOfMotionCOP() {
            return new LocalizedString(languageTable, "Report_ROM_COP").GetLocalizedString();
        }

        /// <summary>
        /// Two accessors exist for this test: this one returns the Assessment_LoS text, and LoS
        /// below returns the shorter Report_LoS_Short text.
        /// </summary>
        public static string LimitsOfStability() {
            return new LocalizedString(languageTable, "Assessment_LoS").GetLocalizedString();
        }

        public static string Stepping() {
            return new LocalizedString(languageTable, "Assessment_Stepping").GetLocalizedString();
        }

        public static string RangeOfMotionTilt() {
            return new LocalizedString(languageTable, "Report_ROM_Tilt").GetLocalizedString();
        }

        public static string mCTSIB() {
            return new LocalizedString(languageTable, "Assessment_mCTSIB").GetLocalizedString();
        }

        /// <summary>
        /// The short form of the sit-to-stand title; FiveTimesSitToStand further down returns the
        /// full Report_Five_Times_Sit_To_Stand text.
        /// </summary>
        public static string FiveTSTS() {
            return new LocalizedString(languageTable, "Report_5TSTS_Short").GetLocalizedString();
        }

        public static string LoS() {
            return new LocalizedString(languageTable, "Report_LoS_Short").GetLocalizedString();
        }

        public static string Overview() {
            return new LocalizedString(languageTable, "Report_Overview").GetLocalizedString();
        }

        public static string FirstMeasurement() {
            return new LocalizedString(languageTable, "Report_First_Measurement").GetLocalizedString();
        }

        public static string FinalMeasurement() {
            return new LocalizedString(languageTable, "Report_Final_Measurement").GetLocalizedString();
        }

        /// <summary>
        /// The four stabilometry condition labels pair with the eye and surface slots held in the
        /// report image data.
        /// </summary>
        public static string OpenEyes() {
            return new LocalizedString(languageTable, "Report_Stabilometry_Open_Eyes").GetLocalizedString();
        }

        public static string ClosedEyes() {
            return new LocalizedString(languageTable, "Report_Stabilometry_Closed_Eyes").GetLocalizedString();
        }

        public static string HardSurface() {
            return new LocalizedString(languageTable, "Report_Stabilometry_Hard_Surface").GetLocalizedString();
        }

        public static string SoftSurface() {
            return new LocalizedString(languageTable, "Report_Stabilometry_Soft_Surface").GetLocalizedString();
        }

        public static string Duration() {
            return new LocalizedString(languageTable, "Label_Duration").GetLocalizedString();
        }

        public static string Path() {
            return new LocalizedString(languageTable, "Report_Stabilometry_Path").GetLocalizedString();
        }

        public static string MLSway() {
            return new LocalizedString(languageTable, "Report_Stabilometry_MLSway").GetLocalizedString();
        }

        public static string APSway() {
            return new LocalizedString(languageTable, "Report_Stabilometry_APSway").GetLocalizedString();
        }

        /// <summary>
        /// EllipseArea and Velocity read Analysis_ keys, unlike the neighbouring stabilometry
        /// labels, which use Report_ keys.
        /// </summary>
        public static string EllipseArea() {
            return new LocalizedString(languageTable, "Analysis_Stabilometry_Ellipse_Area").GetLocalizedString();
        }

        public static string Velocity() {
            return new LocalizedString(languageTable, "Analysis_Stabilometry_Velocity").GetLocalizedString();
        }

        public static string FiveTimesSitToStand() {
            return new LocalizedString(languageTable, "Report_Five_Times_Sit_To_Stand").GetLocalizedString();
        }

        public static string Notes() {
            return new LocalizedString(languageTable, "Label_Notes").GetLocalizedString();
        }
    }
}
