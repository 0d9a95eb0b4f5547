/*
 * Drives a scrollable chart made of two charts that hold the same data: a content chart that
 * scrolls and a grid chart that stays fixed. FillChart clears both, adds the same series and
 * labels to each, widens the content to fit its categories, and picks a Y range. It then redraws
 * both and runs each chart's PostChartGeneration step. Every frame, Update fits the hider
 * rectangle over the grid's background, and after the first fill it also shifts the scroll
 * viewport's left edge onto the chart's left edge. Awake must find both charts, or every later
 * call fails.
 */
namespace Main.Reporting
{
    using ChartUtil;
    using UnityEngine;

    public class ScrollChart : MonoBehaviour
    {
        [SerializeField]
        private Chart _chartContent;
        [SerializeField] 
        private Chart _chartGrid;
        [SerializeField]
        private RectTransform _scrollRect;
        [SerializeField]
        private RectTransform _chartHiderRect;
        [SerializeField]
        private float _chartSingleBarSetWidth = 100;

        private ChartData _dynamicChartDataComponent;
        private ChartData _staticChartDataComponent;

        private ChartOptions _dynamicChartOptionsComponent;
        private ChartOptions _staticChartOptionsComponent;

        /// <summary>
        /// This is set after the first fill and never cleared, so every later frame re-aligns the
        /// scroll rect.
        /// </summary>
        bool _correctScrollSize;

        /// <summary>
        /// If either chart is missing, the cached components stay null and later Clear or FillChart
        /// calls throw; the warnings are the only sign of this.
        /// </summary>
        public void Awake()
        {
            if (_chartContent == null)
            {
                Debug.LogWarning("Chart Content missing");
                return;
            }

            if (_chartGrid == null)
            {
                Debug.LogWarning("Chart Grid missing");
                return;
            }

            _dynamicChartDataComponent = _chartContent.chartData;
            _staticChartDataComponent = _chartGrid.chartData;
            _dynamicChartOptionsComponent = _chartContent.chartOptions;
            _staticChartOptionsComponent = _chartGrid.chartOptions;
        }

        /// <summary>
        /// The hider is refitted on every frame, even before any data arrives, while the scroll
        /// rect is only aligned once a chart has been filled.
        /// </summary>
        private void Update()
        {
            if (_correctScrollSize)
            {
                ResizeScrollRect();
            }
            ResizeChartHider();
        }

        public ChartPointerHandler GetChartPointerHandler()
        {
            return _chartContent?.GetComponentInChildren<ChartPointerHandler>();
        }

        /// <summary>
        /// Only the grid chart's Y-axis title is reset, because FillChart only ever sets that one.
        /// </summary>
        public void Clear()
        {
            _dynamicChartDataComponent.series?.Clear();
            _dynamicChartDataComponent.categories?.Clear();
            _staticChartOptionsComponent.yAxis.title = string.Empty;

            _staticChartDataComponent.series?.Clear();
            _staticChartDataComponent.categories?.Clear();

        }

        /// <summary>
        /// The same series and label objects go into both charts, so the scrolling content and the
        /// fixed grid always show one data set. The steps run in this order: clear, fill, size,
        /// then rescale and redraw.
        /// </summary>
        public void FillChart(string yAxisTitle, Series[] dataSeries, System.Collections.Generic.List<string> categoryLabels)
        {
            Clear();
            _staticChartOptionsComponent.yAxis.title = yAxisTitle;
            foreach (var series in dataSeries)
            {
                _dynamicChartDataComponent.series.Add(series);
                _staticChartDataComponent.series.Add(series);
            }

            foreach (var label in categoryLabels)
            {
                _dynamicChartDataComponent.categories.Add(label);
                _staticChartDataComponent.categories.Add(label);
            }

            AdjustChartWidth();

            UpdateCharts();
        }

        /// <summary>
        /// Width is one slot per category but never narrower than the viewport. Example: 12
        /// categories at 100 give 1200, which is wider than an 800 viewport, so the chart scrolls;
        /// 3 categories give 300, so the viewport width of 800 is used.
        /// </summary>
        private void AdjustChartWidth()
        {
            // Update various chart properties based on the original chart data
            float chartWidth = _dynamicChartDataComponent.categories.Count * _chartSingleBarSetWidth;
            float containerWidth = _scrollRect.rect.width;
            float adjustedWidth = Mathf.Max(chartWidth, containerWidth);

            // Update the calculated width in the chart
            _chartContent.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, adjustedWidth);
        }

