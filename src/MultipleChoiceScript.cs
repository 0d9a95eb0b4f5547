/*
 * A toggle group where ChosenValue holds the selected index. SelectValue stores an index and sets
 * the toggles so only that one is on. EnableDisable sets interactivity and greys the title, the
 * toggle images and the labels.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class MultipleChoiceScript : MonoBehaviour
{
    [SerializeField] TextMeshProUGUI title;
    [SerializeField] Toggle[] choices;
    Image[] _choicesToggle;
    TextMeshProUGUI[] _choicesText;
    public int ChosenValue { get; set; }
    bool _changingValue = false;
    Color32 _enabledColor = new Color32(50, 50, 50, 255); 
    Color32 _disabledColor = new Color32(171, 171, 171, 255);

    void SelectCorrectChoice()
    {
        // Setting isOn raises each toggle's onValueChanged. While this flag is set, SelectValue
        // ignores calls, so ChosenValue cannot change mid-loop.
        _changingValue = true;
        for (int i = 0; i < choices.Length; i++)
        {
            // An index outside the toggle range leaves every toggle off.
            choices[i].isOn = (i == ChosenValue);
        }
        _changingValue = false;
    }

    public void SelectValue(int index)
    {
        if(!_changingValue)
        {
            ChosenValue = index;
            SelectCorrectChoice();
        }
    }

    public void EnableDisable(bool enable)
    {
        Color32 enableColor;
        if (enable)
        {
            enableColor = _enabledColor;
        }
        else
        {
            enableColor = _disabledColor;
        }
        title.color = enableColor;

        // Child images and labels are found once and cached. Each toggle needs its image under its
        // first child's first child and its label on its second child.
        if (_choicesToggle == null)
        {
            _choicesText = new TextMeshProUGUI[choices.Length];
            _choicesToggle = new Image[choices.Length];
            for (int i = 0; i < choices.Length; i++)
            {
                _choicesToggle[i] = choices[i].transform.GetChild(0).GetChild(0).GetComponent<Image>();
                _choicesText[i] = choices[i].transform.GetChild(1).GetComponent<TextMeshProUGUI>();
            }
        }

        for (int i = 0; i < choices.Length; i++)
        {
            choices[i].interactable = enable;
            _choicesToggle[i].color = enableColor;
            _choicesText[i].color = enableColor;
        }
    }
}
