using UnityEngine;

/// <summary>
/// The sample buffers that LoggingHandler's thread fills while logging runs and that the
/// assessments read once it has finished. One slot per 5 ms sample; 50000 slots hold about 250 s.
/// </summary>
public static class LoggingC
{
    /// <summary>
    /// The logged positions (or, for Symmetry, the left and right loads), slot 0 first.
    /// </summary>
    public static Vector2[] loggedPosition = new Vector2[50000];

    /// <summary>
    /// Seconds since LoggingHandler.Begin for each slot of loggedPosition.
    /// </summary>
    public static float[] timeStamp = new float[50000];

    /// <summary>
    /// The number of samples to read, set when logging finishes.
    /// </summary>
    public static int lastSample;

    /// <summary>
    /// Set by the main thread and read by the logging thread, hence volatile.
    /// </summary>
    public static volatile bool loggingRunning;
}
