/*
 * Shows and cycles the difficulty of the TPScenario two levels up. Start finds it and shows its
 * label. Each NextDifficulty call moves Easy to Medium, Medium to Hard and Hard back to Easy, then
 * refreshes the label.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;


public class DifficultySelect : MonoBehaviour
{
    [System.NonSerialized]
    public TPScenario parentTPScenario;

    [SerializeField]
    List<LocalizedString> difficultyLocales;

    [SerializeField]
    TMP_Text text;

    public void Start()
    {
        // The TPScenario must sit on this object's grandparent, because that is the only place it
        // is looked up.
        parentTPScenario = transform.parent.gameObject.transform.parent.gameObject.GetComponent<TPScenario>();
        UpdateDifficulty();
    }
    public void NextDifficulty()
    {
        switch (parentTPScenario.difficulty)
        {
            case Difficulty.Easy:
                parentTPScenario.difficulty = Difficulty.Medium;
                break;
            case Difficulty.Medium:
                parentTPScenario.difficulty = Difficulty.Hard;
                break;
            case Difficulty.Hard:
                parentTPScenario.difficulty = Difficulty.Easy;
                break;
            // Any value outside the three known cases also restarts at Easy.
            default:
                parentTPScenario.difficulty = Difficulty.Easy;
                break;
        }

        UpdateDifficulty();
    }

    public void UpdateDifficulty()
    {
        // The enum's integer value indexes difficultyLocales, so the list entries must follow the
        // enum's numeric order.
        text.text = difficultyLocales[(int)parentTPScenario.difficulty].GetLocalizedString();
    }

}
