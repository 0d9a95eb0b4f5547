namespace Assessments
{
    /// <summary>
    /// The Stabilometry stance code in parameters[0] that needs the tandem device mode. It
    /// matches StabilometryPoseType.Tandem.
    /// </summary>
    public enum TernaryControl
    {
        Tandem = 2
    }
}
