/*
 * Draws a pie chart inside a UI container from the first column of a group-by-category value
 * table, with each group row's magnitude becoming one slice. CreateGraph stores the inputs so that
 * ReDraw, triggered by the reDraw flag in Update, can rebuild from them. Initialize must run
 * before drawing because it clears the container's old children and derives label offsets from the
 * text template's anchors, which the label pass then reads. Slices, divider lines and labels are
 * built by walking the groups in order with a running angle, and the legend gets one entry per
 * group in the same colour order.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Interface
{
    public class Graph_Pie : Graph
    {
        /// <summary>
        /// Last inputs passed to CreateGraph, kept so ReDraw can rebuild the same chart; rows of
        /// m_values are groups and columns are categories.
        /// </summary>
        private string[] m_categories = new string[0];
        private string[] m_groups = new string[0];
        private float[,] m_values = new float[0,0];
        private string[] m_suffixes = new string[0];

        /// <summary>
        /// _toMax and _toMin are the half-extents of the text template's anchor box around its
        /// centre, added to each computed label centre so clones keep the template's size.
        /// </summary>
        private Vector2 _toMax;
        private Vector2 _toMin;
        /// <summary>
        /// Offset of the text template's centre from the container centre (0.5, 0.5); only its
        /// length is used, as the radius for value labels, and _toText_Lbl plays the same role for
        /// name labels.
        /// </summary>
        private Vector2 _toText;
        private Vector2 _toText_Lbl;
        private float _maxValue = 0f;
        List<float>_maxValues = new List<float>();

        /// <summary>
        /// Set from the Inspector or other code to request one rebuild on the next frame.
        /// </summary>
        public bool reDraw = false;
        public AspectRatioFitter aspect = null;
        public GameObject content = null;
        public float pointSize;
        public float textSize;
        public GameObject prefab_lineHorizontal = null;
        public GameObject prefab_circle = null;
        public GameObject prefab_text = null;
        public GameObject prefab_text_label = null;
        public LegendManager legendManager = null;

        void Start()
        {
        }

        // Update is called once per frame
        void Update()
        {
            if (reDraw)
            {
                // Cleared before redrawing so that one request produces exactly one rebuild.
                reDraw = false;
                ReDraw();
            }
        }

        /// <summary>
        /// Rebuilds from the stored arrays; before any CreateGraph call they are empty, so
        /// CreateGraph returns early.
        /// </summary>
        public override void ReDraw()
        {
            CreateGraph(m_categories,m_groups, m_values, m_suffixes);
        }

        /// <summary>
        /// Keeps the caller's arrays by reference, so later changes to their contents show up on
        /// the next ReDraw.
        /// </summary>
        public override void CreateGraph(string[] categories,string[] groups, float[,] values, string[] categorySuffixes)
        {
            //store values in local
            m_categories = categories;
            m_groups = groups;
            m_values = values;
            m_suffixes = categorySuffixes;
            
            // Returning here skips both Initialize's clearing and CreateLegend, so empty input
            // leaves the previous drawing and legend on screen.
            if (m_values == null || m_categories.Length == 0 || m_groups.Length == 0)
                return;

            Initialize();

			if(m_categories.Length > 0 && m_groups.Length > 0)
			{
                CreateValuesGroups();
                CreateTextsGroups();
            }

			// The legend is rebuilt after each draw that gets past the early return.
			legendManager.CreateLegend (this);

            if (aspect)
            {
                aspect.aspectRatio = GetRatio();
            }
        }

        void Initialize()
        {
            // Templates stay hidden; Instantiate copies their inactive state, so each clone is
            // switched on with SetActive(true) after creation.
            prefab_lineHorizontal.SetActive(false);
            prefab_text_label.SetActive(false);
            prefab_text.SetActive(false);
            prefab_circle.SetActive(false);

            // For a template anchored from (0.4, 0.9) to (0.6, 1.0): middle is (0.5, 0.95), _toMax
            // is (0.1, 0.05), _toMin is (-0.1, -0.05) and _toText is (0, 0.45), so labels sit 0.45
            // anchor units from the centre in a 0.2 by 0.1 box.
            Vector2 middle = (prefab_text.GetComponent<RectTransform>().anchorMax + prefab_text.GetComponent<RectTransform>().anchorMin) / 2;
            Vector2 middle_lbl = (prefab_text_label.GetComponent<RectTransform>().anchorMax + prefab_text_label.GetComponent<RectTransform>().anchorMin) / 2;
            _toMax = prefab_text.GetComponent<RectTransform>().anchorMax - middle;
            _toMin = prefab_text.GetComponent<RectTransform>().anchorMin - middle;
            _toText = middle - Vector2.one * 0.5f;
            _toText_Lbl = middle_lbl - Vector2.one * 0.5f;

            // Walks backwards so index i stays valid while children are removed; Destroy takes
            // effect at the end of the frame, so old children remain in the hierarchy until then.
            for (int i = content.transform.childCount - 1; i >= 0; i--)
                GameObject.Destroy(content.transform.GetChild(i).gameObject);

            //get maximum values
            float v = 0f;
            _maxValues.Clear();
            for (int j = 0; j < m_categories.Length; j++)
            {
                _maxValues.Add(0f);
                _maxValues[j] = Mathf.Max(_maxValues[j], Mathf.Abs(m_values[0, j]));
                v = Mathf.Max(v, _maxValues[j]);
            }
            _maxValue = Mathf.Ceil(v);
        }

        void CreateBases()
        {
            float div = 0.5f;
            if (_maxValue > 2f)
                div = 1f;
            if (_maxValue > 10f)
                div = 5f;
            if (_maxValue > 50f)
                div = 25f;
            if (_maxValue > 100f)
                div = 50f;

            float val = _maxValue;
            while (val > 0f)
            {
                GameObject aLine = Instantiate(prefab_lineHorizontal, content.transform) as GameObject;
                aLine.SetActive(true);
                RectTransform aLineR = aLine.GetComponent<RectTransform>();
                aLineR.anchorMin = new Vector2(0f, val / _maxValue);
                aLineR.anchorMax = new Vector2(1f, val / _maxValue);
                aLineR.sizeDelta = new Vector2(0f, 3f);
                val -= div;
            }
        }

        void CreateValuesCategories()
        {
            float max = 0f;
            for(int i = 0; i < m_categories.Length; i++)
            {
                max += Mathf.Abs(m_values[0, i]);
            }
            

            float current = 0f;

            //set pies
            for (int i = 0; i < m_categories.Length; i++)
            {
                GameObject piePoint = Instantiate(prefab_circle, content.transform) as GameObject;
                piePoint.SetActive(true);
                UnityEngine.UI.Extensions.UICircle piePC = piePoint.GetComponent<UnityEngine.UI.Extensions.UICircle>();
                piePC.FillPercent = Mathf.RoundToInt(100f * (Mathf.Abs(m_values[0, i]) / max));
                piePC.color = groupsColor[i % groupsColor.Length];
                
                piePoint.GetComponent<RectTransform>().Rotate(Vector3.forward, current);
                current += 360f * (Mathf.Abs(m_values[0, i]) / max);
            }
            current = 0f;

            //set lines
            for (int i = 0; i < m_categories.Length; i++)
            {
                GameObject aLine = Instantiate(prefab_lineHorizontal, content.transform) as GameObject;
                aLine.SetActive(true);
                RectTransform aLineR = aLine.GetComponent<RectTransform>();
                aLineR.Rotate(Vector3.forward, current);
                current += 360f * (Mathf.Abs(m_values[0,i]) / max);
            }
        }

        void CreateValuesGroups()
        {
            float max = 0f;
            for (int i = 0; i < m_groups.Length; i++)
            {
                // Only column 0 is read. Each slice's share is its absolute value over this total,
                // so negative values draw as positive slices.
                max += Mathf.Abs(m_values[i, 0]);
            }


            // Example with magnitudes 1 and 3: the total is 4, the slices get FillPercent 25 and
            // 75, the first is rotated 0° and the second 90°, where the first one ends; positive z
            // rotation turns counterclockwise.
            float current = 0f;

            //set pies
            for (int i = 0; i < m_groups.Length; i++)
            {
                GameObject piePoint = Instantiate(prefab_circle, content.transform) as GameObject;
                piePoint.SetActive(true);
                UnityEngine.UI.Extensions.UICircle piePC = piePoint.GetComponent<UnityEngine.UI.Extensions.UICircle>();
                // FillPercent takes a whole percent, while the rotation below and the next slice's
                // start use the unrounded share.
                piePC.FillPercent = Mathf.RoundToInt(100f * (Mathf.Abs(m_values[i, 0]) / max));
                piePC.color = groupsColor[i % groupsColor.Length];
                
                piePoint.GetComponent<RectTransform>().Rotate(Vector3.forward, current);
                current += 360f * (Mathf.Abs(m_values[i, 0]) / max);
            }
            // The divider lines repeat the same cumulative angles, one at each slice's starting
            // edge.
            current = 0f;

            //set lines
            for (int i = 0; i < m_groups.Length; i++)
            {
                GameObject aLine = Instantiate(prefab_lineHorizontal, content.transform) as GameObject;
                aLine.SetActive(true);
                RectTransform aLineR = aLine.GetComponent<RectTransform>();
                aLineR.Rotate(Vector3.forward, current);
                current += 360f * (Mathf.Abs(m_values[i, 0]) / max);
            }
        }

        void CreateTextsCategories()
        {
            float max = 0f;
            for (int i = 0; i < m_categories.Length; i++)
            {
                max += Mathf.Abs(m_values[0, i]);
            }

            float current = 180f;

            for (int j = 0; j < m_categories.Length; j++)
            {
                GameObject theText = Instantiate(prefab_text, content.transform) as GameObject;
                theText.SetActive(true);
                RectTransform theTextRT = theText.GetComponent<RectTransform>();

                float angle = current + 360f * (Mathf.Abs(m_values[0, j]) / max) / 2f;
                Vector2 textPos = Vector2.one * 0.5f + new Vector2(Mathf.Cos(angle * Mathf.Deg2Rad), Mathf.Sin(angle * Mathf.Deg2Rad)) * _toText.magnitude;
                Vector2 textPosMax = textPos + _toMax;
                Vector2 textPosMin = textPos + _toMin;

                theTextRT.anchorMax = textPosMax;
                theTextRT.anchorMin = textPosMin;
                theText.GetComponent<Text>().text = m_values[0, j].ToString("F");
                
                current += 360f * (Mathf.Abs(m_values[0, j]) / max);
            }
        }

        void CreateTextsGroups()
        {
            float max = 0f;
            for (int i = 0; i < m_groups.Length; i++)
            {
                max += Mathf.Abs(m_values[i, 0]);
            }

            // Label angles are fed to cos and sin, where 0° points right and angles grow
            // counterclockwise, starting from 180°.
            float current = 180f;

            for (int j = 0; j < m_groups.Length; j++)
            {
                GameObject theText = Instantiate(prefab_text, content.transform) as GameObject;
                theText.SetActive(true);

                GameObject theLBL = Instantiate(prefab_text_label, content.transform) as GameObject;
                theLBL.SetActive(true);

                RectTransform theTextRT = theText.GetComponent<RectTransform>();
                RectTransform theLblRT = theLBL.GetComponent<RectTransform>();

                // The label sits at the middle of its slice's arc: start plus half its span. For
                // spans 90 and 270 the angles are 225 and 405.
                float angle = current + 360f * (Mathf.Abs(m_values[j, 0]) / max) / 2f;
                // Both labels share one direction; the value text sits at radius |_toText| and the
                // group name at |_toText_Lbl| from the centre (0.5, 0.5).
                Vector2 textPos = Vector2.one * 0.5f + new Vector2(Mathf.Cos(angle * Mathf.Deg2Rad), Mathf.Sin(angle * Mathf.Deg2Rad)) * _toText.magnitude;
                Vector2 textLblPos = Vector2.one * 0.5f + new Vector2(Mathf.Cos(angle * Mathf.Deg2Rad), Mathf.Sin(angle * Mathf.Deg2Rad)) * _toText_Lbl.magnitude;

                Vector2 textPosMax = textPos + _toMax;
                Vector2 textPosMin = textPos + _toMin;

                // The name label reuses the value template's half-extents, so both boxes have the
                // value template's size.
                Vector2 textLblPosMax = textLblPos + _toMax;
                Vector2 textLblPosMin = textLblPos + _toMin;

                theTextRT.anchorMax = textPosMax;
                theTextRT.anchorMin = textPosMin;

                theLblRT.anchorMax = textLblPosMax;
                theLblRT.anchorMin = textLblPosMin;

                // ToString("F") prints two decimals in the current culture and keeps the sign,
                // unlike the slice size.
                theText.GetComponent<Text>().text = m_values[j, 0].ToString("F");
                theLBL.GetComponent<Text>().text = m_groups[j];
                current += 360f * (Mathf.Abs(m_values[j, 0]) / max);
            }
        }

        public override float GetRatio()
        {
            // A square chart; CreateGraph hands this to the AspectRatioFitter when one is set.
            return 1f;
        }

        public override List<LegendItem> GetLegendItems()
        {
            List<LegendItem> r = new List<LegendItem>();
            for (int i = 0; i < m_groups.Length; i++)
            {
                // One entry per group, using the same colour index as its slice, so colours repeat
                // every groupsColor.Length groups.
                LegendItem l = new LegendItem() { color = groupsColor[i % groupsColor.Length], name = m_groups[i] };
                r.Add(l);
            }

            return r;
        }
    }
}
