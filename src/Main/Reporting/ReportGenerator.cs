/*
 * Builds a patient assessment PDF as a Unity coroutine and writes it to disk.
 * GenerateAndSaveReport starts GenerateReportCoroutine, which shows the optional loading indicator
 * and opens an external loading context. It then takes one of two paths. With no current patient
 * or no patient id, it builds a placeholder report with fixed text and no charts. Otherwise it
 * waits for ReportData to load and captures each assessment chart through ChartCaptureManager.
 * Both paths end in PopulateModelAndGeneratePdf, which adds institution details and logos, renders
 * the QuestPDF document to bytes and saves it. The isGeneratingReport flag acts as a shared cancel
 * signal: the discard callback clears it, and the stages check it so a discarded run writes no
 * file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Control;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Main.Reporting
{
    /// <summary>
    /// Manages the generation of multi-page PDF assessment reports with specific content per page.
    /// </summary>
    public class ReportGenerator : MonoBehaviour
    {
        /// <summary>
        /// Optional, and every use is null-checked. When present, it is shown for the whole run and
        /// is expected to carry a LoadingTextController.
        /// </summary>
        [SerializeField]
        private GameObject loadingIndicator;
        /// <summary>
        /// Set true when a run starts, and set false by the discard callback or the final cleanup.
        /// Chart stages poll it between steps and stop once it is false, which is how a discard
        /// cancels the run.
        /// </summary>
        private bool isGeneratingReport = false;

        /// <summary>
        /// Generates an assessment report, captures images, and creates a multi-page PDF.
        /// </summary>
        public void GenerateAndSaveReport()
        {
            // Runs the work as a coroutine on this component, so chart rendering and capture can
            // span several frames. Unity stops it if this object is disabled or destroyed.
            StartCoroutine(GenerateReportCoroutine());
        }

        private IEnumerator GenerateReportCoroutine()
        {
            // Set before any yield, so the discard callback and the stage checks see an active run
            // from the start.
            isGeneratingReport = true;

            if (loadingIndicator != null)
            {
                loadingIndicator.SetActive(true);
                loadingIndicator
                    .GetComponent<LoadingTextController>()
                    .BeginSequence(false);
            }

            // Paired with EndExternalLoadingContext in the finally block. The context therefore
            // closes on every exit from the try, including the early yield break when no chart
            // manager exists.
            LocationPointer.connectionTimeoutHandler.BeginExternalLoadingContext();
            // Waiting for one rendered frame lets the loading indicator appear on screen before
            // the work starts.
            yield return new WaitForEndOfFrame();

            try
            {
                // Checked before either branch, although only the real-report path uses the
                // manager.
                if (ChartCaptureManager.Instance == null)
                {
                    Debug.LogError(
                        "ReportGenerator: ChartCaptureManager not found in the scene!"
                    );
                    yield break; // Exit if manager is missing
                }

                // A missing patient or an empty id selects the placeholder report; any non-empty
                // id selects the real one.
                if (
                    LocationPointer.currentPatient == null
                    || string.IsNullOrEmpty(LocationPointer.currentPatient.id)
                )
                {
                    GeneratePlaceholderReport();
                }
                else
                {
                    // Yielding the nested enumerator makes this coroutine wait until the whole
                    // real-report sequence has finished, including all chart captures.
                    yield return GenerateRealReport();
                }
            }
            finally
            {
                // Runs after either branch ends or exits early. It hides the indicator and clears
                // the flag, so a later run starts from a clean state.
                LocationPointer.connectionTimeoutHandler.EndExternalLoadingContext();

                if (loadingIndicator != null)
                {
                    loadingIndicator.SetActive(false);
                }
                isGeneratingReport = false;
            }
        }

        /// <summary>
        /// Produces a report with fixed label text in place of the patient fields and an empty
        /// image set, so every chart slot in the PDF is null.
        /// </summary>
        private void GeneratePlaceholderReport()
        {
            Debug.LogWarning(
                "ReportGenerator: No valid current patient or patient ID. PDF will have placeholder training info and no assessment graphs."
            );

            ReportData data = new ReportData();
            CurrentPatient placeholderPatient = new CurrentPatient
            {
                name = "Name",
                nameSurname = "Name Surname",
                dateOfBirth = "date",
                gender = "gender",
                height = "height",
                injury = "injury",
            };
            // Only the report model gets the placeholder. The saved file name is still read from
            // LocationPointer.currentPatient, not from this object.
            data.currentPatient = placeholderPatient;
            ReportImageData reportImageData = new ReportImageData(); // Will be all null

            PopulateModelAndGeneratePdf(data, reportImageData);
        }

        /// <summary>
        /// Loads the patient's report data, captures the charts and renders the PDF, stopping early
        /// whenever a discard clears isGeneratingReport.
        /// </summary>
        private IEnumerator GenerateRealReport()
        {
            // Passed to the data loader and to each capture call. Invoking it clears
            // isGeneratingReport and hides the indicator, and the checks after each awaited step
            // then stop the run without writing a PDF.
            System.Action onDiscard = () =>
            {
                isGeneratingReport = false;
                if (loadingIndicator != null)
                {
                    loadingIndicator.SetActive(false);
                }
            };

            // The loader receives the patient, this object's parent transform and the discard
            // callback, and signals completion through data.ready.
            ReportData data = new ReportData(
                LocationPointer.currentPatient,
                this.transform.parent,
                onDiscard,
                null
            );

            // WaitUntil re-evaluates data.ready once per frame, so chart stages only start after
            // the loader reports ready.
            yield return new WaitUntil(() => data.ready);
            yield return new WaitForEndOfFrame();

            ReportImageData reportImageData = null; // Initialize as null

            // Proceed with chart image generation only if not discarded
            if (isGeneratingReport)
            {
                // The result callback assigns the local only when every stage ran. An early stop
                // leaves it null, but the flag is then also false, so the PDF step below is
                // skipped.
                yield return GenerateChartImages(
                    data,
                    (result) => reportImageData = result,
                    onDiscard
                );
            }

            // Checked again because a discard during chart capture can clear the flag after the
            // first check.
            if (isGeneratingReport)
            {
                PopulateModelAndGeneratePdf(data, reportImageData);
            }
        }

        /// <summary>
        /// Generates chart images by displaying data in ChartCaptureManager and capturing screenshots.
        /// Collects the captured image bytes into a ReportImageData instance.
        /// </summary>
        private IEnumerator GenerateChartImages(
            ReportData data,
            Action<ReportImageData> onComplete,
            Action onDiscard
        )
        {
            // One instance collects every capture. A slot stays null when its assessment was not
            // done or its data was missing.
            ReportImageData reportImageData = new ReportImageData();
            // All charts are drawn one after another on this single shared manager. Each stage
            // must finish configuring and capturing before the next one redraws the chart.
            ChartCaptureManager chartCaptureManager = ChartCaptureManager.Instance;

            if (!isGeneratingReport)
                yield break;
            // Generate Overview Chart
            yield return chartCaptureManager.ConfigureAndCaptureOverview(
                LocationPointer.currentPatient.id,
                this.transform.parent,
                onDiscard,
                (byte[] bytes) => reportImageData.overviewChart = bytes
            );
            // The same guard follows each stage. Once it fails, onComplete is never called.
            if (!isGeneratingReport)
                yield break;

            // Stabilometry and limits of stability capture the first and last sessions separately
            // by session id. A missing session only nulls its own slot.
            if (data.assessments.stabilometryBLDone)
            {
                if (data.assessments.firstStabilometryBLData != null)
                {
                    yield return chartCaptureManager.GenerateAndCaptureStabilometry(
                        data.assessments.firstStabilometryBLData.sessionId,
                        reportImageData.stabilometryFirstMeasurement,
                        this.transform.parent,
                        onDiscard
                    );
                }
                else
                {
                    Debug.LogWarning("Stabilometry first measurement data not available");
                    reportImageData.stabilometryFirstMeasurement = null;
                }
                if (data.assessments.lastStabilometryBLData != null)
                {
                    yield return chartCaptureManager.GenerateAndCaptureStabilometry(
                        data.assessments.lastStabilometryBLData.sessionId,
                        reportImageData.stabilometryFinalMeasurement,
                        this.transform.parent,
                        onDiscard
                    );
                }
                else
                {
                    Debug.LogWarning("Stabilometry final measurement data not available");
                    reportImageData.stabilometryFinalMeasurement = null;
                }
            }
            else
            {
                Debug.LogWarning("Stabilometry data not available");
                reportImageData.stabilometryFirstMeasurement = null;
                reportImageData.stabilometryFinalMeasurement = null;
            }

            if (!isGeneratingReport)
                yield break;

            // Generate Limits of Stability Chart
            if (data.assessments.limitsOfStabilityDone)
            {
                if (data.assessments.firstLimitsOfStabilityData != null)
                {
                    // The callback stores the captured bytes into the first-measurement slot; the
                    // call below uses the final-measurement slot the same way.
                    yield return chartCaptureManager.GenerateAndCaptureLoS(
                        data.assessments.firstLimitsOfStabilityData.sessionId,
                        (byte[] bytes) => reportImageData.losFirstMeasurement = bytes,
                        this.transform.parent,
                        onDiscard
                    );
                }
                else
                {
                    Debug.LogWarning(
                        "Limits of Stability first measurement image not available"
                    );
                    reportImageData.losFirstMeasurement = null;
                }
                if (data.assessments.lastLimitsOfStabilityData != null)
                {
                    yield return chartCaptureManager.GenerateAndCaptureLoS(
                        data.assessments.lastLimitsOfStabilityData.sessionId,
                        (byte[] bytes) => reportImageData.losFinalMeasurement = bytes,
                        this.transform.parent,
                        onDiscard
                    );
                }
                else
                {
                    Debug.LogWarning("Limits of Stability final measurement image not available");
                    reportImageData.losFinalMeasurement = null;
                }
            }
            else
            {
                Debug.LogWarning("Limits of Stability image data not available");
                reportImageData.losFirstMeasurement = null;
                reportImageData.losFinalMeasurement = null;
            }

            if (!isGeneratingReport)
                yield break;

            // Lets the previous capture's frame finish rendering before the shared chart is
            // reconfigured for mCTSIB.
            yield return new WaitForEndOfFrame();

            if (data.assessments.mCTSIBDone)
            {
                // mCTSIB, stepping, five-times-sit-to-stand and range-of-motion all follow the
                // same two steps. Each configures the chart with its assessment data and type,
                // then captures it as bytes through a callback.
                chartCaptureManager.ConfigureAndDisplayChart(
                    data.assessments.mCTSIBData,
                    AssessmentType.mCTSIB
                );

                yield return chartCaptureManager.CaptureChartForPdf(
                    (byte[] bytes) => reportImageData.mctsibChart = bytes
                );
            }
            else
            {
                Debug.LogWarning("mCTSIB data not available");
                reportImageData.mctsibChart = null;
            }

            if (!isGeneratingReport)
                yield break;
            yield return new WaitForEndOfFrame();

            if (data.assessments.symmetryDone)
            {
                // Symmetry draws and captures the first measurement, then redraws the same chart
                // with the last measurement for a second capture.
                chartCaptureManager.ConfigureAndDisplaySymmetryChart(
                    data.assessments.firstSymmetryData
                );

                yield return chartCaptureManager.CaptureChartForPdf(
                    (byte[] bytes) => reportImageData.symmetryFirstMeasurement = bytes
                );

                // Only the last measurement is null-checked here. When it is absent, the first
                // capture already taken still stands.
                if (data.assessments.lastSymmetryData == null)
                {
                    Debug.LogWarning("Symmetry final measurement data not available");
                    reportImageData.symmetryFinalMeasurement = null;
                }
                else
                {
                    chartCaptureManager.ConfigureAndDisplaySymmetryChart(
                        data.assessments.lastSymmetryData
                    );

                    yield return chartCaptureManager.CaptureChartForPdf(
                        (byte[] bytes) => reportImageData.symmetryFinalMeasurement = bytes
                    );
                }
            }
            else
            {
                Debug.LogWarning("Symmetry data not available");
                reportImageData.symmetryFirstMeasurement = null;
                reportImageData.symmetryFinalMeasurement = null;
            }

            if (!isGeneratingReport)
                yield break;
            yield return new WaitForEndOfFrame();

            if (data.assessments.steppingDone)
            {
                chartCaptureManager.ConfigureAndDisplayChart(
                    data.assessments.steppingData,
                    AssessmentType.Stepping
                );

                yield return chartCaptureManager.CaptureChartForPdf(
                    (byte[] bytes) => reportImageData.steppingChart = bytes
                );
            }
            else
            {
                Debug.LogWarning("Stepping data not available");
                reportImageData.steppingChart = null;
            }

            if (!isGeneratingReport)
                yield break;
            yield return new WaitForEndOfFrame();

            if (data.assessments.fiveTimesSitToStandDone)
            {
                chartCaptureManager.ConfigureAndDisplayChart(
                    data.assessments.fiveTimesSitToStandData,
                    AssessmentType.FiveTimesSitToStand
                );

                yield return chartCaptureManager.CaptureChartForPdf(
                    (byte[] bytes) => reportImageData.ftstsChart = bytes
                );
            }
            else
            {
                Debug.LogWarning("Five TimesSit To Stand data not available");
                reportImageData.ftstsChart = null;
            }

            if (!isGeneratingReport)
                yield break;
            yield return new WaitForEndOfFrame();

            if (data.assessments.rangeOfMotionCOPDone)
            {
                chartCaptureManager.ConfigureAndDisplayChart(
                    data.assessments.rangeOfMotionCOPData,
                    AssessmentType.ROMCOP
                );

                yield return chartCaptureManager.CaptureChartForPdf(
                    (byte[] bytes) => reportImageData.romCopChart = bytes
                );
            }
            else
            {
                Debug.LogWarning("Range Of Motion COP data not available");
                reportImageData.romCopChart = null;
            }

            if (!isGeneratingReport)
                yield break;

            // Reached only when no stage was cancelled, so the caller receives the full set. The
            // null-conditional skips the call if no callback was given.
            onComplete?.Invoke(reportImageData);
        }

        /// <summary>
        /// Fills the fields shared by both report paths, renders the PDF and saves it. A render or
        /// save failure is logged and ends the method without throwing.
        /// </summary>
        private void PopulateModelAndGeneratePdf(ReportData data, ReportImageData reportImageData)
        {
            // Institution name, address and country come from DBManager.completeInstitutionData,
            // for both real and placeholder reports.
            data.institutionName = DBManager.completeInstitutionData.name;
            data.institutionAddress = DBManager.completeInstitutionData.address;
            data.institutionCountry = DBManager.completeInstitutionData.country;

            // Each logo is loaded by the helper from the Logos folder under StreamingAssets, with
            // a descriptive name passed alongside the path.
            data.eyesOpenLogo = ReportGeneratorHelper.LoadLogo(
                Path.Combine(Application.streamingAssetsPath, "Logos", "eyesOpen.png"),
                "Eyes Open"
            );
            data.eyesClosedLogo = ReportGeneratorHelper.LoadLogo(
                Path.Combine(Application.streamingAssetsPath, "Logos", "eyesClosed.png"),
                "Eyes Closed"
            );
            data.hardSurfaceLogo = ReportGeneratorHelper.LoadLogo(
                Path.Combine(Application.streamingAssetsPath, "Logos", "hardSurface.png"),
                "Hard Surface"
            );
            data.softSurfaceLogo = ReportGeneratorHelper.LoadLogo(
                Path.Combine(Application.streamingAssetsPath, "Logos", "softSurface.png"),
                "Soft Surface"
            );
            data.footerMivanixLogo = ReportGeneratorHelper.LoadLogo(
                Path.Combine(Application.streamingAssetsPath, "Logos", "Big_Mivanix_logo.png"),
                "Mivanix"
            );
            data.footerEllevikLogo = ReportGeneratorHelper.LoadLogo(
                Path.Combine(Application.streamingAssetsPath, "Logos", "ellevik_logo.png"),
                "Ellevik"
            );

            // PDF_Report takes the completed model and the image set. GeneratePdf renders the
            // whole document in memory before anything touches the disk.
            var pdfDocument = new PDF_Report(data, reportImageData);
            byte[] pdfBytes;
            try
            {
                pdfBytes = pdfDocument.GeneratePdf();
                // A null or empty result is treated like a failure: it is logged, and nothing is
                // written.
                if (pdfBytes == null || pdfBytes.Length == 0)
                {
                    Debug.LogError(
                        "PopulateModelAndGeneratePdf: PDF generation returned null/empty bytes."
                    );
                    return;
                }
            }
            catch (System.Exception ex)
            {
                Debug.LogError(
                    $"PopulateModelAndGeneratePdf: Error generating PDF bytes: {ex}"
                );
                return;
            }

            // persistentDataPath is the fallback. It is replaced by the desktop folder only when
            // that lookup returns a non-empty path and does not throw.
            string saveDirectoryPath = Application.persistentDataPath;
            try
            {
                string desktopPath = Environment.GetFolderPath(
                    Environment.SpecialFolder.DesktopDirectory
                );
                if (!string.IsNullOrEmpty(desktopPath))
                {
                    saveDirectoryPath = desktopPath;
                }
                else
                {
                    Debug.LogWarning(
                        "PopulateModelAndGeneratePdf: Desktop path empty, using persistentDataPath."
                    );
                }
            }
            catch (System.Exception ex)
            {
                // A failed lookup is logged and the fallback kept, so saving still goes ahead.
                Debug.LogError(
                    "PopulateModelAndGeneratePdf: Could not get Desktop path: "
                        + ex.Message
                        + ". Using persistentDataPath."
                );
            }

            // The name comes from the global current patient, not from data. It falls back to
            // unknown when the patient is null or the name is blank.
            string patientNameForFile = "unknown";
            if (data != null && LocationPointer.currentPatient != null && !string.IsNullOrWhiteSpace(LocationPointer.currentPatient.nameSurname))
            {
                patientNameForFile = LocationPointer.currentPatient.nameSurname;
            }
            // Splitting on the platform's invalid file name characters and joining with
            // underscores replaces each such character. For example, A/B becomes A_B, and A//B
            // becomes A__B because the empty piece between the two slashes is kept.
            string safePatientFileName = string.Join(
                "_",
                (patientNameForFile ?? "UnknownPatient").Split(Path.GetInvalidFileNameChars())
            );
            // The prefix and .pdf extension are fixed, so two reports for the same patient name
            // map to the same path.
            string fileNameOnly = "MivanixReport_" + safePatientFileName + ".pdf";
            string fullPdfPath = Path.Combine(saveDirectoryPath, fileNameOnly);

            // Logs the destination path so the saved file can be located.
            Debug.Log(fullPdfPath);
            try
            {
                // WriteAllBytes creates the file or overwrites an existing one at that path.
                // Errors are logged rather than rethrown, so the calling coroutine's cleanup still
                // runs normally.
                File.WriteAllBytes(fullPdfPath, pdfBytes);
            }
            catch (System.Exception ex)
            {
                Debug.LogError(
                    $"PopulateModelAndGeneratePdf: Error saving PDF to {fullPdfPath}: {ex}"
                );
            }
        }
    }
}
