/*
 * Builds the settings row for one therapy scenario entry. Configure copies the scenario's
 * duration, difficulty and second setting, sets the title and icon, then rebuilds the pill
 * children under pillsLayout. The time pill and time selector call back into this component.
 * ConfigureTime switches between a time-editing layout and the normal pills, and configureMode
 * records which one is showing.
 */
using System;
using Control;
using Main;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization;
using UnityEngine.Localization.Tables;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;

public class TPScenario : MonoBehaviour
{
    public Games.GameElement currentScenario;
    TherapyScenarios scenario;
    public int time;
    public Difficulty difficulty;
    public int secondSetting;
    
    [SerializeField] TextMeshProUGUI tittle;
    [SerializeField] RawImage tittleIcon;

    [SerializeField] GameObject pillsLayout;
    [SerializeField]  GameObject timePill;
    [SerializeField]  GameObject difficultyPill;
    [SerializeField]  GameObject secondSettingPill;
    [SerializeField]  GameObject jointPill;
    [SerializeField]  GameObject timeSelect;

    GameObject timePillInstance;
    GameObject difficultyPillInstance;
    GameObject secondSettingPillInstance;
    GameObject jointPillInstance;
    GameObject timeSelectInstance;
    
    /// <summary>
    /// Index 0 is a random number from 0 to 9999 and index 1 is the scenario's enum value; the pair
    /// is what RemoveGame receives.
    /// </summary>
    public int[] gameid = new int[2];
    
    /// <summary>
    /// True while the time selector replaces the difficulty, second-setting and joint pills.
    /// </summary>
    bool configureMode = false;
    DeviceMode currentDeviceMode;
    [SerializeField] private LocalizedString deisabledText;
    
    public void SetDeviceMode(DeviceMode mode)
    {
        currentDeviceMode = mode;
    }
    
    public void Configure(Games.GameElement scenario)
    {
        currentScenario = scenario;
        
        this.scenario = scenario.scenario;
        gameid[0] = UnityEngine.Random.Range(0, 10000);
        gameid[1] = (int)scenario.scenario;
        time = scenario.duration;
        difficulty = scenario.difficulty;
        secondSetting = scenario.secondSetting;
        tittle.text = ScenarioInformation.GetLocalizedScenarioName(this.scenario);
        tittleIcon.texture = LocationPointer.scenarioInformation.GetScenarioIcon(this.scenario);
        
        // Clears pills left by an earlier Configure call. Destroy takes effect at the end of the
        // frame, so the old children still exist while the new ones are added.
        foreach (Transform child in pillsLayout.transform)
        {
            Destroy(child.gameObject);
        }

        timePillInstance = Instantiate(timePill, pillsLayout.transform);
        timePillInstance.GetComponent<PillSettings>().AssingParentScript(this);
        timePillInstance.GetComponent<PillSettings>().ChangePillTime(time);
        
        difficultyPillInstance = Instantiate(difficultyPill, pillsLayout.transform);
        
        // UpdateDifficulty works through parentTPScenario, so that field is assigned first.
        difficultyPillInstance.GetComponent<DifficultySelect>().parentTPScenario = this;
        difficultyPillInstance.GetComponent<DifficultySelect>().UpdateDifficulty();
        
        UpdateSecondSettingPill();
        SetJointPill(currentDeviceMode);
    }

    public void OnJointChanged()
    {
        UpdateSecondSettingPill();
    }

    /// <summary>
    /// Recreates the pill instead of editing it, so its label follows the current scenario and
    /// secondSetting. Scenarios with no second-setting type get a non-interactable button and the
    /// localized disabled text.
    /// </summary>
    private void UpdateSecondSettingPill()
    {
        if(secondSettingPillInstance != null) Destroy(secondSettingPillInstance);

        secondSettingPillInstance = Instantiate(secondSettingPill, pillsLayout.transform);
        Button button = secondSettingPillInstance.GetComponent<Button>();
        TMP_Text text = secondSettingPillInstance.GetComponentInChildren<TMP_Text>();
        if(ScenarioInformation.GetCorrectSecondSetting(this.scenario) != SecondSettingType.None)
        {
            if(button != null) button.interactable = true;
            if(text != null)
            {
                SecondSettingType type = ScenarioInformation.GetCorrectSecondSetting(this.scenario);
                Setting2 setting = ConvertToSetting2(type);
                text.text = Setting2StringGetter.GetLocalizedWord(this.secondSetting, setting);
            }
        }
        else
        {
            if(button != null) button.interactable = false;
            if(text != null) text.text = deisabledText.GetLocalizedString();;
        }
    }

