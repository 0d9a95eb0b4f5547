/*
 * GetLocalizedWord builds a key with GetEntryName and then looks it up in MivanixLanguagesTable.
 * GetEntryName picks one of three value tables by the Setting2 type, or a fixed key for Disabled.
 * Every failing step falls back to a string instead of throwing: an unknown type or value yields a
 * "Second_Setting_{n}" key, and a missing table or entry returns the key itself. A single bad
 * input can therefore log twice, once while building the key and once during the lookup.
 */
using UnityEngine;
using UnityEngine.Localization.Settings;

namespace Control
{
    /// <summary>
    /// Turns a second-setting type and its integer value into a localized word through
    /// MivanixLanguagesTable keys.
    /// </summary>
    public static class Setting2StringGetter
    {
        /// <summary>
        /// settingValue is read only for ImageType, CardTheme and Pattern; for Disabled it is
        /// ignored.
        /// </summary>
        public static string GetLocalizedWord(int settingValue, Setting2 settingType)
        {
            var table = LocalizationSettings.StringDatabase.GetTable("MivanixLanguagesTable");
            var key = GetEntryName(settingValue, settingType);

            if (table != null)
            {
                if (table.GetEntry(key) != null)
                {
                    return table.GetEntry(key).GetLocalizedString();
                } else
                {
                    Debug.LogError($"Entry {key} was null.");
                    // Returning the key makes a missing translation show up as its raw key, for
                    // example "Second_Setting_Nature".
                    return key;
                }
            } else
            {
                Debug.LogError($"String table MivanixLanguagesTable was null.");
                return key;
            }         
        }

        /// <summary>
        /// Disabled needs no value table and maps to the same key whatever the value.
        /// </summary>
        private static string GetEntryName(int settingValue, Setting2 settingType)
        {
            switch (settingType)
            {
                case Setting2.Disabled:
                    return ("Second_Setting_Disabled");

                case Setting2.ImageType:
                    return GetImageTypeName(settingValue);

                case Setting2.CardTheme:
                    return GetCardThemeName(settingValue);

                case Setting2.Pattern:
                    return GetPatternName(settingValue);

                // An unknown setting type still produces a key from the raw value; value 3, for
                // example, gives "Second_Setting_3", which is then looked up like any other key.
                default:
                    Debug.LogError(string.Format("Setting {0} is not defined.", settingType));
                    return string.Format("Second_Setting_{0}", settingValue);
            }
        }

        /// <summary>
        /// Values 0 to 5 name the six image themes. Anything else, such as 6, logs an error and
        /// becomes "Second_Setting_6".
        /// </summary>
        private static string GetImageTypeName(int settingValue)
        {
            switch (settingValue)
            {
                case 0:
                    return "Second_Setting_Food";

                case 1:
                    return "Second_Setting_Places";

                case 2:
                    return "Second_Setting_Machines";

                case 3:
                    return "Second_Setting_Nature";

                case 4:
                    return "Second_Setting_People";

                case 5:
                    return "Second_Setting_Sports";

                default:
                    Debug.LogError(string.Format("Setting Value {0} is not defined.", settingValue));
                    return string.Format("Second_Setting_{0}", settingValue);
            }
        }

        /// <summary>
        /// Card themes run from 0 to 8, with 0 as Random and 8 as Mix.
        /// </summary>
        private static string GetCardThemeName(int settingValue)
        {
            switch (settingValue)
            {
                case 0:
                    return "Second_Setting_Random";

                case 1:
                    return "Second_Setting_Numbers";

                case 2:
                    return "Second_Setting_Colors";

                case 3:
                    return "Second_Setting_Alphabet";

                case 4:
                    return "Second_Setting_Music";

                case 5:
                    return "Second_Setting_Shapes";

                case 6:
                    return "Second_Setting_Traffic";

                case 7:
                    return "Second_Setting_Brands";

                case 8:
                    return "Second_Setting_Mix";

                default:
                    Debug.LogError(string.Format("Setting Value {0} is not defined.", settingValue));
                    return string.Format("Second_Setting_{0}", settingValue);
            }
        }

        /// <summary>
        /// Patterns run from 0 to 4. A value outside that range logs an error and falls back in the
        /// same way as the other tables.
        /// </summary>
        private static string GetPatternName(int settingValue)
        {
            switch (settingValue)
            {
                case 0:
                    return "Second_Setting_Horizontal";

                case 1:
                    return "Second_Setting_Vertical";

                case 2:
                    return "Second_Setting_Circle";

                case 3:
                    return "Second_Setting_8_Horizontal";

                case 4:
                    return "Second_Setting_8_Vertical";

                default:
                    Debug.LogError(string.Format("Setting Value {0} is not defined.", settingValue));
                    return string.Format("Second_Setting_{0}", settingValue);
            }
        }
    }
}
