/*
 * Holds the encoded chart images for a report, one byte array per chart, with stabilometry grouped
 * into four eye/surface images per measurement. The constructor leaves every array null but always
 * creates both stabilometry group objects. Callers can therefore test any slot for null to see
 * whether that chart was produced, without first checking that the group exists.
 */
using System;

namespace Main.Reporting {
    [Serializable]
    public class ReportImageData {
        public byte[] overviewChart;
        public StabilometryImageData stabilometryFirstMeasurement;
        public StabilometryImageData stabilometryFinalMeasurement;
        public byte[] losFirstMeasurement;
        public byte[] losFinalMeasurement;
        public byte[] mctsibChart;
        public byte[] symmetryFirstMeasurement;
        public byte[] symmetryFinalMeasurement;
        public byte[] steppingChart;
        public byte[] ftstsChart;
        public byte[] romCopChart;

        public ReportImageData() {
            overviewChart = null;
            mctsibChart = null;
            steppingChart = null;
            ftstsChart = null;
            romCopChart = null;
            // The group objects are created here rather than left null, so first- and
            // final-measurement images can be assigned straight into their slots.
            stabilometryFirstMeasurement = new StabilometryImageData() { 
                eyesOpenHardSurface = null,
                eyesClosedHardSurface = null,
                eyesOpenSoftSurface = null,
                eyesClosedSoftSurface = null
            };

            stabilometryFinalMeasurement = new StabilometryImageData() {
                eyesOpenHardSurface = null,
                eyesClosedHardSurface = null,
                eyesOpenSoftSurface = null,
                eyesClosedSoftSurface = null
            };
            losFirstMeasurement = null;
            losFinalMeasurement = null;
            symmetryFirstMeasurement = null;
            symmetryFinalMeasurement = null;
        }

        /// <summary>
        /// One image slot per combination of open or closed eyes and hard or soft surface.
        /// </summary>
        [Serializable]
        public class StabilometryImageData {
            public byte[] eyesOpenHardSurface;
            public byte[] eyesClosedHardSurface;
            public byte[] eyesOpenSoftSurface;
            public byte[] eyesClosedSoftSurface;
        }
    }
}