    /// <summary>
    /// None and unrecognised types both map to Disabled.
    /// </summary>
    private Setting2 ConvertToSetting2(SecondSettingType type)
    {
        switch (type)
        {
            case SecondSettingType.MemoryTheme:
                return Setting2.CardTheme;
            case SecondSettingType.PictureTheme:
                return Setting2.ImageType;
            case SecondSettingType.MovementShape:
                return Setting2.Pattern;
            case SecondSettingType.None:
            default:
                return Setting2.Disabled;
        }
    }

    /// <summary>
    /// Only removes an existing joint pill; nothing is created, and deviceMode is not read.
    /// </summary>
    public void SetJointPill(DeviceMode deviceMode)
    {
        if(jointPillInstance != null) Destroy(jointPillInstance);
    }

    /// <summary>
    /// Acts as a toggle. The first call swaps the other pills for a time selector preset from the
    /// current time, and the next call restores them through UpdateSelectedTime.
    /// </summary>
    public void ConfigureTime()
    {
        if(configureMode)
        {
            UpdateSelectedTime();
            return;
        }
        else
        {
            configureMode = true;

            if(difficultyPillInstance != null) Destroy(difficultyPillInstance);
            if(secondSettingPillInstance != null) Destroy(secondSettingPillInstance);
            if(jointPillInstance != null) Destroy(jointPillInstance);

            timeSelectInstance = Instantiate(timeSelect, pillsLayout.transform);

            timeSelectInstance.GetComponent<TimeSelect>().AssingParentScript(this);
            timeSelectInstance.GetComponent<TimeSelect>().AssingTime(SecondsToValue(time));
        }
    }

    public void UpdateSelectedTime()
    {
        if(timeSelectInstance != null) Destroy(timeSelectInstance);
        
        // The time pill is never removed while editing, so only the difficulty and second-setting
        // pills are rebuilt.
        difficultyPillInstance = Instantiate(difficultyPill, pillsLayout.transform);
        SetJointPill(currentDeviceMode);
        
        UpdateSecondSettingPill();
        
        configureMode = false;
    }

    public void UpdateTextTime(int value)
    {
        time = ValueToTime(value);
        timePillInstance.GetComponent<PillSettings>().ChangePillTime(time);
    }

    public void ButtonDeleteScenario()
    {
        // Relies on EditTherapyProgram sitting exactly five transforms above this object.
        this.transform.parent.parent.parent.parent.parent.gameObject.GetComponent<EditTherapyProgram>().RemoveGame(gameid);
    }
    
    public void UpdatePillsLayout()
    {
        if (jointPillInstance != null) Destroy(jointPillInstance);
        UpdateSecondSettingPill();
    }
    
    /// <summary>
    /// Below ten minutes each selector step is half a minute; from ten minutes on, each step is one
    /// minute, offset by 10. For example, 300 s is 5 min and gives 10, while 900 s is 15 min and
    /// gives 25.
    /// </summary>
    private int SecondsToValue(float duration)
    {
        if ((duration / 60) >= 10)
        {
            return (int)((duration / 60) + 10);
        }
        else
        {
            return (int)((duration / 60) * 2);
        }
    }
    
    /// <summary>
    /// Inverse of SecondsToValue. Value 25 gives (25 - 10) * 60 = 900 s, and value 7 gives 3.5 min
    /// = 210 s.
    /// </summary>
    private int ValueToTime(int value)
    {
        if (value >= 20)
        {
            return (value - 10) * 60;
        }
        return (int)((value / 2f) * 60);
    }
    
    public void SetClickable(DeviceMode deviceMode)
    {
        Button button = GetComponent<Button>();
        if (button == null) return;
        // Only Coloring is left unclickable; deviceMode does not change the result.
        bool shouldBeInteractable = scenario != TherapyScenarios.Coloring;
        button.interactable = shouldBeInteractable;
    }
}
