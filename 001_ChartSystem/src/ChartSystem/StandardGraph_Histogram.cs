/*
 * Draws a bar chart from graphdatas, with each category as a bar series colored by its fill
 * material and each group as a cluster carrying a text label cloned from template under content.
 * RefreshGraph rebuilds categories, groups, values and a rounded value range inside one
 * data-source batch, lays out the labels, then sizes bars and spacing through _ChangeHeight. The
 * base Awake calls ClearGraph, so Chart and content must be assigned by then.
 */
using ChartAndGraph;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ChartSystem
{
	public class StandardGraph_Histogram : StandardGraph_Base
	{
		public Transform content;
		public GameObject template;
		/// <summary>
		/// Extra pixel gaps added to the bar size: deltaC between bars of one group, deltaD between
		/// groups.
		/// </summary>
		public int deltaC = 10;
		public int deltaD = 50;

		public override void ClearGraph()
		{
			((BarChart)(Chart)).DataSource.StartBatch();
			((BarChart)(Chart)).DataSource.ClearCategories();
			((BarChart)(Chart)).DataSource.ClearGroups();
			((BarChart)(Chart)).DataSource.EndBatch();

			for (int i = content.childCount - 1; i >= 0; i--)
			{
				Destroy(content.GetChild(i).gameObject);
			}
		}

		public override void RefreshGraph()
		{
			for (int i = content.childCount - 1; i >= 0; i--)
			{
				Destroy(content.GetChild(i).gameObject);
			}
			Debug.Log("Refreshing StandardGraph_Horizontal");

			((BarChart)(Chart)).DataSource.StartBatch();
			((BarChart)(Chart)).DataSource.ClearCategories();
			((BarChart)(Chart)).DataSource.ClearGroups();

			for (int i = 0; i < graphdatas.categories.Length; i++)
			{
				Debug.Log("New category : " + graphdatas.categories[i]);
				((BarChart)(Chart)).DataSource.AddCategory(graphdatas.categories[i], GetFillMaterial(i));
			}
			for (int i = 0; i < graphdatas.groups.Length; i++)
			{
				// On vérifie si le nom de groupe est déjà pris ou non.
				// Puis on ajoute des suffixes si max atteint.
				string groupName = graphdatas.groups[i];
				// z restarts for each group, so repeated names become "A", "A (1)", "A (2)". The
				// check runs after ClearGroups, so it only sees names from this refresh.
				int z = 1;
				while (((BarChart)(Chart)).DataSource.HasGroup(groupName))
				{
					groupName = graphdatas.groups[i] + " (" + z + ")";
					z++;
				}

				((BarChart)(Chart)).DataSource.AddGroup(groupName);
			}

            _minValue = 0;
            _maxValue = 0;

            for (int i = 0; i < graphdatas.categories.Length; i++)
			{
				for (int j = 0; j < graphdatas.groups.Length; j++)
				{
					// Values are read row-major with categories as columns, so index = group *
					// categoryCount + category.
					double value = graphdatas.values[GetIndexFrom2D(i, j, graphdatas.categories.Length)];
                    _maxValue = System.Math.Ceiling(Math.Max(value + 1, _maxValue));
                    _minValue = System.Math.Floor(Math.Min(value - 1, _minValue));
                    ((BarChart)(Chart)).DataSource.SetValue(graphdatas.categories[i], ((BarChart)(Chart)).DataSource.GetGroupName(j), value);
                }
			}


            // A minimum of exactly -1 only comes from data whose smallest value is in [0, 1). A
            // value of 0 gives floor(-1), so the axis is pulled back to start at 0.
            if(_minValue == -1) {
                _minValue = 0;
            }
            // The span is rounded up to a multiple of 8 and the top is moved to fit. Values 3 and
            // 10 give min 0, max 11, span 16 and a new max of 16.
            double diff = System.Math.Ceiling((_maxValue - _minValue) / 8) * 8;
            _maxValue = _minValue + diff;

            ((BarChart)(Chart)).DataSource.MaxValue = _maxValue;
            ((BarChart)(Chart)).DataSource.MinValue = _minValue;

            ((BarChart)(Chart)).DataSource.EndBatch();

			content.GetComponent<RectTransform>().sizeDelta = new Vector2(175 * graphdatas.groups.Length, 50);
            for (int i = 0; i < graphdatas.groups.Length; i++)
            {
                var go = Instantiate(template, content);
                var text = go.GetComponent<UnityEngine.UI.Text>();
                text.text = graphdatas.groups[i];
                var rectTransform = go.GetComponent<RectTransform>();
                // Anchors spread the labels evenly from 0 to 1. Three groups sit at 0, 0.5 and 1; a
                // single group sits at 0.5.
                float anchor = graphdatas.groups.Length > 1 ? i / (float)(graphdatas.groups.Length - 1) : 0.5f;
                rectTransform.anchorMin = new Vector2(anchor, 0);
                rectTransform.anchorMax = new Vector2(anchor, 1);
                // Each label's width, 175 * n / (n - 1), equals the distance between neighbouring
                // anchors, so adjacent labels meet edge to edge. Three groups give 262.5. Labels
                // show the unsuffixed group names.
                rectTransform.sizeDelta = new Vector2(175 * graphdatas.groups.Length / (float)Math.Max(1, graphdatas.groups.Length - 1), 0);
                rectTransform.anchoredPosition = new Vector2(0, 0);
            }

            _ChangeHeight();
            // The size is applied now and again at the end of this frame and the next. The
            // coroutine is skipped on an inactive object, where StartCoroutine cannot run.
            if (gameObject.activeInHierarchy) StartCoroutine(ChangeHeight());
        }

        private IEnumerator ChangeHeight()
        {
            yield return new WaitForEndOfFrame();
            _ChangeHeight();
            yield return new WaitForEndOfFrame();
            _ChangeHeight();
        }

        /// <summary>
        /// Bar height follows half the component's height. Example with 2 categories, 3 groups, bar
        /// size 20 and axis separation 10: bar spacing 30, group spacing 100, content width 20 +
        /// 200 + 30 + 20 = 270. The aspect ratio is then (150 + width) / (height ratio + 60).
        /// </summary>
        private void _ChangeHeight()
        {
            ((BarChart)(Chart)).HeightRatio = GetComponent<RectTransform>().rect.height / 2.0f;

            float c = graphdatas.categories.Length;
            float t = graphdatas.groups.Length;

            float d = ((CanvasBarChart)(Chart)).AxisSeperation;
            float b = ((CanvasBarChart)(Chart)).BarSize;
            float barSeperation = b + deltaC;
            float groupSeperation = b + (c - 1) * barSeperation + deltaD;

            // Calcul des sizes
            ((CanvasBarChart)(Chart)).BarSeperation = barSeperation;
            ((CanvasBarChart)(Chart)).GroupSeperation = groupSeperation;
            float ContentWidth = 2 * d + (t - 1) * groupSeperation + (c - 1) * barSeperation + b;
            float ContentHeight = ((CanvasBarChart)(Chart)).HeightRatio + 60;

            // Calcul du ratio pour appliquer le bon padding
            aspectRatioFitter.aspectRatio = (150 + ContentWidth) / ContentHeight;
        }
	}
}
