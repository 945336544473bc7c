/*
 * Draws a radar chart whose axes are the data categories and whose series are the data groups,
 * with the axes rotated by half their count. RefreshGraph needs at least three categories;
 * otherwise it shows error panel 1 and leaves the chart empty. It then rebuilds series, axes and
 * values in one data-source batch and sets the radius from the object's height, at once and again
 * at the next two frame ends. The legend lists the groups, which match the series.
 */
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ChartAndGraph;

namespace ChartSystem
{
    public class StandardGraph_Radar : StandardGraph_Base
    {
        public Material pointMaterial;

        public override void ClearGraph()
        {
            Chart.DataSource.StartBatch();
            Chart.DataSource.ClearCategories();
            Chart.DataSource.ClearGroups();
            Chart.DataSource.EndBatch();
        }

        public override void RefreshGraph()
        {
            Debug.Log("Refreshing StandardGraph_Radar");
            Chart.DataSource.StartBatch();
            Chart.DataSource.ClearCategories();
            Chart.DataSource.ClearGroups();
            if (graphdatas.categories.Length < 3)
            {
                GraphSystemManager.DisplayGraphErrorPanel(1, true);
                Chart.DataSource.EndBatch();
                return;
            }

            GraphSystemManager.DisplayGraphErrorPanel(1, false);
            string[] actual_group = graphdatas.categories;
            string[] actual_cat = graphdatas.groups;

            for (int i = 0; i < actual_cat.Length; i++)
            {
                string dataname = actual_cat[i];
                int ij = 1;
                // Repeated series names get a numbered suffix. Values below are set through
                // GetCategoryName(i), so they reach the renamed series.
                while (Chart.DataSource.HasCategory(dataname))
                {
                    dataname = actual_cat[i] + " (" + ij + ")";
                    ij++;
                }
                // When there are exactly six axes starting with "Flexion" and two series that
                // include "Pain threshold", material indices 1-i swap the two series' colours.
                if (actual_group.Length == 6 && actual_group[0] == "Flexion" && actual_cat.Length == 2 && actual_cat.ToList().Contains("Pain threshold"))
                {
                    Chart.DataSource.AddCategory(dataname, null, GetLineMaterial(1-i), 2f, null, pointMaterial, 5f, GetFillMaterial(1-i));
                } else
                {
                    Chart.DataSource.AddCategory(dataname, null, GetLineMaterial(i), 2f, null, pointMaterial, 5f, GetFillMaterial(i));
                }
            }
            for (int i = 0; i < actual_group.Length; i++)
            {
                Debug.Log("New group : " + actual_group[(i + actual_group.Length / 2) % actual_group.Length]);
                // Axis i is named after category (i + L/2) % L, so with six categories the axes
                // are added as categories 3, 4, 5, 0, 1, 2.
                string dataname = actual_group[(i + actual_group.Length / 2) % actual_group.Length];
                int ij = 1;
                
                while (Chart.DataSource.HasGroup(dataname))
                {
                    dataname = actual_group[(i + actual_group.Length / 2) % actual_group.Length] + " (" + ij + ")";
                    ij++;
                }
                Chart.DataSource.AddGroup(dataname);
            }

            _maxValue = 0;
            for (int i = 0; i < actual_cat.Length; i++)
            {
                for (int j = 0; j < actual_group.Length; j++)
                {
                    // Radar values are plotted as magnitudes. Axis p shows category (p + L/2) % L, so
                    // category j is written to axis (j + L - L/2) % L, its own axis for odd L too.
                    double value = Mathf.Abs(graphdatas.values[GetIndexFrom2D(j % actual_group.Length, i, actual_group.Length)]);
                    // The maximum is one past the largest magnitude, rounded up, then raised by a
                    // fifth and rounded again. A largest value of 9.3 gives 11 and an axis maximum
                    // of 14.
                    _maxValue = System.Math.Ceiling(System.Math.Max(value + 1, _maxValue));
                    Chart.DataSource.SetValue(Chart.DataSource.GetCategoryName(i), Chart.DataSource.GetGroupName((j + actual_group.Length - actual_group.Length / 2) % actual_group.Length), value);
                }
            }
            Chart.DataSource.MaxValue = System.Math.Ceiling(_maxValue * 1.2f);
            Chart.DataSource.EndBatch();
            // The radar is kept square, with its radius at three quarters of half the object's
            // height, so a height of 400 gives 150.
            aspectRatioFitter.aspectRatio = 1f;
            _ChangeHeight();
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
            Chart.Radius = 0.75f * GetComponent<RectTransform>().rect.height/2f;
        }

        public override string[] GetLegendElements()
        {
            return graphdatas.groups;
        }
    }
}
