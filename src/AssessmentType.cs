/// <summary>
/// The stored assessment type. Starts at 1 after None, as AssessmentButton indexes its icons by value minus one.
/// </summary>
public enum AssessmentType
{
    None = 0,
    Stabilometry = 1,
    LimitsOfStability = 2,
    mCTSIB = 3,
    Symmetry = 4,
    Stepping = 5,
    HurdleStep = 6,
    FiveTimesSitToStand = 7,
    ROMCOP = 8,
    BalanceConfidence = 9
}
