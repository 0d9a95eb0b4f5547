using TMPro;
using UnityEngine;
using UnityEngine.Localization;


public class SecondSettingSelect : MonoBehaviour
{
    [System.NonSerialized]
    public TPScenario parentTPScenario;


    [SerializeField]
    TMP_Text text;

    int _secondSettingMaxValue;
    Setting2 _setting2Type;
    [SerializeField]
    LocalizedString disabledText;

    public void Start()
    {

        // The TPScenario must sit on this object's grandparent.
        parentTPScenario = transform.parent.gameObject.transform.parent.gameObject.GetComponent<TPScenario>();

        // Check the scenarios that has second setting
        switch (parentTPScenario.currentScenario.scenario)
        {
            case TherapyScenarios.GermBuster:
                _secondSettingMaxValue = 4;
                _setting2Type = Setting2.Pattern;
                break;
            case TherapyScenarios.Memory:
                _secondSettingMaxValue = 8;
                _setting2Type = Setting2.CardTheme;
                break;
            case TherapyScenarios.Fog:
            case TherapyScenarios.Lights:
            case TherapyScenarios.Puzzle:
            case TherapyScenarios.SlidePuzzle:
                _secondSettingMaxValue = 5;
                _setting2Type = Setting2.ImageType;
                break;
            default: // No second setting for the rest of games
                _setting2Type = Setting2.Disabled;
                break;
        }

        // This verification is needed because when we import a CPCT, if we don't do this verification we wont
        //      change the value of setting 2 for the games that dont need so.
        if( _setting2Type != Setting2.Disabled && parentTPScenario.secondSetting < 0 )
        {
            parentTPScenario.secondSetting = 0;
        }

        UpdateSetting();
    }

    public void NextSetting()
    {
        // Wraps back to 0 after the maximum, so the range is 0 to _secondSettingMaxValue
        // inclusive.
        if (parentTPScenario.secondSetting == _secondSettingMaxValue)
            parentTPScenario.secondSetting = 0;
        else 
            parentTPScenario.secondSetting++;

        UpdateSetting();
    }

    public void UpdateSetting()
    {
        // Disabled scenarios always show the disabled text, whatever the stored value is.
        if (_setting2Type == Setting2.Disabled)
        {
            text.text = disabledText.GetLocalizedString();
            return;
        }
        
        text.text = Control.Setting2StringGetter.GetLocalizedWord(parentTPScenario.secondSetting, _setting2Type);
    }
}
