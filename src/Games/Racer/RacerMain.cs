/*
 * Runs the racer scene's lighting and weather through three 120-second stages that repeat in
 * order. Stage 1 keeps steady daylight, stage 2 fades daylight down and up with the car lights
 * following it, and stage 3 dims the light only part way and switches rain on while it is dim. The
 * stage timer runs in Update, and each stage change resets the lights and rain through
 * ChangeLevel.
 */
using Control;
using UnityEngine;

namespace Games.Racer
{
    public class RacerMain : AbstractGameController
    {
        private float LEVEL_TIME = 120f;//s
        private float level_timer = 0f;

        //Sun and environment light:
        public GameObject Sun;
        public GameObject Carlights;
        private float daylight = 1f;
        private float DAYLIGHT_CHANGING = 60f;//s

        //Material skybox
        public Material SkyboxMat;

        //Rain:
        public GameObject Rain;
        private float RAIN_CHANGING = 60f;

        //Smoke:
        public GameObject Smoke;

        //Skybox:
        public Skybox SkyboxObj;

        //Road changing:
        public Material Road;
        public Texture roadAdvTexture;
        public Texture roadSimpleTexture;

        //Scenario level:
        private int scenario_level = 1;

        public RacerSpawnObjects spawn_script;

        [SerializeField] private GameObject _pedalTelemetry;

        private void Awake()
        {
            // Published before Start so other racer scripts can reach this controller, such as for
            // scores.
            RacerLocationPointer.mainScript = this;

            difficulty = LocationPointer.scenarioLoader.GetCurrentDifficulty();
            // The pedal telemetry display is shown only on Medium and Hard.
            _pedalTelemetry.SetActive(difficulty != Difficulty.Easy);

            Initialization();
        }

        void Start() {
            SetupGameUI();

            // The spawner gets the same difficulty and the inherited setTime as its run length.
            spawn_script.SetDifficultyAndDuration(difficulty, setTime);

            ChangeLevel();
        }

        // Update is called once per frame
        void Update() {

            LevelTimerUpdate();

            // Stage 1 needs no per-frame work, because ChangeLevel has already set full daylight.
            if(scenario_level == 2) //day-light changing
            {
                DaylightChanging();
            }
            else if(scenario_level == 3) //Raining/Night
            {
                Raining();
            }
        }

        void Initialization()
        {
            //Sun light:
            Sun.GetComponent<Light>().color = new Color(1f, 1f, 1f, 1f);

            //Object lighting:
            Carlights.SetActive(false);

            //Skybox:
            SkyboxMat.SetColor("_Tint", new Color(.5f, .5f, .5f, 1f));
            daylight = 1f;

            //Road Advertising:
            Road.SetTexture("_MainTex",roadAdvTexture);
            SkyboxObj.enabled = true;

            //Smoke:
            Smoke.SetActive(true);

            //Object sound:
            Carlights.GetComponent<AudioSource>().enabled = true;
        }

        void DaylightChanging()
        {
            // Makes a 120-second triangle wave: at 30 s, 30 % 120 = 30 gives 1 - 30/60 = 0.5; at
            // 90 s, (90 - 60)/60 = 0.5; it reaches 0 at 60 s and 1 at 0 and 120 s.
            if (_gameUI.gameOverlay.seconds % (2 * DAYLIGHT_CHANGING) <= DAYLIGHT_CHANGING)
            {
                daylight = 1 - (_gameUI.gameOverlay.seconds % (2 * DAYLIGHT_CHANGING) / DAYLIGHT_CHANGING);
            }
            else
            {
                daylight = (_gameUI.gameOverlay.seconds % (2 * DAYLIGHT_CHANGING) - DAYLIGHT_CHANGING) / DAYLIGHT_CHANGING;

            }
            if (daylight > 1f) daylight = 1f;
            else if(daylight < 0f) daylight = 0f;

            Sun.GetComponent<Light>().color = new Color(daylight, daylight, daylight, 1f);
            // The tint is daylight * 0.6, so full daylight gives 0.6 and night gives black.
            SkyboxMat.SetColor("_Tint", new Color(daylight / 2f * 1.2f,
                daylight / 2f * 1.2f,
                daylight / 2f * 1.2f, 1f));

            // Car lights come on for the darker half of the cycle, from 30 s to 90 s of each 120.
            if (daylight < 0.5f)
            {
                Carlights.SetActive(true);
            }
            else Carlights.SetActive(false);
        }

        //Weather changing:
        void Raining()
        {
            if (_gameUI.gameOverlay.seconds % (2 * RAIN_CHANGING) <= RAIN_CHANGING)
            {
                daylight = 1 - (_gameUI.gameOverlay.seconds % (2 * RAIN_CHANGING) / RAIN_CHANGING);
            }
            else
            {
                daylight = (_gameUI.gameOverlay.seconds % (2 * RAIN_CHANGING) - RAIN_CHANGING) / RAIN_CHANGING;

            }
            // Stage 3 never goes darker than 0.6, so at 45 s the value 1 - 45/60 = 0.25 is raised
            // to 0.6.
            if (daylight > 1f) daylight = 1f;
            else if (daylight < 0.6f) daylight = 0.6f;

            Sun.GetComponent<Light>().color = new Color(daylight, daylight, daylight, 1f);
            SkyboxMat.SetColor("_Tint", new Color(daylight / 2f * 1.2f,
                daylight / 2f * 1.2f,
                daylight / 2f * 1.2f, 1f));

            
            // Rain shows whenever the value is below 0.7, which is from about 18 s to 102 s of
            // each 120-second cycle.
            if (daylight < 0.7f)
            {
                Rain.SetActive(true);
            }
            else Rain.SetActive(false);
        }

        void LevelTimerUpdate()
        {
            level_timer += Time.deltaTime;
            if (level_timer > LEVEL_TIME)
            {
                level_timer = 0;
                // Stages run 1, 2, 3 and then back to 1.
                if (scenario_level < 3) scenario_level += 1;
                else scenario_level = 1;
                ChangeLevel();
            }
        }

        /// <summary>
        /// Turns off the lights and rain and restores the daylight that stages 2 and 3 may have
        /// changed, so each stage starts without them.
        /// </summary>
        void ChangeLevel()
        {
            Carlights.SetActive(false);
            Rain.SetActive(false);
            Sun.GetComponent<Light>().color = new Color(1f, 1f, 1f, 1f);
            SkyboxMat.SetColor("_Tint", new Color(.5f, .5f, .5f, 1f));
        }
    }
}
