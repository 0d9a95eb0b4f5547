/*
 * Holds four fixed mode names, pairing Bimanual or Unimanual with Surface or Vertical, as readonly
 * strings.
 */
namespace Control
{
    public static class ManualModeNames
	{
		public static readonly string BimanualSurface = "Bimanual Surface";
		public static readonly string UnimanualSurface = "Unimanual Surface";
		public static readonly string BimanualVertical = "Bimanual Vertical";
		public static readonly string UnimanualVertical = "Unimanual Vertical";
	}
}
