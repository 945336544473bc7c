/*
 * Draws a radar chart with one spoke per category, a filled shape plus outline per group,
 * concentric reference rings, axis labels and a value marker at each group/category point.
 * CreateGraph stores its inputs for ReDraw and runs Initialize first, which clears the container,
 * reads label offsets from the text template and computes the shared and per-group scales. The
 * drawing passes then run in a fixed order. CreatePoints parents each marker to the outline that
 * CreateGroups saved for that group, so it needs CreateGroups to have filled _bases first.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Interface
{
    public class Graph_Radar : Graph
    {
        /// <summary>
        /// Last inputs passed to CreateGraph, held by reference for ReDraw; rows of m_values are
        /// groups and columns are categories.
        /// </summary>
        private string[] m_categories = new string[0];
        private string[] m_groups = new string[0];
        private float[,] m_values = new float[0, 0];
        private string[] m_suffixes = new string[0];

        /// <summary>
        /// Half-extents of the text template's anchor box and its centre's offset from (0.5, 0.5);
        /// the offset's length is the radius for axis labels.
        /// </summary>
        private Vector2 _toMax;
        private Vector2 _toMin;
        private Vector2 _toText;
        private float _maxValue = 0f;
        List<float> _maxValues = new List<float>();
        /// <summary>
        /// Outline transforms, one per group in group order; CreatePoints uses index i to find
        /// group i's outline.
        /// </summary>
        List<Transform> _bases = new List<Transform>();

        public bool reDraw = false;

        public GameObject content = null;
        public AspectRatioFitter aspect = null;
        public GameObject prefab_base = null;
        public GameObject prefab_group = null;
        public GameObject prefab_text = null;
        public GameObject prefab_point = null;
        public LegendManager legendManager = null;
        /// <summary>
        /// Alpha values from 0 to 1, applied over the group colour for the fill, the outline and
        /// the markers.
        /// </summary>
        public float ContentOpacity = 0.5f;
        public float LineOpacity = 1f;
        public float PointOpacity = 1f;
        public float textSize = 2f;
        /// <summary>
        /// Marker width and height in anchor units, as a fraction of its parent outline's rect.
        /// </summary>
        public float pointSize = 0.05f;

        void Start()
        {
        }

        // Update is called once per frame
        void Update()
        {
            if (reDraw)
            {
                // Cleared before redrawing so one request yields one rebuild.
                reDraw = false;
                ReDraw();
            }
        }

        public override void ReDraw()
        {
            CreateGraph(m_categories,m_groups, m_values, m_suffixes);
        }

        public override void CreateGraph(string[] categories,string[] groups, float[,] values, string[] categorySuffixes)
        {
            //store values in local
            m_categories = categories;
            m_groups = groups;
            m_values = values;
            m_suffixes = categorySuffixes;
            
            // Initialize runs even for empty input, so the container is cleared and the legend
            // refreshed when nothing is drawn.
            Initialize();

            if(m_categories.Length > 0 && m_groups.Length > 0)
            {
                CreateBases();
                CreateGroups();
                CreateTexts();
                CreatePoints();
            }

            legendManager.CreateLegend(this);

            if (aspect)
            {
                aspect.aspectRatio = GetRatio();
            }
        }

        void Initialize()
        {
            // Templates stay hidden, and each clone is switched on after Instantiate.
            prefab_base.SetActive(false);
            prefab_group.SetActive(false);
            prefab_text.SetActive(false);
            prefab_point.SetActive(false);

            Vector2 middle = (prefab_text.GetComponent<RectTransform>().anchorMax + prefab_text.GetComponent<RectTransform>().anchorMin) / 2;
            _toMax = prefab_text.GetComponent<RectTransform>().anchorMax - middle;
            _toMin = prefab_text.GetComponent<RectTransform>().anchorMin - middle;
            _toText = middle - Vector2.one * 0.5f;

            // Backwards so child indices stay valid; destroyed children leave the hierarchy at the
            // end of the frame.
            for (int i = content.transform.childCount - 1; i >= 0; i--)
                GameObject.Destroy(content.transform.GetChild(i).gameObject);

            //get maximum values
            _maxValues.Clear();
            float v = 0f;
            foreach (float x in m_values)
            {
                v = Mathf.Max(v, Mathf.Abs(x));
            }
            // The scale is rounded up and one unit added, so the largest value stays inside the
            // outer ring: a peak of 7.3 gives 9, placing it at 7.3 / 9 ≈ 0.81 of the radius.
            _maxValue = Mathf.Ceil(v) + 1f;
            // With autoScaleCategories each group gets its own scale, worked out the same way.
            for (int i = 0; i < m_values.GetLength(0); i++)
            {
                v = 0f;
                for (int j = 0; j < m_values.GetLength(1); j++)
                    v = Mathf.Max(v, Mathf.Abs(m_values[i, j]));
                // A row whose largest magnitude is 5.5 gets 7.
                _maxValues.Add(Mathf.Ceil(v) + 1f);
            }
        }

        void CreateBases()
        {
            // The ring step grows with the scale: up to 2 it is 0.5, up to 10 it is 1, up to 50 it
            // is 5, up to 100 it is 25, and above that 50.
            float div = 0.5f;
            if (_maxValue > 2f)
                div = 1f;
            if (_maxValue > 10f)
                div = 5f;
            if (_maxValue > 50f)
                div = 25f;
            if (_maxValue > 100f)
                div = 50f;

            // Rings count down from the outer edge, so they sit at the scale minus multiples of
            // the step: a scale of 12 with step 5 gives rings at 12, 7 and 2, i.e. 1, 0.58 and
            // 0.17 of the radius.
            float val = _maxValue;
            while (val > 0f)
            {
                GameObject aBase = Instantiate(prefab_base, content.transform) as GameObject;
                aBase.SetActive(true);
                radarChartMaster.RadarChart aBaseRC = aBase.GetComponent<radarChartMaster.RadarChart>();
                // Each spoke gets the same fraction, making this ring a regular polygon.
                float[] stats = new float[m_categories.Length];
                for (int i = 0; i < stats.Length; i++)
                    stats[i] = val / _maxValue;
                aBaseRC.SetParameters(stats);
                val -= div;
            }
        }

        void CreateGroups()
        {
            _bases.Clear();
            for (int i = 0; i < m_groups.Length; i++)
            {
                //generate groups graph
                GameObject aGroup = Instantiate(prefab_group, content.transform) as GameObject;
                aGroup.SetActive(true);
                radarChartMaster.RadarChart aGroupRC = aGroup.GetComponent<radarChartMaster.RadarChart>();
                // With autoScaleCategories each group is scaled to its own maximum; otherwise all
                // groups share the global scale and stay comparable.
                float vMax = (autoScaleCategories) ? _maxValues[i] : _maxValue;

                float[] stats = new float[m_categories.Length];
                for (int j = 0; j < stats.Length; j++)
                    stats[j] = Mathf.Abs(m_values[i, j]) / vMax;
                aGroupRC.SetParameters(stats);
                if (groupsColor.Length > 0)
                {
                    aGroupRC.InnerColor = new Color(
                        groupsColor[i % groupsColor.Length].r,
                        groupsColor[i % groupsColor.Length].g,
                        groupsColor[i % groupsColor.Length].b,
                        ContentOpacity);
                    aGroupRC.OuterColor = new Color(
                        groupsColor[i % groupsColor.Length].r,
                        groupsColor[i % groupsColor.Length].g,
                        groupsColor[i % groupsColor.Length].b,
                        ContentOpacity);
                }

                //generate lines
                GameObject aLine = Instantiate(prefab_base, content.transform) as GameObject;
                aLine.SetActive(true);
                radarChartMaster.RadarChart aLineRC = aLine.GetComponent<radarChartMaster.RadarChart>();
                // The outline is a second chart built from the ring template with the same stats
                // as the fill, so it traces the fill's edge, tinted at LineOpacity.
                aLineRC.SetParameters(stats);
                aLineRC.InnerColor = new Color(
                    groupsColor[i % groupsColor.Length].r,
                    groupsColor[i % groupsColor.Length].g,
                    groupsColor[i % groupsColor.Length].b,
                    LineOpacity);
                aLineRC.OuterColor = new Color(
                     groupsColor[i % groupsColor.Length].r,
                     groupsColor[i % groupsColor.Length].g,
                     groupsColor[i % groupsColor.Length].b,
                     LineOpacity);

                _bases.Add(aLine.transform);
            }
        }

        void CreateTexts()
        {
            //set the name of the axis
            for (int j = 0; j < m_categories.Length; j++)
            {
                GameObject theText = Instantiate(prefab_text, content.transform) as GameObject;
                theText.SetActive(true);
                RectTransform theTextRT = theText.GetComponent<RectTransform>();

                // Category j sits j/n of a full turn clockwise, and the +π/2 below puts category 0
                // at the top; with 4 categories the order is top, right, bottom, left.
                float angle = -Mathf.Deg2Rad * j * 360f / m_categories.Length;
                bool rebond = true;

                // j == n/2f can only hold for even n, so the top label, and the bottom one when n
                // is even, keep the base radius, while the others are pushed 1.2 times farther
                // out.
                if (j == 0f || j == m_categories.Length/2f)
                    rebond = false;
                Vector2 textPos = Vector2.one * 0.5f + new Vector2(Mathf.Cos(angle + Mathf.PI / 2f), Mathf.Sin(angle + Mathf.PI / 2f)) * _toText.magnitude * (rebond?1.2f:1f);
                Vector2 textPosMax = textPos + _toMax;
                Vector2 textPosMin = textPos + _toMin;

                theTextRT.anchorMax = textPosMax;
                theTextRT.anchorMin = textPosMin;
                // m_suffixes needs at least one entry per category; a non-empty suffix is appended
                // in parentheses.
                theText.GetComponent<Text>().text = m_categories[j] + (m_suffixes[j] != string.Empty ? " (" + m_suffixes[j] + ")" : string.Empty);
                // This also strips any "()" found in the category name itself.
                theText.GetComponent<Text>().text = theText.GetComponent<Text>().text.Replace("()", string.Empty);
            }
        }

        void CreatePoints()
        {
            for (int i = 0; i < m_groups.Length; i++)
            {
                float vMax = (autoScaleCategories) ? _maxValues[i] : _maxValue;

                for (int j = 0; j < m_categories.Length; j++)
                {
                    GameObject aPoint = Instantiate(prefab_point, _bases[i]) as GameObject;
                    aPoint.SetActive(true);
                    RectTransform aPointR = aPoint.GetComponent<RectTransform>();

                    // Uses the same spoke angle as the labels and the scale of the group's outline;
                    // the point lies in -1..1, and the scale by 0.5 below maps it into the 0..1
                    // anchor square.
                    float x = Mathf.Abs(m_values[i, j]) / vMax * Mathf.Cos(-Mathf.Deg2Rad * j * 360f / m_categories.Length + Mathf.Deg2Rad * 90f);
                    float y = Mathf.Abs(m_values[i, j]) / vMax * Mathf.Sin(-Mathf.Deg2Rad * j * 360f / m_categories.Length + Mathf.Deg2Rad * 90f);
                    Vector2 point = new Vector2(x, y);
                    // Example: value 4, scale 8, category 0 of 4 gives point (0, 0.5), centred at
                    // anchor (0.5, 0.75); with pointSize 0.05 the anchors run from (0.475, 0.725)
                    // to (0.525, 0.775).
                    aPointR.anchorMin = Vector2.one * 0.5f + point * 0.5f - Vector2.one * pointSize / 2f;
                    aPointR.anchorMax = Vector2.one * 0.5f + point * 0.5f + Vector2.one * pointSize / 2f;
                    aPoint.GetComponent<Image>().color = new Color(
                        groupsColor[i % groupsColor.Length].r,
                        groupsColor[i % groupsColor.Length].g,
                        groupsColor[i % groupsColor.Length].b,
                        PointOpacity);
                    string strValue = m_values[i, j].ToString("F");
                    // The value goes on the marker's first child as two-decimal text with ".00"
                    // removed, so 3 shows as "3" while 3.50 stays "3.50"; the sign is kept.
                    aPoint.transform.GetChild(0).gameObject.GetComponent<Text>().text = strValue.Replace(".00",string.Empty);
                    RectTransform theTextRT = aPoint.transform.GetChild(0).gameObject.GetComponent<RectTransform>();
                    // Even-numbered groups put the value above the marker and odd ones below it.
                    // Anchors are in marker units, so the box is five marker-widths wide and
                    // textSize marker-heights tall.
                    if (i % 2 == 0)
                    {
                        theTextRT.anchorMin = new Vector2(-2f, 1f);
                        theTextRT.anchorMax = new Vector2(3f, 1f + textSize);
                    }
                    else
                    {
                        theTextRT.anchorMin = new Vector2(-2f, -textSize);
                        theTextRT.anchorMax = new Vector2(3f, 0f);
                    }
                }
            }
        }

        public override float GetRatio()
        {
            // Square chart, applied through the AspectRatioFitter when one is set.
            return 1f;
        }

        public override List<LegendItem> GetLegendItems()
        {
            List<LegendItem> r = new List<LegendItem>();
            for (int i = 0; i < m_groups.Length; i++)
            {
                // One entry per group, coloured by the same cycling index as its shape, outline
                // and markers.
                LegendItem l = new LegendItem() { color = groupsColor[ i % groupsColor.Length], name = m_groups[i] };
                r.Add(l);
            }

            return r;
        }
    }
}
