/*
 * Drives the report screens end to end in a test host. Each test puts session rows for the
 * selected patient into the backend's in-memory data, then builds the main screen, the reports
 * list and the two report screens as GameObjects, filling their private fields through Set by
 * name. It registers them as menus and acts as a user would: clicking, setting dropdown values and
 * clicking chart columns. It then reads back tile texts, chart categories and series, axis options
 * and detail-view texts. OpenReports must come after the Store helpers, because it counts the
 * patient's rows to know when the main screen has loaded. Unity exceptions are collected by the
 * log hook that the constructor installs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Assessments;
using Backend;
using ChartUtil;
using Control;
using Main;
using Main.Reporting;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The report screens (J49-J51): the reports list reached from the main screen, the assessment
    /// report with its detail views, and the therapy report. The patient's sessions are put into the
    /// backend's data as the app stores them: therapy sessions with the fields of the game's session
    /// form, assessment sessions with the app's payload classes serialized as AssessmentUI does.
    /// </summary>
    public class ReportScreenTests : AppTest
    {
        /// <summary>
        /// Id of the patient the constructor selects. Every Store helper writes rows for this
        /// patient unless it is given another id, so the reports only list these rows.
        /// </summary>
        private const string PatientId = "1";

        /// <summary>
        /// Tile names in the exact order the reports list is expected to show them. WaitForTiles
        /// compares with SequenceEqual, so the order matters as much as the names.
        /// </summary>
        private static readonly string[] AssessmentNames =
        {
            "Stabilometry", "Limits of Stability", "mCTSIB", "Symmetry", "Stepping", "Five Times Sit to Stand", "Range of Motion (COP)"
        };

        /// <summary>
        /// Texts of exceptions logged while a test runs, filled by OnLog and required to be empty
        /// by AssertNoExceptions at the end of the tests.
        /// </summary>
        private readonly List<string> _errors = new List<string>();

        public ReportScreenTests()
        {
            // These clinician and institution ids are the same ClinicianId and InstitutionId that
            // StoreTherapy and StoreAssessment write into every row.
            DBManager.username = "anovak";
            DBManager.clinicianID = "7";
            DBManager.institutionID = "1";
            backend.Data.Patients.Add(new StoredPatient { Id = PatientId, InstitutionId = "1", Name = "Ivan", Surname = "Horvat", Date = "1970-05-04", Gender = "Male", Height = "180", Injury = "Other" });
            // A second patient of the same institution. Only the mode test uses it, by moving a
            // session to id "2" and selecting this patient.
            backend.Data.Patients.Add(new StoredPatient { Id = "2", InstitutionId = "1", Name = "Ana", Surname = "Novak", Date = "1982-01-20", Gender = "Female", Height = "165", Injury = "Other" });
            // The selected patient is what OpenReports reads its id from and what the main
            // screen's session counts are compared against.
            LocationPointer.currentPatient.SelectPatient(new Patient(PatientId, "Ivan", "Horvat", "1970-05-04", "Male", "180", "Other", ""));
            // Application.logMessageReceived is a static event, so the handler outlives this test
            // instance unless Dispose removes it.
            Application.logMessageReceived += OnLog;
        }

        public override void Dispose()
        {
            // Unsubscribing before base.Dispose keeps exceptions raised during teardown, or in
            // later tests, out of this instance's list.
            Application.logMessageReceived -= OnLog;
            base.Dispose();
        }

        private void OnLog(string text, string stackTrace, LogType type)
        {
            // Only LogType.Exception is recorded. Errors, asserts and warnings the screens log do
            // not fail a test.
            if (type == LogType.Exception) _errors.Add(text);
        }

        #region The patient's sessions

        /// <summary>
        /// Every stored session shares the year and the 09:30 time, so only month and day vary. For
        /// example, Day(4, 15) is the session the Stabilometry tile reports as its last entry.
        /// </summary>
        private static DateTime Day(int month, int day) => new DateTime(2024, month, day, 9, 30, 0);

        /// <summary>A therapy session as a game stores it (session form fields).</summary>
        private void StoreTherapy(TherapyScenarios scenario, DateTime date, DeviceMode mode, Difficulty difficulty, int score, string patientId = PatientId)
        {
            // Id is the row count plus one, so ids are unique and grow in storing order. Scenario,
            // difficulty and mode go in as their enum integers and the date as invariant
            // "yyyy-MM-dd HH:mm:ss", all as strings like the backend row. TimeSet, TimePlayed and
            // the ROM fields are constants no test varies.
            backend.Data.TherapySessions.Add(new StoredTherapySession
            {
                Id = (backend.Data.TherapySessions.Count + 1).ToString(), PatientId = patientId, InstitutionId = "1", ClinicianId = "7",
                DateTime = date.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture), ScenarioId = ((int)scenario).ToString(),
                Difficulty = ((int)difficulty).ToString(), SecondSetting = "0", TimeSet = "120", TimePlayed = "120",
                MivanixMode = ((int)mode).ToString(), Score = score.ToString(), RomX = "10", RomY = "10"
            });
        }

        /// <summary>An assessment session as AssessmentUI stores it: the session's date is its first trial's start.</summary>
        private void StoreAssessment(AssessmentType type, DateTime start, ResultPayload payload, object rawPayload, string patientId = PatientId)
        {
            // The session's date is the given start, which StoreStabilometry and StoreLimits also
            // use as the first trial's startDateTime. Json.NET turns a null raw payload (as
            // StoreNormal passes) into the JSON text "null".
            backend.Data.AssessmentSessions.Add(new StoredAssessmentSession
            {
                Id = (backend.Data.AssessmentSessions.Count + 1).ToString(), PatientId = patientId, InstitutionId = "1", ClinicianId = "7",
                AssessmentType = ((int)type).ToString(), DateTime = start.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                ResultJson = JsonConvert.SerializeObject(payload), RawJson = JsonConvert.SerializeObject(rawPayload)
            });
        }

        /// <summary>A sway in a circle of that radius (m), logged every 5 ms.</summary>
        private static List<LoggedPosition> Sway(float radius)
        {
            // Builds 400 samples with the angle advancing 2π/200 per sample, so the point circles
            // the origin twice. Timestamps run from 0 to 1.995 s in 0.005 s steps. With radius
            // 0.01 every point lies 0.01 from the origin.
            List<LoggedPosition> log = new List<LoggedPosition>();
            for (int i = 0; i < 400; i++)
            {
                float angle = 2f * Mathf.PI * i / 200f;
                log.Add(new LoggedPosition(new Vector2(radius * Mathf.Cos(angle), radius * Mathf.Sin(angle)), i * 0.005f));
            }
            return log;
        }

        /// <summary>
        /// A Stabilometry session of the first trials (conditions 1..trials) in that stance and leg,
        /// 30 s each: path, ML = path/10, AP = path/8, ellipse = path·2, velocity = path/time, time.
        /// </summary>
        private void StoreStabilometry(DateTime start, int pose, int leg, float path, int trials = 4, float time = 30f)
        {
            StabilometryPayload payload = new StabilometryPayload();
            StabilometryRawDataPayload raw = new StabilometryRawDataPayload();
            for (int condition = 1; condition <= trials; condition++)
            {
                // Each condition's path is one more than the previous one. With path 40,
                // conditions 1 to 4 get 40, 41, 42 and 43, which are the four chart series' points
                // for that session.
                float conditionPath = path + condition - 1;
                // Worked example for path 35 in condition 1: results are 35, 3.5 (ML), 4.375 (AP),
                // 70 (ellipse), 35/30 ≈ 1.167 (velocity) and 30. The detail view shows them as
                // "35.0 cm", "3.5 cm", "4.4 cm", "70.0 cm²" and "1.2 cm/s".
                StabilometryPayloadElement element = new StabilometryPayloadElement
                {
                    parameters = new[] { pose, leg, 30, condition },
                    results = new[] { conditionPath, conditionPath / 10f, conditionPath / 8f, conditionPath * 2f, conditionPath / time, time },
                    startDateTime = start.AddMinutes(condition - 1)
                };
                // Sway radius grows with the condition number (0.01, 0.02, ...), so the four raw
                // logs differ.
                List<LoggedPosition> log = Sway(0.01f * condition);
                // Only conditions 1 to trials are filled. With trials 2, the two soft-surface
                // fields of both payloads stay unset, which is the stopped-session case the
                // missing-conditions test checks.
                switch (condition)
                {
                    case 1: payload.SolidSurfaceEyesOpen = element; raw.SolidSurfaceEyesOpen = log; break;
                    case 2: payload.SolidSurfaceEyesClosed = element; raw.SolidSurfaceEyesClosed = log; break;
                    case 3: payload.SoftSurfaceEyesOpen = element; raw.SoftSurfaceEyesOpen = log; break;
                    case 4: payload.SoftSurfaceEyesClosed = element; raw.SoftSurfaceEyesClosed = log; break;
                }
            }
            StoreAssessment(AssessmentType.Stabilometry, start, payload, raw);
        }

        /// <summary>A Limits of Stability session of one trial (as the app saves it) at that limit code, all 8 directions reached.</summary>
        private void StoreLimits(DateTime start, int limit, params float[] results)
        {
            // The results array is indexed up to [4], so callers must pass at least five values.
            // The tests read them as reaction time, movement velocity, endpoint excursion, maximum
            // excursion and directional control.
            LoSExtraResult[] extra = new LoSExtraResult[8];
            List<LoSSegmentData> segments = new List<LoSSegmentData>();
            for (int direction = 1; direction <= 8; direction++)
            {
                // Every direction gets the same three per-direction values, taken from the
                // session's excursion and control results.
                extra[direction - 1] = new LoSExtraResult(results[2], results[3], results[4]);
                // Direction 1 points straight up (π/2), and each following direction turns 45°
                // clockwise, so direction 3 points right and direction 5 points down.
                float angle = Mathf.PI / 2f - (direction - 1) * Mathf.PI / 4f;
                List<LoggedPosition> line = new List<LoggedPosition>();
                // 40 samples move outward along the direction, from the origin to 0.078, stamped 0
                // to 0.195 s.
                for (int i = 0; i < 40; i++)
                {
                    line.Add(new LoggedPosition(new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * (0.002f * i), i * 0.005f));
                }
                segments.Add(new LoSSegmentData(direction, line));
            }
            LoSPayload payload = new LoSPayload
            {
                limitsSessions = new List<LoSPayloadElement>
                {
                    new LoSPayloadElement { parameters = new[] { limit, 180 }, results = results, startDateTime = start, losExtraResults = extra }
                }
            };
            LoSRawDataPayload raw = new LoSRawDataPayload
            {
                limitsSessions = new List<LoSRawDataPayloadElement>
                {
                    new LoSRawDataPayloadElement { segmentData = segments, losPointReached = Enumerable.Repeat(true, 8).ToArray() }
                }
            };
            StoreAssessment(AssessmentType.LimitsOfStability, start, payload, raw);
        }

        /// <summary>One of the assessments with one result set and no raw data.</summary>
        private void StoreNormal(AssessmentType type, DateTime start, int[] parameters, params float[] results)
        {
            // The same array serves as parameters and results for the single result set. A null
            // parameters array is stored for kinds with no second setting.
            StoreAssessment(type, start, new NormalAssessmentPayload { parameters = parameters, results = results, startDateTime = start }, null);
        }

        /// <summary>Therapy sessions of Lights (both modes, every difficulty) and Fog, and assessments of every kind.</summary>
        private void StoreEveryKind()
        {
            // Lights has three Force sessions and one Tilt session. The Force ones are charted
            // under the "COP mode" option. The Hard session's score of 0 is the one drawn as 10.
            StoreTherapy(TherapyScenarios.Lights, Day(3, 1), DeviceMode.Force, Difficulty.Easy, 30);
            StoreTherapy(TherapyScenarios.Lights, Day(3, 3), DeviceMode.Force, Difficulty.Hard, 0);
            StoreTherapy(TherapyScenarios.Lights, Day(3, 4), DeviceMode.Tilt, Difficulty.Easy, 20);
            StoreTherapy(TherapyScenarios.Lights, Day(3, 5), DeviceMode.Force, Difficulty.Medium, 50);
            StoreTherapy(TherapyScenarios.Fog, Day(3, 10), DeviceMode.Force, Difficulty.Medium, 40);

            // Three sessions use stance 1, leg 0 (paths 40, 35, 30) and one uses stance 2, leg 1
            // (path 60). The report charts the latter apart, under the second option of its
            // second-setting dropdown.
            StoreStabilometry(Day(4, 1), 1, 0, 40f);
            StoreStabilometry(Day(4, 8), 1, 0, 35f);
            StoreStabilometry(Day(4, 10), 2, 1, 60f);
            StoreStabilometry(Day(4, 15), 1, 0, 30f);
            // Two sessions use limit code 1 and one uses code 2. The later Day(4, 16) session is
            // the last entry shown on the Limits of Stability tile.
            StoreLimits(Day(4, 2), 1, 0.84f, 20.46f, 85f, 95f, 70f);
            StoreLimits(Day(4, 9), 2, 0.91f, 18.2f, 80f, 90f, 65f);
            StoreLimits(Day(4, 16), 1, 0.72f, 24.9f, 88f, 97f, 75f);
            StoreNormal(AssessmentType.mCTSIB, Day(4, 3), null, 100f, 30f, 30f, 25f, 15f);
            StoreNormal(AssessmentType.Symmetry, Day(4, 4), new[] { 180 }, 48.46f, 51.54f);
            // The 30 s Stepping session is stored before the 20 s one. The list still shows Day(4,
            // 12) as the last entry, and the report still lists "20 s" first.
            StoreNormal(AssessmentType.Stepping, Day(4, 5), new[] { 30 }, 88f, 44f, 30f);
            StoreNormal(AssessmentType.Stepping, Day(4, 12), new[] { 20 }, 95.54f, 32f, 20f);
            StoreNormal(AssessmentType.FiveTimesSitToStand, Day(4, 6), new[] { 180 }, 12.44f);
            StoreNormal(AssessmentType.ROMCOP, Day(4, 7), null, 10.2f, 6.8f);
        }

        #endregion

        #region The screens, as their prefabs are wired

        /// <summary>The main screen's reports card: MainCards enables it once the session counts arrive; it opens the reports list.</summary>
        private static GameObject MainScreen()
        {
            // The Reports button starts non-interactable. MainCards is given it as
            // _reportsTriggerButton, and OpenReports waits for it to become interactable.
            GameObject main = Engine.Prefab(new GameObject("Main", typeof(RectTransform)));
            MainCards cards = main.AddComponent<MainCards>();
            Button reports = Child<Button>(main, "Reports");
            reports.interactable = false;
            ButtonController next = reports.gameObject.AddComponent<ButtonController>();
            next.nextMenu = MenusList.Reports;
            // A click goes to ButtonController.NextMenu with nextMenu set to Reports, which is how
            // the reports list is reached in OpenReports.
            reports.onClick.AddListener(next.NextMenu);
            Set(cards, "_reportsTriggerButton", reports);
            return main;
        }

        /// <summary>The reports list with its tile and column prefabs and the mode dropdown (0 therapy, 1 assessment).</summary>
        private static GameObject ReportsScreen()
        {
            GameObject tile = Engine.Prefab(new GameObject("ReportTile", typeof(RectTransform)));
            // ReportButton fills the tile's name, last-entry date and letter texts. The tests read
            // them back through the child names "Name", "LastEntry" and "Letter".
            ReportButton report = tile.AddComponent<ReportButton>();
            Set(report, "_reportName", Child<TextMeshProUGUI>(tile, "Name"));
            Set(report, "_lastEntry", Child<TextMeshProUGUI>(tile, "LastEntry"));
            Set(report, "_anagram", Child<TextMeshProUGUI>(tile, "Letter"));
            ButtonController next = tile.AddComponent<ButtonController>();
            Button button = tile.AddComponent<Button>();
            // The menu is opened first, so that the report screen has registered itself.
            button.onClick.AddListener(next.NextMenu);
            button.onClick.AddListener(report.SelectReport);

            GameObject screen = Engine.Prefab(new GameObject("Reports", typeof(RectTransform)));
            ReportsList list = screen.AddComponent<ReportsList>();
            Set(list, "_report", tile);
            // ReportsList places column instances under the "Layout" child and tiles inside them.
            // Tiles reads them back column by column.
            Set(list, "_reportColumn", Engine.Prefab(new GameObject("ReportColumn", typeof(RectTransform))));
            Set(list, "_verticalReportsLayout", Child<RectTransform>(screen, "Layout").gameObject);
            // The loading object must be inactive once tiles are shown, as the first test checks.
            Set(list, "loading", Child<RectTransform>(screen, "Loading").gameObject);
            Set(list, "_reportFeedback", Child<TextMeshProUGUI>(screen, "Feedback").gameObject);
            TMP_Dropdown mode = Child<TMP_Dropdown>(screen, "Mode");
            // Option 0 is therapy and option 1 is assessment. The chosen index is what the list
            // stores under "LastSelectedReportMode" in PlayerPrefs.
            mode.options = new List<TMP_Dropdown.OptionData> { new TMP_Dropdown.OptionData("Therapy"), new TMP_Dropdown.OptionData("Assessment") };
            Set(list, "reportMode", mode);
            return screen;
        }

        /// <summary>
        /// The scrolling chart: the content chart (with the pointer handler) in a 900-wide viewport,
        /// and the fixed grid chart, whose first child holds its background.
        /// </summary>
        private static ScrollChart NewScrollChart(GameObject screen)
        {
            ScrollChart chart = Child<ScrollChart>(screen, "Chart");
            GameObject c = chart.gameObject;
            RectTransform viewport = Child<RectTransform>(c, "Viewport");
            // The content is laid out at least this wide. Two columns stay at 900, while twelve
            // columns reach 1200, which the range test expects as 100 per column.
            viewport.sizeDelta = new Vector2(900f, 400f);
            Chart content = NewChart(viewport.gameObject, "Content");
            // The pointer is the content chart's first child. ClickColumn reaches it at
            // "Chart/Viewport/Content/Pointer", and the DataRect hidden by the flag below is
            // created under it.
            Child<ChartPointerHandler>(content.gameObject, "Pointer");
            // Hides the DataRect that the chart's first child (the pointer here) gets once drawn.
            Set(content.GetComponent<PostChartGeneration>(), "_enableDataRectDeactivation", true);
            // The grid chart is where YTitle reads the y-axis title. In the equal-values case it
            // carries the same fixed range as the content chart.
            Chart grid = NewChart(c, "Grid");
            Child<RectTransform>(Child<RectTransform>(grid.gameObject, "Area").gameObject, "Background");
            Set(chart, "_chartContent", content);
            Set(chart, "_chartGrid", grid);
            Set(chart, "_scrollRect", viewport);
            Set(chart, "_chartHiderRect", Child<RectTransform>(c, "Hider"));
            return chart;
        }

        private static Chart NewChart(GameObject parent, string name)
        {
            Chart chart = Child<Chart>(parent, name);
            // The tests read categories and series from ChartData and axis settings from
            // ChartOptions, so both must be on the chart's own GameObject.
            chart.chartData = chart.gameObject.AddComponent<ChartData>();
            chart.chartOptions = chart.gameObject.AddComponent<ChartOptions>();
            chart.gameObject.AddComponent<PostChartGeneration>();
            return chart;
        }

        /// <summary>A dropdown with its localizer; a change calls the shown screen, as the prefab's event does.</summary>
        private static TMP_Dropdown Dropdown(GameObject screen, string name, Action changed)
        {
            TMP_Dropdown dropdown = Child<TMP_Dropdown>(screen, name);
            dropdown.gameObject.AddComponent<LocalizeCustomDropdown>();
            // The listener drops the new index. The shown screen reads the dropdown values itself.
            // Because TMP_Dropdown raises onValueChanged when its value property changes, the
            // tests can set value directly and read the chart right after.
            dropdown.onValueChanged.AddListener(_ => changed());
            return dropdown;
        }

        private static GameObject AssessmentAnalysisScreen()
        {
            GameObject screen = Engine.Prefab(new GameObject("AssessmentAnalysis", typeof(RectTransform)));
            AssessmentReport report = screen.AddComponent<AssessmentReport>();
            Set(report, "_chart", NewScrollChart(screen));
            Set(report, "_titleText", Child<TextMeshProUGUI>(screen, "Title"));
            // The lambda looks up the report of the shown AssessmentAnalysis screen when it fires,
            // instead of capturing the component created here.
            Set(report, "_desiredResultDropdown", Dropdown(screen, "Result", () => ShownAssessmentReport.AssessmentDropdownChange()));
            Set(report, "_secondSettingsDropdown", Dropdown(screen, "SecondSetting", () => ShownAssessmentReport.AssessmentDropdownChange()));
            // Stabilometry and Limits of Stability get their own views. The other five kinds share
            // AssessmentReportDisplayElement and differ only by the type and unit keys given to
            // GenericDetail.
            Set(report, "_stabilometryAnalysisImagesPrefab", StabilometryDetail());
            Set(report, "_limistOfStabilityAnalysisImagesPrefab", LimitsDetail());
            string seconds = "Assessment_Report_Display_Element_Units_Seconds";
            // One unit key per value text. mCTSIB has five results in seconds, while Symmetry and
            // ROMCOP have two each.
            Set(report, "_mCTSIBAnalysisPrefab", GenericDetail(AssessmentType.mCTSIB, seconds, seconds, seconds, seconds, seconds));
            Set(report, "_symmetryAnalysisPrefab", GenericDetail(AssessmentType.Symmetry, "Assessment_Report_Display_Element_Units_Percent", "Assessment_Report_Display_Element_Units_Percent"));
            // Stepping's three values are tempo, step count and duration. The detail test expects
            // "95.5 steps/min", "32 steps" and "20 s".
            Set(report, "_steppingAnalysisPrefab", GenericDetail(AssessmentType.Stepping, "Assessment_Report_Display_Element_Units_Steps_Per_Min", "Assessment_Report_Display_Element_Units_Steps", seconds));
            Set(report, "_fiveTimesSitToStandAnalysisPrefab", GenericDetail(AssessmentType.FiveTimesSitToStand, seconds));
            Set(report, "_romcopAnalysisPrefab", GenericDetail(AssessmentType.ROMCOP, "Assessment_Report_Display_Element_Units_Centimeters", "Assessment_Report_Display_Element_Units_Centimeters"));
            return screen;
        }

        private static AssessmentReport ShownAssessmentReport => Screen("AssessmentAnalysis").GetComponent<AssessmentReport>();

        /// <summary>Previous and next buttons, and the close button calling the view's DestroyObject.</summary>
        private static ReportNavigationArrows Arrows(GameObject detail, UnityEngine.Events.UnityAction close)
        {
            // The close listener is the view's own DestroyObject, so closing removes the clone
            // from the report screen.
            Child<Button>(detail, "Close").onClick.AddListener(close);
            ReportNavigationArrows arrows = Child<ReportNavigationArrows>(detail, "Arrows");
            Button next = Child<Button>(arrows.gameObject, "Next");
            Button previous = Child<Button>(arrows.gameObject, "Previous");
            // The arrows' interactable state is what the tests check at both ends of the session
            // list.
            next.onClick.AddListener(arrows.DisplayNext);
            previous.onClick.AddListener(arrows.DisplayPrevious);
            Set(arrows, "_arrowNext", next);
            Set(arrows, "_arrowPrevious", previous);
            return arrows;
        }

        private static GameObject GenericDetail(AssessmentType type, params string[] unitKeys)
        {
            // The name becomes, for example, "SteppingDetail". When instantiated under the report
            // screen, the copy is found as "SteppingDetail(Clone)" by WaitForDetail.
            GameObject detail = Engine.Prefab(new GameObject(type + "Detail", typeof(RectTransform)));
            AssessmentReportDisplayElement element = detail.AddComponent<AssessmentReportDisplayElement>();
            Set(element, "_assessmentType", type);
            Set(element, "_dateText", Child<TextMeshProUGUI>(detail, "Date"));
            // Value texts are named Value0 to Value(n-1), one per unit key, in the order the
            // results are shown.
            Set(element, "_textFields", unitKeys.Select((_, i) => Child<TextMeshProUGUI>(detail, "Value" + i)).ToList());
            // Text turns each key into a localized string, so _units lines up index by index with
            // _textFields.
            Set(element, "_units", unitKeys.Select(Text).ToList());
            Set(element, "_navigationArrows", Arrows(detail, element.DestroyObject));
            return detail;
        }

        /// <summary>
        /// The order matches condition codes 1 to 4 and the order of the chart's four series. Each
        /// name is used both as a child name and to build the element's field names.
        /// </summary>
        private static readonly string[] Conditions = { "SolidSurfaceEyesOpen", "SolidSurfaceEyesClosed", "SoftSurfaceEyesOpen", "SoftdSurfaceEyesClosed" };

        private static GameObject StabilometryDetail()
        {
            GameObject detail = Engine.Prefab(new GameObject("StabilometryDetail", typeof(RectTransform)));
            StabilometryDisplayElement element = detail.AddComponent<StabilometryDisplayElement>();
            Set(element, "_dateText", Child<TextMeshProUGUI>(detail, "Date"));
            foreach (string condition in Conditions)
            {
                // Each condition block gets Time, Data and Graph children. The tests address them
                // as paths like "SolidSurfaceEyesOpen/Data/pathSway".
                GameObject block = Child<RectTransform>(detail, condition).gameObject;
                TextMeshProUGUI time = Child<TextMeshProUGUI>(block, "Time");
                // Time starts inactive. The missing-conditions test expects it shown only for
                // conditions the session contains.
                time.gameObject.SetActive(false);
                // The field name is the condition with its first letter lowered plus a suffix.
                // "SolidSurfaceEyesOpen" gives "_solidSurfaceEyesOpenTime", and the Data and Graph
                // fields below are built the same way.
                Set(element, "_" + char.ToLowerInvariant(condition[0]) + condition.Substring(1) + "Time", time);

                StabilometryData data = Child<StabilometryData>(block, "Data");
                // Child names drop the leading underscore, so "_MLSway" is read back at
                // "Data/MLSway".
                foreach (string field in new[] { "_pathSway", "_MLSway", "_APSway", "_elipseArea", "_velocity" })
                {
                    Set(data, field, Child<TextMeshProUGUI>(data.gameObject, field.TrimStart('_')));
                }
                Set(element, "_" + char.ToLowerInvariant(condition[0]) + condition.Substring(1) + "Data", data);

                StabilometryGraph graph = Child<StabilometryGraph>(block, "Graph");
                // The tests later read this graph's "Path" and "Ellipse" series by name.
                WireStabilometryGraph(graph);
                Set(element, "_" + char.ToLowerInvariant(condition[0]) + condition.Substring(1) + "Graph", graph);
            }
            Set(element, "_navigationArrows", Arrows(detail, element.DestroyObject));
            return detail;
        }

        private static GameObject LimitsDetail()
        {
            GameObject detail = Engine.Prefab(new GameObject("LimitsOfStabilityDetail", typeof(RectTransform)));
            // The view takes arrays of data blocks and graphs. One element each matches the single
            // trial that every session stored by StoreLimits holds.
            LimitsOfStabilityImages images = detail.AddComponent<LimitsOfStabilityImages>();
            Set(images, "_dateText", Child<TextMeshProUGUI>(detail, "Date"));

            LimitsOfStabilityData data = Child<LimitsOfStabilityData>(detail, "Data");
            // The five fields follow the five stored results. The detail test expects "0.8 s",
            // "20.5 °/s", and then three values as "85.0%"-style texts.
            foreach (string field in new[] { "_avgReactionTime", "_avgMovementVelocity", "_avgEndpointExcursion", "_avgMaximumEndpointExcursion", "_avgDirectionControl" })
            {
                Set(data, field, Child<TextMeshProUGUI>(data.gameObject, field.TrimStart('_')));
            }
            Set(images, "_data", new[] { data });

            LimitsOfStabilityGraph graph = Child<LimitsOfStabilityGraph>(detail, "Graph");
            WireLimitsGraph(graph);
            Set(images, "_graphs", new[] { graph });

            Set(images, "_navigationArrows", Arrows(detail, images.DestroyObject));
            return detail;
        }



        /// <summary>
        /// A Mode change calls CheckPlayedDifficulties, which rebuilds the difficulty options. A
        /// Difficulty change calls ShowReport, which redraws the chart for the chosen difficulty.
        /// </summary>
        private static GameObject TherapyAnalysisScreen()
        {
            GameObject screen = Engine.Prefab(new GameObject("TherapyAnalysis", typeof(RectTransform)));
            TherapyReport report = screen.AddComponent<TherapyReport>();
            Set(report, "_chart", NewScrollChart(screen));
            Set(report, "_titleText", Child<TextMeshProUGUI>(screen, "Title"));
            Set(report, "_mivanixMode", Dropdown(screen, "Mode", () => ShownTherapyReport.CheckPlayedDifficulties()));
            Set(report, "_difficultyDropdown", Dropdown(screen, "Difficulty", () => ShownTherapyReport.ShowReport()));
            // The order All, Easy, Medium, Hard matters: with all four offered, a Difficulty value
            // of 3 picks Hard in the therapy test.
            Set(report, "_difficultyDropdownOptions", new List<LocalizedString>
            {
                Text("Therapy_Report_Difficulty_All"), Text("Therapy_Report_Difficulty_Easy"), Text("Therapy_Report_Difficulty_Medium"), Text("Therapy_Report_Difficulty_Hard")
            });
            return screen;
        }

        private static TherapyReport ShownTherapyReport => Screen("TherapyAnalysis").GetComponent<TherapyReport>();

        #endregion

        #region Acting and reading

        /// <summary>A part of a shown screen by its path, e.g. "Chart/Viewport/Content".</summary>
        private static T Part<T>(GameObject root, string path) where T : Component
        {
            // Walks the path one name at a time with Transform.Find. It returns null at the first
            // missing part instead of throwing, which lets WaitForDetail poll with ?. before the
            // detail view exists.
            Transform t = root.transform;
            foreach (string name in path.Split('/'))
            {
                t = t.Find(name);
                if (t == null) return null;
            }
            return t.GetComponent<T>();
        }

        /// <summary>
        /// Reads a part of the screen currently registered under that name, as returned by Screen.
        /// </summary>
        private static T Shown<T>(string screen, string path) where T : Component => Part<T>(Screen(screen), path);

        /// <summary>
        /// Shows the main screen, waits for the patient's session counts, and opens the reports list
        /// with its reports card, as the user does.
        /// </summary>
        private void OpenReports()
        {
            // All four screens are registered before navigating, so that the tile clicks and Back
            // can switch between them.
            Menu(MenusList.Main, MainScreen());
            Menu(MenusList.Reports, ReportsScreen());
            Menu(MenusList.AssessmentAnalysis, AssessmentAnalysisScreen());
            Menu(MenusList.TherapyAnalysis, TherapyAnalysisScreen());
            // The expected counts come from the backend rows for the selected patient, so this
            // must run after the Store calls of a test.
            string id = LocationPointer.currentPatient.id;
            int assessments = backend.Data.AssessmentSessions.Count(s => s.PatientId == id);
            int therapies = backend.Data.TherapySessions.Count(s => s.PatientId == id);

            LocationPointer.menuController.ButtonNextMenu(MenusList.Main);
            // The wait ends only when the button is interactable and both counts on the selected
            // patient equal the stored rows. 5 is the limit given to RunUntil.
            Assert.True(Engine.RunUntil(() => Shown<Button>("Main", "Reports").interactable
                && LocationPointer.currentPatient.assessmentSessionNumber == assessments
                && LocationPointer.currentPatient.therapySessionNumber == therapies, 5f));
            Engine.RunFor(0.2f);
            Click(Shown<Button>("Main", "Reports"));
            // One step lets the menu switch happen before checking that the reports list is shown.
            Engine.Step();
            Assert.NotNull(Screen("Reports"));
        }

        private static void Click(Button button)
        {
            // A button the user could not see or press fails the test here instead of having its
            // listeners run anyway.
            Assert.True(button.gameObject.activeInHierarchy, button.name + " is not shown");
            Assert.True(button.interactable, button.name + " is not interactable");
            button.onClick.Invoke();
        }

        /// <summary>
        /// Tiles are collected column by column in child order, so with several columns the names
        /// read top to bottom per column. This is the order WaitForTiles compares.
        /// </summary>
        private static List<ReportButton> Tiles()
        {
            List<ReportButton> tiles = new List<ReportButton>();
            foreach (Transform column in Screen("Reports").transform.Find("Layout"))
            {
                foreach (Transform tile in column) tiles.Add(tile.GetComponent<ReportButton>());
            }
            return tiles;
        }

        private static string TileText(ReportButton tile, string part) => tile.transform.Find(part).GetComponent<TextMeshProUGUI>().text;

        private static List<string> TileNames() => Tiles().Select(t => TileText(t, "Name")).ToList();

        private static void WaitForTiles(params string[] names)
        {
            // The whole sequence must match, including order. On a timeout, the message lists the
            // tile names actually shown.
            Assert.True(Engine.RunUntil(() => TileNames().SequenceEqual(names), 5f), "tiles: " + string.Join(", ", TileNames()));
            Engine.Step();
        }

        /// <summary>Opens the report of that tile; returns the report screen.</summary>
        private static GameObject OpenTile(string name, string screen)
        {
            // Single makes the test fail if no tile, or more than one tile, carries that name.
            Click(Tiles().Single(t => TileText(t, "Name") == name).GetComponent<Button>());
            Engine.Step();
            // The tile's click opens a report menu, so the reports list must have been replaced.
            Assert.Null(Screen("Reports"));
            return Screen(screen);
        }

        /// <summary>Back from a report to the reports list, as the back button does.</summary>
        private static void Back()
        {
            // The false argument is passed as the back button passes it. One step lets the list
            // screen come back.
            LocationPointer.menuController.ButtonPrevousMenu(false);
            Engine.Step();
        }

        private static ChartData ChartContent(GameObject screen) => Part<ChartData>(screen, "Chart/Viewport/Content");

        /// <summary>
        /// "Grid" selects the fixed grid chart. Any other name selects the scrolling content chart.
        /// </summary>
        private static ChartOptions ChartOptionsOf(GameObject screen, string chart) =>
            Part<ChartOptions>(screen, chart == "Grid" ? "Chart/Grid" : "Chart/Viewport/Content");

        private static string YTitle(GameObject screen) => ChartOptionsOf(screen, "Grid").yAxis.title;

        /// <summary>A series' points, null for a hidden one.</summary>
        private static float?[] Points(GameObject screen, int series) =>
            ChartContent(screen).series[series].data.Select(d => d.show ? d.value : (float?)null).ToArray();

        private static List<string> Options(GameObject screen, string dropdown) =>
            Part<TMP_Dropdown>(screen, dropdown).options.Select(o => o.text).ToList();

        private static void ClickColumn(GameObject screen, int column)
        {
            // Columns are zero-based in category order. For example, column 1 of the default
            // Stabilometry chart is the Day(4, 8) session.
            Part<ChartPointerHandler>(screen, "Chart/Viewport/Content/Pointer").Click(column);
            Engine.Step();
        }

        /// <summary>The open detail view of that name, once its date reads as given.</summary>
        private static GameObject WaitForDetail(GameObject screen, string name, string date)
        {
            // The view's Date text is the signal that it shows the requested session, since
            // stepping with the arrows changes it without adding a second clone.
            Assert.True(Engine.RunUntil(() => Part<TextMeshProUGUI>(screen, name + "(Clone)/Date")?.text == date, 5f),
                "detail date: " + Part<TextMeshProUGUI>(screen, name + "(Clone)/Date")?.text);
            Engine.Step();
            return screen.transform.Find(name + "(Clone)").gameObject;
        }

        private static string DetailText(GameObject detail, string path) => Part<TextMeshProUGUI>(detail, path).text;

        /// <summary>
        /// Fails with the recorded exception texts if any exception was logged during the test.
        /// </summary>
        private void AssertNoExceptions() => Assert.Empty(_errors);

        #endregion

        #region J49 Reports list

        [Fact]
        public void ReportsListShowsAssessmentTilesWithTheirLastDatesTheModeSwitchesToTherapyTilesAndIsRemembered()
        {
            // The patient has both therapy and assessment rows, so the mode dropdown stays
            // interactable.
            StoreEveryKind();
            OpenReports();

            TMP_Dropdown mode = Shown<TMP_Dropdown>("Reports", "Mode");
            Assert.Equal(1, mode.value);
            Assert.True(mode.interactable);
            WaitForTiles(AssessmentNames);
            Assert.Equal(3, Screen("Reports").transform.Find("Layout").childCount);
            // Each tile shows its kind's latest session date. Stepping shows Day(4, 12) although
            // its Day(4, 5) row was stored first.
            Assert.Equal(new[] { "15 Apr 2024", "16 Apr 2024", "3 Apr 2024", "4 Apr 2024", "12 Apr 2024", "6 Apr 2024", "7 Apr 2024" },
                Tiles().Select(t => TileText(t, "LastEntry")));
            // Each letter is the name's first character with its case kept, so mCTSIB gives a
            // lowercase "m".
            Assert.Equal(new[] { "S", "L", "m", "S", "S", "F", "R" }, Tiles().Select(t => TileText(t, "Letter")));
            Assert.False(Shown<RectTransform>("Reports", "Loading").gameObject.activeSelf);

            // Setting the value fires the dropdown's change, which switches the list to therapy
            // tiles and stores 0 as the remembered mode.
            mode.value = 0;
            WaitForTiles("Fog", "Lights");
            // Lights' last session is its COP one of 5 March, after the tilt one of 4 March.
            Assert.Equal(new[] { "10 Mar 2024", "5 Mar 2024" }, Tiles().Select(t => TileText(t, "LastEntry")));
            // Two therapy tiles fit in one column, where seven assessment tiles took three.
            Assert.Equal(1, Screen("Reports").transform.Find("Layout").childCount);
            Assert.Equal(0, PlayerPrefs.GetInt("LastSelectedReportMode", 1));

            // Opening the list again starts in the remembered therapy mode instead of the
            // assessment mode shown the first time.
            OpenReports();
            Assert.Equal(0, Shown<TMP_Dropdown>("Reports", "Mode").value);
            WaitForTiles("Fog", "Lights");
            AssertNoExceptions();
        }

        [Fact]
        public void ModeIsFixedToTheOnlyKindOfSessionsThePatientHasWhateverWasRemembered()
        {
            StoreTherapy(TherapyScenarios.Lights, Day(3, 1), DeviceMode.Force, Difficulty.Easy, 30);
            StoreNormal(AssessmentType.Symmetry, Day(4, 4), new[] { 165 }, 50f, 50f);
            // The Symmetry row is moved to the other patient after storing, so patient "1" has
            // therapy only and patient "2" assessment only.
            backend.Data.AssessmentSessions.Single().PatientId = "2";
            PlayerPrefs.SetInt("LastSelectedReportMode", 1);

            OpenReports();
            TMP_Dropdown mode = Shown<TMP_Dropdown>("Reports", "Mode");
            // The remembered assessment mode is overridden because the patient has no assessment
            // rows, and the dropdown is locked.
            Assert.Equal(0, mode.value);
            Assert.False(mode.interactable);
            WaitForTiles("Lights");

            PlayerPrefs.SetInt("LastSelectedReportMode", 0);
            LocationPointer.currentPatient.SelectPatient(new Patient("2", "Ana", "Novak", "1982-01-20", "Female", "165", "Other", ""));
            OpenReports();
            mode = Shown<TMP_Dropdown>("Reports", "Mode");
            // The reverse case: therapy is remembered, but this patient has only an assessment.
            Assert.Equal(1, mode.value);
            Assert.False(mode.interactable);
            WaitForTiles("Symmetry");
            AssertNoExceptions();
        }

        #endregion

        #region J50 Assessment report

        [Fact]
        public void AssessmentReportChartsTheSessionsTheDropdownsChangeItAColumnOpensItsDetailTheArrowsStepAndCloseReturns()
        {
            StoreEveryKind();
            OpenReports();
            WaitForTiles(AssessmentNames);
            GameObject report = OpenTile("Stabilometry", "AssessmentAnalysis");

            Assert.Equal("Stabilometry", Part<TextMeshProUGUI>(report, "Title").text);
            Assert.Equal(new[] { "Path length", "ML sway", "AP sway", "Ellipse area", "Velocity" }, Options(report, "Result"));
            // Only the stances and legs present in the sessions are offered. The stance-1 option
            // comes first and is charted by default.
            Assert.Equal(new[] { "Both legs", "Tandem, left foot in front" }, Options(report, "SecondSetting"));
            Assert.Equal(new[] { "1 Apr 2024", "8 Apr 2024", "15 Apr 2024" }, ChartContent(report).categories);
            Assert.Equal(new[] { "Hard surface, eyes open", "Hard surface, eyes closed", "Soft surface, eyes open", "Soft surface, eyes closed" },
                ChartContent(report).series.Select(s => s.name));
            Assert.Equal(new float?[] { 40f, 35f, 30f }, Points(report, 0));
            // Series 3 is soft surface with eyes closed, path plus 3: 40+3, 35+3 and 30+3.
            Assert.Equal(new float?[] { 43f, 38f, 33f }, Points(report, 3));
            Assert.Equal("cm", YTitle(report));

            // Result 3 is ellipse area, stored as path·2, so 40, 35 and 30 become 80, 70 and 60.
            Part<TMP_Dropdown>(report, "Result").value = 3;
            Assert.Equal(new float?[] { 80f, 70f, 60f }, Points(report, 0));
            Assert.Equal("cm²", YTitle(report));
            // The second option shows only the stance-2 session of Day(4, 10): its path of 60
            // times 2 gives 120.
            Part<TMP_Dropdown>(report, "SecondSetting").value = 1;
            Assert.Equal(new[] { "10 Apr 2024" }, ChartContent(report).categories);
            Assert.Equal(new float?[] { 120f }, Points(report, 0));
            Part<TMP_Dropdown>(report, "SecondSetting").value = 0;
            Part<TMP_Dropdown>(report, "Result").value = 0;
            Assert.Equal(new float?[] { 40f, 35f, 30f }, Points(report, 0));

            // Column 1 is the middle of three sessions, so both arrows are enabled in its detail.
            ClickColumn(report, 1);
            GameObject detail = WaitForDetail(report, "StabilometryDetail", "8 Apr 2024");
            Assert.Equal("35.0 cm", DetailText(detail, "SolidSurfaceEyesOpen/Data/pathSway"));
            Assert.Equal("3.5 cm", DetailText(detail, "SolidSurfaceEyesOpen/Data/MLSway"));
            Assert.Equal("4.4 cm", DetailText(detail, "SolidSurfaceEyesOpen/Data/APSway"));
            Assert.Equal("70.0 cm²", DetailText(detail, "SolidSurfaceEyesOpen/Data/elipseArea"));
            Assert.Equal("1.2 cm/s", DetailText(detail, "SolidSurfaceEyesOpen/Data/velocity"));
            // Soft surface with eyes closed is condition 4, so its path is 35 + 3 = 38.
            Assert.Equal("38.0 cm", DetailText(detail, "SoftdSurfaceEyesClosed/Data/pathSway"));
            Assert.Equal("30s/30s", DetailText(detail, "SoftdSurfaceEyesClosed/Time"));
            Assert.True(Part<Button>(detail, "Arrows/Previous").interactable);
            Assert.True(Part<Button>(detail, "Arrows/Next").interactable);
            // The graphs fill over time. After 0.6 the first condition's path holds more than 10
            // points and the ellipse holds 50.
            Engine.RunFor(0.6f);
            Assert.True(Part<WMG_Series>(detail, "SolidSurfaceEyesOpen/Graph/Path").pointValues.Count > 10);
            Assert.Equal(50, Part<WMG_Series>(detail, "SoftdSurfaceEyesClosed/Graph/Ellipse").pointValues.Count);

            // A column clicked while the view is open is ignored.
            ClickColumn(report, 0);
            Engine.RunFor(0.3f);
            Assert.Equal("8 Apr 2024", DetailText(report.transform.Find("StabilometryDetail(Clone)").gameObject, "Date"));

            // Next moves to the last session, so Next is disabled there. Previous returns, and
            // there is still only one clone, so stepping reuses the view.
            Click(Part<Button>(detail, "Arrows/Next"));
            detail = WaitForDetail(report, "StabilometryDetail", "15 Apr 2024");
            Assert.Equal("30.0 cm", DetailText(detail, "SolidSurfaceEyesOpen/Data/pathSway"));
            Assert.False(Part<Button>(detail, "Arrows/Next").interactable);
            Click(Part<Button>(detail, "Arrows/Previous"));
            detail = WaitForDetail(report, "StabilometryDetail", "8 Apr 2024");
            Assert.Single(report.transform.Cast<Transform>().Where(t => t.name == "StabilometryDetail(Clone)"));

            // After Close removes the view, a column click opens a new one. Column 0 is the first
            // session, so Previous is disabled.
            Click(Part<Button>(detail, "Close"));
            Engine.Step();
            Assert.Null(report.transform.Find("StabilometryDetail(Clone)"));
            ClickColumn(report, 0);
            detail = WaitForDetail(report, "StabilometryDetail", "1 Apr 2024");
            Assert.Equal("40.0 cm", DetailText(detail, "SolidSurfaceEyesOpen/Data/pathSway"));
            Assert.False(Part<Button>(detail, "Arrows/Previous").interactable);
            AssertNoExceptions();
        }

        [Fact]
        public void SessionsAreChartedByTheirSecondSettingListedInAscendingOrderAndTheResultPicksTheValueAndUnit()
        {
            StoreEveryKind();
            // A session at limit code 3, so a third limit option has data.
            StoreLimits(Day(4, 20), 3, 0.6f, 30f, 90f, 99f, 80f);
            OpenReports();
            WaitForTiles(AssessmentNames);

            GameObject report = OpenTile("Limits of Stability", "AssessmentAnalysis");
            Assert.Equal(new[] { "50% limit", "75% limit", "100% limit" }, Options(report, "SecondSetting"));
            Assert.Equal(new[] { "Reaction time", "Movement velocity", "Endpoint excursion", "Maximum excursion", "Directional control" }, Options(report, "Result"));
            // The first setting holds the two code-1 sessions. The code-2 session of Day(4, 9) is
            // charted under the 75% option.
            Assert.Equal(new[] { "2 Apr 2024", "16 Apr 2024" }, ChartContent(report).categories);
            Assert.Equal(new float?[] { 0.84f, 0.72f }, Points(report, 0));
            Assert.Equal("s", YTitle(report));
            Part<TMP_Dropdown>(report, "Result").value = 1;
            Assert.Equal(new float?[] { 20.46f, 24.9f }, Points(report, 0));
            Assert.Equal("°/s", YTitle(report));
            // The 100% option holds only the code-3 session, so both arrows of its detail are
            // disabled.
            Part<TMP_Dropdown>(report, "SecondSetting").value = 2;
            Assert.Equal(new[] { "20 Apr 2024" }, ChartContent(report).categories);
            Assert.Equal(new float?[] { 30f }, Points(report, 0));
            ClickColumn(report, 0);
            GameObject detail = WaitForDetail(report, "LimitsOfStabilityDetail", "20 Apr 2024");
            Assert.False(Part<Button>(detail, "Arrows/Next").interactable);
            Assert.False(Part<Button>(detail, "Arrows/Previous").interactable);

            // Stepping: the 30 s session was stored before the 20 s one.
            Back();
            WaitForTiles(AssessmentNames);
            report = OpenTile("Stepping", "AssessmentAnalysis");
            // Settings are listed in ascending order whatever the storing order, and the first one
            // is charted first, which is why Day(4, 12) appears.
            Assert.Equal(new[] { "20 s", "30 s" }, Options(report, "SecondSetting"));
            Assert.Equal(new[] { "12 Apr 2024" }, ChartContent(report).categories);
            Assert.Equal(new float?[] { 95.54f }, Points(report, 0));
            Assert.Equal("Tempo", ChartContent(report).series[0].name);
            Part<TMP_Dropdown>(report, "SecondSetting").value = 1;
            // The 30 s setting and result 1 (step count) chart the Day(4, 5) session's 44 steps,
            // and the series is renamed after the result.
            Part<TMP_Dropdown>(report, "Result").value = 1;
            Assert.Equal(new[] { "5 Apr 2024" }, ChartContent(report).categories);
            Assert.Equal(new float?[] { 44f }, Points(report, 0));
            Assert.Equal("Number of steps", ChartContent(report).series[0].name);
            Assert.Equal("Number", YTitle(report));
            ClickColumn(report, 0);
            GameObject stepping = WaitForDetail(report, "SteppingDetail", "5 Apr 2024");
            Assert.Equal("88.0 steps/min", DetailText(stepping, "Value0"));
            AssertNoExceptions();
        }

        [Fact]
        public void ConditionsMissingFromAStabilometrySessionAreHiddenPointsAndAreNotShownInItsDetail()
        {
            // The first session has all four conditions, with paths 40, 41, 42 and 43.
            StoreStabilometry(Day(4, 1), 1, 0, 40f);
            // Stopped after two trials; the second lasted 23.6 s.
            StoreStabilometry(Day(4, 8), 1, 0, 35f, trials: 2, time: 23.6f);
            OpenReports();
            WaitForTiles("Stabilometry");
            GameObject report = OpenTile("Stabilometry", "AssessmentAnalysis");

            Assert.Equal(new float?[] { 40f, 35f }, Points(report, 0));
            Assert.Equal(new float?[] { 41f, 36f }, Points(report, 1));
            // The stopped session has no soft-surface conditions, so its points in series 2 and 3
            // are hidden.
            Assert.Equal(new float?[] { 42f, null }, Points(report, 2));
            Assert.Equal(new float?[] { 43f, null }, Points(report, 3));
            // The values differ, so the chart picks its range.
            Assert.True(ChartOptionsOf(report, "Content").yAxis.autoAxisValues);

            ClickColumn(report, 1);
            GameObject detail = WaitForDetail(report, "StabilometryDetail", "8 Apr 2024");
            // 23.6 s of the 30 s trial is shown rounded to "24s/30s".
            Assert.Equal("24s/30s", DetailText(detail, "SolidSurfaceEyesClosed/Time"));
            Assert.True(Part<TextMeshProUGUI>(detail, "SolidSurfaceEyesOpen/Time").gameObject.activeSelf);
            Assert.False(Part<TextMeshProUGUI>(detail, "SoftSurfaceEyesOpen/Time").gameObject.activeSelf);
            Assert.False(Part<TextMeshProUGUI>(detail, "SoftdSurfaceEyesClosed/Time").gameObject.activeSelf);
            // A missing condition's data texts stay empty, and its graph gets no points.
            Assert.Equal("", DetailText(detail, "SoftSurfaceEyesOpen/Data/pathSway"));
            Engine.RunFor(0.6f);
            Assert.Equal(0, Part<WMG_Series>(detail, "SoftSurfaceEyesOpen/Graph/Path").pointValues.Count);
            AssertNoExceptions();
        }

        [Fact]
        public void EqualValuesFixTheRangeFromZeroAndTheChartIsAColumnPerSessionButAtLeastTheViewportWide()
        {
            // Two sessions with the same 12.4, so the chart's values do not differ.
            StoreNormal(AssessmentType.FiveTimesSitToStand, Day(4, 6), new[] { 180 }, 12.4f);
            StoreNormal(AssessmentType.FiveTimesSitToStand, Day(4, 13), new[] { 180 }, 12.4f);
            // Twelve ROMCOP sessions on consecutive days with first results 10 to 21, so the
            // values differ.
            for (int i = 0; i < 12; i++) StoreNormal(AssessmentType.ROMCOP, Day(5, 1 + i), null, 10f + i, 6f);
            OpenReports();
            WaitForTiles("Five Times Sit to Stand", "Range of Motion (COP)");

            GameObject report = OpenTile("Five Times Sit to Stand", "AssessmentAnalysis");
            // A kind with one result and no second setting shows neither dropdown.
            Assert.False(Part<TMP_Dropdown>(report, "Result").gameObject.activeSelf);
            Assert.False(Part<TMP_Dropdown>(report, "SecondSetting").gameObject.activeSelf);
            foreach (string chart in new[] { "Content", "Grid" })
            {
                // Both charts get the fixed range: min 0 and max 12.5, just above the shared 12.4,
                // compared to four decimals.
                ChartUtil.ChartAxis y = ChartOptionsOf(report, chart).yAxis;
                Assert.False(y.autoAxisValues);
                Assert.Equal(0f, y.min);
                Assert.Equal(12.5f, y.max, 4);
            }
            // Two columns of 100 are narrower than the viewport (900 wide when the chart was filled).
            Assert.Equal(900f, Part<RectTransform>(report, "Chart/Viewport/Content").rect.width);

            Back();
            WaitForTiles("Five Times Sit to Stand", "Range of Motion (COP)");
            report = OpenTile("Range of Motion (COP)", "AssessmentAnalysis");
            Assert.Equal(12, ChartContent(report).categories.Count);
            Assert.True(ChartOptionsOf(report, "Content").yAxis.autoAxisValues);
            Assert.True(ChartOptionsOf(report, "Grid").yAxis.autoAxisValues);
            // Twelve columns give 1200, wider than the 900 viewport, so the content scrolls.
            Assert.Equal(1200f, Part<RectTransform>(report, "Chart/Viewport/Content").rect.width);
            AssertNoExceptions();
        }

        [Fact]
        public void EachAssessmentKindShowsItsDropdownsAndOpensItsOwnDetailWithItsNumbersAndUnits()
        {
            StoreEveryKind();
            OpenReports();
            WaitForTiles(AssessmentNames);

            // For each kind: the tile, the detail prefab's name, the date of the first column
            // under the default settings, which dropdowns are shown, and the expected detail
            // texts.
            var kinds = new[]
            {
                (name: "Limits of Stability", detail: "LimitsOfStabilityDetail", date: "2 Apr 2024", result: true, setting: true,
                    texts: new[] { ("Data/avgReactionTime", "0.8 s"), ("Data/avgMovementVelocity", "20.5 °/s"), ("Data/avgEndpointExcursion", "85.0%"), ("Data/avgMaximumEndpointExcursion", "95.0%"), ("Data/avgDirectionControl", "70.0%") }),
                (name: "mCTSIB", detail: "mCTSIBDetail", date: "3 Apr 2024", result: true, setting: false,
                    texts: new[] { ("Value0", "100.0 s"), ("Value1", "30.0 s"), ("Value2", "30.0 s"), ("Value3", "25.0 s"), ("Value4", "15.0 s") }),
                (name: "Symmetry", detail: "SymmetryDetail", date: "4 Apr 2024", result: false, setting: false,
                    texts: new[] { ("Value0", "48.5 %"), ("Value1", "51.5 %") }),
                (name: "Stepping", detail: "SteppingDetail", date: "12 Apr 2024", result: true, setting: true,
                    texts: new[] { ("Value0", "95.5 steps/min"), ("Value1", "32 steps"), ("Value2", "20 s") }),
                (name: "Five Times Sit to Stand", detail: "FiveTimesSitToStandDetail", date: "6 Apr 2024", result: false, setting: false,
                    texts: new[] { ("Value0", "12.4 s") }),
                (name: "Range of Motion (COP)", detail: "ROMCOPDetail", date: "7 Apr 2024", result: false, setting: false,
                    texts: new[] { ("Value0", "10.2 cm"), ("Value1", "6.8 cm") }),
            };
            foreach (var kind in kinds)
            {
                GameObject report = OpenTile(kind.name, "AssessmentAnalysis");
                Assert.Equal(kind.name, Part<TextMeshProUGUI>(report, "Title").text);
                Assert.Equal(kind.result, Part<TMP_Dropdown>(report, "Result").gameObject.activeSelf);
                Assert.Equal(kind.setting, Part<TMP_Dropdown>(report, "SecondSetting").gameObject.activeSelf);
                ClickColumn(report, 0);
                GameObject detail = WaitForDetail(report, kind.detail, kind.date);
                // Exactly one detail view is open under the report after each opening.
                Assert.Single(report.transform.Cast<Transform>().Where(t => t.name.EndsWith("Detail(Clone)")));
                foreach ((string path, string text) in kind.texts) Assert.Equal(text, DetailText(detail, path));
                // Going back and reopening the next tile starts each kind from a fresh report
                // screen.
                Back();
                WaitForTiles(AssessmentNames);
            }
            AssertNoExceptions();
        }

        #endregion

        #region J51 Therapy report

        [Fact]
        public void TherapyReportChartsTheScoresByDateForTheChosenModeAndDifficulty()
        {
            StoreEveryKind();
            OpenReports();
            WaitForTiles(AssessmentNames);
            // Switching the list to therapy mode, where Lights is one of the two tiles.
            Shown<TMP_Dropdown>("Reports", "Mode").value = 0;
            WaitForTiles("Fog", "Lights");
            GameObject report = OpenTile("Lights", "TherapyAnalysis");

            Assert.Equal("Lights", Part<TextMeshProUGUI>(report, "Title").text);
            Assert.Equal(new[] { "COP mode", "Tilt mode" }, Options(report, "Mode"));
            Assert.Equal(new[] { "All", "Easy", "Medium", "Hard" }, Options(report, "Difficulty"));
            // The default first mode holds the three Force sessions. The Tilt session of Day(3, 4)
            // is not charted.
            Assert.Equal(new[] { "1 Mar 2024", "3 Mar 2024", "5 Mar 2024" }, ChartContent(report).categories);
            // One series per difficulty. Each series has a point only on its own session's date,
            // hidden elsewhere.
            Assert.Equal(new[] { "Easy", "Medium", "Hard" }, ChartContent(report).series.Select(s => s.name));
            Assert.Equal(new float?[] { 30f, null, null }, Points(report, 0));
            Assert.Equal(new float?[] { null, null, 50f }, Points(report, 1));
            // A score of 0 is drawn as 10.
            Assert.Equal(new float?[] { null, 10f, null }, Points(report, 2));
            Assert.True(string.IsNullOrEmpty(YTitle(report)));

            // Value 3 is Hard, which keeps only the Day(3, 3) session with its score drawn as 10.
            Part<TMP_Dropdown>(report, "Difficulty").value = 3;
            Assert.Equal(new[] { "3 Mar 2024" }, ChartContent(report).categories);
            Assert.Equal(new float?[] { 10f }, Points(report, 2));

            // Tilt: one difficulty only, so "All" is not offered.
            Part<TMP_Dropdown>(report, "Mode").value = 1;
            // Changing mode rebuilds the difficulty options and resets the value to 0, which is
            // now Easy.
            Assert.Equal(0, Part<TMP_Dropdown>(report, "Difficulty").value);
            Assert.Equal(new[] { "Easy" }, Options(report, "Difficulty"));
            Assert.Equal(new[] { "4 Mar 2024" }, ChartContent(report).categories);
            Assert.Equal(new float?[] { 20f }, Points(report, 0));
            AssertNoExceptions();
        }

        [Fact]
        public void AScenarioPlayedInOneModeOffersOnlyThatModeAndChartsItsSessions()
        {
            StoreTherapy(TherapyScenarios.Fog, Day(3, 10), DeviceMode.Tilt, Difficulty.Medium, 40);
            StoreTherapy(TherapyScenarios.Fog, Day(3, 12), DeviceMode.Tilt, Difficulty.Hard, 25);
            OpenReports();
            WaitForTiles("Fog");

            GameObject report = OpenTile("Fog", "TherapyAnalysis");
            // Only the mode that has sessions is offered.
            Assert.Equal(new[] { "Tilt mode" }, Options(report, "Mode"));
            // "All" comes first because two difficulties were played. Easy is not offered since
            // none was played.
            Assert.Equal(new[] { "All", "Medium", "Hard" }, Options(report, "Difficulty"));
            Assert.Equal(new[] { "10 Mar 2024", "12 Mar 2024" }, ChartContent(report).categories);
            // Series keep their difficulty index even without Easy: Medium is series 1 and Hard is
            // series 2.
            Assert.Equal(new float?[] { 40f, null }, Points(report, 1));
            Assert.Equal(new float?[] { null, 25f }, Points(report, 2));

            // Value 2 is Hard in this list of All, Medium and Hard, leaving one category and a
            // hidden Easy point.
            Part<TMP_Dropdown>(report, "Difficulty").value = 2;
            Assert.Equal(new[] { "12 Mar 2024" }, ChartContent(report).categories);
            Assert.Equal(new float?[] { null }, Points(report, 0));
            Assert.Equal(new float?[] { 25f }, Points(report, 2));
            // The DataRect created under the pointer is hidden after a step because NewScrollChart
            // set _enableDataRectDeactivation.
            GameObject dataRect = Child<RectTransform>(Part<RectTransform>(report, "Chart/Viewport/Content/Pointer").gameObject, "DataRect").gameObject;
            Engine.Step();
            Assert.False(dataRect.activeSelf);
            AssertNoExceptions();
        }

        [Fact]
        public void AverageTimeKeepsTheFractionAndIsNaNForAModeWithoutSessions()
        {
            TherapyAnalysisElement fog = new TherapyAnalysisElement(TherapyScenarios.Fog);
            fog.AddElement(new SessionResult { timePlayed = 120, mivanixMode = 2 });
            fog.AddElement(new SessionResult { timePlayed = 125, mivanixMode = 2 });
            // Both sessions use mode value 2, which counts as Tilt: (120 + 125) / 2 = 122.5, the
            // fraction kept.
            Assert.Equal(122.5f, fog.GetAverageTime(DeviceMode.Tilt));
            // No Force sessions were added, so the Force average is NaN rather than zero.
            Assert.True(float.IsNaN(fog.GetAverageTime(DeviceMode.Force)));
        }

        #endregion
    }
}
