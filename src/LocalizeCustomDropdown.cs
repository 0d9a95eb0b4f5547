/*
 * Fills a TMP_Dropdown with the localized text of a list of LocalizedString entries and rebuilds
 * the options when the selected locale changes. The locale handler is attached from Update and
 * detached on destroy. ChangedLocale uses the dropdown reference found by an earlier fill.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using TMPro;

public class LocalizeCustomDropdown : MonoBehaviour
{
    TMP_Dropdown tmpDropdown;
    Locale currentLocale;
    public List<LocalizedString> dropdownOptions = new List<LocalizedString>();

    public void FillList(List<LocalizedString> selectedDropdownOptions)
    {
        dropdownOptions = selectedDropdownOptions;
        FillDropdown();
    }

    void FillDropdown()
    {
        List<TMP_Dropdown.OptionData> optionText = new List<TMP_Dropdown.OptionData>();

        for (int i = 0; i < dropdownOptions.Count; i++)
        {
            optionText.Add(new TMP_Dropdown.OptionData(dropdownOptions[i].GetLocalizedString()));
        }

        // The component is looked up on the first fill and reused afterwards.
        if (!tmpDropdown)
        {
            tmpDropdown = GetComponent<TMP_Dropdown>();
        }

        tmpDropdown.options = optionText;
    }

    void ChangedLocale(Locale newLocale)
    {
        if (currentLocale == newLocale)
        {
            return;
        }
        currentLocale = newLocale;

        List<TMP_Dropdown.OptionData> optionText = new List<TMP_Dropdown.OptionData>();

        for (int i = 0; i < dropdownOptions.Count; i++)
        {
            optionText.Add(new TMP_Dropdown.OptionData(dropdownOptions[i].GetLocalizedString()));
        }

        tmpDropdown.options = optionText;
    }

    private void Update()
    {
        // Removing before adding keeps exactly one subscription, however many frames run.
        LocalizationSettings.SelectedLocaleChanged -= ChangedLocale;
        LocalizationSettings.SelectedLocaleChanged += ChangedLocale;
    }

    private void OnDestroy()
    {
        LocalizationSettings.SelectedLocaleChanged -= ChangedLocale;
    }

    public string DefaultLocaleOfSelected()
    {
        // Forcing the English locale on the selected entry makes it return English text, and the
        // override stays on that entry after this call.
        dropdownOptions[tmpDropdown.value].LocaleOverride = LocalizationSettings.AvailableLocales.GetLocale(SystemLanguage.English);
        return dropdownOptions[tmpDropdown.value].GetLocalizedString();
    }
}
