/*
 * Drives the assessment screens end to end through the test engine. It picks an assessment from
 * the list, wires that assessment's menu, feeds scripted board samples, and checks the computed
 * results, their graphs, the stored sessions and the report payloads built from them. Most
 * assessment tests run in the same order: register the menu wiring, open it from the list, begin,
 * feed samples or loads, wait for the results, then save or repeat and leave. Board input goes
 * through the shared board object by SetSamples or Send. Frames only advance through Engine.Step,
 * RunFor or RunUntil, so each assertion sees the state left by the frames it waited for.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assessments;
using BoardService;
using Control;
using Main;
using Main.Reporting;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The runner, ui, board, Setup, SaveButton and RepeatButton members used unqualified below
    /// come from the AssessmentTest base.
    /// </summary>
    public class AssessmentTests : AssessmentTest
    {
        /// <summary>
        /// Card titles in the order the list shows them; a search that leaves several cards keeps
        /// them in this same order.
        /// </summary>
        private static readonly string[] ListedNames =
        {
            "Stabilometry", "Limits of Stability", "mCTSIB", "Symmetry", "Stepping", "Five Times Sit to Stand", "Range of Motion (COP)"
        };

        /// <summary>
        /// The main menu's camera. It goes off while an assessment scene runs over the menu and
        /// comes back on when that assessment is left.
        /// </summary>
        private static Camera MenuCamera => LocationPointer.menuController.transform.Find("MenuCamera").GetComponent<Camera>();

        /// <summary>
        /// Card titles in on-screen order, read again after each search to compare what the list
        /// shows.
        /// </summary>
        private static List<string> Names(AssessmentsList list) => Cards(list).Select(CardName).ToList();

        #region J40 Assessment list

        /// <summary>
        /// Seven cards must appear within five seconds, and the seventh carries the AssessmentIcon8
        /// texture and a COP mode label. The search "st" keeps the four names that contain those
        /// letters in any case, still in list order. The second of them, Limits of Stability, is
        /// then clicked.
        /// </summary>
        [Fact]
        public void ListShowsTheSevenAssessmentsInOrderSearchFiltersThemAndACardOpensItsSceneOverTheMenu()
        {
            // Gives the scene loader a builder for the LimitsOfStability scene so the click can
            // load it; the LimitsOfStabilityScene object it makes is what the last assertion
            // finds.
            Engine.RegisterScene(SceneNames.LimitsOfStability, () => new GameObject("LimitsOfStabilityScene"));
            AssessmentsList list = ShowAssessmentsList();

            Assert.True(Engine.RunUntil(() => Cards(list).Count == 7, 5f));
            Assert.Equal(ListedNames, Names(list));
            Assert.Equal(4, list.transform.Find("Layout").childCount);
            AssessmentButton romCop = Cards(list)[6];
            Assert.Equal("AssessmentIcon8", romCop.transform.Find("Icon").GetComponent<RawImage>().texture.name);
            Assert.Equal("COP", romCop.transform.Find("Mode").GetComponent<TMPro.TextMeshProUGUI>().text);

            // Setting the input's text and stepping a single frame is enough for the list to
            // filter again.
            list.transform.Find("Search").GetComponent<TMPro.TMP_InputField>().text = "st";
            Engine.Step();
            Assert.Equal(new[] { "Stabilometry", "Limits of Stability", "Stepping", "Five Times Sit to Stand" }, Names(list));

            // The scene opens additively over the menu: the menu camera is off at once, the new
            // scene finishes loading on later frames, and MainMenu stays loaded under it.
            Click(Cards(list)[1].GetComponent<Button>());
            Assert.False(MenuCamera.enabled);
            Assert.True(Engine.RunUntil(() => SceneManager.GetSceneByName(SceneNames.LimitsOfStability).isLoaded, 5f));
            Assert.True(SceneManager.GetSceneByName(SceneNames.MainMenu).isLoaded);
            Assert.NotNull(GameObject.Find("LimitsOfStabilityScene"));
        }

        /// <summary>
        /// The spaces around "SYM" and its upper case do not stop it from matching Symmetry. A word
        /// that matches nothing empties the Layout entirely, and clearing the text brings back all
        /// seven cards in their first order.
        /// </summary>
        [Fact]
        public void SearchIgnoresCaseAndSpacesAndAnEmptySearchShowsAllAgain()
        {
            AssessmentsList list = ShowAssessmentsList();
            Assert.True(Engine.RunUntil(() => Cards(list).Count == 7, 5f));
            TMPro.TMP_InputField search = list.transform.Find("Search").GetComponent<TMPro.TMP_InputField>();

            search.text = "  SYM ";
            Engine.Step();
            Assert.Equal(new[] { "Symmetry" }, Names(list));

            search.text = "balance";
            Engine.Step();
            Assert.Empty(Names(list));
            Assert.Equal(0, list.transform.Find("Layout").childCount);

            search.text = "";
            Engine.Step();
            Assert.Equal(ListedNames, Names(list));
        }

        #endregion

        #region J41 Stabilometry

        /// <summary>
        /// Wires the stabilometry menu by field name. The Tasks holder gets a Start button plus
        /// Trial1 to Trial4, and _startButton is an array of five with Start first and the four
        /// trial buttons after it. Back, the trial points area and the countdown circle are wired
        /// as well.
        /// </summary>
        private void RegisterStabilometry()
        {
            RegisterAssessment<StabilometryMenu>(AssessmentType.Stabilometry, s =>
            {
                GameObject tasks = Child<RectTransform>(s.gameObject, "Tasks").gameObject;
                Button[] start = new Button[5];
                start[0] = Child<Button>(tasks, "Start");
                for (int i = 1; i < 5; i++) start[i] = Child<Button>(tasks, "Trial" + i);
                Set(s, "_startButton", start);
                Set(s, "_backButton", Child<Button>(s.gameObject, "Back"));
                Set(s, "_taskButtonHolder", tasks);
                Set(s, "_canvasTrialPoints", Child<RectTransform>(s.gameObject, "TrialPoints").gameObject);
                Set(s, "_countdownCircle", Child<RectTransform>(s.gameObject, "Countdown"));
                Beep(s);
            });
        }

        /// <summary>A sway around the middle of the board in a circle of that radius (m), about once a second.</summary>
        private static BoardSample[] Circle(float radius)
        {
            // One hundred points make exactly one turn, and angle i is i hundredths of a turn. For
            // example, i = 25 gives 90° and the point (0, radius), and i = 50 gives (-radius, 0).
            BoardSample[] samples = new BoardSample[100];
            for (int i = 0; i < samples.Length; i++)
            {
                float angle = 2f * Mathf.PI * i / samples.Length;
                samples[i] = Stance(radius * Mathf.Cos(angle), radius * Mathf.Sin(angle));
            }
            return samples;
        }

        /// <summary>Starts the next trial and waits out the countdown, until the board is being logged.</summary>
        private void StartTrial()
        {
            // Returns only once logging runs, so a RunFor after it measures time inside the trial
            // rather than inside the countdown.
            Click(StabilometryStart);
            Assert.True(Engine.RunUntil(() => LoggingC.loggingRunning, 5f));
        }

        /// <summary>
        /// The Start button in the runner's Tasks holder; the Trial1 to Trial4 buttons sit beside
        /// it there.
        /// </summary>
        private Button StabilometryStart => RunnerPart<Transform>("Tasks").Find("Start").GetComponent<Button>();

        /// <summary>
        /// Spread of one axis over the log, largest minus smallest, in metres; the tests multiply
        /// it by 100 to compare it with results given in cm.
        /// </summary>
        private static float Range(List<LoggedPosition> log, Func<LoggedPosition, float> axis) => log.Max(axis) - log.Min(axis);

        /// <summary>
        /// Sums the straight distances between consecutive logged positions, in metres. A log with
        /// zero or one entry gives 0.
        /// </summary>
        private static float PathLength(List<LoggedPosition> log)
        {
            float length = 0f;
            for (int i = 1; i < log.Count; i++) length += (log[i].position.GetVector2() - log[i - 1].position.GetVector2()).magnitude;
            return length;
        }

        /// <summary>
        /// Runs trials 1 to 4 on circles of 1 to 4 cm radius, each stopped with Space about a
        /// second into logging, and saves each one. It then checks that all four come back as one
        /// session and as the four report conditions.
        /// </summary>
        [Fact]
        public void StabilometryMeasuresFourTrialsFromTheSwayAndStoresThemAsOneSession()
        {
            RegisterStabilometry();
            OpenFromList(AssessmentType.Stabilometry);
            BeginAssessment();

            List<AssessmentElement> trials = new List<AssessmentElement>();
            for (int trial = 1; trial <= 4; trial++)
            {
                Assert.True(RunnerPart<Transform>("Tasks").Find("Trial" + trial).GetComponent<Button>().interactable);
                // Trial n sways on a circle of n cm. For example, trial 2 uses a radius of 0.02 m,
                // so its expected x sway is about 4 cm.
                float radius = 0.01f * trial;
                board.SetSamples(Circle(radius));
                StartTrial();
                Engine.RunFor(1f);
                // Space ends the running trial early, and results[5] then holds the trial's length
                // in seconds, about 1.
                Input.PressKey(KeyCode.Space);
                WaitForResults(2f);

                AssessmentElement data = runner.assessmentData;
                // Trials differ only in the last parameter, the trial number; 60 is the duration
                // in seconds that setup starts with.
                Assert.Equal(new[] { 1, 0, 60, trial }, data.parameters);
                Assert.InRange(data.results[5], 0.95f, 1.2f);
                List<LoggedPosition> log = data.stabilometryLoggedPositions;
                // About one second of logging is expected to give between 150 and 260 logged
                // positions.
                Assert.InRange(log.Count, 150, 260);
                // Sway is the range of the recorded x and y, in cm: about the circle's diameter.
                Assert.Equal(100f * Range(log, p => p.position.x), data.results[1], 3);
                Assert.Equal(100f * Range(log, p => p.position.y), data.results[2], 3);
                // x runs from +r at i = 0 to -r at i = 50, so a full turn spans 2r. For trial 2
                // that is 4 cm, accepted between 3.8 and 4.02 cm because the log may miss the
                // exact extremes.
                Assert.InRange(data.results[1], 190f * radius, 201f * radius);
                // The 95 % ellipse of a circle of radius r: pi * (r^2 / 2) * 5.991, in cm².
                float ellipse = Mathf.PI * (100f * radius) * (100f * radius) / 2f * 5.991f;
                // For trial 1, with r = 1 cm, the ellipse is pi × 0.5 × 5.991 ≈ 9.41 cm², so
                // results[3] must fall between about 8.47 and 10.35.
                Assert.InRange(data.results[3], 0.9f * ellipse, 1.1f * ellipse);
                // The path is the recorded path (about once round the circle), smoothed.
                Assert.InRange(data.results[0], 0.8f * 100f * PathLength(log), 100f * PathLength(log));
                // results[4] is path length per second: results[0] divided by the trial length
                // held in results[5].
                Assert.Equal(data.results[0] / data.results[5], data.results[4], 4);
                // The displayed value of result 1 uses one decimal, so 1.98 cm would show as
                // "2.0".
                Assert.Equal(data.results[1].ToString("0.0"), ResultText(1));
                // The graph's ellipse series is drawn from 50 points.
                Assert.Equal(50, ui.GetComponentInChildren<StabilometryGraph>().transform.Find("Ellipse").GetComponent<WMG_Series>().pointValues.Count);
                trials.Add(data);
                // Each save adds the trial to the same session and leaves the next trial's button
                // enabled.
                Save();
            }

            // All four saves fall into one session. Its time equals the first trial's start time,
            // compared to the second.
            AssessmentAnalysisElement stabilometry = ListSessions().GetResults(AssessmentType.Stabilometry);
            AssessmentAnalysisSessionResult session = Assert.Single(stabilometry.data);
            Assert.Equal(trials[0].startDateTime.ToString("yyyy-MM-dd HH:mm:ss"), session.dateTime.ToString("yyyy-MM-dd HH:mm:ss"));
            // The session matches the settings {1, 0}, which are the first two parameters its
            // trials share.
            Assert.True(session.IsRelevant(new[] { 1, 0 }));
            Assert.Equal(new[] { 1, 0 }, stabilometry.GetSecondSettingsValues().Single());
            AssessmentElement[] stored = session.GetStabilometryResults();
            for (int i = 0; i < 4; i++)
            {
                Assert.Equal(trials[i].results, stored[i].results);
                Assert.Equal(new[] { 1, 0, 60, i + 1 }, stored[i].parameters);
            }

            StabilometryPayload result = null;
            StabilometryRawDataPayload raw = null;
            // The handler passes the results payload and the raw logs to the callback, which
            // captures both into the locals above.
            AssessmentReportApiHandler.HandleStabilometry(CompleteSession(session.id), (payload, rawPayload) => (result, raw) = (payload, rawPayload));
            // Conditions follow trial order, so trial i + 1 lands in the i-th condition. Its raw
            // log must keep every logged position, and the x sway recomputed from that log must
            // match the stored result.
            StabilometryPayloadElement[] conditions = { result.SolidSurfaceEyesOpen, result.SolidSurfaceEyesClosed, result.SoftSurfaceEyesOpen, result.SoftSurfaceEyesClosed };
            List<LoggedPosition>[] logs = { raw.SolidSurfaceEyesOpen, raw.SolidSurfaceEyesClosed, raw.SoftSurfaceEyesOpen, raw.SoftSurfaceEyesClosed };
            for (int i = 0; i < 4; i++)
            {
                Assert.Equal(new[] { 1, 0, 60, i + 1 }, conditions[i].parameters);
                Assert.Equal(trials[i].stabilometryLoggedPositions.Count, logs[i].Count);
                Assert.Equal(stored[i].results[1], 100f * Range(logs[i], p => p.position.x), 3);
            }
            // After the fourth save the menu camera is on again, without Back being pressed.
            Assert.True(MenuCamera.enabled);
        }

        /// <summary>
        /// Shortens the duration to its minimum and shows that Space is ignored during the
        /// countdown. The trial then runs to its set end, is repeated with an early stop, and only
        /// that repeat is saved before leaving.
        /// </summary>
        [Fact]
        public void StabilometryIgnoresAStopBeforeTheTrialRunsEndsItAtTheSetTimeAndStoresOnlyTheTrialsSaved()
        {
            RegisterStabilometry();
            OpenFromList(AssessmentType.Stabilometry);
            Button shorter = Setup.transform.Find("Stabilometry").Find("Duration").Find("Decrease").GetComponent<Button>();
            // Each Decrease press takes 10 s off the starting 60. Four presses reach 20 s, which
            // shows as parameters[2] later, and the button then turns off.
            for (int i = 0; i < 4; i++) Click(shorter);
            Assert.False(shorter.interactable);
            BeginAssessment();
            board.SetSamples(Circle(0.02f));

            Click(StabilometryStart);
            Engine.RunFor(1f);
            // This Space comes about a second after Start, while logging has not yet begun, and
            // the countdown still goes on to start logging.
            Input.PressKey(KeyCode.Space);
            Assert.True(Engine.RunUntil(() => LoggingC.loggingRunning, 5f));
            Engine.RunFor(1f);
            // A second into logging there are still no results, so the earlier Space did not stop
            // the trial.
            Assert.False(ResultsShown);
            // The trial runs its full 20 s, so results[5] is exactly 20 and results[4] equals
            // results[0] / 20.
            WaitForResults(25f);
            AssessmentElement full = runner.assessmentData;
            Assert.Equal(20f, full.results[5]);
            Assert.Equal(full.results[0] / 20f, full.results[4], 4);

            // Repeated: the same trial again, stopped after a second, then saved.
            Click(RepeatButton);
            Assert.False(ResultsShown);
            // Repeat hides the results and keeps Trial1 enabled, so the same trial is run again
            // rather than moving on.
            Assert.True(RunnerPart<Transform>("Tasks").Find("Trial1").GetComponent<Button>().interactable);
            StartTrial();
            Engine.RunFor(1f);
            Input.PressKey(KeyCode.Space);
            WaitForResults(2f);
            AssessmentElement repeated = runner.assessmentData;
            Assert.InRange(repeated.results[5], 0.95f, 1.2f);
            Save();
            // Only after saving does Trial2 become the enabled button.
            Assert.True(RunnerPart<Transform>("Tasks").Find("Trial2").GetComponent<Button>().interactable);

            Click(RunnerPart<Button>("Back"));
            WaitForExit();
            // Only the saved repeat is stored, as trial 1 with duration 20. The full-length run
            // that was repeated is not kept, and the three trials never run are null.
            AssessmentAnalysisSessionResult session = Assert.Single(ListSessions().GetResults(AssessmentType.Stabilometry).data);
            AssessmentElement[] stored = session.GetStabilometryResults();
            Assert.Equal(repeated.results, stored[0].results);
            Assert.Equal(new[] { 1, 0, 20, 1 }, stored[0].parameters);
            Assert.Null(stored[1]);
            Assert.Null(stored[2]);
            Assert.Null(stored[3]);
        }

        #endregion

        #region J42 Limits of stability

        private void RegisterLimitsOfStability()
        {
            // Wires the limits-of-stability menu with Centre, Back, the trial point prefab, the
            // trial points area and the countdown. Start begins disabled until the centre is
            // taken. The cursor and the nine targets are built in code.
            RegisterAssessment<LimitsOfStabilityMenu>(AssessmentType.LimitsOfStability, los =>
            {
                GameObject g = los.gameObject;
                Set(los, "_centerButton", Child<Button>(g, "Center"));
                Button start = Child<Button>(g, "Start");
                start.interactable = false;
                Set(los, "_startButton", start);
                Set(los, "_backButton", Child<Button>(g, "Back"));
                Set(los, "_trialPointPrefab", Engine.Prefab(new GameObject("TrialPoint")));
                Set(los, "_canvasTrialPoints", Child<RectTransform>(g, "TrialPoints").gameObject);
                Set(los, "_countdownCircle", Child<RectTransform>(g, "Countdown"));

                // The cursor has a 0.25 radius collider and a SpriteRenderer handed to its
                // LimitsOfStabilityCursor, and it starts hidden.
                GameObject cursor = new GameObject("Cursor");
                cursor.transform.SetParent(g.transform, false);
                cursor.AddComponent<CircleCollider2D>().radius = 0.25f;
                Set(cursor.AddComponent<LimitsOfStabilityCursor>(), "_sprite", cursor.AddComponent<SpriteRenderer>());
                cursor.SetActive(false);
                Set(los, "_cursor", cursor);

                // Nine targets: index 0 is the centre and 1 to 8 are the directions. Each is
                // tagged Point0 to Point8, has a 0.5 radius trigger collider and starts hidden,
                // and each has a BackPoint with no collider.
                GameObject[] points = new GameObject[9];
                GameObject[] backPoints = new GameObject[9];
                for (int k = 0; k < 9; k++)
                {
                    points[k] = new GameObject("Point" + k) { tag = "Point" + k };
                    points[k].transform.SetParent(g.transform, false);
                    CircleCollider2D collider = points[k].AddComponent<CircleCollider2D>();
                    collider.radius = 0.5f;
                    collider.isTrigger = true;
                    points[k].SetActive(false);
                    backPoints[k] = new GameObject("BackPoint" + k);
                    backPoints[k].transform.SetParent(g.transform, false);
                }
                Set(los, "_point", points);
                Set(los, "_backPoint", backPoints);
                Beep(los);
            });
        }

        /// <summary>The target shown (1 to 8), 0 for the centre, -1 for none.</summary>
        private int ShownPoint()
        {
            // Scans from the centre and returns the first active target, so it reports a single
            // index even if several are active at once.
            for (int k = 0; k < 9; k++)
            {
                if (runner.transform.Find("Point" + k).gameObject.activeSelf) return k;
            }
            return -1;
        }

        /// <summary>
        /// The patient at the board: leans at a steady speed to each target shown, 0.3 s after it
        /// appears, and back to the middle when the centre is shown, until the results show.
        /// </summary>
        private void LeanToEachTarget(float speed, float timeout)
        {
            // at is the simulated centre of pressure in metres, starting at the middle. shown and
            // moveFrom remember the last target seen and the time to start moving toward it.
            Vector2 at = Vector2.zero;
            int shown = -1;
            float moveFrom = 0f;
            float end = Time.realtimeSinceStartup + timeout;
            while (!ResultsShown)
            {
                Assert.True(Time.realtimeSinceStartup < end, "the targets were not all reached");
                int point = ShownPoint();
                // A new target restarts the delay: 0.3 s for a direction target, and none for the
                // centre or for no target.
                if (point != shown)
                {
                    shown = point;
                    moveFrom = Time.realtimeSinceStartup + (point > 0 ? 0.3f : 0f);
                }
                // For the centre or no target the goal is the middle; otherwise the target's world
                // position is converted to board metres by Metres.
                Vector3 target = point > 0 ? runner.transform.Find("Point" + point).position : Vector3.zero;
                Vector2 goal = new Vector2(Metres(target.x), Metres(target.y));
                // MoveTowards caps each frame's step at speed × frame time and stops exactly on
                // the goal. For example, 0.15 m/s over a 0.02 s frame moves 3 mm.
                if (Time.realtimeSinceStartup >= moveFrom) at = Vector2.MoveTowards(at, goal, speed * Time.unscaledDeltaTime);
                // The stance is sent every frame, including during the delay, so the board keeps
                // reporting the held position.
                board.SetSamples(Stance(at.x, at.y));
                Engine.Step();
            }
        }

        /// <summary>
        /// Holds the middle, centres, starts, then leans at 0.15 m/s to every target as it appears.
        /// The targets sit at 50 % of their range, so each direction's excursion reads 50.
        /// </summary>
        [Fact]
        public void LimitsOfStabilityMeasuresEightDirectionsReachedFromTheCentreAndStoresThem()
        {
            RegisterLimitsOfStability();
            OpenFromList(AssessmentType.LimitsOfStability);
            BeginAssessment();
            // Centre takes the stance sent just before it, and Start only works once Centre has
            // been clicked.
            Send(Stance(0f, 0f));
            Click(RunnerPart<Button>("Center"));
            Click(RunnerPart<Button>("Start"));

            LeanToEachTarget(0.15f, 60f);

            AssessmentElement data = runner.assessmentData;
            // The session is later found by the first parameter alone, as the settings {1}.
            Assert.Equal(new[] { 1, 180 }, data.parameters);
            Assert.All(data.losPointReached, Assert.True);
            List<LoSSegmentData> segments = data.limitsOfStabilityLoggedPositions;
            Assert.Equal(Enumerable.Range(1, 8), segments.Select(s => s.direction).OrderBy(d => d));
            // Each target at 50 % of its full range, reached straight from the centre.
            foreach (LoSExtraResult direction in data.losExtraResults)
            {
                Assert.Equal(50f, direction.epe, 0);
                Assert.Equal(50f, direction.mxe, 0);
                Assert.InRange(direction.dcl, 98f, 100f);
            }
            // Reaction: 0.3 s before moving, then 0.73° at 0.15 m/s (8.6°/s).
            Assert.InRange(data.results[0], 0.35f, 0.6f);
            Assert.InRange(data.results[1], 6f, 12f);
            // results[2] is the mean of the directions' epe values, and results[4] the mean of
            // their dcl values.
            Assert.Equal(data.losExtraResults.Average(r => r.epe), data.results[2], 3);
            Assert.Equal(data.losExtraResults.Average(r => r.dcl), data.results[4], 3);
            Assert.True(SaveButton.interactable);
            LimitsOfStabilityGraph graph = ui.GetComponentInChildren<LimitsOfStabilityGraph>();
            // With every target reached, all 9 graph points are in the Pass series and none are in
            // Fail, and every line series holds more than one point.
            Assert.Equal(9, graph.transform.Find("Points").Find("Pass").GetComponent<WMG_Series>().pointValues.Count);
            Assert.Equal(0, graph.transform.Find("Points").Find("Fail").GetComponent<WMG_Series>().pointValues.Count);
            Assert.All(graph.transform.Find("Lines").GetComponent<WMG_Axis_Graph>().lineSeries, line => Assert.True(line.GetComponent<WMG_Series>().pointValues.Count > 1));

            Save();

            AssessmentAnalysisSessionResult session = Assert.Single(ListSessions().GetResults(AssessmentType.LimitsOfStability).data);
            Assert.True(session.IsRelevant(new[] { 1 }));
            AssessmentElement stored = Assert.Single(session.GetLimitsOfStabilityResults());
            Assert.Equal(data.results, stored.results);
            Assert.Equal(data.losExtraResults.Select(r => r.dcl), stored.losExtraResults.Select(r => r.dcl));
            LoSRawDataPayload raw = null;
            // The raw payload holds one trial whose segments carry the same directions and the
            // same log lengths as the recorded segments.
            AssessmentReportApiHandler.HandleLimitsOfStability(CompleteSession(session.id), (payload, rawPayload) => raw = rawPayload);
            LoSRawDataPayloadElement trial = Assert.Single(raw.limitsSessions);
            Assert.Equal(segments.Select(s => s.direction), trial.segmentData.Select(s => s.direction));
            Assert.Equal(segments.Select(s => s.data.Count), trial.segmentData.Select(s => s.data.Count));
            Assert.All(trial.losPointReached, Assert.True);
        }

        /// <summary>
        /// Start stays disabled until Centre is clicked. After Start, a 2° lean keeps only the
        /// centre target up for 1.5 s, and returning to the middle brings a direction target within
        /// 4 s. Stopping with Space then gives results that cannot be saved.
        /// </summary>
        [Fact]
        public void LimitsOfStabilityStartsOnlyAfterCentringShowsNoTargetOffCentreAndStoresNothingWhenStopped()
        {
            RegisterLimitsOfStability();
            OpenFromList(AssessmentType.LimitsOfStability);
            BeginAssessment();
            Assert.False(RunnerPart<Button>("Start").interactable);
            Send(Stance(0f, 0f));
            Click(RunnerPart<Button>("Center"));
            Click(RunnerPart<Button>("Start"));

            // Leaning 2° to the right: the centre is not held, so no target comes.
            Send(Stance(Metres(2f), 0f));
            Engine.RunFor(1.5f);
            Assert.Equal(0, ShownPoint());
            Send(Stance(0f, 0f));
            Assert.True(Engine.RunUntil(() => ShownPoint() > 0, 4f));

            Input.PressKey(KeyCode.Space);
            WaitForResults(1f);
            Assert.False(SaveButton.interactable);
            // The first target was not reached before the stop, so losPointReached[0] is false and
            // Save stays off.
            Assert.False(runner.assessmentData.losPointReached[0]);

            // Repeat brings the Centre button back, so a new run has to centre again.
            Click(RepeatButton);
            Assert.True(RunnerPart<Button>("Center").gameObject.activeSelf);
            Click(RunnerPart<Button>("Back"));
            WaitForExit();
            Assert.True(MenuCamera.enabled);
            // Leaving without any save stores no session.
            Assert.Empty(ListSessions().GetResults(AssessmentType.LimitsOfStability).data);
        }

        #endregion

        #region J46 Symmetry

        private void RegisterSymmetry()
        {
            RegisterAssessment<SymmetryMenu>(AssessmentType.Symmetry, s =>
            {
                Set(s, "_startButton", Child<Button>(s.gameObject, "Start"));
                Set(s, "_backButton", Child<Button>(s.gameObject, "Back"));
                Set(s, "_countdownCircle", Child<RectTransform>(s.gameObject, "Countdown"));
                // A 2 s test duration lets a full stand finish well inside the 7 s the tests wait
                // for results.
                Set(s, "_testDuration", 2f);
                Beep(s);
            });
        }

        /// <summary>
        /// Checks the left and right load shares, their display and bar graph, the stored session
        /// and the general report payload.
        /// </summary>
        [Fact]
        public void SymmetryGivesTheLeftAndRightLoadSharesAndStoresThem()
        {
            RegisterSymmetry();
            OpenFromList(AssessmentType.Symmetry);
            BeginAssessment();
            // Loads(420, 280) puts 700 N on the board: 420 / 700 = 60 % goes to results[0] and 280
            // / 700 = 40 % to results[1].
            Send(Loads(420f, 280f));

            Click(RunnerPart<Button>("Start"));
            WaitForResults(7f);

            AssessmentElement data = runner.assessmentData;
            Assert.Equal(new[] { 180 }, data.parameters);
            Assert.Equal(60f, data.results[0], 2);
            Assert.Equal(40f, data.results[1], 2);
            Assert.Equal("60.0", ResultText(0));
            SymmetryGraph graph = ui.GetComponentInChildren<SymmetryGraph>();
            WMG_Axis_Graph bars = graph.GetComponent<WMG_Axis_Graph>();
            Assert.Equal(new[] { "Left", "Right" }, new[] { bars.groups[0], bars.groups[1] });
            WMG_List<Vector2> values = graph.transform.Find("Bars").GetComponent<WMG_Series>().pointValues;
            // The Right bar is the second point, at x = 2, with the right share as its height.
            Assert.Equal(new Vector2(2f, data.results[1]), values[1]);

            Save();

            AssessmentAnalysisSessionResult session = Assert.Single(ListSessions().GetResults(AssessmentType.Symmetry).data);
            Assert.Equal(data.results, session.GetSymmetryResults().results);
            NormalAssessmentPayload stored = null;
            // The general report payload repeats the run's parameters, results and start time.
            AssessmentReportApiHandler.HandleGeneralAssessment(CompleteSession(session.id), payload => stored = payload);
            Assert.Equal(new[] { 180 }, stored.parameters);
            Assert.Equal(data.results, stored.results);
            Assert.Equal(data.startDateTime, stored.startDateTime);
        }

        /// <summary>
        /// Leaving from Setup stores nothing and gives the menu camera back. A stand stopped after
        /// 0.5 s of logging cannot be saved. The repeated full stand at 385 / 315 N gives 55 % / 45
        /// % of 700 N and is the only session stored.
        /// </summary>
        [Fact]
        public void SymmetryStoresNothingWhenLeftFromSetupAndOffersSavingOnlyAfterAFullStand()
        {
            RegisterSymmetry();
            OpenFromList(AssessmentType.Symmetry);
            Click(Setup.transform.Find("Back").GetComponent<Button>());
            WaitForExit();
            Assert.True(MenuCamera.enabled);

            OpenFromList(AssessmentType.Symmetry);
            BeginAssessment();
            Send(Loads(350f, 350f));
            Click(RunnerPart<Button>("Start"));
            Assert.True(Engine.RunUntil(() => LoggingC.loggingRunning, 5f));
            Engine.RunFor(0.5f);
            Input.PressKey(KeyCode.Space);
            WaitForResults(1f);
            Assert.False(SaveButton.interactable);

            Click(RepeatButton);
            Send(Loads(385f, 315f));
            Click(RunnerPart<Button>("Start"));
            WaitForResults(7f);
            Assert.True(SaveButton.interactable);
            Save();

            AssessmentAnalysisSessionResult session = Assert.Single(ListSessions().GetResults(AssessmentType.Symmetry).data);
            Assert.Equal(55f, session.GetSymmetryResults().results[0], 2);
            Assert.Equal(45f, session.GetSymmetryResults().results[1], 2);
        }

        #endregion
    }
}