        /// <summary>
        /// The range is taken only from series and points whose show flag is set, so hidden data
        /// cannot stretch the axis.
        /// </summary>
        private void UpdateCharts()
        {


            float minValue = float.MaxValue;
            float maxValue = float.MinValue;
            bool validFound = false;

            if (_dynamicChartDataComponent.series != null)
            {
                foreach (var series in _dynamicChartDataComponent.series)
                {
                    if (series.show && series.data != null)
                    {
                        foreach (var dataPoint in series.data)
                        {
                            if (dataPoint.show)
                            {
                                // The first visible point seeds both bounds, so the float.MaxValue
                                // and float.MinValue starting values never reach the axis.
                                if (!validFound)
                                {
                                    
                                    minValue = dataPoint.value;
                                    maxValue = dataPoint.value;
                                    validFound = true;
                                }
                                else
                                {
                                    if (dataPoint.value < minValue)
                                        minValue = dataPoint.value;
                                    if (dataPoint.value > maxValue)
                                        maxValue = dataPoint.value;
                                }
                            }
                        }
                    }
                }
            }

            
            // There are three cases. With no visible points the axis is fixed at 0 to 1. With one
            // repeated value, such as 5, the axis runs from 0 to 5.1, since a range of zero height
            // cannot be scaled. Otherwise the chart library picks the axis values itself.
            if (!validFound)
            {
                ConfigureAxisValues(_dynamicChartOptionsComponent, _dynamicChartDataComponent, false, 0, 1);
                ConfigureAxisValues(_staticChartOptionsComponent, _staticChartDataComponent, false, 0, 1);

                Debug.Log("CurrentReport: No actual data, setting Y-axis to 0-1 and X-axis to 0.");
            }
            else if (minValue == maxValue)
            {
                ConfigureAxisValues(_dynamicChartOptionsComponent, _dynamicChartDataComponent, false, 0, maxValue + 0.1f);
                ConfigureAxisValues(_staticChartOptionsComponent, _staticChartDataComponent, false, 0, maxValue + 0.1f);
                Debug.Log($"CurrentReport: All data points same value. Setting Y-axis min/max to {0}/{maxValue + 0.1f}.");
            }
            else
            {
                ConfigureAxisValues(_dynamicChartOptionsComponent, _dynamicChartDataComponent, true, 0, 0);
                ConfigureAxisValues(_staticChartOptionsComponent, _staticChartDataComponent, true, 0, 0);
                Debug.Log("CurrentReport: Valid data range. Enabling auto axis values.");
            }

            // The content chart shows the X labels and the grid shows the Y labels, so the fixed
            // grid carries the Y axis while the scrolling content carries the category names.
            _dynamicChartOptionsComponent.xAxis.enableLabel = true;
            _staticChartOptionsComponent.yAxis.enableLabel = true;

            _chartContent.UpdateChart();
            _chartGrid.UpdateChart();

            // Deactivate the DataRect and scroll the chart to the end once it has been generated.
            _correctScrollSize = true;

            // Both charts need a PostChartGeneration component; if GetComponent returns null, this
            // throws after the charts have already been redrawn.
            _chartContent.GetComponent<PostChartGeneration>().PostGenerationDelay();
            _chartGrid.GetComponent<PostChartGeneration>().PostGenerationDelay();

        }

        /// <summary>
        /// The Y axis is always set. The X axis is pinned to 0..0 only when there are no
        /// categories, and otherwise keeps whatever settings it had.
        /// </summary>
        private void ConfigureAxisValues(ChartOptions chartOptions, ChartData chartData, bool autoAxis, float minY, float maxY)
        {
            chartOptions.yAxis.autoAxisValues = autoAxis;
            chartOptions.yAxis.min = minY;
            chartOptions.yAxis.max = maxY;

            if (chartData.categories.Count == 0)
            {
                chartOptions.xAxis.min = 0;
                chartOptions.xAxis.max = 0;
                chartOptions.xAxis.autoAxisValues = autoAxis;
            }
        }

