/*
 * Builds a PDF report with QuestPDF from a ReportData model and a ReportImageData set of chart
 * images, taking labels from a Unity Localization string table. Compose declares one page
 * template. Its content column always starts with a summary section and always ends with an empty
 * notes box. Between them it inserts one section for each assessment whose Done flag is set, and
 * each section is asked to stay whole on a page. The section builders read only the data, images
 * and table held in fields since construction and hand the drawing to ReportGeneratorHelper, while
 * the footer with logos and page number repeats on every page.
 */
using QuestPDF.Drawing;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;
namespace Main.Reporting
{
    /// <summary>
    /// Implements QuestPDF's IDocument, so the library calls GetMetadata, GetSettings and Compose
    /// when the document is generated.
    /// </summary>
    public class PDF_Report : IDocument
    {
        private readonly ReportData _reportData;
        private readonly ReportImageData _reportImageData;
        /// <summary>
        /// Table for the locale that was selected when the report was constructed. Every label key
        /// read from it with GetEntry(...).GetLocalizedString() must exist, because the result is
        /// dereferenced directly; only LocalizeInjury guards the lookup with ?.
        /// </summary>
        private StringTable _stringTable;

        /// <summary>
        /// Despite its name, this grey is used only to colour the footer page number.
        /// </summary>
        private static readonly Color SectionBorderColor = Colors.Grey.Medium;
        /// <summary>
        /// Spacing values are in QuestPDF's default unit, points.
        /// </summary>
        private static readonly float SpacingMedium = 10f;
        private static readonly float SpacingLarge = 15f;
        private static readonly float SpacingBetweenAssessments = 25f;
        /// <summary>
        /// Used as the fixed height of the empty notes box.
        /// </summary>
        private static readonly float GraphBoxHeight = 290;

        public PDF_Report(ReportData reportData, ReportImageData reportImageData)
        {
            _reportData = reportData;
            _reportImageData = reportImageData;
            // No locale is passed here, so the table follows the currently selected locale, unlike
            // the explicit English lookup in LocalizeInjury.
            _stringTable = LocalizationSettings.StringDatabase.GetTable("MivanixLanguagesTable");
        }

        public DocumentMetadata GetMetadata() => DocumentMetadata.Default;

        public DocumentSettings GetSettings() => DocumentSettings.Default;

        public void Compose(IDocumentContainer container)
        {
            container
                .Page(page =>
                {
                    // Arial becomes the default font for every text element on every page unless a
                    // section overrides it.
                    page.DefaultTextStyle(style => style.FontFamily("Arial"));
                    page.MarginHorizontal(40);
                    page.MarginVertical(25);

                    page.Content()
                        .Column(column => 
                        {
                            // The summary section is added unconditionally, so even a session with
                            // no completed assessments produces it, plus the notes box and footer.
                            column.Item().ShowEntire().Element(AddFirstPage);
                            // The order of these checks fixes the order of the sections in the
                            // PDF; each flag is tested on its own, so any combination of sections
                            // can appear.
                            if (_reportData.assessments.stabilometryBLDone)
                            {
                                column.Item().ShowEntire().Element(AddStabilometryElement);
                            }
                            if (_reportData.assessments.limitsOfStabilityDone)
                            {
                                column.Item().ShowEntire().Element(AddLimitsOfStabilityElement);
                            }
                            if(_reportData.assessments.mCTSIBDone)
                            {
                                column.Item().ShowEntire().Element(AddmCTSIBElement);
                            }
                            if(_reportData.assessments.symmetryDone)
                            {
                                column.Item().ShowEntire().Element(AddSymmetryElement);
                            }
                            if(_reportData.assessments.steppingDone)
                            {
                                column.Item().ShowEntire().Element(AddSteppingElement);
                            }
                            if(_reportData.assessments.fiveTimesSitToStandDone)
                            {
                                column.Item().ShowEntire().Element(AddFiveTimesSitToStandElement);
                            }
                            if(_reportData.assessments.rangeOfMotionCOPDone)
                            {
                                column.Item().ShowEntire().Element(AddRangeOfMotionCOPElement);
                            }
                            // The notes box is always the last content item.
                            column.Item().ShowEntire().Element(AddNotesElement);
                        });

                    // The footer is part of the page template, so QuestPDF draws it on every
                    // generated page.
                    page.Footer()
                        .Element(ComposeFooter);
                });
        }

