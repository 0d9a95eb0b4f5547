// Stand-in for the Graph Maker asset (WMG_*): the graphs hold their axes, groups and series data;
// nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>A list the graph reads its data from.</summary>
[Serializable]
public class WMG_List<T>
{
    [SerializeField] private List<T> list = new List<T>();

    public int Count => list.Count;

    public T this[int index]
    {
        get => list[index];
        set => list[index] = value;
    }

    public void Add(T item) => list.Add(item);

    public void Clear() => list.Clear();

    /// <summary>Replaces the contents with the items given.</summary>
    public void SetList(IEnumerable<T> items) => list = new List<T>(items);
}

/// <summary>One axis's range; values outside it are not drawn.</summary>
[Serializable]
public class WMG_Axis
{
    public float AxisMinValue;
    public float AxisMaxValue;
}

/// <summary>One series of points (a line, or bars) of a graph.</summary>
public class WMG_Series : MonoBehaviour
{
    public WMG_List<Vector2> pointValues = new WMG_List<Vector2>();
    public bool hidePoints;
    public bool hideLines;
    public Color lineColor = Color.white;
    public float lineScale = 1f;
}

/// <summary>A graph with two axes, its group labels and its series objects.</summary>
public class WMG_Axis_Graph : MonoBehaviour
{
    public WMG_Axis xAxis = new WMG_Axis();
    public WMG_Axis yAxis = new WMG_Axis();
    public WMG_List<string> groups = new WMG_List<string>();
    /// <summary>The series objects, each with a WMG_Series.</summary>
    public List<GameObject> lineSeries = new List<GameObject>();

    /// <summary>Redraws the graph from its data (nothing to draw here).</summary>
    public void Refresh()
    {
    }

    /// <summary>A new series on a child object, added to lineSeries.</summary>
    public WMG_Series addSeries()
    {
        GameObject seriesObject = new GameObject("Series" + lineSeries.Count);
        seriesObject.transform.SetParent(transform, false);
        lineSeries.Add(seriesObject);
        return seriesObject.AddComponent<WMG_Series>();
    }
}
