// Stands in for the Graph and Chart asset (ChartAndGraph): the chart components, their DataSource calls, the horizontal
// axis and the item effects that the StandardGraph views and FillValues use. Nothing is drawn: a chart keeps what it is
// given (categories, groups, values, points, sizes) for the tests to read.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ChartAndGraph
{
    /// <summary>
    /// Any chart. The views use the data and sizes of bar, graph and radar charts through this type, so it has them all.
    /// </summary>
    public class AnyChart : MonoBehaviour
    {
        public ChartData DataSource = new ChartData();
        public ScrollableViewData ScrollableData = new ScrollableViewData();
        public float HeightRatio, WidthRatio, Radius;
        public float AxisSeperation, BarSize, BarSeperation, GroupSeperation;
    }

    public class BarChart : AnyChart
    {
    }

    public class CanvasBarChart : BarChart
    {
    }

    public class GraphChart : AnyChart
    {
    }

    /// <summary>
    /// The visible part of a scrollable chart.
    /// </summary>
    [Serializable]
    public class ScrollableViewData
    {
        public double VerticalViewSize, VerticalViewOrigin;
    }

    /// <summary>
    /// A point of a graph category.
    /// </summary>
    [Serializable]
    public struct ChartPoint
    {
        public double X, Y;
    }

    /// <summary>
    /// One category: its values by group (bar and radar charts) and its points (graph charts).
    /// </summary>
    [Serializable]
    public class ChartCategory
    {
        public string Name;
        public Dictionary<string, double> Values = new Dictionary<string, double>();
        public List<ChartPoint> Points = new List<ChartPoint>();
    }

    /// <summary>
    /// The chart's data: categories in the order added, groups in the order added, and the value range.
    /// </summary>
    [Serializable]
    public class ChartData
    {
        public List<ChartCategory> Categories = new List<ChartCategory>();
        public List<string> Groups = new List<string>();
        public double MaxValue, MinValue;

        public void StartBatch()
        {
        }

        public void EndBatch()
        {
        }

        /// <summary>
        /// Removes every category of a graph chart.
        /// </summary>
        public void Clear()
        {
            Categories.Clear();
        }

        public void ClearCategories()
        {
            Categories.Clear();
        }

        public void ClearGroups()
        {
            Groups.Clear();
            foreach (ChartCategory category in Categories)
                category.Values.Clear();
        }

        /// <summary>
        /// Removes the points of a graph category.
        /// </summary>
        public void ClearCategory(string category)
        {
            Find(category).Points.Clear();
        }

        public bool HasCategory(string category)
        {
            return Categories.Exists(c => c.Name == category);
        }

        public bool HasGroup(string group)
        {
            return Groups.Contains(group);
        }

        public string GetCategoryName(int index)
        {
            return Categories[index].Name;
        }

        public string GetGroupName(int index)
        {
            return Groups[index];
        }

        public void AddGroup(string group)
        {
            if (HasGroup(group))
                throw new ArgumentException("A group named " + group + " already exists");
            Groups.Add(group);
        }

        /// <summary>
        /// A bar chart category.
        /// </summary>
        public void AddCategory(string category, Material material)
        {
            Add(new ChartCategory { Name = category });
        }

        /// <summary>
        /// A graph chart category: its line, fill and points.
        /// </summary>
        public void AddCategory(string category, Material lineMaterial, double lineThickness, MaterialTiling lineTiling, Material innerFill, bool strechFill, Material pointMaterial, double pointSize)
        {
            Add(new ChartCategory { Name = category });
        }

        /// <summary>
        /// A radar chart category: its outline, points and fill.
        /// </summary>
        public void AddCategory(string category, GameObject linePrefab, Material lineMaterial, float lineThickness, GameObject pointPrefab, Material pointMaterial, float pointSize, Material fillMaterial)
        {
            Add(new ChartCategory { Name = category });
        }

        /// <summary>
        /// The hover effects of a graph category's line and points; nothing is drawn, so only the category is checked.
        /// </summary>
        public void Set2DCategoryPrefabs(string category, ChartItemEffect lineHover, ChartItemEffect pointHover)
        {
            Find(category);
        }

        public void AddPointToCategory(string category, double x, double y, double pointSize)
        {
            Find(category).Points.Add(new ChartPoint { X = x, Y = y });
        }

        public void SetValue(string category, string group, double value)
        {
            ChartCategory found = Find(category);
            if (!HasGroup(group))
                throw new ArgumentException("No group named " + group);
            found.Values[group] = value;
        }

        private void Add(ChartCategory category)
        {
            if (HasCategory(category.Name))
                throw new ArgumentException("A category named " + category.Name + " already exists");
            Categories.Add(category);
        }

        private ChartCategory Find(string category)
        {
            ChartCategory found = Categories.Find(c => c.Name == category);
            if (found == null)
                throw new ArgumentException("No category named " + category);
            return found;
        }
    }

    /// <summary>
    /// How a line material repeats along a line.
    /// </summary>
    public struct MaterialTiling
    {
    }

    /// <summary>
    /// An effect played on a chart item (a point or a line).
    /// </summary>
    public class ChartItemEffect : MonoBehaviour
    {
    }

    /// <summary>
    /// Animates a graph chart; FillValues only holds one.
    /// </summary>
    public class GraphAnimation : MonoBehaviour
    {
    }

    /// <summary>
    /// A number of divisions along an axis.
    /// </summary>
    [Serializable]
    public class ChartDivisionInfo
    {
        public int Total;
    }

    /// <summary>
    /// The horizontal axis of a chart: its divisions and the titles under them.
    /// </summary>
    public class HorizontalAxis : MonoBehaviour
    {
        public ChartDivisionInfo MainDivisions = new ChartDivisionInfo();
        public ChartDivisionInfo SubDivisions = new ChartDivisionInfo();
        public List<string> titles = new List<string>();
    }
}
