/// <summary>
/// Game difficulty as stored with sessions and programmes; ALL selects every difficulty in reports.
/// </summary>
public enum Difficulty
{
    Easy = 0,
    Medium = 1,
    Hard = 2,
    ALL = 3
}
