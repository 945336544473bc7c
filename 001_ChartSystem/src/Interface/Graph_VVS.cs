/*
 * Draws a dial: a fixed background of circles and radial lines, then one coloured hand per value,
 * each turned clockwise by that value in degrees, with a text label per hand. Each group/category
 * pair is numbered by the flat index i + j × category count. That index picks the hand colour, the
 * label's outline colour, the label's distance from the centre and the legend order, so the legend
 * lines up with the hands. CreateGraph stores inputs for ReDraw, and Initialize clears the
 * container and reads label offsets from the text template before anything is built.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Interface
{
    public class Graph_VVS : Graph
    {
        private string[] m_categories = new string[0];
        private string[] m_groups = new string[0];
        private float[,] m_values = new float[0, 0];
        private string[] m_suffixes = new string[0];

        /// <summary>
        /// Half-extents of the text template's anchor box and its centre's offset from (0.5, 0.5),
        /// whose length sets the label radius.
        /// </summary>
        private Vector2 _toMax;
        private Vector2 _toMin;
        private Vector2 _toText;
        private float _maxValue = 0f;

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
                // Cleared first so one request yields one rebuild.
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

            Initialize();
            
            if(m_categories.Length > 0 && m_groups.Length > 0)
            {
                CreateBases();
                CreateValues();
                CreateTexts();
            }

            legendManager.CreateLegend(this);

            if (aspect)
            {
                aspect.aspectRatio = GetRatio();
            }
        }

        void Initialize()
        {
            prefab_lineHorizontal.SetActive(false);
            prefab_text_label.SetActive(false);
            prefab_text.SetActive(false);
            prefab_circle.SetActive(false);

            Vector2 middle = (prefab_text.GetComponent<RectTransform>().anchorMax + prefab_text.GetComponent<RectTransform>().anchorMin) / 2;
            _toMax = prefab_text.GetComponent<RectTransform>().anchorMax - middle;
            _toMin = prefab_text.GetComponent<RectTransform>().anchorMin - middle;
            _toText = middle - Vector2.one * 0.5f;

            // Backwards so indices stay valid while children are destroyed at the end of the
            // frame.
            for (int i = content.transform.childCount - 1; i >= 0; i--)
                GameObject.Destroy(content.transform.GetChild(i).gameObject);
        }

        void CreateBases()
        {
            //opaque circle
            GameObject opaqueCircle = Instantiate(prefab_circle, content.transform) as GameObject;
            opaqueCircle.SetActive(true);

            //transparent circle
            for (int i = 0; i < 180; i += 15)
            {
                // Steps of 15 from 0 to 165, skipping 0, 45, 90 and 135, give eight lines at 15,
                // 30, 60, 75, 105, 120, 150 and 165 degrees.
                if(i%45 != 0f)
                {
                    GameObject aLine = Instantiate(prefab_lineHorizontal, content.transform) as GameObject;
                    aLine.SetActive(true);
                    RectTransform aLineR = aLine.GetComponent<RectTransform>();
                    aLineR.Rotate(Vector3.forward, i);
                }
            }
            // UI siblings draw in creation order, so this circle is drawn over the lines created
            // before it wherever they overlap.
            GameObject transpCircle = Instantiate(prefab_circle, content.transform) as GameObject;
            transpCircle.SetActive(true);
            transpCircle.GetComponent<AspectRatioFitter>().aspectRatio = 0.95f;

            //inside
            for (int i = 0; i < 180; i += 45)
            {
                // Among 0, 45, 90 and 135 only 45 and 135 pass this test.
                if (i % 90 != 0f)
                {
                    GameObject aLine = Instantiate(prefab_lineHorizontal, content.transform) as GameObject;
                    aLine.SetActive(true);
                    RectTransform aLineR = aLine.GetComponent<RectTransform>();
                    aLineR.Rotate(Vector3.forward, i);
                }
            }
            GameObject opaqueCircle2 = Instantiate(prefab_circle, content.transform) as GameObject;
            opaqueCircle2.SetActive(true);
            opaqueCircle2.GetComponent<AspectRatioFitter>().aspectRatio = 0.9f;

            //cross line
            for (int i = 0; i < 180; i += 90)
            {
                // Lines at 0 and 90 degrees form the cross, drawn after the 0.9 circle.
                GameObject aLine = Instantiate(prefab_lineHorizontal, content.transform) as GameObject;
                aLine.SetActive(true);
                RectTransform aLineR = aLine.GetComponent<RectTransform>();
                aLineR.Rotate(Vector3.forward, i);
            }
            GameObject transpCircle2 = Instantiate(prefab_circle, content.transform) as GameObject;
            transpCircle2.SetActive(true);
            transpCircle2.GetComponent<AspectRatioFitter>().aspectRatio = 0.8f;
        }

        void CreateValues()
        {
            // Hands are created after the background, so they draw over it.
            for (int j = 0; j < m_groups.Length; j++)
            {
                //hatch section
                for (int i = 0; i < m_categories.Length; i++)
                {
                    GameObject aHatch = Instantiate(prefab_lineHorizontal, content.transform) as GameObject;
                    aHatch.SetActive(true);
                    RectTransform aHatchR = aHatch.GetComponent<RectTransform>();
                    // A negative z rotation turns clockwise, so a value of 90 points the hand a
                    // quarter turn clockwise from its unrotated direction.
                    aHatchR.Rotate(Vector3.forward, -m_values[j, i]);
                    // The colour index is the flat pair index: with 3 categories, group 1 category
                    // 2 uses colour 5, wrapped by groupsColor.Length.
                    aHatch.GetComponent<Image>().color = groupsColor[(i + j * m_categories.Length) % groupsColor.Length];
                }
            }
        }

        void CreateTexts()
        {
            for (int j = 0; j < m_groups.Length; j++)
            {
                //generate values text
                for (int i = 0; i < m_categories.Length; i++)
                {
                    GameObject theText = Instantiate(prefab_text, content.transform) as GameObject;
                    theText.SetActive(true);
                    RectTransform theTextRT = theText.GetComponent<RectTransform>();

                    // The label takes its hand's angle, turning clockwise like the hands.
                    float degAngle = -m_values[j, i];
                    
                    // The flat index over the total pair count lies in [0, 1), and the radius
                    // factor 0.2 + 0.8 × that places each pair's label at its own distance; with 2
                    // groups × 2 categories the factors are 0.2, 0.4, 0.6 and 0.8.
                    float degHeight = (i + j * m_categories.Length) / (float)(m_groups.Length * m_categories.Length);
                    Vector2 textPos = Vector2.one * 0.5f + new Vector2(Mathf.Cos(degAngle * Mathf.Deg2Rad), Mathf.Sin(degAngle * Mathf.Deg2Rad)) * _toText.magnitude * (0.2f + 0.8f * degHeight);
                    Vector2 textPosMax = textPos + _toMax;
                    Vector2 textPosMin = textPos + _toMin;

                    theTextRT.anchorMax = textPosMax;
                    theTextRT.anchorMin = textPosMin;
                    // Shows the group name and the signed value with two decimals in the current
                    // culture.
                    theText.GetComponent<Text>().text = m_groups[j] + " : " + m_values[j, i].ToString("F");
                    // The text outline uses the hand's colour at half alpha.
                    theText.GetComponent<Outline>().effectColor = new Color(
                        groupsColor[(i + j * m_categories.Length) % groupsColor.Length].r,
                        groupsColor[(i + j * m_categories.Length) % groupsColor.Length].g,
                        groupsColor[(i + j * m_categories.Length) % groupsColor.Length].b,
                        0.5f);
                }
            }
        }

        public override float GetRatio()
        {
            // Square dial, applied through the AspectRatioFitter when one is set.
            return 1f;
        }

        public override List<LegendItem> GetLegendItems()
        {
            List<LegendItem> r = new List<LegendItem>();
            for (int i = 0; i < m_groups.Length; i++)
            {
                for (int j = 0; j < m_categories.Length; j++)
                {
                    // Index j + i × category count equals the one used for the hands, so each
                    // legend entry has its hand's colour; entries run group by group.
                    LegendItem l = new LegendItem() { color = groupsColor[ (j + i * m_categories.Length) % groupsColor.Length], name = m_categories[j] + " - " + m_groups[i] };
                    r.Add(l);
                }
            }

            return r;
        }
    }
}
