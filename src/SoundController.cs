using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Audio;

/// <summary>
/// Master volume slider. The value is stored linearly in PlayerPrefs and sent to the mixer in
/// decibels.
/// </summary>
public class SoundController : MonoBehaviour
{
    [SerializeField]
    private AudioMixer mainMixer; // Assign your AudioMixer here.

    [SerializeField]
    private Slider soundLevelSlider; // Assign your UI slider here.

    private const string SoundLevelKey = "SoundLevel";

    void Start()
    {
        // Load the previously saved sound level, or default to full volume (1).
        float savedSoundLevel = PlayerPrefs.GetFloat(SoundLevelKey, 1f);

        // Set the slider's initial value.
        if (soundLevelSlider != null)
        {
            // The slider is set before the listener is added, so loading the saved value does not
            // call UpdateSoundLevel or save again.
            soundLevelSlider.value = savedSoundLevel;
        }

        // Set the initial mixer volume, converting from linear (0-1) to decibels.

        if (mainMixer != null)
        {
            // "MasterVolume" must be an exposed parameter of the mixer; otherwise SetFloat returns
            // false and the volume stays as it is.
            mainMixer.SetFloat("MasterVolume", LinearToDecibel(savedSoundLevel));
        }

        // Subscribe to the slider's onValueChanged event to update when the slider changes.
        if (soundLevelSlider != null)
        {
            soundLevelSlider.onValueChanged.AddListener(UpdateSoundLevel);
        }
    }

    /// <summary>
    /// Updates the global sound volume and saves the setting.
    /// This function can be called from the UI slider's onValueChanged event or other scripts.
    /// </summary>
    /// <param name="sliderValue">Normalized value (0 to 1) representing the desired sound level.</param>
    public void UpdateSoundLevel(float sliderValue)
    {
        // Update the AudioMixer's volume.
        if (mainMixer != null)
        {
            mainMixer.SetFloat("MasterVolume", LinearToDecibel(sliderValue));
        }

        // Save the sound level to PlayerPrefs.
        PlayerPrefs.SetFloat(SoundLevelKey, sliderValue);
        // Writes PlayerPrefs to disk on every slider change, not only when the app quits.
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Converts a linear value (0 to 1) to decibels.
    /// </summary>
    /// <param name="linear">Linear volume value between 0 and 1.</param>
    /// <returns>Equivalent decibel value.</returns>
    private float LinearToDecibel(float linear)
    {
        // Avoid log of zero by clamping the minimum value to a small number.
        return Mathf.Log10(Mathf.Max(linear, 0.0001f)) * 20;
    }

    /// <summary>
    /// Converts a decibel value to a linear value (0 to 1).
    /// </summary>
    /// <param name="db">Decibel value from the AudioMixer.</param>
    /// <returns>Equivalent linear volume value.</returns>
    private float DecibelToLinear(float db)
    {
        // Inverse of LinearToDecibel: -80 dB gives 0.0001 and 0 dB gives 1.
        return Mathf.Pow(10f, db / 20f);
    }
}
