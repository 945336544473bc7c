using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A chart of the old chart panel (pie, radar, VVS dial). GraphManager hands it the data as
/// categories, groups and values[group, category]; LegendManager builds the legend from
/// GetLegendItems.
/// </summary>
public abstract class Graph : MonoBehaviour
{
    /// <summary>
    /// Group colours, used in turn (index modulo the length); must not be empty.
    /// </summary>
    public Color[] groupsColor = new Color[] { Color.blue, Color.red, Color.green, Color.yellow };

    /// <summary>
    /// Scale each group to its own maximum instead of the maximum of all values.
    /// </summary>
    public bool autoScaleCategories = false;

    public abstract void ReDraw();

    public abstract void CreateGraph(string[] categories, string[] groups, float[,] values, string[] categorySuffixes);

    /// <summary>
    /// Width over height of the drawn chart.
    /// </summary>
    public abstract float GetRatio();

    public abstract List<LegendItem> GetLegendItems();
}

/// <summary>
/// One legend row: a colour and its label.
/// </summary>
public class LegendItem
{
    public Color color;
    public string name;
}
