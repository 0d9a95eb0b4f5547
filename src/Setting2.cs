/// <summary>
/// The kind of a game's second setting.
/// </summary>
public enum Setting2
{
    Disabled = 0,
    ImageType = 1,
    CardTheme = 2,
    Pattern = 3
}
