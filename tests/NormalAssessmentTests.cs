using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Assessments;
using Main;
using Main.Reporting;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The assessments that store one NormalAssessmentPayload per session: mCTSIB, Five Times Sit
    /// To Stand and Stepping, each opened from the list, run from the board and read back as the
    /// analysis and the report read them.
    /// </summary>
    public class NormalAssessmentTests : AssessmentTest
    {
        /// <summary>Runs frames until that much game time (Time.deltaTime, which the runners add up) has passed.</summary>
        private static void RunGameSeconds(float seconds)
        {
            float end = Time.time + seconds;
            Assert.True(Engine.RunUntil(() => Time.time >= end, seconds / Time.timeScale + 5f));
        }

        /// <summary>The stored session of that type, the one the analysis lists, and the result payload the report reads for it.</summary>
        private NormalAssessmentPayload StoredPayload(AssessmentType type, out AssessmentAnalysisSessionResult session)
        {
            session = Assert.Single(ListSessions().GetResults(type).data);
            NormalAssessmentPayload stored = null;
            AssessmentReportApiHandler.HandleGeneralAssessment(CompleteSession(session.id), payload => stored = payload);
            Assert.NotNull(stored);
            return stored;
        }

        #region J43 mCTSIB

        private void RegistermCTSIB()
        {
            RegisterAssessment<mCTSIBMenu>(AssessmentType.mCTSIB, m =>
            {
                GameObject g = m.gameObject;
                GameObject tasks = Child<RectTransform>(g, "Tasks").gameObject;
                Button[] start = new Button[5];
                start[0] = Child<Button>(tasks, "Start");
                for (int i = 1; i < 5; i++) start[i] = Child<Button>(tasks, "Condition" + i);
                Set(m, "_startButton", start);
                Set(m, "_backButton", Child<Button>(g, "Back"));
                Set(m, "_taskButtonHolder", tasks);

                GameObject popup = Child<RectTransform>(g, "Popup").gameObject;
                Set(m, "_recordedTimeText", Child<TextMeshProUGUI>(popup, "Time"));
                Child<Button>(popup, "Confirm").onClick.AddListener(m.ButtonConfirmTrial);
                Child<Button>(popup, "Cancel").onClick.AddListener(m.ButtonCancelTrial);
                popup.SetActive(false);
                Set(m, "_popupBackgorund", popup);

                GameObject points = Child<RectTransform>(g, "TrialPoints").gameObject;
                GameObject[] layouts = new GameObject[4];
                for (int i = 0; i < 4; i++) layouts[i] = Child<RectTransform>(points, "Condition" + (i + 1)).gameObject;
                Set(m, "_pointLayouts", layouts);
                Set(m, "_canvasTrialPoints", points);
                Set(m, "_trialPointPrefab", Engine.Prefab(new GameObject("TrialPoint")));
                Set(m, "_countdownCircle", Child<RectTransform>(g, "Countdown"));
                Beep(m);
            });
        }

        /// <summary>
        /// Opens mCTSIB and sets it going, with the engine's clock five times faster: its trials
        /// last a fixed 30 s, and it reads nothing from the board (it only sets the Force mode).
        /// </summary>
        private void StartmCTSIB()
        {
            RegistermCTSIB();
            OpenFromList(AssessmentType.mCTSIB);
            BeginAssessment();
            Assert.Equal(DeviceMode.Force, Control.LocationPointer.movement.deviceMode);
            Time.timeScale = 5f;
        }

        private GameObject Popup => runner.transform.Find("Popup").gameObject;

        private Button ConditionButton(int condition) => RunnerPart<Transform>("Tasks").Find("Condition" + condition).GetComponent<Button>();

        private int Markers(int condition) => runner.transform.Find("TrialPoints").Find("Condition" + condition).childCount;

        /// <summary>The condition buttons that are enabled, 1 to 4.</summary>
        private int[] OpenConditions() => Enumerable.Range(1, 4).Where(c => ConditionButton(c).interactable).ToArray();

        /// <summary>Starts a trial and waits out the countdown.</summary>
        private void StartmCTSIBTrial()
        {
            Click(RunnerPart<Transform>("Tasks").Find("Start").GetComponent<Button>());
            Assert.True(Engine.RunUntil(() => RunnerPart<RectTransform>("Countdown").sizeDelta.x == 0f, 5f));
        }

        /// <summary>
        /// A trial held for that many seconds and stopped with Space, or, at 30, held until the
        /// time runs out. Returns the recorded time the popup shows.
        /// </summary>
        private float mCTSIBTrial(float seconds)
        {
            StartmCTSIBTrial();
            if (seconds < 30f)
            {
                RunGameSeconds(seconds);
                Assert.False(Popup.activeSelf);
                Input.PressKey(KeyCode.Space);
            }
            Assert.True(Engine.RunUntil(() => Popup.activeSelf, 10f));
            string shown = Popup.transform.Find("Time").GetComponent<TextMeshProUGUI>().text;
            Assert.StartsWith(Table("mCTSIB_Recorded_Time"), shown);
            return float.Parse(Regex.Match(shown, @"(\d+([.,]\d+)?) s$").Groups[1].Value.Replace(',', '.'), CultureInfo.InvariantCulture);
        }

        private void Confirm() => Click(Popup.transform.Find("Confirm").GetComponent<Button>());

        [Fact]
        public void mCTSIBTimesTheFourConditionsWhereAFullThirtySecondsEndsAConditionAndStoresThem()
        {
            StartmCTSIB();
            Assert.Equal(new[] { 1 }, OpenConditions());

            // Condition 1: held the full 30 s on the first trial, which completes it.
            Assert.Equal(30f, mCTSIBTrial(30f));
            DateTime start = runner.assessmentData.startDateTime;
            Confirm();
            Assert.False(Popup.activeSelf);
            Assert.Equal(1, Markers(1));
            Assert.Equal(new[] { 2 }, OpenConditions());

            // Conditions 2 to 4: three shorter trials each, averaged.
            float[][] held = { new[] { 4f, 8f, 6f }, new[] { 2f, 3f, 7f }, new[] { 10f, 5f, 9f } };
            float[] averages = new float[3];
            for (int c = 0; c < 3; c++)
            {
                for (int t = 0; t < 3; t++)
                {
                    Assert.Equal(new[] { c + 2 }, OpenConditions());
                    float recorded = mCTSIBTrial(held[c][t]);
                    Assert.InRange(recorded, held[c][t], held[c][t] + 1f);
                    averages[c] += recorded / 3f;
                    Input.PressKey(KeyCode.Return);
                    Engine.Step();
                    Engine.Step();
                    Assert.False(Popup.activeSelf);
                    Assert.Equal(t + 1, Markers(c + 2));
                }
            }
            Assert.True(ResultsShown);
            Assert.False(RunnerPart<Transform>("Tasks").gameObject.activeSelf);

            AssessmentElement data = runner.assessmentData;
            Assert.Null(data.parameters);
            Assert.Equal(start, data.startDateTime);
            Assert.Equal(30f, data.results[1]);
            for (int c = 0; c < 3; c++)
            {
                // The popup shows each time to 0.1 s.
                Assert.InRange(data.results[c + 2], averages[c] - 0.05f, averages[c] + 0.05f);
            }
            Assert.Equal(data.results[1] + data.results[2] + data.results[3] + data.results[4], data.results[0], 3);
            Assert.Equal(data.results[0].ToString("0.0"), ResultText(0));
            Assert.True(SaveButton.interactable);

            Save();

            NormalAssessmentPayload stored = StoredPayload(AssessmentType.mCTSIB, out AssessmentAnalysisSessionResult session);
            Assert.Equal(start.ToString("yyyy-MM-dd HH:mm:ss"), session.dateTime.ToString("yyyy-MM-dd HH:mm:ss"));
            Assert.Equal(data.results, session.GetmCTSIBResults().results);
            Assert.Null(stored.parameters);
            Assert.Equal(data.results, stored.results);
            Assert.Equal(start, stored.startDateTime);
        }

        [Fact]
        public void mCTSIBIgnoresAStopInTheCountdownDropsACancelledTrialAndAveragesAFullThirtySecondsAfterTheFirstTrial()
        {
            StartmCTSIB();

            // Space in the countdown does not stop the trial: it runs on until stopped.
            Click(RunnerPart<Transform>("Tasks").Find("Start").GetComponent<Button>());
            Engine.RunFor(0.2f);
            Input.PressKey(KeyCode.Space);
            Assert.True(Engine.RunUntil(() => RunnerPart<RectTransform>("Countdown").sizeDelta.x == 0f, 5f));
            RunGameSeconds(2f);
            Assert.False(Popup.activeSelf);
            Input.PressKey(KeyCode.Space);
            Assert.True(Engine.RunUntil(() => Popup.activeSelf, 2f));

            // That trial is cancelled (Escape): no marker, and the next trial takes its place.
            Input.PressKey(KeyCode.Escape);
            Engine.Step();
            Engine.Step();
            Assert.False(Popup.activeSelf);
            Assert.Equal(0, Markers(1));
            Assert.Equal(new[] { 1 }, OpenConditions());

            // Condition 1: 5 s, then the full 30 s on the second trial, which does not end the
            // condition, then a 4 s trial cancelled from the popup and a 3 s one: 5, 30 and 3
            // are averaged.
            float first = mCTSIBTrial(5f);
            Confirm();
            Assert.Equal(30f, mCTSIBTrial(30f));
            Confirm();
            Assert.Equal(new[] { 1 }, OpenConditions());
            Assert.Equal(2, Markers(1));
            mCTSIBTrial(4f);
            Click(Popup.transform.Find("Cancel").GetComponent<Button>());
            Assert.Equal(2, Markers(1));
            float third = mCTSIBTrial(3f);
            Confirm();
            Assert.Equal(3, Markers(1));

            // Conditions 2 to 4: three short trials each.
            float others = 0f;
            for (int c = 2; c <= 4; c++)
            {
                for (int t = 0; t < 3; t++)
                {
                    Assert.Equal(new[] { c }, OpenConditions());
                    others += mCTSIBTrial(1f);
                    Confirm();
                }
            }
            Assert.True(ResultsShown);
            Save();

            float[] results = StoredPayload(AssessmentType.mCTSIB, out _).results;
            Assert.InRange(results[1], (first + 30f + third) / 3f - 0.05f, (first + 30f + third) / 3f + 0.05f);
            Assert.InRange(results[2] + results[3] + results[4], others / 3f - 0.15f, others / 3f + 0.15f);
            Assert.Equal(results[1] + results[2] + results[3] + results[4], results[0], 3);
        }

        #endregion

        #region J44 Five times sit to stand

        private const float Sitting = 250f;
        private const float Standing = 700f;

        private void RegisterFiveTimesSitToStand()
        {
            RegisterAssessment<FiveTSTSMenu>(AssessmentType.FiveTimesSitToStand, f =>
            {
                GameObject g = f.gameObject;
                Set(f, "_trialButton", Child<Button>(g, "Trial"));
                Set(f, "_startButton", Child<Button>(g, "Start"));
                Set(f, "_stopButton", Child<Button>(g, "Stop"));
                Set(f, "_backButton", Child<Button>(g, "Back"));
                Set(f, "_trialPointPrefab", Engine.Prefab(new GameObject("TrialPoint")));
                Set(f, "_canvasTrialPoints", Child<RectTransform>(g, "TrialPoints").gameObject);
                Beep(f);
            });
        }

        /// <summary>
        /// The load on the board (sitting, part of the weight is on the chair) for that many
        /// frames: the runner averages one load a frame over 40 frames.
        /// </summary>
        private void Load(float total, int frames)
        {
            board.SetSamples(Stance(0f, 0f, total));
            Engine.RunFrames(frames);
        }

        /// <summary>Opens the assessment seated and runs its trial: one rise and sit, then Stop.</summary>
        private void FiveTimesSitToStandAfterTrial()
        {
            RegisterFiveTimesSitToStand();
            OpenFromList(AssessmentType.FiveTimesSitToStand);
            BeginAssessment();
            Send(Stance(0f, 0f, Sitting));
            Assert.False(RunnerPart<Button>("Start").interactable);
            Click(RunnerPart<Button>("Trial"));
            Load(Sitting, 30);
            Load(Standing, 70);
            Load(Sitting, 70);
            Click(RunnerPart<Button>("Stop"));
            Engine.Step();
            Assert.True(RunnerPart<Button>("Start").interactable);
            Assert.False(RunnerPart<Button>("Trial").interactable);
        }

        private int Repetitions => RunnerPart<Transform>("TrialPoints").childCount;

        [Fact]
        public void FiveTimesSitToStandTimesFiveRisesFromTheLoadChangesAndStoresTheTime()
        {
            FiveTimesSitToStandAfterTrial();

            float started = Time.time;
            Click(RunnerPart<Button>("Start"));
            float fifthSit = 0f;
            for (int rise = 1; rise <= 5; rise++)
            {
                Load(Standing, 60);
                board.SetSamples(Stance(0f, 0f, Sitting));
                fifthSit = Time.time;
                if (rise < 5)
                {
                    Engine.RunFrames(60);
                    Assert.Equal(rise, Repetitions);
                }
            }
            WaitForResults(2f);

            AssessmentElement data = runner.assessmentData;
            Assert.Equal(new[] { 180 }, data.parameters);
            // Timed from Start to the frame the fifth sit is seen, once the average of the last
            // 40 loads falls below the lower threshold.
            Assert.InRange(data.results[0], Time.time - started - 0.01f, Time.time - started + 0.01f);
            Assert.True(data.results[0] > fifthSit - started);
            Assert.Equal(data.results[0].ToString("0.0"), ResultText(0));
            Assert.True(SaveButton.interactable);

            Save();

            NormalAssessmentPayload stored = StoredPayload(AssessmentType.FiveTimesSitToStand, out AssessmentAnalysisSessionResult session);
            AssessmentElement read = session.GetFiveTimesSitToStandResults();
            Assert.Equal(new[] { 180 }, read.parameters);
            Assert.Equal(data.results, read.results);
            Assert.Equal(data.results, stored.results);
            Assert.Equal(data.startDateTime, stored.startDateTime);
        }

        [Fact]
        public void FiveTimesSitToStandNeedsATrialCountsOnlyFullRisesAndCancelsWhenStoppedOrAtItsTimeLimit()
        {
            RegisterFiveTimesSitToStand();
            OpenFromList(AssessmentType.FiveTimesSitToStand);
            BeginAssessment();
            Send(Stance(0f, 0f, Sitting));

            // Start before any trial: it is not offered, and F1 runs the trial instead.
            Assert.False(RunnerPart<Button>("Start").interactable);
            Input.PressKey(KeyCode.F1);
            Engine.Step();
            Engine.Step();
            Assert.True(RunnerPart<Button>("Stop").interactable);
            Assert.False(RunnerPart<Button>("Start").interactable);
            Load(Standing, 70);
            Load(Sitting, 70);
            Input.PressKey(KeyCode.Space);
            Engine.Step();
            Engine.Step();
            Assert.True(RunnerPart<Button>("Start").interactable);

            // In the test, half rises (under 80 % of the trial's range) are not counted; a full
            // one is. Stop then cancels the test: no results, and a new trial is needed.
            Click(RunnerPart<Button>("Start"));
            Load(Sitting, 20);
            for (int i = 0; i < 2; i++)
            {
                Load(500f, 70);
                Load(Sitting, 70);
            }
            Assert.Equal(0, Repetitions);
            Load(Standing, 60);
            Load(Sitting, 60);
            Assert.Equal(1, Repetitions);
            Click(RunnerPart<Button>("Stop"));
            Engine.Step();
            Assert.False(ResultsShown);
            Assert.False(RunnerPart<Button>("Start").interactable);
            Assert.True(RunnerPart<Button>("Trial").interactable);

            // A test still running at 90 s is cancelled in the same way (the clock runs ten times faster).
            Click(RunnerPart<Button>("Trial"));
            Load(Standing, 70);
            Load(Sitting, 70);
            Click(RunnerPart<Button>("Stop"));
            Engine.Step();
            Click(RunnerPart<Button>("Start"));
            Time.timeScale = 10f;
            float started = Time.time;
            Assert.True(Engine.RunUntil(() => RunnerPart<Button>("Trial").interactable, 15f));
            Assert.InRange(Time.time - started, 89f, 92f);
            Time.timeScale = 1f;
            Assert.False(ResultsShown);
            Assert.False(RunnerPart<Button>("Start").interactable);

            Click(RunnerPart<Button>("Back"));
            WaitForExit();
            Assert.Empty(ListSessions().GetResults(AssessmentType.FiveTimesSitToStand).data);
        }

        #endregion

        #region J45 Stepping

        private const float Side = 0.06f;

        private void RegisterStepping()
        {
            RegisterAssessment<SteppingMenu>(AssessmentType.Stepping, s =>
            {
                GameObject g = s.gameObject;
                Set(s, "_startButton", Child<Button>(g, "Start"));
                Set(s, "_backButton", Child<Button>(g, "Back"));
                Set(s, "_countdownCircle", Child<RectTransform>(g, "Countdown"));
                Set(s, "_centerDot", Child<RectTransform>(g, "CenterDot").gameObject);
                Set(s, "_displayCounter", Child<TextMeshProUGUI>(g, "Counter").gameObject);
                Beep(s);
            });
        }

        /// <summary>Opens Stepping set to 20 s (the shortest), stands in the middle and starts, waiting out the countdown.</summary>
        private void StartStepping()
        {
            RegisterStepping();
            OpenFromList(AssessmentType.Stepping);
            Button shorter = Setup.transform.Find("SteppingDuration").Find("Decrease").GetComponent<Button>();
            Click(shorter);
            Click(shorter);
            Assert.False(shorter.interactable);
            BeginAssessment();
            Send(Stance(0f, 0f));
            Click(RunnerPart<Button>("Start"));
            Assert.True(Engine.RunUntil(() => Counter.gameObject.activeSelf, 5f));
        }

        private TextMeshProUGUI Counter => RunnerPart<TextMeshProUGUI>("Counter");

        /// <summary>The centre of pressure moves to x (m, sideways) and stays there a while.</summary>
        private void MoveTo(float x, float seconds = 0.2f)
        {
            board.SetSamples(Stance(x, 0f));
            Engine.RunFor(seconds);
        }

        [Fact]
        public void SteppingCountsTheStepsFromTheSideToSideMovesGivesTheTempoAndStoresThem()
        {
            StartStepping();
            for (int step = 1; step <= 30; step++)
            {
                MoveTo(step % 2 == 0 ? Side : -Side);
                MoveTo(0f);
                Assert.Equal(step.ToString(), Counter.text);
            }
            WaitForResults(10f);

            AssessmentElement data = runner.assessmentData;
            Assert.Equal(new[] { 20 }, data.parameters);
            // 30 steps in 20 s: 90 a minute.
            Assert.Equal(new[] { 90f, 30f, 20f }, data.results);
            Assert.Equal("90.0", ResultText(0));
            Assert.True(SaveButton.interactable);

            Save();

            NormalAssessmentPayload stored = StoredPayload(AssessmentType.Stepping, out AssessmentAnalysisSessionResult session);
            Assert.Equal(new[] { 20 }, ListSessions().GetResults(AssessmentType.Stepping).GetSecondSettingsValues().Single());
            Assert.True(session.IsRelevant(new[] { 20 }));
            Assert.False(session.IsRelevant(new[] { 40 }));
            AssessmentElement read = session.GetSteppingResults();
            Assert.Equal(new[] { 20 }, read.parameters);
            Assert.Equal(data.results, read.results);
            Assert.Equal(data.startDateTime, stored.startDateTime);
        }

        [Fact]
        public void SteppingCountsAStepOnlyPastTheSideLimitAndBackInTheMiddleAndOffersNoSavingWhenStoppedEarly()
        {
            StartStepping();

            // Sways within 4 cm of the middle are not steps.
            MoveTo(0.03f);
            MoveTo(-0.03f);
            MoveTo(0f);
            Assert.Equal("0", Counter.text);
            // Out past 4 cm, back only to 3 cm and out again: one step, counted back within 2 cm.
            MoveTo(Side);
            MoveTo(0.03f);
            MoveTo(Side);
            Assert.Equal("0", Counter.text);
            MoveTo(0.01f);
            Assert.Equal("1", Counter.text);
            // A side still held when stopped is not a step.
            MoveTo(-Side);
            Input.PressKey(KeyCode.Space);
            WaitForResults(1f);

            AssessmentElement data = runner.assessmentData;
            Assert.Equal(1f, data.results[1]);
            Assert.InRange(data.results[2], 1f, 5f);
            Assert.Equal(60f / data.results[2], data.results[0], 3);
            Assert.False(SaveButton.interactable);

            Click(RepeatButton);
            Assert.Equal("0", Counter.text);
            Click(RunnerPart<Button>("Back"));
            WaitForExit();
            Assert.Empty(ListSessions().GetResults(AssessmentType.Stepping).data);
        }

        #endregion
    }
}
