namespace Assessments
{
    /// <summary>
    /// The stored result of one assessment session, read back from its JSON by type.
    /// </summary>
    public abstract class ResultPayload
    {
        /// <summary>
        /// The session's settings, in the order AssessmentElement stores them.
        /// </summary>
        public abstract int[] GetParameters();
    }
}