        /// <summary>
        /// Draws the summary: title and institution block, patient data, training data, the list of
        /// completed assessments and the overview chart. It stacks them in one column with padded
        /// empty items between them as spacers.
        /// </summary>
        void AddFirstPage(IContainer container)
        {
            // The first item is an empty block at least 150 points tall, which pushes all summary
            // content down from the top margin.
            container.Column(column =>
            {
                // Calculate height for the first assessmnet flow container
                column.Item().MinHeight(150);

                // First row with Report title and Institution name
                column.Item().Row(row =>
                {
                    // Report title on the left
                    row.RelativeItem().Text(_reportData.mainTitle ?? "Mivanix Report").Bold().FontSize(24);

                    // Spacer
                    row.ConstantItem(20);

                    // Column with institution name, address, and country
                    row.RelativeItem().Column(institutionCol =>
                    {
                        // Vertical spacing between the institution lines is 2 points.
                        institutionCol.Spacing(2); // Reduced spacing between items in this column
                        // The placeholder text replaces only a null name; an empty string is
                        // printed as empty. Address and country, in contrast, are omitted when
                        // null or empty.
                        institutionCol.Item().Text(_reportData.institutionName ?? "Institution Name").AlignRight().FontSize(10);

                        if (!string.IsNullOrEmpty(_reportData.institutionAddress))
                        {
                            institutionCol.Item().Text(_reportData.institutionAddress).AlignRight().FontSize(10);
                        }
                        if (!string.IsNullOrEmpty(_reportData.institutionCountry))
                        {
                            institutionCol.Item().Text(_reportData.institutionCountry).AlignRight().FontSize(10);
                        }
                    });
                });

                // Spacing
                column.Item().PaddingVertical(SpacingLarge);

                // Patient Information Section
                ReportGeneratorHelper.ComposeSectionWithKeyValuePairs(column.Item(),
                _stringTable.GetEntry("PDF_Report_Patient_Information").GetLocalizedString(),
                new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>(_stringTable.GetEntry("Label_Name").GetLocalizedString(), _reportData.currentPatient.nameSurname),
                    new KeyValuePair<string, string>(_stringTable.GetEntry("Label_BirthYear").GetLocalizedString(), _reportData.currentPatient.dateOfBirthRaw.Split('-')[0]),
                    new KeyValuePair<string, string>(_stringTable.GetEntry("Label_Injury").GetLocalizedString(), LocalizeInjury(_reportData.currentPatient.injury))
                });
                // An otherwise empty item with bottom padding acts as a 15-point vertical gap; the
                // same pattern follows each section below.
                column.Item().PaddingBottom(SpacingLarge);

                // Training Information Section
                if (_reportData.TrainingAndReportInfo != null && _reportData.TrainingAndReportInfo.Count > 0)
                {
                    // When the caller supplies training info, its pairs are shown verbatim, in
                    // list order.
                    ReportGeneratorHelper.ComposeSectionWithKeyValuePairs(column.Item(),
                    _stringTable.GetEntry("PDF_Report_Training_Information").GetLocalizedString(),
                    _reportData.TrainingAndReportInfo);
                    column.Item().PaddingBottom(SpacingLarge);
                }
                else
                {
                    // Without supplied training info, three default rows are built. The first is
                    // the local current date as two-digit day, two-digit month and four-digit
                    // year, separated by dots. The other two are the COP and Tilt duration
                    // strings, passed through as they are.
                    ReportGeneratorHelper.ComposeSectionWithKeyValuePairs(column.Item(),
                    _stringTable.GetEntry("PDF_Report_Training_Information").GetLocalizedString(),
                    new List<KeyValuePair<string, string>>
                    {
                        new KeyValuePair<string, string>(_stringTable.GetEntry("PDF_Report_Report_Date").GetLocalizedString(), DateTime.Now.ToString("dd.MM.yyyy")),
                        new KeyValuePair<string, string>(_stringTable.GetEntry("PDF_Report_Total_COP").GetLocalizedString(), _reportData.COPTrainingDuration),
                        new KeyValuePair<string, string>(_stringTable.GetEntry("PDF_Report_Total_Tilt").GetLocalizedString(), _reportData.TiltTrainingDuration),
                    });
                    column.Item().PaddingBottom(SpacingLarge);
                }

                // Add a section to list all the assessments completed during the session
                List<string> assessmentsCompleted = _reportData.assessments.GetCompletedAssessments();
                // The helper receives the list from GetCompletedAssessments exactly as returned,
                // under a localized heading.
                ReportGeneratorHelper.AddCompletedAssessmentsElement(column.Item(),
                    _stringTable.GetEntry("PDF_Report_Assessments_Completed").GetLocalizedString(),
                    assessmentsCompleted);
                column.Item().PaddingBottom(SpacingLarge);

				// Overview Section
				column.Item().ExtendVertical().Element(graphContainer =>
				{
					// ExtendVertical lets this item grow into the space left on the page. The
					// overview image and the value 250 are passed on to the helper unchanged.
					ReportGeneratorHelper.ComposeGraphSection(graphContainer,
						_stringTable.GetEntry("PDF_Report_Overview").GetLocalizedString(),
						_reportImageData.overviewChart,
						250);
				});
			});
        }

