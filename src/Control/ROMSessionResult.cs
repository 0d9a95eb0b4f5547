/*
 * Holds one ROM test's settings and its resulting range values, either as defaults or parsed from
 * a pipe-separated string.
 */
using System;
using UnityEngine;

namespace Control
{
    public class ROMSessionResult
    {
        // Variables passed into ROM test prefab
        public int difficulty;
        public int secondSetting;
        public int timeSet;
        public int mivanixMode;

        // ROM Variables
        public int romX;
        public int romY;
        public ROMSessionResult()
        {
            difficulty = 0;
            secondSetting = 0;
            timeSet = 0;
            mivanixMode = -1;
            romX = 0;
            romY = 0;
        }
        public ROMSessionResult(string data)
        {
            // Expects at least six integer fields in field order. Extra fields are ignored, fewer
            // throw IndexOutOfRangeException, and a non-integer field throws FormatException.
            string[] dataArray = data.Split('|');

            difficulty = int.Parse(dataArray[0]);
            secondSetting = int.Parse(dataArray[1]);
            timeSet = int.Parse(dataArray[2]);
            mivanixMode = int.Parse(dataArray[3]);
            romX = int.Parse(dataArray[4]);
            romY = int.Parse(dataArray[5]);
        }
    }
}
