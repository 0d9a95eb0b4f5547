using UnityEngine;
using TMPro;
using System;
using UnityEngine.Localization.Tables;
using UnityEngine.Localization.Settings;


/// <summary>
/// Manages the settings for a "Pill" UI element that controls time configuration.
/// This script specifically handles the display of the time.
/// The actual time adjustment is delegated to the parent TPScenario.
/// </summary>
public class PillSettings : MonoBehaviour
{
    [SerializeField]
    public TextMeshProUGUI pillText; // Display for the current time setting

    [NonSerialized]
    public TPScenario parentTPScenario; // Reference to the main TherapyPlan scenario scripts

    /// <summary>
    /// Ensures that if 'pillText' is not assigned, it's found as a child.
    /// </summary>
    private void Awake()
    {
        if (pillText == null)
        {
            // Falls back to the first TextMeshProUGUI in this object or its children.
            pillText = GetComponentInChildren<TextMeshProUGUI>();
        }
    }

    private void Start()
    {
        // AssingParentScript must be called before Start, otherwise the pill keeps its default
        // text and an error is logged.
        if (parentTPScenario != null)
        {
            ChangePillTime(parentTPScenario.time); // Update display with the TP's current time
        }
        else
        {
            Debug.LogError("PillSettings: parentTPScenario reference is not set!", this.gameObject);
        }
    }

    /// <summary>
    /// Assigns the parent TherapyPlan script.
    /// </summary>
    public void AssingParentScript(TPScenario parentScript)
    {
        parentTPScenario = parentScript;
    }



    /// <summary>
    /// Changes the displayed time on the Pill button.
    /// This method now only takes time in seconds as the pillType is handled by TherapyPlan.
    /// </summary>
    /// <param name="timeInSeconds">The time in seconds to display.</param>
    public void ChangePillTime(int timeInSeconds)
    {
        if (pillText == null)
        {
            return;
        }

        StringTable table = LocalizationSettings.StringDatabase.GetTable("MivanixLanguagesTable");

        // Whole minutes are shown as "N <minute>", e.g. 120 seconds gives "2 ".
        if (timeInSeconds % 60 == 0)
        {
            pillText.text = (timeInSeconds / 60).ToString() + " " + table.GetEntry("Minute_String").GetLocalizedString();
            return;
        }
       
        // Other values show the whole minutes with a fixed ":30", e.g. 90 seconds gives "1:30 ".
        int minute = timeInSeconds / 60;
        pillText.text = minute.ToString() + ":30 " + table.GetEntry("Minute_String").GetLocalizedString();
    }

    /// <summary>
    /// Called when the time setting pill is pressed.
    /// Delegates the action (which now always means configuring starting time) to the parent TherapyPlan.
    /// </summary>
    public void TimePillPress()
    {
        // Needs parentTPScenario to have been set; the time editing itself is done by TPScenario.
        parentTPScenario.ConfigureTime();
    }
}
