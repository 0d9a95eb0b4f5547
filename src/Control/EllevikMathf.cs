using System.Collections.Generic;

using UnityEngine;

namespace Control
{
    public static class EllevikMathf
    {
        /// <summary>
        /// Both bounds are inclusive. An out-of-range value logs an error as well as returning
        /// false, so use this only where that log is wanted.
        /// </summary>
        public static bool IsValueAllowed(float value, float low, float high)
        {
            bool result = false;
            if (value >= low && value <= high)
            {
                result = true;
            }
            else
            {
                Debug.LogError("Value should be between " + low + " and " + high + ", but it is " + value + ".");
            }
            return result;
        }
        /// <summary>
        /// Linear remap without clamping, so values outside the old range extrapolate. For example,
        /// 5 in 0..10 mapped to 0..100 gives 50, and 15 gives 150. Equal oldMin and oldMax divide
        /// by zero and yield infinity or NaN.
        /// </summary>
        public static float TranslateRange(float value, float oldMin, float oldMax, float newMin, float newMax)
        {
            return (value - oldMin) * (newMax - newMin) / (oldMax - oldMin) + newMin;
        }

        /// <summary>
        /// Formats seconds to minutes and seconds
        /// </summary>
        /// <param name="seconds"></param>
        /// <returns></returns>
        public static string TimeToString(float seconds)
        {
            string minString;
            string secString;
            
            // Fractions are dropped, and minutes are not capped at two digits. For example, 125.7
            // gives "02:05" and 6000 gives "100:00".
            int min = (int)(seconds / 60);
            int sec = (int)(seconds % 60);
            if(min < 10)
            {
                minString = string.Format("0{0}", min);
            }
            else
            {
                minString = min.ToString();
            }

            if(sec < 10)
            {
                secString = string.Format("0{0}", sec); 
            }
            else
            {
                secString = sec.ToString();
            }

            return minString + ":" + secString;
        }

        /// <summary>
        /// Формирует строку длительности для отчёта <br/>
        /// Пример: "5 Часов 17 Минут"
        /// </summary>
        /// <param name="totalSeconds"></param>
        /// <returns></returns>
        public static string FormatReportDuration(int totalSeconds)
        {
            // Both unit words are looked up on every call, so the result follows the currently
            // selected locale.
            string minString = new UnityEngine.Localization.LocalizedString(tableReference: "MivanixLanguagesTable", tableEntryReference: "Minute_String").GetLocalizedString();
            string hourString = new UnityEngine.Localization.LocalizedString(tableReference: "MivanixLanguagesTable", tableEntryReference: "Hour_String").GetLocalizedString();
            // Leftover seconds are dropped. For example, 19020 gives 5 hours 17 minutes, and
            // anything under 60 gives "0" minutes. The same unit word serves singular and plural.
            int totalHours = totalSeconds / 3600;
            int remainingMinutes = totalSeconds % 3600 / 60;

            if (totalHours > 0 && remainingMinutes > 0)
            {
                return $"{totalHours} {hourString} {remainingMinutes} {minString}";
            }
            else if (totalHours > 0)
            {
                return $"{totalHours} {hourString}";
            }
            else 
            {
                return $"{remainingMinutes} {minString}";
            }
        }

        /// <summary>
        /// C# % keeps the dividend's sign, so negative results are shifted up. For example,
        /// Modulo(-7, 5) gives -2 + 5 = 3. A mod of zero throws DivideByZeroException.
        /// </summary>
        public static int Modulo(int num, int mod)
        {
            int remainder = num % mod;
            if(remainder >= 0)
            {
                return remainder;
            }
            else 
            {
                return remainder + Mathf.Abs(mod);
            }
        }

        public static bool IsAngleInsideRange(float angle, float min, float max)
        {
            float smallestEquivalentAngle = GetSmallestAngle(angle);
            float smallestMin = GetSmallestAngle(min);
            float smallestMax = GetSmallestAngle(max);
            

            // When min is greater than max after normalizing, the range wraps through 0. For
            // example, min 350 and max 10 accept 355 and 5 but not 180.
            if (smallestMin <= smallestMax)
            {
                return (smallestEquivalentAngle >= smallestMin && smallestEquivalentAngle <= smallestMax);
            }
            else
            {
                return ((smallestMin <= smallestEquivalentAngle && smallestEquivalentAngle <= 360f) || (0f <= smallestEquivalentAngle && smallestEquivalentAngle <= smallestMax));
            }
        }

        /// <summary>
        /// Returns the smallest equivalent angle, between 0 and 360 degrees.
        /// </summary>
        /// <param name="angle"></param>
        /// <returns></returns>
        public static float GetSmallestAngle(float angle)
        {
            //r = x % 1 = the decimal of x (e.g., 350.3 % 1 = 0.3). Preserve decimal part of float.
            float r = angle % 1;

            //mod(x) = mod(y)
            float mod = (Modulo((int)(angle - r), 360) + r);
            // Modulo returns 0..359 and r keeps the input's sign, so a negative fraction can push
            // the sum below zero. For example, -0.5 becomes 0 + -0.5, then 359.5. The result lies
            // in [0, 360), and -10.5 gives 349.5.
            if (mod < 0)
            {
                mod += 360f;
            }

            return mod;
        }

