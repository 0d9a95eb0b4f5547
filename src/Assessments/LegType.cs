namespace Assessments
{
    /// <summary>
    /// The Stabilometry leg choice, stored 1-based in parameters[1]. Both-legs stores 0, which
    /// is no member.
    /// </summary>
    public enum LegType
    {
        Left = 1,
        Right = 2
    }
}
