/*
 * Carries one therapy session result between the game, the web form sent to the server, and the
 * pipe-separated text read back. The full constructor is filled at the end of a game, GetForm
 * turns it into POST fields, and TryParseWebresultFormat rebuilds it from a 14-field string. The
 * date string must keep the "yyyy-MM-dd HH:mm:ss" pattern for GetDateTime and GetDateTimeString to
 * work.
 */
using System;
using System.Globalization;
using UnityEngine;

namespace Control
{
    public class SessionResult
    {
        /// <summary>
        /// Stays empty until TryParseWebresultFormat fills it; the full constructor never sets it.
        /// </summary>
        public string id = "";
        public string patientID;
        public string institutionID;
        public string clinicianID;
        /// <summary>
        /// The parameterless constructor leaves this empty, and GetDateTime throws FormatException
        /// on an empty string.
        /// </summary>
        public string dateTime = "";
        /// <summary>
        /// 0:DynamicStability
        /// 1:Symmetry
        /// 2:PreferredDirection
        /// 3:FixationStability
        /// </summary>
        public int scenario;
        public int difficulty;
        public int secondSetting;
        public int timePlayed;
        public int timeSet;
        public int mivanixMode;
        public int score;
        /// <summary>
        /// When built at game end, romX and romY hold the 0 to 5 ROM steps from Movement.
        /// </summary>
        public int romX;
        public int romY;

        public SessionResult()
        {
            patientID = "0";
            clinicianID = "0";
            institutionID = "0";
            scenario = 0;
            difficulty = 0;
            secondSetting = 0;
            timeSet = 0;
            timePlayed = 0;
            // Defaults to -1, the same default ROMSessionResult uses.
            mivanixMode = -1;
            score = 0;
            romX = 0;
            romY = 0;
        }

        public SessionResult(string patientID, string institutionID, string clinicianID, string dateTime, int scenario,
            int difficulty, int secondSetting, int timeSet, int timePlayed, int mivanixMode, int score, int[] rom)
        {
            this.patientID = patientID;
            this.institutionID = institutionID;
            this.clinicianID = clinicianID;
            this.dateTime = dateTime;
            this.scenario = scenario;
            this.difficulty = difficulty;
            this.secondSetting = secondSetting;
            this.timeSet = timeSet;
            this.timePlayed = timePlayed;
            this.mivanixMode = mivanixMode;
            this.score = score;
            // rom needs at least two entries, x first and then y, in the order
            // GetMaxPositionDistanceInInt returns them.
            romX = rom[0];
            romY = rom[1];
        }

        public WWWForm GetForm()
        {
            WWWForm form = new WWWForm();
            form.AddField("patient_id", patientID);
            // The institution is read from DBManager.institutionID, not from this object's
            // institutionID field.
            form.AddField("institution_id", Main.DBManager.institutionID);
            form.AddField("clinician_id", clinicianID);
            form.AddField("date_time", dateTime);
            form.AddField("scenario_id", scenario.ToString());
            form.AddField("difficulty", difficulty.ToString());
            form.AddField("second_setting", secondSetting.ToString());
            form.AddField("time_set", timeSet.ToString());
            form.AddField("time_played", timePlayed.ToString());
            form.AddField("mivanix_mode", mivanixMode.ToString());
            form.AddField("score", score.ToString());
            form.AddField("rom_x", romX.ToString());
            form.AddField("rom_y", romY.ToString());
            return form;
        }

        public DateTime GetDateTime()
        {
            // The text must match the pattern exactly, with a 24-hour clock; any other text throws
            // FormatException.
            return DateTime.ParseExact(dateTime, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        public string GetDateTimeString()
        {
            DateTime date = GetDateTime();
            string month = StringFormatter.GetShortMonthString(date.Month);
            // Gives the day without a leading zero, the short month name, then the year; day 5 of
            // month 3 gives "5", month 3's short name, then the year.
            return string.Format("{0} {1} {2}", date.Day, month, date.Year);
        }


        /// <summary>
        /// Tries to parse the webresult formatted data.
        /// </summary>
        /// <param name="data">The default webresult data as a string contaning the character "|" as separator.</param>
        /// <param name="result">Instance where the parsed data will be saved.</param>
        /// <returns>
        /// A boolean which is true if the data was correctly parsed into result.
        /// </returns>
        public static bool TryParseWebresultFormat(string data, out SessionResult result)
        {
            // result stays null on every false return.
            result = null;
            // Null, empty or whitespace-only input is rejected before splitting.
            if (string.IsNullOrWhiteSpace(data))
            {
                Debug.LogWarning("TryParseWebresultFormat: Input data string is null or whitespace.");
                return false;
            }
            // A field containing '|' would split into extra fields, so the exact count check below
            // rejects it.
            string[] dataArray = data.Split('|');
            // Field order: id, patient, institution, clinician, scenario, dateTime, difficulty,
            // secondSetting, timeSet, timePlayed, mivanixMode, score, romX, romY.
            if (dataArray.Length != 14)
            {
                Debug.LogWarning($"TryParseWebresultFormat: Input data string has {dataArray.Length} fields, but expected 14. Data: {data}");
                return false;
            }
            // The nine integer fields are checked in order, and the first failure stops the rest.
            // The five string fields, including the date, are taken unchecked, so GetDateTime can
            // still throw later.
            if(!int.TryParse(dataArray[4], out int scenarioParsed)
                || !int.TryParse(dataArray[6], out int difficultyParsed)
                || !int.TryParse(dataArray[7], out int secondSettingParsed)
                || !int.TryParse(dataArray[8], out int timeSetParsed)
                || !int.TryParse(dataArray[9], out int timePlayedParsed)
                || !int.TryParse(dataArray[10], out int mivanixModeParsed)
                || !int.TryParse(dataArray[11], out int scoreParsed)
                || !int.TryParse(dataArray[12], out int romXParsed)
                || !int.TryParse(dataArray[13], out int romYParsed))
            {
                Debug.LogWarning("TryParseWebresultFormat: Failed to parse one or more integer fields from input data string. Data: " + data);
                return false;
            }
            // The initializer runs after the parameterless constructor, so every default that
            // constructor sets is overwritten here.
            result = new SessionResult
            {
                id = dataArray[0],
                patientID = dataArray[1],
                institutionID = dataArray[2],
                clinicianID = dataArray[3],
                scenario = scenarioParsed,
                dateTime = dataArray[5],
                difficulty = difficultyParsed,
                secondSetting = secondSettingParsed,
                timeSet = timeSetParsed,
                timePlayed = timePlayedParsed,
                mivanixMode = mivanixModeParsed,
                score = scoreParsed,
                romX = romXParsed,
                romY = romYParsed
            };
            return true;
        }

    }
}