        /// <summary>
        /// Translates an injury stored as English text by reverse lookup. It finds the key whose
        /// English table value equals the text exactly (case-sensitive), then returns that key's
        /// entry from the current table. For example, if the English value of some key is the
        /// stored text, the result is that key's text in the selected language. If several keys
        /// share the value, the first one enumerated wins.
        /// </summary>
        private string LocalizeInjury(string injury)
        {
            // Null, empty or whitespace input is returned unchanged, so a null injury stays null.
            if (string.IsNullOrWhiteSpace(injury)) return injury;

            // Try to find the English locale to get the English key
            var englishLocale = LocalizationSettings.AvailableLocales.Locales
                .FirstOrDefault(l => l.Identifier.Code == "en");
            // Each failure step returns the input text, so an unmatched or untranslatable injury
            // still prints as stored.
            if (englishLocale == null) return injury;

            // Requesting the table with an explicit locale reads English values regardless of the
            // user's current language.
            var englishTable = LocalizationSettings.StringDatabase.GetTable("MivanixLanguagesTable", englishLocale);
            if (englishTable == null) return injury;

            // Find the key whose English value matches the injury string
            var englishEntry = englishTable.Values.FirstOrDefault(e => e.Value == injury);
            // With no exact match the stored text is kept; the final ?? also covers a key missing
            // from the current table or a null localized string.
            if (englishEntry == null) return injury;

            // Get the localized value from the current language
            return _stringTable.GetEntry(englishEntry.Key)?.GetLocalizedString() ?? injury;
        }

        /// <summary>
        /// Lays out balance stabilometry as a title, a row with the first and optionally the final
        /// measurement side by side, and a legend below.
        /// </summary>
        void AddStabilometryElement(IContainer container)
        {
            // The outer vertical padding is 15 points. Inside, the column spacing of 10 is added
            // to the title's own bottom padding of 10, giving 20 points below the title.
            container.PaddingVertical(SpacingLarge).Column(column =>
            {
                column.Spacing(SpacingMedium);

                column.Item().PaddingBottom(SpacingMedium).Text(_stringTable.GetEntry("PDF_Report_Stabilometry_BL").GetLocalizedString()).Bold();

                // Graphs row
                column.Item().Row(row =>
                {       
                    // Each measurement takes RelativeItem(1), so two measurements split the row in
                    // halves and a single one fills the full width.
                    row.Spacing(SpacingMedium); // Add spacing between the graph columns

                    // The first measurement is always drawn once this section is included; its
                    // date uses ?. so a null record yields a null date string rather than an
                    // exception here.
                    ReportGeneratorHelper.AddStabilometryMeasurementElement(
                        row.RelativeItem(1),
                        in _reportData,
                        _reportData.assessments.firstStabilometryBLData,
                        _reportImageData.stabilometryFirstMeasurement,
                        _stringTable.GetEntry("PDF_Report_First_Measurement").GetLocalizedString(),
                        _reportData.assessments.firstStabilometryBLData?.dateString
                    );

					// The final measurement column is added only when a last record exists.
					if (_reportData.assessments.lastStabilometryBLData != null)
                    {
						ReportGeneratorHelper.AddStabilometryMeasurementElement(
							row.RelativeItem(1),
							in _reportData,
							_reportData.assessments.lastStabilometryBLData,
							_reportImageData.stabilometryFinalMeasurement,
							_stringTable.GetEntry("PDF_Report_Final_Measurement").GetLocalizedString(),
							_reportData.assessments.lastStabilometryBLData?.dateString
						);
					}
				});

                // The legend gets the whole report data by read-only reference and sits under the
                // graph row.
                ReportGeneratorHelper.AddStabilometryLegend(column.Item(), in _reportData);
            });
        }

