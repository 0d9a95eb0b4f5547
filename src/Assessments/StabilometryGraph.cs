/*
 * Plots a recorded centre-of-pressure trace and its ellipse on the WMG_Axis_Graph attached to the
 * same GameObject. Logged positions are run through ButterworthFilter one axis at a time and
 * averaged, and the mean is subtracted so that both the trace and the ellipse are centred on the
 * origin and scaled by 100. Series 1 gets the ellipse first and the graph is refreshed. Series 0
 * then gets every tenth sample, either in one pass or from a coroutine that yields after every ten
 * added points. Every plotted point goes through ValidatePoint, which clamps it to the axis ranges
 * and turns NaN into 0.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assessments
{
    public class StabilometryGraph : MonoBehaviour
    {
        /// <summary>
        /// Index 0 holds the trace and index 1 the ellipse; both are indexed directly, so the array
        /// needs at least two entries.
        /// </summary>
        [SerializeField] private WMG_Series[] _series;

        /// <summary>
        /// Passed, together with 10f, to ButterworthFilter.FilterData for both axes.
        /// </summary>
        private readonly float SAMPLE_TIME = 0.005f;
        private const int EllipsePointsNumber = 50;

        /// <summary>
        /// Squared-distance threshold for ValueSimilar; in plotted units (already scaled by 100) it
        /// drops a point lying within 0.1 of the last added one.
        /// </summary>
        private float accuracySetter = 0.01f;

        /// <summary>
        /// Empties both series and redraws; a DrawStabilometryLine coroutine started earlier by
        /// FillDataSlowly is not stopped here.
        /// </summary>
        public void ClearData()
        {
            _series[0].pointValues.Clear();
            _series[1].pointValues.Clear();

            this.GetComponent<WMG_Axis_Graph>().Refresh();
        }

        public void FillDataSlowly(List<LoggedPosition> data)
        {
            // data.Count is passed as the sample count, so the count matches the length of the
            // filtered array.
            Vector2[] filteredPositions = ButterworthFilterData(data);
            FillDataSlowly(filteredPositions, data.Count);
        }

        private void FillDataSlowly(Vector2[] filteredPositions, float sampleNumber)
        {
            WMG_Axis_Graph graph = this.GetComponent<WMG_Axis_Graph>();

            var copAverageX = CalculateAverage(filteredPositions, sampleNumber, true);
            var copAverageY = CalculateAverage(filteredPositions, sampleNumber, false);

            var ellipsePoints = CalculateEllipsePoints(graph, copAverageX, copAverageY, filteredPositions, sampleNumber);
            // The ellipse is set and the graph refreshed before any trace point is added, so the
            // ellipse is visible while the trace is drawn gradually.
            _series[1].pointValues.SetList(ellipsePoints);

            graph.Refresh();

            // Trace points are added by a coroutine, so this method returns before series 0 is
            // complete.
            var positionsToAdd = TrimData(graph, filteredPositions, sampleNumber, copAverageX, copAverageY);
            this.StartCoroutine(DrawStabilometryLine(positionsToAdd, copAverageX, copAverageY));
        }


        public void FillDataInstantly(List<LoggedPosition> data)
        {
            Vector2[] filteredPositions = ButterworthFilterData(data);
            FillDataInstantly(filteredPositions, data.Count);
        }

        private void FillDataInstantly(Vector2[] filteredPositions, float sampleNumber)
        {
            WMG_Axis_Graph graph = this.GetComponent<WMG_Axis_Graph>();

            var copAverageX = CalculateAverage(filteredPositions, sampleNumber, true);
            var copAverageY = CalculateAverage(filteredPositions, sampleNumber, false);

            var ellipsePoints = CalculateEllipsePoints(graph, copAverageX, copAverageY, filteredPositions, sampleNumber);
            _series[1].pointValues.SetList(ellipsePoints);

            graph.Refresh();

            var positionsToAdd = TrimData(graph, filteredPositions, sampleNumber, copAverageX, copAverageY);
            // All trimmed points are added within this call, with no yielding between them.
            DrawStabilometryLineInstantly(positionsToAdd);
        }

        /// <summary>
        /// Adds the first point unconditionally, then each later point only if it is farther than
        /// the threshold from the last point that was added, not from its immediate predecessor.
        /// Points are appended to whatever series 0 already holds. Example: for (0,0), (0.05,0.05),
        /// (0.2,0), the middle point (squared distance 0.005) is skipped and the third (0.04 from
        /// (0,0)) is added.
        /// </summary>
        private void DrawStabilometryLineInstantly(List<Vector2> data)
        {
            if (data.Count <= 0)
            {
                return;
            }
            var previousPosition = data[0];
            _series[0].pointValues.Add(previousPosition);

            for (int i = 1; i < data.Count; i++)
            {
                if (ValueSimilar(data[i], previousPosition) == false)
                {
                    var point = data[i];
                    previousPosition = data[i];
                    _series[0].pointValues.Add( point );
                }
            }
        }

        //Draws line slower than prints the whole graph instantly
        private IEnumerator DrawStabilometryLine(List<Vector2> data, float cop_mean_x, float cop_mean_y)
        {
            // Empty input adds nothing and ends the coroutine at once.
            if (data.Count <= 0)
            {
                yield break;
            }
            var previousPosition = data[0];
            _series[0].pointValues.Add( previousPosition );
            // Counts only points that were actually added, so skipped near-duplicates never cause
            // a wait.
            int waitIterator = 0;

            for (int i = 1; i < data.Count; i++)
            {
                if (ValueSimilar(data[i], previousPosition) == false)
                {
                    var point = data[i];
                    previousPosition = data[i];
                    _series[0].pointValues.Add( point );

                    // Pauses after every tenth added point; for example, 95 points added after the
                    // first give 9 pauses.
                    if ((++waitIterator) % 10 == 0)
                    {
                        // Resumes after the current frame has rendered, which spreads the
                        // additions across frames.
                        yield return new WaitForEndOfFrame();
                    }
                }
            }
        }

        /// <summary>
        /// Uses positions as given, with no Butterworth filtering and no similarity thinning,
        /// replaces series 0 in one call and refreshes once at the end; sampleNumber must not
        /// exceed positions.Length.
        /// </summary>
        public void FillData(Vector2[] positions, float sampleNumber)
        {
            WMG_Axis_Graph graph = this.GetComponent<WMG_Axis_Graph>();

            float copAverageX = CalculateAverage(positions, sampleNumber, true);
            float copAverageY = CalculateAverage(positions, sampleNumber, false);
            var positionsToAdd = TrimData(graph, positions, sampleNumber, copAverageX, copAverageY);
            _series[0].pointValues.SetList(positionsToAdd);

            var ellipsePoints = CalculateEllipsePoints(graph, copAverageX, copAverageY, positions, sampleNumber);
            _series[1].pointValues.SetList(ellipsePoints);

            graph.Refresh();
        }


        /// <summary>
        /// Keeps indices 0, 10, 20, … below sampleNumber, subtracts the mean, scales by 100 and
        /// clamps. Example: sampleNumber 25 gives three points (indices 0, 10, 20), and a sample x
        /// of 0.013 with a mean of 0.010 becomes 0.3.
        /// </summary>
        private List<Vector2> TrimData(WMG_Axis_Graph graph, Vector2[] positions, float sampleNumber, float copAverageX, float copAverageY)
        {

            List<Vector2> verticesListToDraw = new List<Vector2>();
            for (int i = 0; i < sampleNumber; i += 10)
            {
                float X = positions[i].x * 100f - (copAverageX * 100f);
                float Y = positions[i].y * 100f - (copAverageY * 100f);

                var validatedPosition = ValidatePoint(graph, X, Y);

                verticesListToDraw.Add(validatedPosition);
            }

            return verticesListToDraw;
        }

        /// <summary>
        /// A sampleNumber below 1, including 0, returns 0 instead of dividing by zero.
        /// </summary>
        private float CalculateAverage(Vector2[] positions, float sampleNumber, bool calculateX)
        {
            float average = 0;

            if (sampleNumber < 1)
            {
                return 0;
            }

            for (int i = 0; i < sampleNumber; i++)
            {
                if (calculateX == true)
                {
                    average += positions[i].x;
                }
                else
                {
                    average += positions[i].y;
                }
            }

            return average / sampleNumber;
        }

        /// <summary>
        /// Builds the covariance matrix of the positions and takes its eigenvalues as the squared
        /// spreads along the principal axes. It scales their roots by √5.991 to get the semi-axes
        /// and returns 50 points of the rotated ellipse, centred on the origin and scaled by 100
        /// like the trace.
        /// </summary>
        private List<Vector2> CalculateEllipsePoints
        (
            WMG_Axis_Graph graph, 
            float copAverageX, 
            float copAverageY, 
            Vector2[] positions, 
            float sampleNumber
        )
        {
            float varianceX = 0;
            float covarianceXY = 0;
            float varianceY = 0;

            for (int i = 0; i < sampleNumber; i++)
            {
                varianceX += (positions[i].x - copAverageX) * (positions[i].x - copAverageX);
                covarianceXY += (positions[i].x - copAverageX) * (positions[i].y - copAverageY);
                varianceY += (positions[i].y - copAverageY) * (positions[i].y - copAverageY);
            }

            //covariance matrix
            varianceX = varianceX / sampleNumber;
            // Divides by sampleNumber, not sampleNumber − 1; with sampleNumber 0 these become NaN,
            // which ValidatePoint later maps to 0.
            covarianceXY = covarianceXY / sampleNumber;
            varianceY = varianceY / sampleNumber;



            //diagonalize the matrix
            float m1 = 0.5f * (varianceX + varianceY) + Mathf.Sqrt(0.25f * (varianceX + varianceY) * (varianceX + varianceY) - (varianceX * varianceY - covarianceXY * covarianceXY));
            // m1 and m2 are the eigenvalues of [[varianceX, covarianceXY], [covarianceXY,
            // varianceY]], and m1 ≥ m2. Example: varianceX 4, varianceY 1 and covariance 0 give
            // 2.5 ± √(6.25 − 4), that is 4 and 1.
            float m2 = 0.5f * (varianceX + varianceY) - Mathf.Sqrt(0.25f * (varianceX + varianceY) * (varianceX + varianceY) - (varianceX * varianceY - covarianceXY * covarianceXY));

            //compute the two semi-axis lengths
            float l1 = Mathf.Sqrt(m1) * Mathf.Sqrt(5.991f);
            // If rounding leaves the discriminant or m2 slightly negative, Mathf.Sqrt yields NaN,
            // and ValidatePoint turns the affected coordinates into 0.
            float l2 = Mathf.Sqrt(m2) * Mathf.Sqrt(5.991f);

            // (m_xy, m_yx) is the direction used for the l1 axis; for an eigenvalue m, the vector
            // (m − varianceY, covarianceXY) satisfies the eigenvector equation of the matrix
            // above.
            float m_xy, m_yx;

            if (l1 > l2)
            {
                // With zero covariance the matrix is already diagonal, so a fixed unit vector is
                // used instead of one built from the eigenvalue.
                if (covarianceXY != 0)
                {
                    m_xy = m1 - varianceY;
                    m_yx = covarianceXY;
                }
                else
                {
                    m_xy = 1;
                    m_yx = 0;
                }
            }
            else
            {
                // Since m1 ≥ m2, this branch runs only when the two lengths are equal or a NaN
                // makes the comparison false.
                if (covarianceXY != 0)
                {
                    m_xy = m2 - varianceY;
                    m_yx = covarianceXY;
                }
                else
                {
                    m_xy = 0;
                    m_yx = 1;
                }
            }

            //compute bivariate normal distribution angle (ecliptic angle)
            float theta = Mathf.Atan2(m_yx, m_xy);



            // Angular step between consecutive ellipse points; point i sits at parameter i ×
            // theta_grid.
            float theta_grid = 0.12822828f;
            

            var ellipsePositions = new List<Vector2>();
            for (int i = 0; i < EllipsePointsNumber; i++)
            {
                // Rotates (l1·cos t, l2·sin t) by theta, so the l1 semi-axis lies along the chosen
                // direction.
                float x = Mathf.Cos(theta) * l1 * Mathf.Cos(i * theta_grid) - Mathf.Sin(theta) * l2 * Mathf.Sin(i * theta_grid);
                float y = Mathf.Sin(theta) * l1 * Mathf.Cos(i * theta_grid) + Mathf.Cos(theta) * l2 * Mathf.Sin(i * theta_grid);

                var validatedPosition = ValidatePoint(graph, x * 100, y * 100);
                ellipsePositions.Add(validatedPosition);
            }

            return ellipsePositions;
        }

        /// <summary>
        /// Clamps each coordinate to the graph's current axis limits, then maps NaN to 0. The NaN
        /// check comes last because every comparison with NaN is false, so clamping lets NaN
        /// through unchanged.
        /// </summary>
        private Vector2 ValidatePoint(WMG_Axis_Graph graph, float xValue, float yValue)
        {
            //Keep graph in the X and Y axis range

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
            {
                xValue = 0;
            }

            if (float.IsNaN(yValue))
            {
                yValue = 0;
            }

            return new Vector2(xValue, yValue);
        }

        #region Butterworth filter

        /// <summary>
        /// Splits the positions into x and y arrays, filters each with the same settings and zips
        /// the results back; FilterData must return at least data.Count values.
        /// </summary>
        private Vector2[] ButterworthFilterData(List<LoggedPosition> data)
        {
            Vector2[] filteredVector = new Vector2[data.Count];

            float[] x = new float[data.Count];
            float[] y = new float[data.Count];

            for (int i = 0; i < data.Count; i++)
            {
                x[i] = data[i].position.GetVector2().x;
                y[i] = data[i].position.GetVector2().y;
            }

            var filteredDataX = ButterworthFilter.FilterData(x, SAMPLE_TIME, 10f);
            var filteredDataY = ButterworthFilter.FilterData(y, SAMPLE_TIME, 10f);

            for (int i = 0; i < data.Count; i++)
            {
                filteredVector[i] = new Vector2(filteredDataX[i], filteredDataY[i]);
            }

            return filteredVector;
        }

        /// <summary>
        /// Compares squared length with accuracySetter, which avoids a square root; a distance
        /// equal to the threshold counts as similar.
        /// </summary>
        private bool ValueSimilar(Vector2 firstVector, Vector2 secondVector)
        {
            var sqrdDist = (secondVector - firstVector).sqrMagnitude;

            return (sqrdDist <= accuracySetter);
        }


        #endregion
    }
}
