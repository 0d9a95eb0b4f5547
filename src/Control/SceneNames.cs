/*
 * Gathers the Unity scene name strings in one place. ScenarioInformation's GetSceneName and
 * GetAssessmentSceneName return these values, so each string has to match its scene's name
 * exactly.
 */
namespace Control
{
    public static class SceneNames
	{
		/// <summary>
		/// Field names and values can differ, as here, where Control holds "ControlScene". Search
		/// by the string value when renaming a scene.
		/// </summary>
		public static readonly string Control = "ControlScene";
		public static readonly string MainMenu = "MainMenu";
		public static readonly string TiltTable = "TiltTable";
		public static readonly string WhackAMole = "WhackAMole";
        public static readonly string SimonSays = "SimonSays";
        public static readonly string Match3 = "Match3";
        public static readonly string Garden = "Garden";
        public static readonly string FallingBlocks = "FallingBlocks";
        public static readonly string BlockBreaker = "BlockBreaker";
        public static readonly string TicToc = "TicToc";
        public static readonly string Racer = "Racer";
        /// <summary>
        /// TempUiRom holds "GameUITemporary", another field whose name does not match its scene
        /// name.
        /// </summary>
        public static readonly string TempUiRom = "GameUITemporary";
        public static readonly string Alphabet = "Alphabet";
        public static readonly string FruitPicker = "FruitPicker";
        public static readonly string Marketplace = "Marketplace";
        public static readonly string SlidePuzzle = "SlidePuzzle";
        public static readonly string RocketDelivery = "RocketDelivery";
        public static readonly string Shop = "Shop";
        public static readonly string Snowball = "Snowball";
        public static readonly string Space = "Space";
        public static readonly string GermBuster = "GermBuster";
        public static readonly string Algebra = "Algebra";
        public static readonly string Lights = "Lights";
        public static readonly string Dots = "Dots";
        public static readonly string Fog = "Fog";
        public static readonly string Ghost = "Ghost";
        public static readonly string Memory = "Memory";
        public static readonly string Puzzle = "Puzzle";
        public static readonly string Sar = "Sar";
        public static readonly string Sup = "Sup";
        public static readonly string Tracking = "Tracking";
        /// <summary>
        /// GetAssessmentSceneName also returns this value for any assessment it has no case for.
        /// </summary>
        public static readonly string Stabilometry = "Stabilometry";
        public static readonly string LimitsOfStability = "LimitsOfStability";
        public static readonly string mCTSIB = "mCTSIB";
        public static readonly string Symmetry = "Symmetry";
        public static readonly string Stepping = "Stepping";
        public static readonly string FiveTimesSitToStand = "FiveTimesSitToStand";
        /// <summary>
        /// The value is "RomCOP", with different capitals from the field name.
        /// GetAssessmentSceneName returns it for AssessmentType.ROMCOP.
        /// </summary>
        public static readonly string ROMCOP = "RomCOP";
    }
}