        /// <summary>
        /// Sets only the x-coordinate of a <c>Vector3</c>. <br></br>
        /// NOTE: <c>Vector3</c> is a struct, so the input <paramref name="target"/> is copied. The target vector is NOT modified.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="target"></param>
        /// <returns></returns>
        public static Vector3 SetX(float value, Vector3 target)
        {
            Vector3 retVector = target;
            retVector.x = value;
            return retVector;
        }

        /// <summary>
        /// Sets only the y-coordinate of a <c>Vector3</c>. <br></br>
        /// NOTE: <c>Vector3</c> is a struct, so the input <paramref name="target"/> is copied. The target vector is NOT modified.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="target"></param>
        /// <returns></returns>
        public static Vector3 SetY(float value, Vector3 target)
        {
            Vector3 retVector = target;
            retVector.y = value;
            return retVector;
        }

        /// <summary>
        /// Sets only the z-coordinate of a <c>Vector3</c>. <br></br>
        /// NOTE: <c>Vector3</c> is a struct, so the input <paramref name="target"/> is copied. The target vector is NOT modified.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="target"></param>
        /// <returns></returns>
        public static Vector3 SetZ(float value, Vector3 target)
        {
            Vector3 retVector = target;
            retVector.z = value;
            return retVector;
        }

        /// <summary>
        /// Generates a non repeating sequence of random numbers
        /// </summary>
        /// <param name="maxNumber">The maximum number to generate (exlusive)</param>
        /// <param name="noRandomNumbers">The length of the random sequence</param>
        /// <returns>A non repeating sequence of random numbers</returns>
        public static int[] NonRepeatingRandomGenerator(int maxNumber, int noRandomNumbers)
        {
            // Partial Fisher-Yates shuffle over 0..maxNumber-1. Each pick takes a slot from 0..i
            // and moves the last unused value into it, so no value is returned twice. Invalid
            // counts return the single-element array {-1}, which callers have to check for.
            int[] candidates = null;
            int[] numbers = null;
            if(noRandomNumbers > 0 && noRandomNumbers <= maxNumber)
            {
                candidates = new int[maxNumber];
                numbers = new int[noRandomNumbers];
                //fill the numbers
                for(int i = 0; i < maxNumber; i++)
                {
                    candidates[i] = i;
                }

                //randomly generate the non repeating sequence
                int j = 0;
                int rand;
                for(int i = (maxNumber - 1); i >= 0; i--)
                {
                    rand = Random.Range(0, i + 1);
                    numbers[j] = candidates[rand];
                    candidates[rand] = candidates[i];
                    j++;
                    if(j == noRandomNumbers)
                    {
                        break;
                    }
                }
            }
            else
            {
                numbers = new int[1];
                numbers[0] = -1;
            }
            return numbers;
        }

        /// <summary>
        /// Generates an array of points
        /// </summary>
        /// <param name="arrayToCurve">The points to which the returned array approximates</param>
        /// <param name="smoothness">How close should the returned array be to the input array</param>
        /// <returns>An array close to the input array</returns>
        public static Vector3[] MakeSmoothCurve(Vector3[] arrayToCurve, float smoothness)
        {
            //A bit of error handling for the smoothness parameter.
            if(smoothness < 1f)
            {
                smoothness = 1f;
            }
            // Evaluates one Bezier curve with every input point as a control point. Output length
            // is points times rounded smoothness, so 4 points with smoothness 3 give 12 points.
            // The first and last outputs equal the first and last inputs. Inner inputs are
            // generally not passed through.
            int points = arrayToCurve.Length;
            int NumberOfPoints = ((points) * Mathf.RoundToInt(smoothness)) - 1;
            List<Vector3> pointsCurved = new List<Vector3>(NumberOfPoints);
            List<Vector3> pointsInQuestion;
            float t = 0.0f;

            for (int i = 0; i < NumberOfPoints + 1; i++)
            {
                t = Mathf.InverseLerp(0, NumberOfPoints, i);
                // A fresh copy is made for each t because the inner loops overwrite it in place.
                // Work per output point grows with the square of the input count.
                pointsInQuestion = new List<Vector3>(arrayToCurve);

                for (int j = points - 1; j > 0; j--)
                {
                    for (int k = 0; k < j; k++)
                    {
                        pointsInQuestion[k] = (1-t) * pointsInQuestion[k] + t * pointsInQuestion[k+1];
                    }
                }
                pointsCurved.Add(pointsInQuestion[0]);
            }
            return pointsCurved.ToArray();
        }

        /// <summary>
        /// Clamps to the [-1, 1] domain of asin so rounding just past a limit does not produce NaN.
        /// NaN itself becomes 0, and each correction logs a warning.
        /// </summary>
        public static float CheckForAsinError(float value)  
        {
            if (float.IsNaN(value)) 
            {
                Debug.LogWarning(value + " was NaN.");
                return 0f;
            }
            else if (value < -1f)
            {
                Debug.LogWarning(value + " was lower than -1.");
                return -1f;
            }    
            else if (value > 1f)
            {
                Debug.LogWarning(value + " was greater than 1.");
                return 1f;
            }
            else
            {
                return value;
            }    
        }

        /// <summary>
        /// "Returns the average of the input values. Returns zero if the length of the input array is zero."
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static float AverageF(float[] data)
        {
	        float sum = 0.0f;
	        // A null array throws here. An empty one returns 0.
	        if (data.Length == 0)
	        {
		        return 0.0f;
	        }
	        for(int i = 0; i < data.Length; i++)
	        {
		        sum += data[i];
	        }
	        return (sum / data.Length);
        }
    }
}
