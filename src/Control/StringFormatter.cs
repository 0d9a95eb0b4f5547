/*
 * Turns dates into display text, taking localized month names from the app's localization string
 * table. The string overload splits a hyphen-separated year-month-day text. The DateTime overloads
 * treat DateTime.MinValue as no date. GetShortMonthString maps a month number to its localized
 * short name.
 */
using System;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;

namespace Control
{
    public static class StringFormatter
    {
        /// <summary>
        /// Null or blank input gives "N/A", and fewer than three parts gives "Invalid Date".
        /// "2024-04-18T10:30" yields 18, the localized Month_Apr entry and 2024, since only the
        /// first two characters of the day part are kept.
        /// </summary>
        public static string DateParser(string latestDate)
        {
            if (string.IsNullOrWhiteSpace(latestDate))
                return "N/A";

            string[] dateSplit = latestDate.Split('-');

            if (dateSplit.Length < 3)
                return "Invalid Date";

            StringTable stringTable = LocalizationSettings.StringDatabase.GetTable("MivanixLanguagesTable");
            // The month must be two digits: "4" matches no case and appears as "4" in the result.
            string monthString = dateSplit[1] switch
            {
                // New format: YYYY-MM-DD
                "01" => stringTable.GetEntry("Month_Jan").GetLocalizedString(),
                "02" => stringTable.GetEntry("Month_Feb").GetLocalizedString(),
                "03" => stringTable.GetEntry("Month_Mar").GetLocalizedString(),
                "04" => stringTable.GetEntry("Month_Apr").GetLocalizedString(),
                "05" => stringTable.GetEntry("Month_May").GetLocalizedString(),
                "06" => stringTable.GetEntry("Month_Jun").GetLocalizedString(),
                "07" => stringTable.GetEntry("Month_Jul").GetLocalizedString(),
                "08" => stringTable.GetEntry("Month_Aug").GetLocalizedString(),
                "09" => stringTable.GetEntry("Month_Sep").GetLocalizedString(),
                "10" => stringTable.GetEntry("Month_Oct").GetLocalizedString(),
                "11" => stringTable.GetEntry("Month_Nov").GetLocalizedString(),
                "12" => stringTable.GetEntry("Month_Dec").GetLocalizedString(),

                // Safety case
                _ => dateSplit[1]
            };

            // Safety case
            string day = dateSplit[2].Length >= 2 ? dateSplit[2].Substring(0, 2) : dateSplit[2];
            // The year part is used as given, and any parts after the third are ignored.
            return day + " " + monthString + " " + dateSplit[0];
        }

        ///<summary>Parses a DateTime into the standard app display format (ex. 18 Apr 2024)</summary>
        public static string DateParser(DateTime latestDate)
        {
            // MinValue counts as no date and gives "N/A". Other dates are not zero-padded, so 8
            // April 2024 gives 8, the localized short month and 2024.
            if (latestDate == DateTime.MinValue)
                return "N/A";

            else
                return $"{latestDate.Day} {GetShortMonthString(latestDate.Month)} {latestDate.Year}";
        }

        ///<summary>Parses a DateTime into the pdf report display format (ex. 18.4.2024)</summary>
        public static string ReportDateParser(DateTime latestDate)
        {
            // The same MinValue rule applies here; 8 April 2024 gives "8. 4. 2024".
            if (latestDate == DateTime.MinValue)
                return "N/A";

            else
                return $"{latestDate.Day}. {latestDate.Month}. {latestDate.Year}";
        }


        /// <summary>
        /// The table is fetched on each call, and months outside 1 to 12, such as 13 or 0, come
        /// back as the plain number.
        /// </summary>
        public static string GetShortMonthString(int month)
        {
            StringTable stringTable = LocalizationSettings.StringDatabase.GetTable("MivanixLanguagesTable");

            return month switch
            {
                1 => stringTable.GetEntry("Month_Jan").GetLocalizedString(),
                2 => stringTable.GetEntry("Month_Feb").GetLocalizedString(),
                3 => stringTable.GetEntry("Month_Mar").GetLocalizedString(),
                4 => stringTable.GetEntry("Month_Apr").GetLocalizedString(),
                5 => stringTable.GetEntry("Month_May").GetLocalizedString(),
                6 => stringTable.GetEntry("Month_Jun").GetLocalizedString(),
                7 => stringTable.GetEntry("Month_Jul").GetLocalizedString(),
                8 => stringTable.GetEntry("Month_Aug").GetLocalizedString(),
                9 => stringTable.GetEntry("Month_Sep").GetLocalizedString(),
                10 => stringTable.GetEntry("Month_Oct").GetLocalizedString(),
                11 => stringTable.GetEntry("Month_Nov").GetLocalizedString(),
                12 => stringTable.GetEntry("Month_Dec").GetLocalizedString(),

                // Safety case
                _ => month.ToString()
            };
        }
    }
}
