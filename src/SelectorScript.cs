/*
 * A stepper control: an integer selectorValue kept within a min and max, moved by a fixed
 * increment with the decrease and increase buttons, and shown as text chosen by a value-type
 * string. SetValues configures the type, unit and range, and in one overload a localized title;
 * each change then recomputes which buttons can be pressed. Labels for enumerated types are keys
 * looked up in a string table, and Update redraws the value text when the selected locale changes.
 * The board image switcher reads selectorValue directly.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;
using UnityEngine.Localization;

public class SelectorScript : MonoBehaviour
{
    [SerializeField] Button _decreaseButton;
    [SerializeField] Button _increaseButton;
    [SerializeField] TextMeshProUGUI _selectorText;
    [SerializeField] TextMeshProUGUI _selectorTitle;
    /// <summary>
    /// Public and not serialized, so it is 0 until SetValues or UpdateValue sets it.
    /// </summary>
    [System.NonSerialized] public int selectorValue;
    int _selectorIncrement;
    int _selectorMin;
    int _selectorMax;
    string _unit;
    string _title;
    /// <summary>
    /// Unknown types, including this default, render as the number followed by the unit.
    /// </summary>
    private string _valueType = "int";
    private Locale _currentLocale;

    private void Awake()
    {
        // Captured here so that Update can detect a later locale switch.
        _currentLocale = LocalizationSettings.SelectedLocale;
    }
    private void Update()
    {
        // Only the value text is redrawn on a locale switch; the title keeps the text localized in
        // SetValues.
        if (_currentLocale != LocalizationSettings.SelectedLocale)
        {
            _selectorText.text = ValueToText(selectorValue);
            _currentLocale = LocalizationSettings.SelectedLocale;
        }
    }

    string ValueToText(int value)
    {
        // Value labels come from this table, while the SetValues title comes from
        // "MivanixLanguagesTable".
        StringTable stringTableRef = LocalizationSettings.StringDatabase.GetTable("Mivanix Software");
        // Enumerated types map the number to a table key and localize it. Time, angle and unknown
        // types build the text directly.
        switch (_valueType)
        {
            case "difficulty":
                return stringTableRef.GetEntry(ReturnDifficulty(value)).GetLocalizedString();
            case "time":
                return ReturnTime(value);
            case "deviceMode":
                return stringTableRef.GetEntry(ReturnTiltForce(value)).GetLocalizedString();
            case "noYes":
                string returnEntry;
                // Zero maps to No, and any other value, negative included, maps to Yes.
                if (value == 0)
                {
                    returnEntry = "No";
                }
                else
                {
                    returnEntry = "Yes";
                }
                return stringTableRef.GetEntry(returnEntry).GetLocalizedString();
            case "imageType":
                return stringTableRef.GetEntry(ReturnImageType(value)).GetLocalizedString();
            case "cardTheme":
                return stringTableRef.GetEntry(ReturnCardTheme(value)).GetLocalizedString();
            case "pattern":
                return stringTableRef.GetEntry(ReturnPattern(value)).GetLocalizedString();
            case "angle":
                // Value 15 with unit "°" gives "+/- 15°".
                return "+/- " + value.ToString() + _unit;
            case "disabled":
                return stringTableRef.GetEntry("Disabled").GetLocalizedString();
            default:
                return value.ToString() + _unit;
        }
    }

    /// <summary>
    /// Values 1 to 5 map to pattern keys; anything else yields the key "undefined".
    /// </summary>
    private static string ReturnPattern(int value)
    {
        string pattern = "undefined";
        switch (value)
        {
            case 1:
                pattern = "Horizontal";
                break;
            case 2:
                pattern = "Vertical";
                break;
            case 3:
                pattern = "Circle";
                break;
            case 4:
                pattern = "8 Horiz.";
                break;
            case 5:
                pattern = "8 Vertical";
                break;
        }
        return pattern;
    }

    /// <summary>
    /// Values 0 to 8 map to theme keys; anything else yields the key "undefined".
    /// </summary>
    private static string ReturnCardTheme(int value)
    {
        string theme = "undefined";
        switch (value)
        {
            case 0:
                theme = "Random";
                break;
            case 1:
                theme = "Numbers";
                break;
            case 2:
                theme = "Colors";
                break;
            case 3:
                theme = "Alphabet";
                break;
            case 4:
                theme = "Music";
                break;
            case 5:
                theme = "Shapes";
                break;
            case 6:
                theme = "Traffic";
                break;
            case 7:
                theme = "Brands";
                break;
            case 8:
                theme = "Mix";
                break;
        }
        return theme;
    }

    /// <summary>
    /// Formats a count of seconds as minutes and two-digit seconds: 125 gives "2 : 05" and 120
    /// gives "2 : 00". A negative remainder also prints "00".
    /// </summary>
    private static string ReturnTime(int value)
    {
        int seconds = value % 60;
        string secondsText = "00";
        if (seconds > 0)
        {
            secondsText = seconds.ToString("00");
        }
        return (value / 60).ToString() + " : " + secondsText;
    }

    /// <summary>
    /// Only 1 to 3 are known; other values log an error and return the key "Undefined".
    /// </summary>
    private static string ReturnDifficulty(int value)
    {
        switch (value)
        {
            case 1:
                return "Easy";
            case 2:
                return "Medium";
            case 3:
                return "Hard";
            default:
                Debug.LogError(value.ToString() + " isn't recognised.");
                return "Undefined";
        }
    }

    /// <summary>
    /// Only 0 and 2 are mapped, so 1 logs an error and returns the key "Undefined".
    /// </summary>
    private static string ReturnTiltForce(int value)
    {
        switch (value)
        {
            case 0:
                return "COP";
            case 2:
                return "Tilt";
            default:
                Debug.LogError(value.ToString() + " isn't recognised.");
                return "Undefined";
        }
    }
    
    /// <summary>
    /// Values 1 to 6 map to image categories; others return "Undefined" without logging.
    /// </summary>
    private static string ReturnImageType(int value)
    {
        switch (value)
        {
            case 1:
                return "Food";
            case 2:
                return "Places";
            case 3:
                return "Machines";
            case 4:
                return "Nature";
            case 5:
                return "People";
            case 6:
                return "Sports";
            default:
                return "Undefined";
        }
    }

    /// <summary>
    /// Full setup: the title is a key localized once here. The range fields are stored before the
    /// incoming value, so CheckValue can clamp it into them.
    /// </summary>
    public void SetValues(string valueType, string unit, int selectorValue, int selectorIncrement, int selectorMin, int selectorMax, string title)
    {
        StringTable stringTableRef = LocalizationSettings.StringDatabase.GetTable("MivanixLanguagesTable"); 
        _valueType = valueType;
        this.selectorValue = selectorValue;
        _selectorIncrement = selectorIncrement;
        _selectorMin = selectorMin;
        _selectorMax = selectorMax;
        _unit = unit;
        _title = stringTableRef.GetEntry(title).GetLocalizedString();

        this.selectorValue = CheckValue(this.selectorValue);

        // Both labels are written only when the value label is assigned, but the buttons are
        // updated either way.
        if (_selectorText != null)
        {
            _selectorTitle.text = _title;
            _selectorText.text = ValueToText(this.selectorValue);
        }
        SetButtonInteractive();
    }

    /// <summary>
    /// Does not set the title or clamp the value; SetButtonInteractive still disables the button on
    /// any side where the value meets or passes a bound.
    /// </summary>
    public void SetValues(string valueType, string unit, int selectorValue, int selectorIncrement, int selectorMin, int selectorMax)
    {
        _valueType = valueType;
        this.selectorValue = selectorValue;
        _selectorIncrement = selectorIncrement;
        _selectorMin = selectorMin;
        _selectorMax = selectorMax;
        _unit = unit;

        if (_selectorText != null)
        {
            _selectorText.text = ValueToText(selectorValue);
        }
        SetButtonInteractive();
    }

    /// <summary>
    /// Steps only while the value is strictly inside the bound in the chosen direction; at a bound
    /// it returns without redrawing.
    /// </summary>
    public void IncreaseValue(bool up)
    {
        if(up)
        {
            if (selectorValue < _selectorMax)
            {
                selectorValue += _selectorIncrement;
            }
            else
            {
                return;
            }
        }
        else
        {
            if (selectorValue > _selectorMin)
            {
                selectorValue -= _selectorIncrement;
            }
            else
            {
                return;
            }
        }
        // Button state is recomputed before redrawing, so a step onto a bound disables that button
        // at once.
        SetButtonInteractive();
        _selectorText.text = ValueToText(selectorValue);
    }

    public void UpdateValue(int newValue)
    {
        // Fix the vallue
        newValue = CheckValue(newValue);
        selectorValue = newValue;

        SetButtonInteractive();
        _selectorText.text = ValueToText(selectorValue);
    }

    /// <summary>
    /// Clamps into the range and logs an error when it must; for example, with max 200, the value
    /// 230 becomes 200. Min is checked only when max isn't exceeded.
    /// </summary>
    private int CheckValue(int newValue)
    {
        if (newValue > _selectorMax)
        {
            Debug.LogError("Vallue " + newValue.ToString() + " was higher than " + _selectorMax.ToString());
            newValue = _selectorMax;
        }
        else
        {
            if (newValue < _selectorMin)
            {
                Debug.LogError("Vallue " + newValue.ToString() + " was lower than " + _selectorMin.ToString());
                newValue = _selectorMin;
            }
        }

        return newValue;
    }

    /// <summary>
    /// A button is disabled once the value is at or beyond its bound, so min 0, max 10 and value 10
    /// leave only decrease pressable.
    /// </summary>
    public void SetButtonInteractive()
    {
        bool up = true;
        bool down = true;
        if (selectorValue <= _selectorMin)
        {
            down = false;
        }
        if(selectorValue >= _selectorMax)
        {
            up = false;
        }

        _decreaseButton.interactable = down;
        _increaseButton.interactable = up;
    }

    /// <summary>
    /// Disabling turns both buttons off, while enabling recomputes them from the range rather than
    /// turning both on.
    /// </summary>
    public void SetInteractable(bool interactable)
    {
        if(interactable)
        {
            SetButtonInteractive();
            return;
        }
        _decreaseButton.interactable = interactable;
        _increaseButton.interactable = interactable;
    }
}
