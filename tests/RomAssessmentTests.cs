/*
 * Tests run two range-of-motion assessments through the AssessmentTest harness: one is fed
 * centre-of-pressure stance samples and the other board tilt angles. Each test registers the
 * runner with a callback that wires its private fields to children built under its game object. It
 * then opens and begins the assessment, feeds samples through Lean or Tilt, stops it and checks
 * the screen and the stored results. The first test also follows the results through saving,
 * session listing, report series and the API payload.
 */
using System.Linq;
using Assessments;
using BoardService;
using Control;
using Main;
using Main.Reporting;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class RomAssessmentTests : AssessmentTest
    {
        #region J47 ROM COP

        /// <summary>
        /// Registers RomCOPMenu under the ROMCOP type. The callback fills the runner's fields by
        /// name with the Start, Stop and Back buttons and the Cursor and Square objects, which the
        /// tests later find again by those child names. Each test calls this before OpenFromList.
        /// </summary>
        private void RegisterRomCop()
        {
            RegisterAssessment<RomCOPMenu>(AssessmentType.ROMCOP, r =>
            {
                GameObject g = r.gameObject;
                Set(r, "_startButton", Child<Button>(g, "Start"));
                Set(r, "_stopButton", Child<Button>(g, "Stop"));
                Set(r, "_backButton", Child<Button>(g, "Back"));
                Set(r, "_sceneCursor", Child<RectTransform>(g, "Cursor").gameObject);
                Set(r, "_square", Child<RectTransform>(g, "Square").gameObject);
                Beep(r);
            });
        }

        /// <summary>The person moves the centre of pressure to (x, y) metres and stays there a moment.</summary>
        private void Lean(float x, float y)
        {
            Send(Stance(x, y));
            // The 0.1 s run lets the runner pick up the new stance before the next sample replaces
            // it.
            Engine.RunFor(0.1f);
        }

        private Transform Square => runner.transform.Find("Square");

        [Fact]
        public void RomCopMeasuresTheRangeOfTheCentreOfPressureAndStoresIt()
        {
            RegisterRomCop();
            OpenFromList(AssessmentType.ROMCOP);
            BeginAssessment();
            Assert.True(Panel("Positioning").transform.Find("relaxedImage").gameObject.activeSelf);
            Lean(0f, 0f);

            Click(RunnerPart<Button>("Start"));
            // After Start, x ranges from -0.05 to 0.08 and y from -0.03 to 0.06. The last sample
            // (0.01, 0.02) lies inside both ranges and only moves the cursor.
            Lean(-0.05f, 0f);
            Lean(0.08f, 0f);
            Lean(0f, 0.06f);
            Lean(0f, -0.03f);
            Lean(0.01f, 0.02f);
            Assert.Equal(0.01f, RunnerPart<Transform>("Cursor").position.x, 3);
            // The square spans the range reached: 13 cm by 9 cm, centred between the extremes.
            Assert.Equal(0.065f, Square.localScale.x, 3);
            // The scale is half the span on each axis: 0.13 / 2 = 0.065 and 0.09 / 2 = 0.045.
            Assert.Equal(0.045f, Square.localScale.y, 3);
            // Centre x is (-0.05 + 0.08) / 2 = 0.015 and centre y is (0.06 - 0.03) / 2 = 0.015.
            Assert.Equal(0.015f, Square.position.x, 3);
            Assert.Equal(0.015f, Square.position.y, 3);
            Click(RunnerPart<Button>("Stop"));
            WaitForResults(1f);

            AssessmentElement data = runner.assessmentData;
            Assert.Null(data.parameters);
            // Results are stored in centimetres, ML first and then AP: 0.13 m becomes 13 and 0.09
            // m becomes 9.
            Assert.Equal(13f, data.results[0], 1);
            Assert.Equal(9f, data.results[1], 1);
            Assert.Equal("13.0", ResultText(0));
            Assert.Equal("9.0", ResultText(1));
            Assert.False(RunnerPart<Transform>("Cursor").gameObject.activeSelf);
            Assert.True(SaveButton.interactable);
            Save();

            AssessmentAnalysisElement romCop = ListSessions().GetResults(AssessmentType.ROMCOP);
            AssessmentAnalysisSessionResult session = Assert.Single(romCop.data);
            // Compared at whole-second resolution, so sub-second differences between the runner's
            // start time and the listed session do not fail the test.
            Assert.Equal(data.startDateTime.ToString("yyyy-MM-dd HH:mm:ss"), session.dateTime.ToString("yyyy-MM-dd HH:mm:ss"));
            Assert.Equal(data.results, session.GetROMCOPResults().results);
            // Each saved session becomes one point per series, and the series come in the same
            // order as the results array.
            ChartUtil.Series[] series = AssessmentReportDataBuilder.AddAllData(AssessmentType.ROMCOP, romCop.data, 0, LocalizationSettings.StringDatabase.GetTable("MivanixLanguagesTable"));
            Assert.Equal(new[] { "Mediolateral (ML)", "Anteroposterior (AP)" }, series.Select(s => s.name));
            Assert.Equal(data.results, series.Select(s => Assert.Single(s.data).value));

            NormalAssessmentPayload stored = null;
            // The payload is read on the next line, so this relies on the handler invoking its
            // callback before it returns.
            AssessmentReportApiHandler.HandleGeneralAssessment(CompleteSession(session.id), payload => stored = payload);
            Assert.Null(stored.parameters);
            Assert.Equal(data.results, stored.results);
            Assert.Equal(data.startDateTime, stored.startDateTime);
        }

        [Fact]
        public void RomCopIgnoresAStopBeforeTheStartAndAStartWhileRunningAndMeasuresFromWhereThePersonStoodAtTheStart()
        {
            RegisterRomCop();
            OpenFromList(AssessmentType.ROMCOP);
            BeginAssessment();
            Lean(0.04f, 0.03f);

            // Space pressed before any start must neither open the results nor enable Stop.
            Input.PressKey(KeyCode.Space);
            Engine.RunFor(0.2f);
            Assert.False(ResultsShown);
            Assert.False(RunnerPart<Button>("Stop").interactable);

            Input.PressKey(KeyCode.KeypadEnter);
            Engine.RunFor(0.1f);
            Assert.False(RunnerPart<Button>("Start").interactable);
            Lean(0.07f, 0.03f);
            Lean(0.05f, 0.03f);
            // A second start would measure again from here.
            Input.PressKey(KeyCode.Alpha1);
            Engine.RunFor(0.1f);
            Lean(0.06f, 0.03f);
            Input.PressMouseButton(1);
            WaitForResults(1f);

            // The 3 cm is 0.07 - 0.04: the stance at Start counts as a reached point, and the
            // Alpha1 press did not restart the measurement. A restart at 0.05 would give 0.06 -
            // 0.05 = 1 cm. Y stays at 0.03 throughout, so AP is 0.
            Assert.Equal(3f, runner.assessmentData.results[0], 1);
            Assert.Equal(0f, runner.assessmentData.results[1], 1);

            // On the results screen the start key starts nothing, so a click leaves the results.
            Input.PressKey(KeyCode.KeypadEnter);
            Engine.RunFor(0.1f);
            Lean(0.12f, 0.03f);
            Input.PressMouseButton(0);
            Engine.RunFor(0.2f);
            // The later 0.12 stance and the click leave the stored ML result at 3.
            Assert.Equal(3f, runner.assessmentData.results[0], 1);
        }

        #endregion

        #region J48 ROM Tilt

        /// <summary>
        /// No assessment type, card or scene name leads to ROM Tilt, so its scene is registered
        /// under a name of the test's own and loaded as the host would load it. Its runner's type
        /// is left as the scene leaves it unset.
        /// </summary>
        private const string RomTiltScene = "RomTilt";

        /// <summary>
        /// Registers the RomTiltMenu scene with the board model and visualiser hidden, so the tests
        /// can see BeginAssessment turn them on. It then loads the scene additively and waits up to
        /// 5 s for the harness's ui and Setup panel. The final Step gives one more frame.
        /// </summary>
        private void OpenRomTilt()
        {
            RegisterAssessment<RomTiltMenu>(RomTiltScene, AssessmentType.None, r =>
            {
                GameObject g = r.gameObject;
                GameObject model = Child<RectTransform>(g, "Board").gameObject;
                model.SetActive(false);
                Set(r, "_mivanixBoard", model);
                GameObject visualiser = Child<RectTransform>(g, "Visualiser").gameObject;
                visualiser.SetActive(false);
                Set(r, "_visualiserCanvas", visualiser);
                // Each lobe and line image is created under its field name, which Lobe later looks
                // up.
                foreach (string image in new[] { "_MLLine", "_medialLobe", "_lateralLobe", "_APLine", "_anteriorLobe", "_posteriorLobe" })
                {
                    Set(r, image, Child<Image>(visualiser, image));
                }
                Set(r, "_startButton", Child<Button>(g, "Start"));
                Set(r, "_stopButton", Child<Button>(g, "Stop"));
                Set(r, "_backButton", Child<Button>(g, "Back"));
                Set(r, "_beepHR", new AudioClip { name = "Beep" });
            });
            SceneManager.LoadSceneAsync(RomTiltScene, LoadSceneMode.Additive);
            Assert.True(Engine.RunUntil(() => ui != null && Setup.gameObject.activeInHierarchy, 5f));
            Engine.Step();
        }

        /// <summary>The board is tilted to these angles (degrees) and held a moment.</summary>
        private void Tilt(float angleX, float angleY)
        {
            // Waiting until qTCommunication reports both angles makes sure the runner reads this
            // tilt and not the previous one. The wait fails the test after 5 s.
            board.SetSamples(new BoardSample { angleX = angleX, angleY = angleY });
            Assert.True(Engine.RunUntil(() => LocationPointer.qTCommunication.angleX == angleX && LocationPointer.qTCommunication.angleY == angleY, 5f));
            Engine.RunFor(0.1f);
        }

        private float Lobe(string name) => runner.transform.Find("Visualiser").Find(name).GetComponent<Image>().fillAmount;

        [Fact]
        public void RomTiltMeasuresTheTiltRangeFromTheBoardAnglesAndShowsIt()
        {
            OpenRomTilt();
            // Opening the tilt assessment switches the movement's device mode to Tilt.
            Assert.Equal(DeviceMode.Tilt, LocationPointer.movement.deviceMode);
            BeginAssessment();
            Assert.True(RunnerPart<Transform>("Board").gameObject.activeSelf);
            Assert.True(RunnerPart<Transform>("Visualiser").gameObject.activeSelf);
            Tilt(0f, 0f);

            Click(RunnerPart<Button>("Start"));
            Tilt(-6f, 0f);
            Tilt(9f, 0f);
            // A 9° X tilt shows as -9° about z, both on the board model (which also has a fixed
            // 90° turn about y) and on the ML line.
            Assert.True(Quaternion.Euler(0f, 90f, -9f) == RunnerPart<Transform>("Board").localRotation);
            Assert.True(Quaternion.Euler(0f, 0f, -9f) == runner.transform.Find("Visualiser").Find("_MLLine").rotation);
            Tilt(0f, -4f);
            Tilt(0f, 7f);
            Tilt(2f, 1f);
            // Each lobe shows the furthest tilt to its side, as a share of a full turn.
            Assert.Equal(6f / 360f, Lobe("_medialLobe"), 5);
            // Negative X tilt fills the medial lobe and positive X the lateral; negative Y fills
            // the anterior and positive Y the posterior. The sample (2, 1) stays inside every
            // extreme.
            Assert.Equal(9f / 360f, Lobe("_lateralLobe"), 5);
            Assert.Equal(4f / 360f, Lobe("_anteriorLobe"), 5);
            Assert.Equal(7f / 360f, Lobe("_posteriorLobe"), 5);
            Click(RunnerPart<Button>("Stop"));
            WaitForResults(1f);

            // Results are in degrees, ordered medial, lateral, anterior, posterior.
            Assert.Equal(new[] { 6f, 9f, 4f, 7f }, runner.assessmentData.results);
            Assert.Equal(new[] { "6.0", "9.0", "4.0", "7.0" }, Enumerable.Range(0, 4).Select(ResultText));
            Assert.False(RunnerPart<Transform>("Board").gameObject.activeSelf);
            Assert.False(RunnerPart<Transform>("Visualiser").gameObject.activeSelf);
            Assert.True(SaveButton.interactable);
            Save();
        }

        [Fact]
        public void RomTiltMeasuresEachSideFromLevelEvenWhenStartedTiltedAndFromLevelAgainOnRepeat()
        {
            OpenRomTilt();
            BeginAssessment();
            Tilt(3f, 2f);

            Click(RunnerPart<Button>("Start"));
            Tilt(5f, 2f);
            Click(RunnerPart<Button>("Stop"));
            WaitForResults(1f);
            // Each side is measured from level, not from the (3, 2) stance at Start. Lateral is 5,
            // not 5 - 3 = 2, and posterior is 2 although Y never moved after Start. Medial and
            // anterior stay 0 because no negative tilt occurred.
            Assert.Equal(new[] { 0f, 5f, 0f, 2f }, runner.assessmentData.results);
            Input.PressKey(KeyCode.Alpha1);
            Engine.RunFor(0.1f);
            Tilt(8f, 2f);
            Input.PressMouseButton(0);
            Engine.RunFor(0.2f);
            // On the results screen, Alpha1, the 8° tilt and the click change nothing.
            Assert.Equal(new[] { 0f, 5f, 0f, 2f }, runner.assessmentData.results);

            Click(RepeatButton);
            // One step after Repeat is enough for the lobes to be cleared.
            Engine.Step();
            Assert.Equal(0f, Lobe("_lateralLobe"));
            Assert.Equal(0f, Lobe("_posteriorLobe"));
            Tilt(0f, 0f);
            Click(RunnerPart<Button>("Start"));
            Tilt(-2f, 0f);
            Click(RunnerPart<Button>("Stop"));
            WaitForResults(1f);
            // The new run starts from level, so only the -2° X tilt registers, as a medial 2.
            Assert.Equal(new[] { 2f, 0f, 0f, 0f }, runner.assessmentData.results);
        }

        #endregion
    }
}
