/*
 * Fills the three dropdowns once in Awake, then converts between their selected indices and a
 * DateTime. The day and month indices are one less than the day and month numbers. The year index
 * is how many years before the current year the date falls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Control;
using TMPro;
using UnityEngine;

namespace Main
{
    /// <summary>
    /// A date picked in three dropdowns: day, month and year, the years counting back from this
    /// one.
    /// </summary>
    public class DateDropdown : MonoBehaviour
    {
        private const int YearCount = 120;

        [SerializeField] private TMP_Dropdown dayDropdown;
        [SerializeField] private TMP_Dropdown monthDropdown;
        [SerializeField] private TMP_Dropdown yearDropdown;

        private void Awake()
        {
            Fill(dayDropdown, Enumerable.Range(1, 31).Select(day => day.ToString()));
            Fill(monthDropdown, Enumerable.Range(1, 12).Select(StringFormatter.GetShortMonthString));
            // Index 0 is the current year, so the 120 options reach back 119 years.
            Fill(yearDropdown, Enumerable.Range(0, YearCount).Select(back => (DateTime.Today.Year - back).ToString()));
        }

        /// <summary>A day past the end of the month is the month's last day.</summary>
        public DateTime GetSelectedDateTime()
        {
            int year = DateTime.Today.Year - yearDropdown.value;
            int month = monthDropdown.value + 1;
            // Every month lists 31 days, so the day is clamped to the month's length: day 31 with
            // April gives the 30th.
            return new DateTime(year, month, Math.Min(dayDropdown.value + 1, DateTime.DaysInMonth(year, month)));
        }

        public void SetDate(DateTime date)
        {
            dayDropdown.value = date.Day - 1;
            monthDropdown.value = date.Month - 1;
            // Reverses the year mapping in GetSelectedDateTime.
            yearDropdown.value = DateTime.Today.Year - date.Year;
            dayDropdown.RefreshShownValue();
            monthDropdown.RefreshShownValue();
            yearDropdown.RefreshShownValue();
        }

        private static void Fill(TMP_Dropdown dropdown, IEnumerable<string> texts)
        {
            // Replaces any options set on the dropdown in the scene.
            dropdown.options = texts.Select(text => new TMP_Dropdown.OptionData(text)).ToList();
        }
    }
}
