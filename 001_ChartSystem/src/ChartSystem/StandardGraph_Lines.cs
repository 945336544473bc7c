/*
 * Draws one line series per data category across the data groups, lays out the group names as
 * labels under the chart, and sets the axes and view range to fit. RefreshGraph rebuilds
 * everything inside one data-source batch, or shows error panel 0 when fewer than two groups
 * exist. _ChangeHeight then sizes the chart from the horizontal axis's main divisions, at once and
 * again at the next two frame ends. ClearGraph empties the data source and removes the labels.
 */
namespace ChartSystem
{
    using System.Collections;
    using System.Linq;
    using UnityEngine;
    using UnityEngine.UI;

    public class StandardGraph_Lines : StandardGraph_Base
    {
        public ChartAndGraph.ChartItemEffect chartItemEffect;
        public Transform content;
        public GameObject template;
        public ChartAndGraph.HorizontalAxis horizontal;

        public void OnEnable()
        {
            Debug.Log("I M OOOOOOOOOOOOOOOOOOOOOOOOON !!!!!!!!!!!");
        }
        public void OnDisable()
        {
            Debug.Log("I M OOOOOOOOOOOOOOOOOOOOOOOOOFFFFFFFFF !!!!!!!!!!!");
        }

        public override void ClearGraph()
        {
            Chart.DataSource.StartBatch();
            Chart.DataSource.Clear();
            Chart.DataSource.EndBatch();
            // Walking from the last child keeps each remaining index valid while labels are
            // removed.
            for (int i = content.childCount - 1; i >= 0; i--)
                DestroyObject(content.GetChild(i).gameObject);
        }

        public override void RefreshGraph()
        {
            for (int i = content.childCount - 1; i >= 0; i--)
                DestroyObject(content.GetChild(i).gameObject);
            Debug.Log("Refreshing StandardGraph_Lines: " + graphdatas.categories.Length);
            Chart.DataSource.StartBatch();
            Chart.DataSource.Clear();
            
            // At least two groups are needed because label placement below divides by the group
            // count minus one.
            if (graphdatas == null || graphdatas.groups == null || graphdatas.groups.Length < 2)
            {
                Debug.Log("Error graphData Line : grp = " + graphdatas.groups.Length);
                Chart.DataSource.EndBatch();
                GraphSystemManager.DisplayGraphErrorPanel(0, true);
                return;
            }

            GraphSystemManager.DisplayGraphErrorPanel(0, false);

            _minValue = 0f;
            _maxValue = 0f;
            // Labels are spread over 175 units per group. With 3 groups the content is 525 wide,
            // labels are anchored at 0, 0.5 and 1 of its width, and each is 262.5 wide.
            content.GetComponent<RectTransform>().sizeDelta = new Vector2(175 * graphdatas.groups.Length, 50);
            for (int i = 0; i < graphdatas.groups.Length; i++)
            {
                GameObject instance = Instantiate(template, content);
                instance.GetComponent<Text>().text = graphdatas.groups[i];
                RectTransform tr = instance.GetComponent<RectTransform>();
                tr.anchorMin = new Vector2((float)i / (graphdatas.groups.Length - 1), 0);
                tr.anchorMax = new Vector2((float)i / (graphdatas.groups.Length - 1), 1);
                tr.sizeDelta = new Vector2(175f * graphdatas.groups.Length / (graphdatas.groups.Length - 1), 0);
                tr.anchoredPosition = new Vector2(0, 0);
            }


            for (int i = 0; i < graphdatas.categories.Length; i++)
            {
                Chart.DataSource.AddCategory(graphdatas.categories[i], GetLineMaterial(i), 2, default(ChartAndGraph.MaterialTiling), null, false, GetLineMaterial(i), 5);
                Chart.DataSource.Set2DCategoryPrefabs(graphdatas.categories[i], null, chartItemEffect);
                for (int j = 0; j < graphdatas.sessions.Length; j++)
                {
                    // Points are added from the last group back to the first, and each point's x
                    // coordinate is its group index j_.
                    int j_ = graphdatas.groups.Length - 1 - j;
                    double value = graphdatas.values[GetIndexFrom2D(i, j_, graphdatas.categories.Length)];
                    // The range grows to one past each value and rounds outward, keeping zero
                    // inside; values 2.5 and 9 give 0 to 10.
                    _maxValue = System.Math.Ceiling(System.Math.Max(value + 1, _maxValue));
                    _minValue = System.Math.Floor(System.Math.Min(value - 1, _minValue));
                    Chart.DataSource.AddPointToCategory(graphdatas.categories[i], j_, value, -1);
                    Debug.Log("New value (" + graphdatas.categories[i] + ") (" + graphdatas.groups[j_] + ") : " + value);
                }
            }
            horizontal.titles = graphdatas.groups.ToList();
            // There is one main division per gap between sessions, and no subdivisions.
            Chart.GetComponent<ChartAndGraph.HorizontalAxis>().MainDivisions.Total = graphdatas.sessions.Length - 1;
            Chart.GetComponent<ChartAndGraph.HorizontalAxis>().SubDivisions.Total = 0;
            // The visible height is the range rounded up to a multiple of eight, starting at the
            // minimum, so the range 0 to 10 is shown as 0 to 16.
            double h = System.Math.Ceiling((_maxValue-_minValue) / 8) * 8;
            Chart.ScrollableData.VerticalViewSize = h;
            Chart.ScrollableData.VerticalViewOrigin = _minValue;
            Chart.DataSource.EndBatch();
            _ChangeHeight();
            if (gameObject.activeInHierarchy)
            {
                StartCoroutine(ChangeHeight());
            }
            Debug.Log("End refresh line ("+graphdatas.categories.Length+")");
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
            float dy = aspectRatioFitter.GetComponent<RectTransform>().rect.height;
            Chart.HeightRatio = dy / 2;

            // Width is 120 plus 150 per main division. With 3 divisions and a fitter height of
            // 400, HeightRatio is 200, the width is 570 and the aspect ratio is 2.85. dy2 reads
            // HeightRatio back after it is set.
            float dx = 120 + 150f * Chart.GetComponent<ChartAndGraph.HorizontalAxis>().MainDivisions.Total;
            float dy2 = Chart.HeightRatio;
            aspectRatioFitter.aspectRatio = dx / dy2;
            Chart.WidthRatio = dx;
        }
    }
}
