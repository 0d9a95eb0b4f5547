namespace Assessments
{
    /// <summary>
    /// The Stabilometry stance, stored 1-based in parameters[0].
    /// </summary>
    public enum StabilometryPoseType
    {
        BothLegs = 1,
        Tandem = 2,
        OneLeg = 3
    }
}
