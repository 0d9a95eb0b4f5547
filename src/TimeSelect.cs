/*
 * Links a time slider to a parent TPScenario, which AssingParentScript must set before any slider
 * event. Slider changes send the value, cast down to int, to UpdateTextTime, and deselecting the
 * slider calls UpdateSelectedTime.
 */
using UnityEngine;
using UnityEngine.UI;


public class TimeSelect : MonoBehaviour
{
    [System.NonSerialized]
    public TPScenario parentTPScenario;
    [SerializeField]
    Slider timeSlider;

    public void AssingParentScript(TPScenario parentScript)
    {
        parentTPScenario = parentScript;
    }


    public void AssingTime(int value)
    {
        timeSlider.value = value;
    }

    //On Slider change
    public void OnTimeChanged()
    {
        parentTPScenario.UpdateTextTime((int)timeSlider.value);
    }

    // On Slider Unselect
    public void OnTimeSelected()
    {
        parentTPScenario.UpdateSelectedTime();
    }
}