        /// <summary>
        /// This needs the grid to have at least one child, unlike ResizeChartHider, which checks
        /// first. Only X is compared, with Y and Z forced to zero.
        /// </summary>
        private void ResizeScrollRect()
        {
            // Step 1: Get the world corners of the chart background (child of chart game object).
            RectTransform childRect = _chartGrid.transform.GetChild(0).GetComponent<RectTransform>(); 
            Vector3[] worldCorners = new Vector3[4];
            childRect.GetWorldCorners(worldCorners);

            // Step 2: Convert the chart's left corner position into the scroll rect parent's local space.
            Vector3 chartLocalLeftCorner = _scrollRect.parent.InverseTransformPoint(new Vector3(worldCorners[0].x, 0, 0));  // Bottom-left corner (in world space)

            // Step 3: Get the scroll rect's world corners too.
            Vector3[] scrollRectWorldCorners = new Vector3[4];
            _scrollRect.GetWorldCorners(scrollRectWorldCorners);

            // Step 4: Convert the scroll rect's left corner position into the parent’s local space.
            Vector3 scrollLocalLeftCorner = _scrollRect.parent.InverseTransformPoint(new Vector3(scrollRectWorldCorners[0].x, 0, 0));

            // Step 5: Calculate the horizontal distance between the scroll rect and the chart's left corners.
            float horizontalDistance = chartLocalLeftCorner.x - scrollLocalLeftCorner.x;
            // Once the edges line up, the distance is zero and later frames change nothing.
            // Example: a chart edge at 40 and a scroll edge at 10 give 30, so offsetMin.x grows by
            // 30 and the viewport's left edge moves right onto the chart.
            if(horizontalDistance == 0)
            {
                return;
            }

            // Step 6: Adjust the left offset (offsetMin.x) of the scroll rect, so it doesn't overlap the chart's left corner.
            _scrollRect.offsetMin = new Vector2(_scrollRect.offsetMin.x + horizontalDistance, _scrollRect.offsetMin.y);
        }

        /// <summary>
        /// Fits the hider over the grid's Background child by turning that child's corners into
        /// offsets from the hider's anchor rectangle.
        /// </summary>
        private void ResizeChartHider()
        {
            if (_chartGrid.transform.childCount <= 0)
            {
                return;
            }
            // Step 1: Get the world corners of the chart background (child of chart game object).
            RectTransform childRect = _chartGrid.transform.GetChild(0).Find("Background").GetComponent<RectTransform>();
            Vector3[] worldCorners = new Vector3[4];
            childRect.GetWorldCorners(worldCorners);

            // Step 2: Get the parent RectTransform of the target.
            RectTransform parentRect = _chartHiderRect.parent as RectTransform;
            if (parentRect == null)
            {
                Debug.LogError("Target must have a RectTransform parent.");
                return;
            }

            // Step 3: Convert world corners to the parent's local space.
            Vector2 localMin = parentRect.InverseTransformPoint(worldCorners[0]); // Bottom-left
            Vector2 localMax = parentRect.InverseTransformPoint(worldCorners[2]); // Top-right

            // Step 4: Get the target's anchor positions in the parent's local space.
            Rect parentWorldRect = parentRect.rect;
            // This is the anchor rectangle in parent space. Example: a parent rect with xMin -200,
            // width 400 and anchorMin.x 0 gives parentMin.x -200; a background left edge at -150
            // then gives offsetMin.x 50, plus 1.
            Vector2 parentMin = new Vector2(
                parentWorldRect.xMin + _chartHiderRect.anchorMin.x * parentWorldRect.width,
                parentWorldRect.yMin + _chartHiderRect.anchorMin.y * parentWorldRect.height
            );
            Vector2 parentMax = new Vector2(
                parentWorldRect.xMin + _chartHiderRect.anchorMax.x * parentWorldRect.width,
                parentWorldRect.yMin + _chartHiderRect.anchorMax.y * parentWorldRect.height
            );

            // Step 5: Calculate distance between local and parent corners, and apply it to the target.
            Vector2 leftDistance = (localMin - parentMin) + new Vector2(1, 1);
            // The +1 on leftDistance insets the bottom-left corner by one unit, while the
            // top-right corner is matched exactly.
            Vector2 rightDistance = localMax - parentMax;

            // Step 6: Adjust the offsets of the chart hider so it matches the chart background.
            _chartHiderRect.offsetMin = leftDistance;
            _chartHiderRect.offsetMax = rightDistance;
        }
    }
}
