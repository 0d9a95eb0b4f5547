/*
 * Samples the board on a background thread every 5 ms while LoggingC.loggingRunning is set, and
 * writes timestamps and positions into LoggingC's shared arrays. Begin resets the write index and
 * time base before it raises the flag, and Finish or FinishLoSDirection lowers it. For
 * limits-of-stability runs, BeginLimitsOfStability must be called first. Each FinishLoSDirection
 * then copies the samples recorded so far into a per-direction table.
 */
using System.Threading;
using System.Collections.Generic;
using UnityEngine;
using System;

namespace Control
{
    public class LoggingHandler : MonoBehaviour
    {
        private AssessmentType _assessment = AssessmentType.Stabilometry;

        // Logging stuff
        Thread logThread;
        bool isThreadRunning = true;
        readonly long tickDelta = 50000; // TickRate => 5ms
        long tick = 0;
        long tickStart = 0;
        long tickInit = 0;
        /// <summary>
        /// This is the last writable slot, so there are 50000 samples, or 250 s at 5 ms each.
        /// </summary>
        readonly int maxIndex = 49999;
        int index = 0;

        // LimitsOfStability
        List<float[,]> LoSData;
        List<int> LoSDirectionIndex;

        /// <summary>
        /// Awake is called when the script instance is being loaded.
        /// </summary>
        void Awake()
        {
            LocationPointer.loggingScript = this;
        }

        // Start is called before the first frame update
        void Start()
        {
            tick = 0;
            tickStart = DateTime.Now.Ticks;
            tickInit = DateTime.Now.Ticks;
            logThread = new Thread(StartLogThread);
            logThread.IsBackground = true;
            logThread.Start();
        }

        // Thread for Logging
        void StartLogThread()
        {
            tickStart = DateTime.Now.Ticks;
            // Each pass sleeps 1 ms, so clearing isThreadRunning ends the loop after at most one
            // more pass.
            while (isThreadRunning)
            {
                if (LoggingC.loggingRunning)
                {
                    tick = DateTime.Now.Ticks;
                    if (tick - tickStart > tickDelta)
                    {
                        // If the thread is more than two intervals late (e.g. tickStart 0, tick
                        // 120000), it resyncs to now instead of firing a burst. Otherwise (e.g.
                        // tick 60000) it advances tickStart to 50000, so the average rate stays at
                        // one sample per interval.
                        if (tick - tickStart > 2 * tickDelta)
                        {
                            tickStart = tick;
                        }
                        else
                        {
                            tickStart += tickDelta;
                        }
                        LogData();
                    }
                }
                Thread.Sleep(1);
            }
        }

        void LogData()
        {
            // Ticks are 100 ns, so dividing by 10^7 gives seconds since Begin; 25000000 ticks
            // gives 2.5.
            float timeStampF = (tick - tickInit) / 10000000f;
            if (index >= 0 && index <= maxIndex)
            {
                LoggingC.timeStamp[index] = timeStampF;
                if (_assessment == AssessmentType.Symmetry)
                {
                    // Symmetry logs the summed loads of each force row instead of a position: x is
                    // row 0 and y is row 1.
                    LoggingC.loggedPosition[index] = new Vector2(
                            LocationPointer.movement.force[0, 0] + LocationPointer.movement.force[0, 1],
                            LocationPointer.movement.force[1, 0] + LocationPointer.movement.force[1, 1]);
                }
                else
                {
                    LoggingC.loggedPosition[index] = LocationPointer.movement.centeredPosition;
                }
            }
            index++;
            // Once the arrays are full, index stays at maxIndex, so every further sample
            // overwrites the last slot.
            if (index > maxIndex)
            {
                index = maxIndex;
            }
        }

        public void Begin(AssessmentType type)
        {
            _assessment = type;

            // index and tickInit are reset before loggingRunning is set, so the thread starts
            // writing at slot 0 with times from now.
            index = 0;
            LoggingC.lastSample = 0;
            tickInit = DateTime.Now.Ticks;
            LoggingC.loggingRunning = true;
        }

        public void BeginLimitsOfStability()
        {
            LoSData = new List<float[,]>();
            LoSDirectionIndex = new List<int>();
        }

        public void Finish()
        {
            LoggingC.lastSample = index--;
            LoggingC.loggingRunning = false;
        }

        public void FinishLoSDirection(int directionIndex)
        {
            int lastSample = index; // At the limits it is assumed that all 20 points have already been recorded
            LoggingC.lastSample = lastSample - 1;
            LoggingC.loggingRunning = false;

            // There is one row per sample, with columns x, y and time. LoSData and
            // LoSDirectionIndex grow in step, so entry n of each belongs to the same direction.
            float[,] directionSamples = new float[lastSample, 3];

            for (int j = 0; j < lastSample; j++)
            {
                directionSamples[j, 0] = LoggingC.loggedPosition[j].x;
                directionSamples[j, 1] = LoggingC.loggedPosition[j].y;
                directionSamples[j, 2] = LoggingC.timeStamp[j];
            }

            LoSData.Add(directionSamples);
            LoSDirectionIndex.Add(directionIndex);
        }

        // Stop logging thread if app exits
        private void OnApplicationQuit()
        {
            isThreadRunning = false;
            // Join waits until the loop sees the cleared flag; both quit and destroy do this, so
            // either path stops the thread.
            if (logThread != null)
                logThread.Join();
        }

        // Stop logging thread if App closes/crashes (also Editor)
        private void OnDestroy()
        {
            isThreadRunning = false;
            if (logThread != null)
                logThread.Join();
        }
    }
}
