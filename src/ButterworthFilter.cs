/*
 * Smooths a sampled signal with a second-order Butterworth low-pass filter. It runs the filter
 * forward and then backward, which cancels the phase delay, and pads both ends by repeating the
 * first and last samples.
 */
using UnityEngine;

public static class ButterworthFilter
{
    #region Butterworth
    public static float[] FilterData(float[] indata, float deltaTimeinsec, float CutOffinHz)
    {
        if (indata == null)
            return null;
        // Apply 2 pass filter
        if (CutOffinHz == 0)
            return indata;

        float samplingRate = 1f / deltaTimeinsec;
        int lastIndex = indata.Length - 1;
        float[] paddedData = new float[lastIndex + 4];
        // result refers to indata itself, so the filtered values overwrite the caller's array, and
        // that same array is returned.
        float[] result = indata;

        for (int i = 0; i < lastIndex; i++)
        {
            paddedData[2 + i] = indata[i];
        }
        paddedData[1] = paddedData[0] = indata[0];
        paddedData[lastIndex + 3] = paddedData[lastIndex + 2] = indata[lastIndex];

        // Prewarped bilinear-transform coefficients. For example, 100 Hz sampling and a 10 Hz
        // cutoff give warped ≈ 0.325, a0 ≈ 0.0674, b1 ≈ 1.143 and b2 ≈ -0.413, and a0+a1+a2+b1+b2
        // ≈ 1, which is unity gain at zero frequency.
        float warped = Mathf.Tan(CutOffinHz * Mathf.PI / samplingRate);
        float sqrt2Warped = 1.4142135f * warped;
        float warpedSquared = warped * warped;
        float a0 = warpedSquared / (1f + sqrt2Warped + warpedSquared);
        float a1 = 2f * a0;
        float a2 = a0;
        float k = a1 / warpedSquared;
        float b1 = -2f * a0 + k;
        float b2 = 1f - 2f * a0 - k;

        // Forward pass
        float[] forward = new float[lastIndex + 4];
        forward[1] = forward[0] = indata[0];
        for (int i = 2; i < lastIndex + 2; i++)
        {
            forward[i] = a0 * paddedData[i] + a1 * paddedData[i - 1] + a2 * paddedData[i - 2] + b1 * forward[i - 1] + b2 * forward[i - 2];
        }
        forward[lastIndex + 3] = forward[lastIndex + 2] = forward[lastIndex + 1];

        // Backward pass
        float[] backward = new float[lastIndex + 2];
        // The backward pass starts from the two held end values, and backward[i] lines up with
        // forward[i + 2], which is sample i.
        backward[lastIndex] = forward[lastIndex + 2];
        backward[lastIndex + 1] = forward[lastIndex + 3];
        for (int i = lastIndex - 1; i >= 0; i--)
        {
            backward[i] = a0 * forward[i + 2] + a1 * forward[i + 3] + a2 * forward[i + 4] + b1 * backward[i + 1] + b2 * backward[i + 2];
        }

        for (int i = 0; i <= lastIndex; i++)
        {
            result[i] = backward[i];
        }

        return result;
    }
    #endregion
}