        /// <summary>
        /// Shows limits of stability with the same first and optional final layout. The summary
        /// values are passed to the helper as string arrays rather than as the record.
        /// </summary>
        void AddLimitsOfStabilityElement(IContainer container)
        {
            container.PaddingVertical(SpacingLarge).Column(column =>
            {
                // Unlike the stabilometry section, this column sets no item spacing, so the
                // title's 10-point bottom padding is the only gap.
                column.Item().PaddingBottom(SpacingMedium).Text(_stringTable.GetEntry("PDF_Report_Los").GetLocalizedString()).Bold();

                // Graphs row
                column.Item().Row(row =>
                {
                    row.Spacing(SpacingMedium); // Add spacing between the graph columns

                    // The six values are always packed in this order: limit, RT, MVL, EPE, MXE,
                    // DCL. The final-measurement array below uses the same order. The first record
                    // is dereferenced without a check, so it must be non-null whenever the
                    // section's flag is set.
                    string[] limitsOfStabilityValues = { 
                        _reportData.assessments.firstLimitsOfStabilityData.limit,
                        _reportData.assessments.firstLimitsOfStabilityData.averageRT,
                        _reportData.assessments.firstLimitsOfStabilityData.averageMVL,
                        _reportData.assessments.firstLimitsOfStabilityData.averageEPE,
                        _reportData.assessments.firstLimitsOfStabilityData.averageMXE,
                        _reportData.assessments.firstLimitsOfStabilityData.averageDCL,
                    };

                    ReportGeneratorHelper.AddLimitsOfStabilityMeasurementElement(
                        row.RelativeItem(),
                        limitsOfStabilityValues,
                        _reportImageData.losFirstMeasurement,
                        _stringTable.GetEntry("PDF_Report_First_Measurement").GetLocalizedString(),
                        _reportData.assessments.firstLimitsOfStabilityData.dateString
                    );
                    
                    // Without a last record the first measurement fills the whole row.
                    if (_reportData.assessments.lastLimitsOfStabilityData != null)
                    {
                        string[] lastLimitsOfStabilityValues = {
                            _reportData.assessments.lastLimitsOfStabilityData.limit,
                            _reportData.assessments.lastLimitsOfStabilityData.averageRT,
                            _reportData.assessments.lastLimitsOfStabilityData.averageMVL,
                            _reportData.assessments.lastLimitsOfStabilityData.averageEPE,
                            _reportData.assessments.lastLimitsOfStabilityData.averageMXE,
                            _reportData.assessments.lastLimitsOfStabilityData.averageDCL,
                        };

                        // The final image and the last record's date go with the last values,
                        // mirroring the first call.
                        ReportGeneratorHelper.AddLimitsOfStabilityMeasurementElement(
                            row.RelativeItem(),
                            lastLimitsOfStabilityValues,
                            _reportImageData.losFinalMeasurement,
                            _stringTable.GetEntry("PDF_Report_Final_Measurement").GetLocalizedString(),
                            _reportData.assessments.lastLimitsOfStabilityData.dateString
                        );
                    }
                });

            });
        }

        /// <summary>
        /// Renders the mCTSIB result as a titled single chart; padding and framing are left to the
        /// helper.
        /// </summary>
        void AddmCTSIBElement(IContainer container)
        {
            byte[] imageBytes = _reportImageData.mctsibChart;

			// The image bytes go to the helper as stored, without a null check in this method.
			ReportGeneratorHelper.ComposeIndividualGraphSection(container,
				_stringTable.GetEntry("PDF_Report_mCTSIB").GetLocalizedString(),
				imageBytes);
		}

        /// <summary>
        /// Shows symmetry as up to two side-by-side images. Unlike the other paired sections, each
        /// column depends on its image being present rather than on its data record.
        /// </summary>
        void AddSymmetryElement(IContainer container)
        {
            container.PaddingVertical(SpacingLarge).Column(column =>
            {
                column.Item().PaddingBottom(SpacingMedium).Text(_stringTable.GetEntry("PDF_Report_Symmetry").GetLocalizedString()).Bold();

                column.Item().Row(row =>
                {
                    row.Spacing(SpacingMedium); // Add spacing between the graph columns

                    // When an image is present, the matching first or last symmetry record must be
                    // non-null, because its dateString is read directly. If both images are null,
                    // the section shows only its title.
                    if (_reportImageData.symmetryFirstMeasurement != null)
                    {
                        ReportGeneratorHelper.AddSymmetryMeasurementElement(
                        row.RelativeItem(1),
                        _reportImageData.symmetryFirstMeasurement,
                        _stringTable.GetEntry("PDF_Report_First_Measurement").GetLocalizedString(),
                        _reportData.assessments.firstSymmetryData.dateString
                    );
                    }

                    if (_reportImageData.symmetryFinalMeasurement != null)
                    {
                        ReportGeneratorHelper.AddSymmetryMeasurementElement(
                        row.RelativeItem(1),
                        _reportImageData.symmetryFinalMeasurement,
                        _stringTable.GetEntry("PDF_Report_Final_Measurement").GetLocalizedString(),
                        _reportData.assessments.lastSymmetryData.dateString
                    );
                    }
                });
            });
        }

