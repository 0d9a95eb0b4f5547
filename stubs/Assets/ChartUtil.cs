// Stand-in for the chart asset (namespace ChartUtil): the chart's data and options are held, not
// drawn. ChartPointerHandler records a clicked column; the host clicks with Click(columnIndex).
using System.Collections.Generic;
using UnityEngine;

namespace ChartUtil
{
    public enum ChartType
    {
        Bar
    }

    [System.Serializable]
    public class Data
    {
        public float value;
        public bool show = true;
        public float x;

        public Data() { }

        public Data(float value)
        {
            this.value = value;
        }

        public Data(float value, bool show)
        {
            this.value = value;
            this.show = show;
        }
    }

    [System.Serializable]
    public class Series
    {
        public string name;
        public bool show = true;
        public int colorIndex;
        public List<Data> data = new List<Data>();
    }

    public class ChartData : MonoBehaviour
    {
        public List<Series> series = new List<Series>();
        public List<string> categories = new List<string>();
    }

    [System.Serializable]
    public struct LabelOption
    {
        public int fontSize;
    }

    [System.Serializable]
    public class ChartAxis
    {
        public string title;
        public float min;
        public float max;
        public bool autoAxisValues = true;
        public bool enableLabel = true;
        public bool enableAxisLine = true;
        public bool enableGridLine = true;
        public bool enableTick = true;
        public LabelOption labelOption;
    }

    [System.Serializable]
    public class BarChartOption
    {
        public float barWidth = 10f;
    }

    [System.Serializable]
    public class PlotOptions
    {
        public BarChartOption barChartOption = new BarChartOption();
    }

    [System.Serializable]
    public class Legend
    {
        public bool enable = true;
    }

    public class ChartOptions : MonoBehaviour
    {
        public ChartAxis xAxis = new ChartAxis();
        public ChartAxis yAxis = new ChartAxis();
        public PlotOptions plotOptions = new PlotOptions();
        public Legend legend = new Legend();
    }

    public class Chart : MonoBehaviour
    {
        public ChartData chartData;
        public ChartOptions chartOptions;
        public ChartType chartType;

        /// <summary>How many times the chart was redrawn from its data.</summary>
        public int updateCount { get; private set; }

        /// <summary>
        /// Here the call only raises updateCount and reads neither chartData nor chartOptions,
        /// whereas the chart asset's UpdateChart rebuilds the drawn chart from them.
        /// </summary>
        public void UpdateChart() => updateCount++;
    }

    public class ChartPointerHandler : MonoBehaviour
    {
        public bool columnClicked;
        public int columnIndex;

        /// <summary>Host side: a click on the column of that category.</summary>
        public void Click(int column)
        {
            columnIndex = column;
            columnClicked = true;
        }
    }
}
