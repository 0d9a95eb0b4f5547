/*
 * Maps TherapyScenarios and AssessmentType values to the strings and assets tied to them:
 * localization keys, category labels, Unity scene names, second-setting kinds and icons. Most
 * members are static switches that work without an instance. Only GetScenarioIcon reads instance
 * state, the inspector-filled _scenarioIcons array, and Awake registers the instance through
 * LocationPointer.scenarioInformation. Display names take two steps: GetName or GetAssessmentName
 * picks a MivanixLanguagesTable key, and GetLocalizedScenarioName or GetLocalisedAssessmentName
 * then resolves that key. A scenario missing from a switch falls to that switch's default branch,
 * and each method handles its default differently.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;

namespace Control
{
    /// <summary>
    /// Must sit on a scene object so that Awake can register it and the inspector can fill
    /// _scenarioIcons; the static members do not need that object.
    /// </summary>
    public class ScenarioInformation : MonoBehaviour
    {
        /// <summary>
        /// GetScenarioIcon reads this array by fixed index, from Algebra at 0 to WhackAMole at 24,
        /// in alphabetical scenario order. The inspector array therefore needs at least 25 entries
        /// in that order, or a lookup throws IndexOutOfRangeException.
        /// </summary>
        [SerializeField] private Texture[] _scenarioIcons;
        /// <summary>
        /// Lists the five scenarios that IsOfflineScenario accepts. Adding a scenario here is
        /// enough for that method to report it. All five also appear in IsImplemented.
        /// </summary>
        [System.NonSerialized] public static readonly TherapyScenarios[] allowedOfflineScenarios = { TherapyScenarios.Lights, 
                                                                                                      TherapyScenarios.Fog, 
                                                                                                      TherapyScenarios.TicToc, 
                                                                                                      TherapyScenarios.Puzzle,
                                                                                                      TherapyScenarios.Dots};

        private void Awake()
        {
            // Registers this instance at Awake, which Unity runs before any Start method of
            // objects loaded with it.
            LocationPointer.scenarioInformation = this;
        }

        /// <summary>
        /// Returns the localization key of the scenario's category.
        /// </summary>
        /// <param name="scenario"></param>
        /// <returns></returns>
        public static string GetCategoryKey(TherapyScenarios scenario)
        {
            // Returns a localization key, not display text. GetCategoryText keeps its own separate
            // table of English labels, so moving a scenario to another group here does not change
            // that method's result.
            switch (scenario)
            {
                // Algebra is the only scenario in the Cognitive1D group.
                case TherapyScenarios.Algebra:
                    return "Category_Cognitive1D";
                
                // Puzzle is the only scenario in the Cognitive1D2D group.
                case TherapyScenarios.Puzzle:
                    return "Category_Cognitive1D2D";

                case TherapyScenarios.Alphabet:
                case TherapyScenarios.Coloring:
                case TherapyScenarios.Dots:
                case TherapyScenarios.Match3:
                case TherapyScenarios.Memory:
                case TherapyScenarios.SimonSays:
                case TherapyScenarios.SlidePuzzle:
                    return "Category_Cognitive2D";

               
                // These sports scenarios get a category key, but GetName, GetSceneName and
                // GetScenarioIcon have no case for them and fall to their defaults.
                case TherapyScenarios.Badminton:
                case TherapyScenarios.Bowling:
                case TherapyScenarios.TableTennis:
                case TherapyScenarios.Tennis:
                    return "Category_Sports2D";

                case TherapyScenarios.Ghost:
                case TherapyScenarios.RocketDelivery:             
                case TherapyScenarios.Sar:
                case TherapyScenarios.Shark:
                case TherapyScenarios.Snowball:
                case TherapyScenarios.Space:
                case TherapyScenarios.Sup:
                case TherapyScenarios.TiltTable:
                case TherapyScenarios.WhackAMole:
                    return "Category_Fun2D";

                case TherapyScenarios.FruitPicker:
                case TherapyScenarios.Garden:
                case TherapyScenarios.Kitchen:
                case TherapyScenarios.LawnMower:
                case TherapyScenarios.Marketplace:
                case TherapyScenarios.Shop:
                    return "Category_ADL2D";

                case TherapyScenarios.BlockBreaker:
                case TherapyScenarios.FallingBlocks:
                case TherapyScenarios.Slots:
                case TherapyScenarios.TicToc:
                    return "Category_Fun1D";

                case TherapyScenarios.Fog:
                case TherapyScenarios.GermBuster:
                case TherapyScenarios.Lights:
                case TherapyScenarios.Racer:
                    return "Category_Fun1D2D";

                // Any value not listed here logs a warning and gets the Uncategorized key instead
                // of throwing.
                default:
                    Debug.LogWarning(string.Format("Category key not defined for scenario: {0}", scenario));
                    return "Category_Uncategorized";
            }
        }

        /// <summary>
        /// Returns the name of the therapy scenario. Set to easily change how names are returned.
        /// </summary>
        /// <returns>
        /// The name of the scenario.
        /// </returns>
        public static string GetName(TherapyScenarios scenario)
        {
            
            // Returns the MivanixLanguagesTable key, and GetLocalizedScenarioName turns it into
            // text. Unlisted scenarios get "Scenario_Unknown" with no log.
            switch (scenario)
            {
                // Each key in this switch is "Scenario_" followed by the enum member name, so a
                // table entry for a new scenario has to follow that pattern to be found.
                case TherapyScenarios.Algebra:
                    return ("Scenario_Algebra");

                case TherapyScenarios.Alphabet:
                    return "Scenario_Alphabet";

                case TherapyScenarios.BlockBreaker:
                    return "Scenario_BlockBreaker";

                case TherapyScenarios.Dots:
                    return "Scenario_Dots";

                case TherapyScenarios.FallingBlocks:
                    return "Scenario_FallingBlocks";

                case TherapyScenarios.Fog:
                    return "Scenario_Fog";

                case TherapyScenarios.FruitPicker:
                    return "Scenario_FruitPicker";

                case TherapyScenarios.GermBuster:
                    return "Scenario_GermBuster";

                case TherapyScenarios.Ghost:
                    return "Scenario_Ghost";

                case TherapyScenarios.Lights:
                    return "Scenario_Lights";

                case TherapyScenarios.Marketplace:
                    return "Scenario_Marketplace";

                case TherapyScenarios.Match3:
                    return "Scenario_Match3";

                case TherapyScenarios.Memory:
                    return "Scenario_Memory";

                case TherapyScenarios.Puzzle:
                    return "Scenario_Puzzle";

                case TherapyScenarios.Racer:
                    return "Scenario_Racer";

                case TherapyScenarios.RocketDelivery:
                    return "Scenario_RocketDelivery";

                case TherapyScenarios.Sar:
                    return "Scenario_Sar";

                case TherapyScenarios.Shop:
                    return "Scenario_Shop";

                case TherapyScenarios.SimonSays:
                    return "Scenario_SimonSays";

                case TherapyScenarios.SlidePuzzle:
                    return "Scenario_SlidePuzzle";

                case TherapyScenarios.Snowball:
                    return "Scenario_Snowball";

                case TherapyScenarios.Sup:
                    return "Scenario_Sup";

                case TherapyScenarios.TicToc:
                    return "Scenario_TicToc";

                case TherapyScenarios.TiltTable:
                    return "Scenario_TiltTable";

                case TherapyScenarios.WhackAMole:
                    return "Scenario_WhackAMole";

                default:
                    return "Scenario_Unknown";
            }
        }

        /// <summary>
        /// Turns a scenario into text for the current locale, with GetName supplying the key.
        /// Whenever the table or the entry is missing, it logs an error and returns the key itself,
        /// for example "Scenario_Fog", instead of throwing.
        /// </summary>
        public static string GetLocalizedScenarioName(TherapyScenarios scenario)
        {
            // The table is fetched on every call rather than kept in a field.
            var table = LocalizationSettings.StringDatabase.GetTable("MivanixLanguagesTable");
            var key = GetName(scenario);

            if (table != null)
            {
                // An unlisted scenario asks for "Scenario_Unknown". If the table has no such
                // entry, that raw key is what the caller receives.
                var entry = table.GetEntry(key);
                if (entry != null) {
                    return entry.GetLocalizedString();
                } else
                {
                    // Returning the key rather than an empty string keeps a missing translation
                    // visible wherever the text is shown.
                    Debug.LogError($"Localization entry for scenario key '{key}' not found in MivanixLanguagesTable.");
                    return key;
                }
            } else
            {
                // While the table is null, every scenario resolves to its raw key, and each call
                // logs this error again.
                Debug.LogError($"String table 'MivanixLanguagesTable' was null when trying to localize scenario name.");
                return key;
            }
        }

        /// <summary>
        /// Returns the name of the unity scene. Set to easily change how names are returned. 
        /// </summary>
        /// <returns>
        /// The name of the Unity scene.
        /// </returns>
        public static string GetSceneName(TherapyScenarios scenario)
        {
            // Covers the same 25 scenarios as GetName. Scenarios that only have a category, such
            // as Coloring or Garden, reach the default.
            switch (scenario)
            {
                case TherapyScenarios.SimonSays:
                    return SceneNames.SimonSays;

                case TherapyScenarios.Match3:
                    return SceneNames.Match3;

                case TherapyScenarios.WhackAMole:
                    return SceneNames.WhackAMole;

                case TherapyScenarios.FallingBlocks:
                    return SceneNames.FallingBlocks;

                case TherapyScenarios.FruitPicker:
                    return SceneNames.FruitPicker;

                case TherapyScenarios.TiltTable:
                    return SceneNames.TiltTable;

                case TherapyScenarios.TicToc:
                    return SceneNames.TicToc;

                case TherapyScenarios.BlockBreaker:
                    return SceneNames.BlockBreaker;

                case TherapyScenarios.Racer:
                    return SceneNames.Racer;

                case TherapyScenarios.Alphabet:
                    return SceneNames.Alphabet;

                case TherapyScenarios.Marketplace:
                    return SceneNames.Marketplace;

                case TherapyScenarios.SlidePuzzle:
                    return SceneNames.SlidePuzzle;

                case TherapyScenarios.RocketDelivery:
                    return SceneNames.RocketDelivery;

                case TherapyScenarios.Shop:
                    return SceneNames.Shop;

                case TherapyScenarios.Snowball:
                    return SceneNames.Snowball;

                case TherapyScenarios.GermBuster:
                    return SceneNames.GermBuster;

                case TherapyScenarios.Algebra:
                    return SceneNames.Algebra;

                case TherapyScenarios.Lights:
                    return SceneNames.Lights;

                case TherapyScenarios.Dots:
                    return SceneNames.Dots;

                case TherapyScenarios.Fog:
                    return SceneNames.Fog;

                case TherapyScenarios.Ghost:
                    return SceneNames.Ghost;

                case TherapyScenarios.Memory:
                    return SceneNames.Memory;

                case TherapyScenarios.Puzzle:
                    return SceneNames.Puzzle;

                case TherapyScenarios.Sar:
                    return SceneNames.Sar;

                case TherapyScenarios.Sup:
                    return SceneNames.Sup;

                // After logging, returns an empty string, so a caller that uses the result as a
                // scene name without checking gets an empty name.
                default:
                    Debug.LogError($"Scenario {scenario} is not defined.");
                    return "";
            }
        }

        /// <summary>
        /// Picks which kind of second setting a scenario offers. Only six scenarios have one; every
        /// other value gets SecondSettingType.None, without logging.
        /// </summary>
        public static SecondSettingType GetCorrectSecondSetting (TherapyScenarios scenario)
        {
            switch (scenario)
            {
                case TherapyScenarios.Memory:
                    return SecondSettingType.MemoryTheme;

                case TherapyScenarios.GermBuster: 
                    return SecondSettingType.MovementShape;

                // These four scenarios share the picture-theme setting.
                case TherapyScenarios.Fog:
                case TherapyScenarios.Lights:
                case TherapyScenarios.Puzzle:
                case TherapyScenarios.SlidePuzzle:
                    return SecondSettingType.PictureTheme;

                default:
                    return SecondSettingType.None;
            }
        }

        /// <summary>
        /// Builds a new list on each call by testing every enum value with IsImplemented. The order
        /// comes from Enum.GetValues, which sorts by underlying value, not from the order of the
        /// IsImplemented cases.
        /// </summary>
        public static List<TherapyScenarios> GetImplementedScenarios()
        {
            List<TherapyScenarios> implementedScenarios = new List<TherapyScenarios>();
            TherapyScenarios[] allScenarios = (TherapyScenarios[])System.Enum.GetValues(typeof(TherapyScenarios));
            foreach (TherapyScenarios scenario in allScenarios)
            {
                // Only the 15 cases listed in IsImplemented pass this test.
                if(IsImplemented(scenario))
                {
                    implementedScenarios.Add(scenario);
                }
            }

            return implementedScenarios;
        }

        /// <summary>
        /// Returns true if the scenario is implemented. Is not true for all scenarios.
        /// </summary>
        /// <returns>
        /// True if the scenario is implemented.
        /// </returns>
        public static bool IsImplemented(TherapyScenarios scenario)
        {
            // Defines which scenarios count as implemented. GetImplementedScenarios is built
            // entirely from this switch, so adding a case here adds that scenario to its list.
            switch (scenario)
            {
                case TherapyScenarios.Algebra:
                case TherapyScenarios.BlockBreaker:
                case TherapyScenarios.Dots:
                case TherapyScenarios.FallingBlocks:
                case TherapyScenarios.Fog:
                case TherapyScenarios.GermBuster:
                case TherapyScenarios.Ghost:
                case TherapyScenarios.Lights:
                case TherapyScenarios.Memory:
                case TherapyScenarios.Puzzle:
                case TherapyScenarios.Racer:
                case TherapyScenarios.Sar:
                case TherapyScenarios.SimonSays:
                case TherapyScenarios.Sup:
                case TherapyScenarios.TicToc:
                    return true;

                // Scenarios that have names, scenes and icons, such as Alphabet or Shop, still
                // land here and report false.
                default:
                    return false;
            }
        }

        /// <summary>
        /// True if the scenario can be played offline.
        /// </summary>
        /// <returns>
        /// True if the scenario can be played offline.
        /// </returns>
        public static bool IsOfflineScenario(TherapyScenarios scenario)
        {
            // A linear LINQ Contains over the five-element array, so offline membership is changed
            // in allowedOfflineScenarios, not here.
            return allowedOfflineScenarios.Contains(scenario);
        }

        /// <summary>
        /// Returns fixed English labels rather than localization keys, so the result is the same
        /// whatever locale is selected.
        /// </summary>
        public static string GetCategoryText(TherapyScenarios scenario)
        {
            switch (scenario)
            {
                case TherapyScenarios.Algebra:
                    return "Cognitive 1D";

                case TherapyScenarios.SimonSays:
                    return "Cognitive 1D/2D";

                case TherapyScenarios.Alphabet:
                case TherapyScenarios.Coloring:
                case TherapyScenarios.Dots:
                case TherapyScenarios.Match3:
                case TherapyScenarios.Memory:
                case TherapyScenarios.Puzzle:
                case TherapyScenarios.SlidePuzzle:
                    return "Cognitive 2D";

                case TherapyScenarios.Badminton:
                case TherapyScenarios.Bowling:                
                case TherapyScenarios.TableTennis:
                case TherapyScenarios.Tennis:
                    return "Sports 2D";

                case TherapyScenarios.Ghost:
                case TherapyScenarios.RocketDelivery:
                case TherapyScenarios.Sar:
                case TherapyScenarios.Shark:
                case TherapyScenarios.Snowball:
                case TherapyScenarios.Space:
                case TherapyScenarios.Sup:
                case TherapyScenarios.TiltTable:
                case TherapyScenarios.WhackAMole:
                    return "Fun 2D";

                case TherapyScenarios.FruitPicker:
                case TherapyScenarios.Garden:
                case TherapyScenarios.Kitchen:
                case TherapyScenarios.LawnMower:
                case TherapyScenarios.Marketplace:
                case TherapyScenarios.Shop:
                    return "ADL 2D";

                case TherapyScenarios.BlockBreaker:
                case TherapyScenarios.FallingBlocks:
                case TherapyScenarios.Racer:
                case TherapyScenarios.Slots:
                case TherapyScenarios.TicToc:
                    return "Fun 1D";

                case TherapyScenarios.Fog:
                case TherapyScenarios.GermBuster:
                case TherapyScenarios.Lights:
                    return "Fun 1D/2D";

                // An unlisted scenario logs a warning and gets the literal "NONE".
                default:
                    Debug.LogWarning(string.Format("Scenario {0} is not defined.", scenario));
                    return "NONE";
            }
        }


        /// <summary>
        /// An instance method because it reads the serialized _scenarioIcons array. The case order
        /// below is the same alphabetical order as in GetName.
        /// </summary>
        public Texture GetScenarioIcon(TherapyScenarios scenario)
        {
            switch (scenario)
            {
                case TherapyScenarios.Algebra:
                    return _scenarioIcons[0];

                case TherapyScenarios.Alphabet:
                    return _scenarioIcons[1];

                case TherapyScenarios.BlockBreaker:
                    return _scenarioIcons[2];

                case TherapyScenarios.Dots:
                    return _scenarioIcons[3];

                case TherapyScenarios.FallingBlocks:
                    return _scenarioIcons[4];

                case TherapyScenarios.Fog:
                    return _scenarioIcons[5];

                case TherapyScenarios.FruitPicker:
                    return _scenarioIcons[6];

                case TherapyScenarios.GermBuster:
                    return _scenarioIcons[7];

                case TherapyScenarios.Ghost:
                    return _scenarioIcons[8];

                case TherapyScenarios.Lights:
                    return _scenarioIcons[9];

                case TherapyScenarios.Marketplace:
                    return _scenarioIcons[10];

                case TherapyScenarios.Match3:
                    return _scenarioIcons[11];

                case TherapyScenarios.Memory:
                    return _scenarioIcons[12];

                case TherapyScenarios.Puzzle:
                    return _scenarioIcons[13];

                case TherapyScenarios.Racer:
                    return _scenarioIcons[14];

                case TherapyScenarios.RocketDelivery:
                    return _scenarioIcons[15];

                case TherapyScenarios.Sar:
                    return _scenarioIcons[16];

                case TherapyScenarios.Shop:
                    return _scenarioIcons[17];

                case TherapyScenarios.SimonSays:
                    return _scenarioIcons[18];

                case TherapyScenarios.SlidePuzzle:
                    return _scenarioIcons[19];

                case TherapyScenarios.Snowball:
                    return _scenarioIcons[20];

                case TherapyScenarios.Sup:
                    return _scenarioIcons[21];

                case TherapyScenarios.TicToc:
                    return _scenarioIcons[22];

                case TherapyScenarios.TiltTable:
                    return _scenarioIcons[23];

                case TherapyScenarios.WhackAMole:
                    return _scenarioIcons[24];

                // Scenarios without an icon, such as Coloring or the sports scenarios, get null
                // rather than an exception, so callers have to handle a missing texture.
                default:
                    return null;
            }
        }



        public static string GetAssessmentSceneName(AssessmentType assessmentType)
        {
            // Starting from the Stabilometry scene means the default branch only has to log. For
            // example, an undefined value such as (AssessmentType)99 still yields "Stabilometry".
            string sceneName = SceneNames.Stabilometry;

            switch (assessmentType)
            {
                case AssessmentType.Stabilometry:
                    sceneName = SceneNames.Stabilometry;
                    break;

                case AssessmentType.LimitsOfStability:
                    sceneName = SceneNames.LimitsOfStability;
                    break;

                case AssessmentType.mCTSIB:
                    sceneName = SceneNames.mCTSIB;
                    break;

                case AssessmentType.Symmetry:
                    sceneName = SceneNames.Symmetry;
                    break;

                case AssessmentType.Stepping:
                    sceneName = SceneNames.Stepping;
                    break;

                case AssessmentType.FiveTimesSitToStand:
                    sceneName = SceneNames.FiveTimesSitToStand;
                    break;

                // The scene string for ROMCOP is "RomCOP", with different capitals from the enum
                // name, so the enum name cannot stand in for the scene name.
                case AssessmentType.ROMCOP:
                    sceneName = SceneNames.ROMCOP;
                    break;

                default:
                    // Log a warning for unhandled IDs and return Stabilometry as default
                    Debug.LogWarning($"AssessmentsList: No specific scene mapping found for assessment ID: {(int)assessmentType} ('{assessmentType}'). Defaulting to {SceneNames.Stabilometry} scene.");
                    break;
            }

            return sceneName;
        }

        /// <summary>
        /// Returns the name of the assessment. Set to easily change how names are returned.
        /// </summary>
        /// <returns>
        /// The name of the assessment.
        /// </returns>
        public static string GetAssessmentName(AssessmentType assessment)
        {
            // Returns the MivanixLanguagesTable key. Some keys abbreviate the type name, for example
            // LimitsOfStability uses "Assessment_LoS".
            switch (assessment)
            {
                case AssessmentType.Stabilometry:
                    return "Assessment_Stabilometry";

                case AssessmentType.LimitsOfStability:
                    return "Assessment_LoS";

                case AssessmentType.mCTSIB:
                    return "Assessment_mCTSIB";

                case AssessmentType.Symmetry:
                    return "Assessment_Symmetry";

                case AssessmentType.Stepping:
                    return "Assessment_Stepping";

                // Like LoS, FiveTimesSitToStand uses a short key, "Assessment_5TSTS", so a table
                // entry named after the enum member would not be found.
                case AssessmentType.FiveTimesSitToStand:
                    return "Assessment_5TSTS";

                case AssessmentType.ROMCOP:
                    return "Assessment_ROMCOP";

                // An unknown assessment logs an error and returns "UNKNOWN", which
                // GetLocalisedAssessmentName then passes on as a key.
                default:
                    Debug.LogError($"Assessmnet was {assessment}.");
                    return "UNKNOWN";
            }
        }

        /// <summary>
        /// Unlike GetLocalizedScenarioName, it makes no null checks of its own. Missing tables and
        /// entries are left to the localization system, with fallback locales taken from the
        /// project settings.
        /// </summary>
        public static string GetLocalisedAssessmentName(AssessmentType assessmentType)
        {
            string name = GetAssessmentName(assessmentType);
            // Passing SelectedLocale explicitly resolves the key in the locale that is chosen at
            // the moment of the call.
            return LocalizationSettings.StringDatabase.GetLocalizedString(tableReference: "MivanixLanguagesTable", name, locale: LocalizationSettings.SelectedLocale, FallbackBehavior.UseProjectSettings);
        }
    }
}
