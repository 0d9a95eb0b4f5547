/*
 * Builds the pieces of a PDF report with QuestPDF: summary figures parsed from pipe-separated text
 * rows, logo loading, and bordered sections for participant data, completed assessments, graphs
 * and balance measurements. Almost every section goes through ComposeSectionBorderWithLabels,
 * which draws a thin grey frame around caller-supplied content and can lay a title over the
 * top-left edge and a date over the bottom-right edge. Layout sizes are shared static constants,
 * so changing one changes every section that uses it. Placeholder and legend strings come from the
 * current localization string table on each use. Missing images are replaced by an italic
 * localized note rather than left as an empty gap.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;

namespace Main.Reporting
{
    /// <summary>
    /// Stateless helpers that callers invoke from inside their own QuestPDF document composition,
    /// passing the container each section should fill.
    /// </summary>
    public static class ReportGeneratorHelper
    {
        /// <summary>
        /// Looked up on each use, so it follows the selected language.
        /// </summary>
        private static StringTable _stringTable => LocalizationSettings.StringDatabase.GetTable("MivanixLanguagesTable");

        // Styling Constants
        private static readonly float SectionPadding = 10f;
        /// <summary>
        /// Inner padding in points: SectionPadding is used vertically and this larger value
        /// horizontally for text sections.
        /// </summary>
        private static readonly float SectionPaddingLarge = 25f;
        private static readonly float SpacingSmall = 5f;
        private static readonly float SpacingMedium = 10f;
        private static readonly float SpacingLarge = 15f;
        private static readonly float SpacingBetweenAssessments = 25f;
        private static readonly float LabelFontSize = 9f;
        private static readonly float ValueFontSize = 9f;
        /// <summary>
        /// Fixed heights in points; SectionMediumHeight holds a 200-point image plus text,
        /// GraphBoxHeight is the inner graph frame of ComposeIndividualGraphSection.
        /// </summary>
        private static readonly float SectionMediumHeight = 320f;
        private static readonly float GraphBoxHeight = 290f;
        private static readonly float MediumImageSize = 200f;
        /// <summary>
        /// Fixed height of the stabilometry block, sized for up to four result rows separated and
        /// padded by StabilometryContentSpacing.
        /// </summary>
        private static readonly float StabilometryContentHeight = 600f;
        private static readonly float StabilometryResultSpacing = 5f;
        private static readonly float StabilometryContentSpacing = 32f;
        private static readonly float IconPadding = 15f;
        /// <summary>
        /// Each icon is 25 high with 15 padding above and below, so 55 points per icon and 110 for
        /// two stacked, the same as StabilometryPathGraphSize.
        /// </summary>
        private static readonly float IconSize = 25f;
        private static readonly float StabilometryPathGraphSize = 110f;
        private static readonly float StabilometryTextDataWidth = 80f;
        private static readonly float SmallSectionHeight = 65f;
        private static readonly float BorderLabelBackgroundPadding = 5f;
        private static readonly float BorderLabelFontSize = 10f; 
        /// <summary>
        /// Half the label font size plus one, here -(10 / 2 + 1) = -6, so the header is moved up 6
        /// points to sit centred on the top border line.
        /// </summary>
        private static readonly float BorderLabelTranslateYDown = -(BorderLabelFontSize / 2f + 1f); 
        /// <summary>
        /// Positive +6 moves the footer down onto the bottom border line.
        /// </summary>
        private static readonly float BorderLabelTranslateYUp = ((BorderLabelFontSize / 2f + 1f)); 
        /// <summary>
        /// Horizontal offsets keep the labels 10 points in from the left and right corners.
        /// </summary>
        private static readonly float BorderLabelTranslateXRight = 10f; 
        private static readonly float BorderLabelTranslateXLeft = -10f;
        
        private static readonly QuestPDF.Infrastructure.Color BorderLabelFontColor = Colors.Grey.Darken2;
        private static readonly QuestPDF.Infrastructure.Color BorderColor = Colors.Grey.Medium;
        /// <summary>
        /// White label background hides the part of the border line passing behind the label text.
        /// </summary>
        private static readonly QuestPDF.Infrastructure.Color BorderLabelBackgroundColor = Colors.White;
        private static readonly float BorderSize = 0.5f;

        // Helper Methods
        public static string GetTotalPlayTime(string[] webResult)
        {
            // Null or empty input returns the hour form, while rows that sum to under an hour
            // return only minutes.
            if (webResult == null || webResult.Length == 0)
                return "0 h 0 min";

            var totalDurationSeconds = 0;

            foreach (var plainTextDataRow in webResult)
            {
                if (string.IsNullOrWhiteSpace(plainTextDataRow))
                    continue;
                // Rows are pipe-separated; rows with fewer than four fields or a non-integer
                // fourth field are skipped without error.
                var fields = plainTextDataRow.Split('|');

                // Fourth column contains duration
                if (fields.Length <= 3 || !int.TryParse(fields[3], out var durationSeconds)) 
                    continue;
                
                totalDurationSeconds += durationSeconds;
            }

            // Example: a single row "2|a|b|3725" gives 3725 seconds, TotalHours 1.03, so the
            // result is "1 h 2 min"; 1500 seconds gives "25 min".
            var time = TimeSpan.FromSeconds(totalDurationSeconds);

            // The int cast of TotalHours keeps days folded into hours, so 90000 seconds shows as
            // "25 h 0 min", while Minutes is only the remainder within the hour.
            return time.TotalHours >= 1
                ? $"{(int)time.TotalHours} h {time.Minutes} min"
                : $"{time.Minutes} min";
        }
        
        /// <summary>
        /// Returns the integer in the first field that occurs in the most rows, or 0 when nothing
        /// parses, so 0 is also returned for empty input.
        /// </summary>
        public static int MostPlayedScenario(string[] webResult)
        {
            if (webResult == null || webResult.Length == 0)
                return 0;

            // Maps scenario index to the number of rows naming it.
            var scenarioCounts = new Dictionary<int, int>();

            foreach (var plainTextDataRow in webResult)
            {
                if (string.IsNullOrWhiteSpace(plainTextDataRow))
                    continue;

                var fields = plainTextDataRow.Split('|');
                
                // First column contains scenario idx
                if (fields.Length  == 0 || !int.TryParse(fields[0], out var scenarioIdx))
                    continue;

                if (scenarioCounts.ContainsKey(scenarioIdx))
                {
                    scenarioCounts[scenarioIdx] += 1;
                }
                else
                {
                    scenarioCounts[scenarioIdx] = 1;
                }
            }

            if (scenarioCounts.Count == 0) return 0;

            // OrderByDescending is stable, so on a tie the key that comes first in dictionary
            // enumeration wins; example: first fields 3, 1, 3 give counts {3:2, 1:1} and return 3.
            return scenarioCounts.OrderByDescending(kv => kv.Value).First().Key;
        }

        /// <summary>
        /// Returns the file bytes, or null when the file is absent or reading throws; both cases
        /// are only logged, so callers must accept a null logo.
        /// </summary>
        public static byte[] LoadLogo(String path, String logoName)
        {
            byte[] logoBytes = null;
            try
            {
                // Try to load the logo
                if (File.Exists(path))
                    logoBytes = File.ReadAllBytes(path);
                else
                    Debug.LogWarning($"{logoName} logo not found: {path}");
            }
            catch (Exception ex)
            {
                Debug.LogError($"Error loading {logoName} logo: {ex.Message}");
            }
            return logoBytes;
        }
        
        // Report Text Helpers
        /// <summary>
        /// Add participant section
        /// </summary>
        public static void ComposeSectionWithKeyValuePairs(IContainer container, string title, List<KeyValuePair<string, string>> items)
        { 
            // The title goes on the frame's top edge; no footer is drawn for this section.
            ComposeSectionBorderWithLabels(container, content =>
            {
                content.PaddingVertical(SectionPadding).PaddingHorizontal(SectionPaddingLarge).Column(col => 
                {
                    // Space out items by SpacingSmall
                    col.Spacing(SpacingSmall);

                    // A null list yields an empty titled frame instead of an exception.
                    if (items != null)
                    {
                        foreach (var item in items)
                        {
                            col.Item().Row(row =>
                            {
                                // Relative widths 1 and 2 give the key a third of the row and the
                                // value two thirds; a null value is printed as "-".
                                row.RelativeItem(1).Text(item.Key).SemiBold().FontSize(LabelFontSize);
                                row.RelativeItem(2).Text(item.Value ?? "-").FontSize(ValueFontSize);
                            });
                        }
                    }
                });
            }, title);
        }
        
        public static void AddCompletedAssessmentsElement(IContainer container, string title,
            List<String> assessments)
        {
            ComposeSectionBorderWithLabels(container, content =>
            {
                // Fixed 65-point height; entries beyond what fits in that box are not given extra
                // space.
                content.Height(SmallSectionHeight).PaddingVertical(SectionPadding).PaddingHorizontal(SectionPaddingLarge).Table(table =>
                {
                    // Define Table columns
                    table.ColumnsDefinition(columns =>
                    {
                        // Three equal columns, so cells fill left to right and wrap to a new row
                        // after every third assessment.
                        columns.RelativeColumn();
                        columns.RelativeColumn();
                        columns.RelativeColumn();
                    });

                    foreach (var assessment in assessments)
                    {
                        // One point smaller than the participant labels so three names fit side by
                        // side.
                        table.Cell().PaddingVertical(2) // slight vertical padding
                            .Text(assessment)
                            .SemiBold()
                            .FontSize(LabelFontSize - 1);
                    }
                });
            }, title);
        }

        /// <summary>
        /// Add rectangle container for graphs
        /// </summary>
        public static void ComposeGraphSection(IContainer container, string title, byte[] graphImageBytes, float fixedHeight)
        {
            ComposeSectionBorderWithLabels(container, content =>
            {
                content.Padding(SectionPadding).Column(column =>
                {
                    // Null-conditional length makes both a null and an empty array fall through to
                    // the localized "not available" text.
                    if (graphImageBytes?.Length > 0)
                        column.Item().AlignCenter().AlignMiddle().Image(graphImageBytes).FitArea();
                    else
                        column.Item().AlignCenter().AlignMiddle().Text(_stringTable.GetEntry("PDF_Report_Graph_Not_Available").GetLocalizedString()).Italic();
                });
            }, title);
        }
        
        // Measurements Data
        /// <summary>
        /// Adds a stabilometry measurement section with result for up to 4 measurements
        /// </summary>
        public static void AddStabilometryMeasurementElement(IContainer container, in ReportData reportData, StabilometryReportData measurementData, ReportImageData.StabilometryImageData imageData, string title, string measurementDate)
        {
            // Any missing input logs a warning and leaves the container without content.
            if (reportData == null || imageData == null || measurementData == null)
            {
                Debug.LogWarning("Stabilometry Measurement Data missing");
                return;
            }
            // Copied to locals because an in parameter cannot be used inside the lambdas below.
            var eyesOpenBytes = reportData.eyesOpenLogo;
            var eyesClosedBytes = reportData.eyesClosedLogo;
            var hardSurfaceBytes = reportData.hardSurfaceLogo;
            var softSurfaceBytes = reportData.softSurfaceLogo;
            
            ComposeSectionBorderWithLabels(container, content =>
            {
                content.Height(StabilometryContentHeight).PaddingVertical(StabilometryContentSpacing).PaddingHorizontal(SectionPadding).Column(column =>
                {
                    // Rows are stacked in a fixed order: eyes open and closed on the hard surface,
                    // then eyes open and closed on the soft surface.
                    column.Spacing(StabilometryContentSpacing);
    
                    bool hasValidPlot = false;

                    // A row is drawn only when both its plot image and its measurement values
                    // exist; one without the other is skipped silently.
                    if (imageData.eyesOpenHardSurface != null && measurementData.solidSurfaceEyesOpen != null)
                    {
                        AddStabilometryResult(column.Item(), eyesOpenBytes, hardSurfaceBytes, imageData.eyesOpenHardSurface, measurementData.solidSurfaceEyesOpen.GetAllDataList());
                        hasValidPlot = true;
                    }
    
                    if (imageData.eyesClosedHardSurface != null && measurementData.solidSurfaceEyesClosed != null)
                    {
                        AddStabilometryResult(column.Item(), eyesClosedBytes, hardSurfaceBytes, imageData.eyesClosedHardSurface, measurementData.solidSurfaceEyesClosed.GetAllDataList());
                        hasValidPlot = true;
                    }
    
                    if (imageData.eyesOpenSoftSurface != null && measurementData.softSurfaceEyesOpen != null)
                    {
                        AddStabilometryResult(column.Item(), eyesOpenBytes, softSurfaceBytes, imageData.eyesOpenSoftSurface, measurementData.softSurfaceEyesOpen.GetAllDataList());
                        hasValidPlot = true;
                    }
    
                    if (imageData.eyesClosedSoftSurface != null && measurementData.softSurfaceEyesClosed != null)
                    {
                        AddStabilometryResult(column.Item(), eyesClosedBytes, softSurfaceBytes, imageData.eyesClosedSoftSurface, measurementData.softSurfaceEyesClosed.GetAllDataList());
                        hasValidPlot = true;
                    }
    
                    // Shown only when none of the four combinations produced a row.
                    if (!hasValidPlot)
                        column.Item().AlignCenter().AlignMiddle().Text(_stringTable.GetEntry("PDF_Report_Stabilometry_Not_Available").GetLocalizedString()).Italic();
                });
            }, title, measurementDate);
        }

        /// <summary>
        /// Adds a single stabilometry result for an individual test for certain environment
        /// </summary>
        private static void AddStabilometryResult(IContainer container, byte[] iconFirst, byte[] iconSecond, byte[] graphImage, List<string> textData)
        {
            // Lays out one result as a row: stacked condition icons, the sway path plot at a fixed
            // 110-point width, then the result lines in an 80-point column.
            container.AlignCenter().Row(row =>
            {
                row.Spacing(StabilometryResultSpacing);
                row.AutoItem().AlignMiddle().Column(column =>
                {
                    // Either icon may be null when its logo failed to load; the row is still drawn
                    // without it.
                    if (iconFirst != null)
                        column.Item().Element(IconStyle).Image(iconFirst);
                    if (iconSecond != null)
                        column.Item().Element(IconStyle).Image(iconSecond);
                });
                
                row.ConstantItem(StabilometryPathGraphSize).AlignCenter().Image(graphImage);
                row.AutoItem().Width(StabilometryTextDataWidth).AlignMiddle().Column(column => 
                {
                    foreach (var text in textData)
                        column.Item().Text(text);
                });
            });

            // Static local function passed to Element so both icons get identical size and
            // padding.
            static IContainer IconStyle(IContainer iconContainer)
            {
                return iconContainer.AlignCenter().PaddingVertical(IconPadding).Height(IconSize);
            }
        }
        
        /// <summary>
        /// Adds a legend for stabilometry results
        /// </summary>
        public static void AddStabilometryLegend(IContainer container, in ReportData reportData)
        {
            // Copied to locals for the same reason as in AddStabilometryMeasurementElement: the in
            // parameter cannot be captured by the lambdas.
            var eyesOpenBytes = reportData.eyesOpenLogo;
            var eyesClosedBytes = reportData.eyesClosedLogo;
            var hardSurfaceBytes = reportData.hardSurfaceLogo;
            var softSurfaceBytes = reportData.softSurfaceLogo;
            ComposeSectionBorderWithLabels(container, content =>
            {
                content.Padding(SectionPadding).Column(column =>
                {
                    column.Spacing(SpacingLarge);
                    // Empty RelativeItem spacers share the leftover width, spreading the four
                    // auto-sized entries evenly across the row.
                    column.Item().AlignCenter().Row(row =>
                    {
                        row.AutoItem().Element(rowItem => AddStabilometryIconLegend(rowItem, eyesOpenBytes,    _stringTable.GetEntry("PDF_Report_Open_Eyes").GetLocalizedString()));
                        row.RelativeItem();
                        row.AutoItem().Element(rowItem => AddStabilometryIconLegend(rowItem, eyesClosedBytes,  _stringTable.GetEntry("PDF_Report_Closed_Eyes").GetLocalizedString()));
                        row.RelativeItem();
                        row.AutoItem().Element(rowItem => AddStabilometryIconLegend(rowItem, hardSurfaceBytes, _stringTable.GetEntry("PDF_Report_Hard_Surface").GetLocalizedString()));
                        row.RelativeItem();
                        row.AutoItem().Element(rowItem => AddStabilometryIconLegend(rowItem, softSurfaceBytes, _stringTable.GetEntry("PDF_Report_Soft_Surface").GetLocalizedString()));
                    });
                    // Second row explains the abbreviations used in the result text with the same
                    // spacer pattern.
                    column.Item().AlignCenter().Row(row =>
                    {
                        row.AutoItem().Text(_stringTable.GetEntry("PDF_Report_D_Duration").GetLocalizedString());
                        row.RelativeItem();
                        row.AutoItem().Text(_stringTable.GetEntry("PDF_Report_P_Path").GetLocalizedString());

                        row.RelativeItem();
                        row.AutoItem().Text(_stringTable.GetEntry("PDF_Report_M_ML_Sway").GetLocalizedString());

                        row.RelativeItem();
                        row.AutoItem().Text(_stringTable.GetEntry("PDF_Report_A_AP_Sway").GetLocalizedString());

                        row.RelativeItem();
                        row.AutoItem().Text(_stringTable.GetEntry("PDF_Report_E_Ellipse_Area").GetLocalizedString());

                        row.RelativeItem();
                        row.AutoItem().Text(_stringTable.GetEntry("PDF_Report_V_Velocity").GetLocalizedString());
                    });
                });
            }, _stringTable.GetEntry("PDF_Report_Legend").GetLocalizedString());
        }
        
        /// <summary>
        /// Adds a single stabilometry legend element with icon and text
        /// </summary>
        private static void AddStabilometryIconLegend(IContainer container, byte[] imageBytes, string legendText)
        {
            // Skipping a null logo or text leaves that slot empty while the row's spacing is kept.
            if (imageBytes == null || legendText == null) return;
            container.Row(row =>
            {
                row.AutoItem().Height(IconSize).Image(imageBytes);
                // Fixed 5-point gap between icon and its text.
                row.ConstantItem(5);
                row.AutoItem().AlignMiddle().Text(legendText);
            });
        }
        
        /// <summary>
        /// Adds a limits of stability section with its plot and result text
        /// </summary>
        public static void AddLimitsOfStabilityMeasurementElement(IContainer container, string[] textData, byte[] losImage, string title, string measurementDate)
        {
            ComposeSectionBorderWithLabels(container, content =>
            {
                content.Height(SectionMediumHeight).Padding(SectionPadding).Column(column =>
                { 
                    // The placeholder takes the same 200-point height as the image, so the result
                    // text below stays at the same position either way.
                    if (losImage != null)
                        column.Item().AlignCenter().Width(MediumImageSize).Height(MediumImageSize).Image(losImage).FitArea();
                    else
                        column.Item().Height(MediumImageSize).AlignCenter().AlignTop().Text(_stringTable.GetEntry("PDF_Report_Graph_Not_Available").GetLocalizedString()).Italic();
                    
                    // Each string becomes its own centred line under the plot.
                    column.Item().Column(textDataColumn =>
                    {
                        foreach (string text in textData)
                        {
                            textDataColumn.Item().Text(text).AlignCenter();
                        }
                    });
                });
            }, title, measurementDate);
        }

        /// <summary>
        /// Adds a symmetry plot section
        /// </summary>
        public static void AddSymmetryMeasurementElement(IContainer container, byte[] symmetryImage, string title, string measurementDate)
        {
            ComposeSectionBorderWithLabels(container, content =>
            {
                // AlignBottom pushes the 200-point image to the bottom of the 320-point box,
                // matching the space left for text in the limits of stability section.
                content.Height(SectionMediumHeight).Padding(SectionPadding).AlignBottom().Column(column =>
                {
                    column.Item().AlignCenter().Width(MediumImageSize).Height(MediumImageSize).Image(symmetryImage).FitArea();
                });
            }, title, measurementDate);
        }
        
        // Structure 
        /// <summary>
        /// Adds a rectangle border for main section
        /// </summary>
        public static void ComposeSectionBorder(IContainer container, Action<IContainer> content)
        {
            // Same frame with no labels; null header and footer both fail the IsNullOrEmpty
            // checks.
            ComposeSectionBorderWithLabels(container, content, null, null);
        }
        
        /// <summary>
        /// Adds a rectangle border for main section (used on treatment and test selection)
        /// </summary>
        public static void ComposeSectionBorderWithLabels(IContainer container, Action<IContainer> content, string header = null, string footer=null)
        {
            // The primary layer holds the framed content and sets the section size; the label
            // layers are drawn over it without enlarging it.
            container.Layers(layers =>
            {
                layers.PrimaryLayer()
                    .Border(BorderSize).BorderColor(BorderColor)
                    .Element(content);
                
                // An empty or null header draws nothing, so callers can pass an empty title to get
                // a plain frame.
                if (!string.IsNullOrEmpty(header))
                {
                    layers.Layer()
                        .AlignTop().AlignLeft()
                        .TranslateX(BorderLabelTranslateXRight).TranslateY(BorderLabelTranslateYDown)
                        .Background(BorderLabelBackgroundColor)
                        .PaddingHorizontal(BorderLabelBackgroundPadding)
                        .Text(header)
                        .FontSize(BorderLabelFontSize).FontColor(BorderLabelFontColor);
                }

                // Footer is placed bottom-right, which is where measurement dates appear for
                // measurement sections.
                if (!string.IsNullOrEmpty(footer))
                {
                    layers.Layer()
                        .AlignBottom().AlignRight()
                        .TranslateX(BorderLabelTranslateXLeft).TranslateY(BorderLabelTranslateYUp)
                        .Background(BorderLabelBackgroundColor)
                        .PaddingHorizontal(BorderLabelBackgroundPadding)
                        .Text(footer)
                        .FontSize(BorderLabelFontSize).FontColor(BorderLabelFontColor);
                }
            });
        }

        /// <summary>
        /// Unlike the other sections, the title is printed as bold text above the frame instead of
        /// on its border.
        /// </summary>
        public static void ComposeIndividualGraphSection(IContainer container, string title, byte[] graphImageBytes)
        {
            // 25 points above and below separate consecutive assessment graphs.
            container.PaddingVertical(SpacingBetweenAssessments)  // spacing between sections
                .Column(column =>
                {
                    column.Item().PaddingBottom(SpacingMedium).Text(title).Bold();
                    // Item holding the graph
                    ComposeSectionBorder(column.Item(), content =>
                    {
                        // The frame's inner box is 290 points high; the image is fitted within it
                        // after 10 points of padding.
                        content.Height(GraphBoxHeight).Padding(SectionPadding).Column(graphColumn =>
                        {
                            // Null or empty image bytes show the localized "graph not available"
                            // note instead.
                            if (graphImageBytes?.Length > 0)
                                graphColumn.Item().AlignCenter().AlignMiddle().Image(graphImageBytes).FitArea();
                            else
                                graphColumn.Item().AlignCenter().AlignMiddle().Text(_stringTable.GetEntry("PDF_Report_Graph_Not_Available").GetLocalizedString()).Italic();
                        });
                    });
                });
        }
    }
}
