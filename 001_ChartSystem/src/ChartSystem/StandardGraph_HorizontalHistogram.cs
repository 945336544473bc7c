/*
 * Fills a bar chart from graphdatas, with one bar category per data category and one bar group per
 * data group, and then sizes the bars and the layout around them. RefreshGraph rebuilds the chart
 * inside one data-source batch and sets a value axis symmetric around zero. It then calls
 * _ChangeHeight once at once and twice more through the ChangeHeight coroutine at later frame
 * ends. ClearGraph empties the same data source and sets its range to zero.
 */
namespace ChartSystem
{
    using System.Collections;
    using System.Linq;
    using UnityEngine;

    public class StandardGraph_HorizontalHistogram : StandardGraph_Base
    {
        public int deltaC = 10;
        public int deltaD = 50;
        public override void ClearGraph()
        {
            Debug.Log("Clear StandardGraph_Horizontal");

            Chart.DataSource.StartBatch();
            Chart.DataSource.ClearCategories();
            Chart.DataSource.ClearGroups();
            Chart.DataSource.MaxValue = 0;
            Chart.DataSource.MinValue = 0;
            Chart.DataSource.EndBatch();
        }

        public override void RefreshGraph()
        {
            Debug.Log("Refreshing StandardGraph_Horizontal");

            Chart.DataSource.StartBatch();
            Chart.DataSource.ClearCategories();
            Chart.DataSource.ClearGroups();
            // With no categories or no groups the chart stays cleared and the batch is still
            // closed, but the range and the layout are left as they were.
            if (graphdatas.categories.Length == 0 || graphdatas.groups.Length == 0)
            {
                Chart.DataSource.EndBatch();
                return;
            }

            for (int i = 0; i < graphdatas.categories.Length; i++)
            {
                Chart.DataSource.AddCategory(graphdatas.categories[i], GetFillMaterial(i));
            }
            for (int i = 0; i < graphdatas.groups.Length; i++)
            {
                string dataname = graphdatas.groups[i];
                // Duplicate names get a numbered suffix, so groups A, A, A become "A", "A (1)", "A
                // (2)". Values below are set by group index through GetGroupName, so they land in
                // the renamed groups.
                int ij = 1;
                while (Chart.DataSource.HasGroup(dataname))
                {
                    dataname = graphdatas.groups[i] + " (" + ij + ")";
                    ij++;
                }
                Chart.DataSource.AddGroup(dataname);
            }
            _minValue = 0f;
            _maxValue = 0f;
            for (int i = 0; i < graphdatas.categories.Length; i++)
            {
                for (int j = 0; j < graphdatas.groups.Length; j++)
                {
                    double value = graphdatas.values[GetIndexFrom2D(i, j, graphdatas.categories.Length)];
                    // Each value widens the range to one past itself and rounds outward, so zero
                    // always stays inside. Values 3.2 and -5.5 give a max of 5 and a min of -7.
                    _maxValue = System.Math.Ceiling(System.Math.Max(value + 1, _maxValue));
                    _minValue = System.Math.Floor(System.Math.Min(value - 1, _minValue));
                    Chart.DataSource.SetValue(graphdatas.categories[i], Chart.DataSource.GetGroupName(j), value);
                }
            }
            _maxValue = System.Math.Abs(_maxValue);
            _minValue = System.Math.Abs(_minValue);
            double m = System.Math.Max(_maxValue, _minValue);



            // The larger magnitude is rounded up to a multiple of four and mirrored, so 7 becomes
            // a range of -8 to 8. Any data gives at least -4 to 4.
            m = System.Math.Ceiling(m / 4) * 4;
            _minValue = -m;
            _maxValue = m;

            Chart.DataSource.MaxValue = _maxValue;
            Chart.DataSource.MinValue = _minValue;

            Chart.DataSource.EndBatch();
            _ChangeHeight();

            // StartCoroutine needs an active GameObject. The delayed calls rerun _ChangeHeight
            // after the end of the next two frames, once layout has had a chance to update the
            // rect sizes read there.
            if (gameObject.activeInHierarchy)
            {
                StartCoroutine(ChangeHeight());
            }
        }

        IEnumerator ChangeHeight()
        {
            yield return new WaitForEndOfFrame();
            _ChangeHeight();
            yield return new WaitForEndOfFrame();
            _ChangeHeight();
        }

        private void _ChangeHeight()
        {
            int categoriesLength = graphdatas.categories.Length;
            int groupsLength = graphdatas.groups.Length;
            float axisSeperation = Chart.AxisSeperation;

            float barsize = Chart.BarSize;
            // With BarSize 20, deltaC 10, deltaD 50 and three categories, bars sit 30 apart and
            // groups sit 20 + 2*30 + 50 = 130 apart. That is one group's bars plus a gap of
            // deltaD.
            float barSpacing = barsize + deltaC; // Spacing between two same type bars
            float barGroupSpacing = barsize+ (categoriesLength - 1) * barSpacing + deltaD; // Spacing between two different type of bars
            Chart.BarSeperation = barSpacing;
            Chart.GroupSeperation = barGroupSpacing;

            float dx = aspectRatioFitter.GetComponent<RectTransform>().rect.width;
            float dy = aspectRatioFitter.GetComponent<RectTransform>().rect.height;
            // A fitter width of 400 gives an aspect ratio of 600/460, about 1.30. The chart height
            // ratio is set to a third of the fitter's height.
            aspectRatioFitter.aspectRatio = (dx + 200f)/(dx+60f);
            Chart.HeightRatio = dy / 3f;
        }
    }
}
