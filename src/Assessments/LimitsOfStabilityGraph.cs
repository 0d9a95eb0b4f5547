/*
 * Draws a limits-of-stability result on two graphs: a line graph with one series per direction for
 * the sway path, and a points graph marking each target as reached or missed. Both fill methods
 * take the level and patient height from the payload parameters and mark the centre as reached.
 * They then convert each segment's positions to angles from the patient's height, clamp them to
 * the axes, thin them out, and add them to the series of that segment's direction.
 * FillDataInstantly adds everything at once and refreshes both graphs, while FillDataSlowly starts
 * one coroutine per segment that adds a point per frame. Every method appends, so earlier points
 * stay until ClearData empties the series.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Assessments
{
    public class LimitsOfStabilityGraph : MonoBehaviour
    {
        [SerializeField] private WMG_Axis_Graph _lineGraph;
        [SerializeField] private WMG_Axis_Graph _pointsGraph;

        [SerializeField] private WMG_Series _limitsPointsPassSeries;
        [SerializeField] private WMG_Series _limitsPointsFailSeries;

        /// <summary>
        /// Squared-distance threshold for treating two points as the same. 0.008 is a distance of
        /// about 0.089, so (0,0) and (0.05,0.05), with a squared distance of 0.005, count as
        /// similar.
        /// </summary>
        private const float LimitsAccuracySetter = 0.008f;

        public void FillDataSlowly(LoSPayloadElement data, LoSRawDataPayloadElement rawData)
        {
            float limitAngle;
            // parameters[0] picks the target distance in percent: 2 gives 75, 3 gives 100, and any
            // other value gives 50.
            switch(data.parameters[0])
            {
                case 2:
                    limitAngle = 75;
                    break;
                case 3:
                    limitAngle = 100;
                    break;
                default:
                    limitAngle = 50;
                    break;
            }

            // parameters[1] is divided by 100; for example, 175 becomes 1.75, the height scale
            // that CalculateLimits uses.
            var patientHeight = (float)data.parameters[1]/100;

            // The centre point is drawn as reached before any direction target.
            DrawPointLimits(0, limitAngle, true);
            for (var i=0; i < rawData.segmentData.Count; i++)
            {
                // Each segment gets its own coroutine, so all directions are drawn side by side,
                // one point per frame each. segmentData and losPointReached are read with the same
                // index, so losPointReached needs at least as many entries.
                StartCoroutine(FillLineDataSlowly(rawData.segmentData[i].data, rawData.segmentData[i].direction, 
                    patientHeight, limitAngle, rawData.losPointReached[i]));
            }
                
        }

        public void ClearData()
        {
            // Empties every line series and both point series, then refreshes both graphs so they
            // show the empty state.
            foreach (var lineObject in _lineGraph.lineSeries)
            {
                var series = lineObject.GetComponent<WMG_Series>();
                series.pointValues.Clear();
            }

            _limitsPointsFailSeries.pointValues.Clear();
            _limitsPointsPassSeries.pointValues.Clear();

            _lineGraph.Refresh();
            _pointsGraph.Refresh();

        }

        public void InitialiseGraph()
        {
            ClearData();

            // After clearing, the centre is put back as a reached point.
            _limitsPointsPassSeries.pointValues.Add(new Vector2(0,0));
        }

        public void FillLineData(List<LoggedPosition> loggedPositions, int currentPoint, float patientHeight, float percentage, bool pointReached)
        {
            DrawPointLimits(currentPoint, percentage, pointReached);

            // Unlike the coroutine version, all filtered points are added in one go through
            // DrawGraphLine.
            var data = FilterLOSData(loggedPositions, patientHeight);

            var segment = new LoSSegmentData(currentPoint, data);

            DrawGraphLine(segment);
        }

        private IEnumerator FillLineDataSlowly(List<LoggedPosition> loggedPositions, int currentPoint, float patientHeight, 
            float percentage, bool pointReached)
        {
            DrawPointLimits(currentPoint, percentage, pointReached);
            var data = FilterLOSData(loggedPositions, patientHeight);
            // A segment with no positions still gets its target point, drawn above, but no line.
            if (data.Count == 0) yield break;

            // Directions are 1-based, so direction 1 uses line series 0.
            var series = _lineGraph.lineSeries[currentPoint - 1].GetComponent<WMG_Series>();
            var previousPosition = data[0].position.GetVector2();
            // The first filtered point is added before the loop, and the loop then skips it
            // because it is similar to itself.
            series.pointValues.Add(previousPosition);
            foreach (var datum in data)
            {
                var currentPosition = datum.position.GetVector2();
                if (ValuesSimilar(currentPosition, previousPosition)) continue;
                previousPosition = currentPosition;
                series.pointValues.Add(currentPosition);
                // Waiting for the end of the frame spreads the drawing over frames, one new point
                // each.
                yield return new WaitForEndOfFrame();
            }
            
        }

        private List<LoggedPosition> FilterLOSData(List<LoggedPosition> loggedPositions, float patientHeight)
        {
            var data = new List<LoggedPosition>();

            // Empty input returns an empty list; otherwise the first position is always kept.
            if (loggedPositions.Count <= 0) return data;
            var basePosition = loggedPositions[0];
            var oldVector = CalculateLimits(loggedPositions[0], patientHeight);
            data.Add(oldVector);

            for (var i = 1; i < loggedPositions.Count; i++)
            {
                // A raw position equal to the last kept raw position is skipped before conversion.
                // A converted point is also dropped when it lies within the similarity threshold
                // of the last kept one. The base moves only when a point is kept.
                if (loggedPositions[i].position.GetVector2() == basePosition.position.GetVector2()) continue; //only run if not the same as base.
                var newVector = CalculateLimits(loggedPositions[i], patientHeight);
                if (ValuesSimilar(oldVector.position.GetVector2(), newVector.position.GetVector2())) continue; 
                data.Add(newVector); // avoiding duplicates
                basePosition = loggedPositions[i];
                oldVector = newVector;
            }

            return data;
        }

        private LoggedPosition CalculateLimits(LoggedPosition positionValue, float patientHeight)
        {
            var loggedPosition = new LoggedPosition(positionValue.position.GetVector2(), positionValue.time);
            // Converts each axis offset to an angle in degrees as asin of the offset over 0.5527
            // times the height. For example, a height of 1.8 gives a divisor of about 0.995, so an
            // offset of 0.1 gives about 5.8 degrees. An offset larger than the divisor makes asin
            // return NaN, which ValidatePoint turns into 0.
            var xLimit = Mathf.Asin(positionValue.position.x / (patientHeight * 0.5527f)) * 180 / Mathf.PI;
            var yLimit = Mathf.Asin(positionValue.position.y / (patientHeight * 0.5527f)) * 180 / Mathf.PI;

            // Clamped to the points graph's axes, so the line stays inside the visible range.
            var validatedPoint = ValidatePoint(_pointsGraph, xLimit, yLimit);
            loggedPosition.position = validatedPoint;
            return loggedPosition;
        }

        /// <summary>
        /// Index 0 is the centre, and 1 to 8 run clockwise from straight up. Each direction has its
        /// own base distance scaled by percentage over 100; for example, index 3 at 75 gives (6,
        /// 0). Any other index logs an error and returns the origin.
        /// </summary>
        private Vector2 CalculatePointPosition(int pointIndex, float percentage)
        {
            var pointPosition = Vector2.zero;
            switch(pointIndex)
            {
                case 0:
                    return new Vector2(0,0);
                case 1:
                    return new Vector2(0, 6.25f * percentage * .01f);
                case 2:
                    return new Vector2(5.038f * percentage * .01f, 5.038f * percentage * .01f);
                case 3:
                    return new Vector2(8f * percentage * .01f, 0);
                case 4:
                    return new Vector2(4.419f * percentage * .01f, -4.419f * percentage * .01f);
                case 5:
                    return new Vector2(0, -4.5f * percentage * .01f);
                case 6:
                    return new Vector2(-4.419f * percentage * .01f, -4.419f * percentage * .01f);
                case 7:
                    return new Vector2(-8f * percentage * .01f, 0);
                case 8:
                    return new Vector2(-5.038f * percentage * .01f, 5.038f * percentage * .01f);
                default:
                    Debug.LogError($"Index {pointIndex} isn't defined.");
                    return pointPosition;
            }
        }

        private void DrawPointLimits(int pointIndex, float percentage, bool pointReached)
        {
            // Reached targets go to the pass series and missed ones to the fail series; nothing is
            // removed, so repeated calls add more points.
            if (pointReached)
                _limitsPointsPassSeries.pointValues.Add(CalculatePointPosition(pointIndex, percentage));
            else
                _limitsPointsFailSeries.pointValues.Add(CalculatePointPosition(pointIndex, percentage));
        }

        public void DrawGraphLine(LoSSegmentData segment)
        {
            var lines = _lineGraph.lineSeries;
            // The -1 is due to the fact that the client sees the first line as 1, while the back end sees it as 0.
            FillSeries(lines[segment.direction-1].GetComponent<WMG_Series>(), segment.GetPositions());
        }
            
        public void DrawGraph(List<LoSSegmentData> data, bool useCoroutine)
        {
            var lines = _lineGraph.lineSeries;
            foreach (var segment in data)
            {
                // With useCoroutine true, segments are appended to the existing per-direction
                // series; otherwise each segment gets a new series styled as a thin dark grey
                // line. No coroutine is started here in either case.
                if (useCoroutine)
                {
                    FillSeries(lines[segment.direction-1].GetComponent<WMG_Series>(), segment.GetPositions());
                }
                else
                {
                    WMG_Series series = _lineGraph.addSeries();
                    series.hidePoints = true;
                    series.hideLines = false;
                    series.lineColor = new Color(0.196078431f, 0.196078431f, 0.196078431f);
                    series.lineScale = .5f;
                    series.pointValues.SetList(segment.GetPositions());
                }
            }
        }

        private void FillSeries(WMG_Series series, List<Vector2> data)
        {
            foreach (var datum in data)
            {
                series.pointValues.Add(datum);
            }
        }

        private SerializableVector2 ValidatePoint(WMG_Axis_Graph graph, float xValue, float yValue)
        {
            // Clamps each value to its axis range. NaN fails every comparison, so it passes
            // through the clamps and is set to 0 below.
            if (xValue < graph.xAxis.AxisMinValue)
            {
                xValue = graph.xAxis.AxisMinValue;
            }
            else if (xValue > graph.xAxis.AxisMaxValue)
            {
                xValue = graph.xAxis.AxisMaxValue;
            }
            if (yValue < graph.yAxis.AxisMinValue)
            {
                yValue = graph.yAxis.AxisMinValue;
            }
            else if (yValue > graph.yAxis.AxisMaxValue)
            {
                yValue = graph.yAxis.AxisMaxValue;
            }

            if (float.IsNaN(xValue))
                xValue = 0;
            if (float.IsNaN(yValue))
                yValue = 0;
            return new SerializableVector2(xValue, yValue);
        }

        private bool ValuesSimilar(Vector2 firstVector, Vector2 secondVector)
        {
            var vectorValue = secondVector - firstVector;
            // Compares the squared length, which avoids a square root, against
            // LimitsAccuracySetter.
            return vectorValue.sqrMagnitude <= LimitsAccuracySetter;
        }

        public void FillDataInstantly(LoSPayloadElement data, LoSRawDataPayloadElement rawData)
        {
            float limitAngle;
            // Same parameter mapping as in FillDataSlowly.
            switch(data.parameters[0])
            {
                case 2:
                    limitAngle = 75;
                    break;
                case 3:
                    limitAngle = 100;
                    break;
                default:
                    limitAngle = 50;
                    break;
            }

            var patientHeight = (float)data.parameters[1]/100;

            DrawPointLimits(0, limitAngle, true);
            for (var i=0; i < rawData.segmentData.Count; i++)
            {
                FillLineData(rawData.segmentData[i].data, rawData.segmentData[i].direction, 
                    patientHeight, limitAngle, rawData.losPointReached[i]);
            }
            // Both graphs are refreshed once, after all segments have been added.
            _lineGraph.Refresh();
            _pointsGraph.Refresh();
        }
    }
}