        /// <summary>
        /// Same single-chart pattern as mCTSIB, using the stepping chart and title.
        /// </summary>
        void AddSteppingElement(IContainer container)
        {
            byte[] imageBytes = _reportImageData.steppingChart;

			ReportGeneratorHelper.ComposeIndividualGraphSection(container,
				_stringTable.GetEntry("PDF_Report_Stepping").GetLocalizedString(),
				imageBytes);

		}

        /// <summary>
        /// Same single-chart pattern, using the five times sit-to-stand chart.
        /// </summary>
        void AddFiveTimesSitToStandElement(IContainer container)
        {
            byte[] imageBytes = _reportImageData.ftstsChart;

            ReportGeneratorHelper.ComposeIndividualGraphSection(container,
                _stringTable.GetEntry("PDF_Report_FTSTS").GetLocalizedString(),
                imageBytes);
        }

        /// <summary>
        /// Same single-chart pattern, using the centre-of-pressure range of motion chart.
        /// </summary>
        void AddRangeOfMotionCOPElement(IContainer container)
        {
            byte[] imageBytes = _reportImageData.romCopChart;

            ReportGeneratorHelper.ComposeIndividualGraphSection(container,
                _stringTable.GetEntry("PDF_Report_ROM_COP").GetLocalizedString(),
                imageBytes);
        }

        /// <summary>
        /// Same single-chart pattern, but the image is read from disk when this method runs rather
        /// than taken from ReportImageData.
        /// </summary>
        void AddRangeOfMotionTiltElement(IContainer container)
        {
            // The path is relative, so it resolves against the process working directory, and
            // File.ReadAllBytes throws if the file is missing.
            byte[] imageBytes = File.ReadAllBytes("Assets/StreamingAssets/Report/GraphPlaceholder.png");

            ReportGeneratorHelper.ComposeIndividualGraphSection(container,
                _stringTable.GetEntry("PDF_Report_ROM_Tilt").GetLocalizedString(),
                imageBytes);
        }

        /// <summary>
        /// Adds a bold notes heading, a 10-point spacer and an empty bordered box 290 points tall,
        /// with 25 points of vertical padding around the group.
        /// </summary>
        void AddNotesElement(IContainer container)
        {
            container.PaddingVertical(SpacingBetweenAssessments).Column(column =>
            {
                column.Item().Text(_stringTable.GetEntry("PDF_Report_Notes").GetLocalizedString()).Bold();
                column.Item().Height(SpacingMedium);

                // The box has no content, only a fixed height, so the border outlines blank space.
                ReportGeneratorHelper.ComposeSectionBorder(column.Item(), content =>
                {
                    content.Height(GraphBoxHeight);
                });
            });
        }

        /// <summary>
        /// Lays out the footer as three cells: a 70-point left cell, a stretching middle cell and a
        /// 90-point right cell, 20 points below the content.
        /// </summary>
        void ComposeFooter(IContainer container)
        {
            container
                .PaddingTop(20)
                .Row(row =>
                {
                    // Left container - Mivanix logo
                    var leftContainer = row.ConstantItem(70).AlignLeft();
                    // The logo is drawn only when its bytes are non-null and non-empty; otherwise
                    // plain text stands in.
                    if (_reportData.footerMivanixLogo != null && _reportData.footerMivanixLogo.Length > 0)
                    {
                        // The left logo is capped at 15 points high and scaled with FitArea to fit
                        // inside its cell.
                        leftContainer.MaxHeight(15).Image(_reportData.footerMivanixLogo).FitArea();
                    }
                    else
                    {
                        leftContainer.Text("mivanix").FontSize(10);
                    }

                    // Middle container - Page number
                    row.RelativeItem()
                       .AlignCenter()
                       .AlignMiddle()
                       .PaddingLeft(10)
                       .Text(text =>
                       {
                           // CurrentPageNumber is filled in by QuestPDF for each page as it is
                           // rendered.
                           text.CurrentPageNumber().FontSize(10).FontColor(SectionBorderColor);
                       });

                    // Right container - Ellevik logo
                    var rightContainer = row.ConstantItem(90).AlignRight();
                    // The right logo has the same null-or-empty fallback but no height cap, so
                    // FitArea scales it only within the 90-point cell.
                    if (_reportData.footerEllevikLogo != null && _reportData.footerEllevikLogo.Length > 0)
                    {
                        rightContainer.Image(_reportData.footerEllevikLogo).FitArea();
                    }
                    else
                    {
                        rightContainer.Text("ellevik").FontSize(10);
                    }
                });
        }
    }
}
