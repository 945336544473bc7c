/*
 * Graph system in which the "Vitesse Rotatoire" / "Operating speed" parameter is signed. A
 * negative value is drawn as its magnitude and tags the session's group label as left, while zero
 * or more tags it as right. Start copies configuration from a GraphSystem_Default on the same
 * GameObject. CreateGraph fills one GraphDatas, gives it to every graph and dispatches on the
 * graph type. RefreshLegendPanel rebuilds one graph's legend items with their unit suffixes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Module;
using I2.Loc;

namespace ChartSystem
{
    /// <summary>
    /// Because of ExecuteInEditMode, Start also runs in the editor, so the settings are copied
    /// outside play mode as well.
    /// </summary>
    [ExecuteInEditMode]
    public class GraphSystem_Optocinetique : GraphSystemBase
    {

        public GraphSystem_Optocinetique() : base()
        {
        }


        /// <summary>
        /// If no GraphSystem_Default is attached, the serialized settings of this component are
        /// kept. The graph array is shared by reference, so both components write into the same
        /// graph objects.
        /// </summary>
        void Start()
        {
            GraphSystem_Default GSD = GetComponent<GraphSystem_Default>();
            if (GSD != null)
            {
                this.graph = GSD.graph;
                this.parameterType = GSD.parameterType;
                this.autorizedGraphTypes = GSD.autorizedGraphTypes;
                this.BaseGraph = GSD.BaseGraph;
                this.sortParameters = GSD.sortParameters;
                this.sortAlphabetically = GSD.sortAlphabetically;
                this.useCustomParameters = GSD.useCustomParameters;
                this.customParameters = GSD.customParameters;
                this.uncompatibleParameters = GSD.uncompatibleParameters;
            }
        }

        public override void RefreshLegendPanel(List<GameObject> legendObjects, Transform legendContainer, GameObject legendTemplate, AModule.GraphType graphType, int graphIndex )
        {
            // The previous legend items are destroyed, and the caller's list is emptied before the
            // new items are added to it.
            foreach (GameObject legendElement in legendObjects)
            {
                GameObject.Destroy(legendElement);
            }
            legendObjects.Clear();

            // An out-of-range graphIndex leaves the legend empty and only logs a message.
            if(this.graph.Length > graphIndex)
            {
                string[] elements = this.graph[graphIndex].GetLegendElements();
                for (int i = 0; i < elements.Length; i++)
                {
                    // Example: the element "Speed" with suffix "deg/s" is shown as "Speed
                    // (deg/s)". A missing or empty suffix adds nothing.
                    string suffix = string.Empty;
                    if (this.graph[graphIndex].graphdatas.suffixes != null && this.graph[graphIndex].graphdatas.suffixes.Length > i && this.graph[graphIndex].graphdatas.suffixes[i] != string.Empty)
                    {
                        suffix = " (" + this.graph[graphIndex].graphdatas.suffixes[i] + ")";
                    }
                    GameObject item = Instantiate(legendTemplate, legendContainer);
                    legendObjects.Add(item);
                    if(elements[i] == "Vitesse Rotatoire" || elements[i] == "Operating speed")
                    {
                        item.transform.Find("Text").GetComponent<Text>().text = elements[i] + suffix;
                    }
                    else
                    {
                        item.transform.Find("Text").GetComponent<Text>().text = elements[i] + suffix;
                    }
                    // Items take the fill colour of the series at the same index.
                    item.transform.Find("Image").GetComponent<Image>().color = this.graph[graphIndex].GetFillMaterial(i).color;
                    item.name = this.graph[graphIndex].GetLegendElements()[i];
                }
            }
            else
            {
                Debug.Log("Error : Not enought graph");
            }
        }

        /// <summary>
        /// sessions must hold at least one entry, since suffixes are read from sessions[0], and
        /// every EndDate must have a value.
        /// </summary>
        public override void CreateGraph(List<Session> sessions, List<string> parameters, AModule.GraphType graphType, List<stringLocalized> localizedStrings)
        {
            string[] categories = new string[parameters.Count];
            string[] suffixes = new string[parameters.Count];
            for (int i = 0; i < parameters.Count; i++)
            {
                categories[i] = LocalizeParameter(parameters[i], localizedStrings);
                // The output suffix is written after the input one, so it wins when the parameter
                // exists in both managers. A parameter found in neither leaves a null entry.
                if (sessions[0].InputValues.SessionParametersManager.ParameterManager.Parameters.ContainsKey(parameters[i]) == true)
                {
                    suffixes[i] = sessions[0].InputValues.SessionParametersManager.ParameterManager.Parameters[parameters[i]].Suffix;
                }

                if (sessions[0].OutputValues.SessionParametersManager.ParameterManager.Parameters.ContainsKey(parameters[i]) == true)
                {
                    suffixes[i] = sessions[0].OutputValues.SessionParametersManager.ParameterManager.Parameters[parameters[i]].Suffix;
                }
            }
            string[] groups = new string[sessions.Count];
            for (int i = 0; i < sessions.Count; i++)
            {
                // Labels start as each session's end date, and the direction tags are appended to
                // them below.
                groups[i] = sessions[i].EndDate.Value.ToString(Interface.InterfaceManager.GetDateAndHourFormat());
            }
            float[] values = new float[parameters.Count * sessions.Count];

            for (int i = 0; i < parameters.Count; i++)
            {
                for (int j = 0; j < sessions.Count; j++)
                {
                    // The slot for parameter i and session j comes from GetIndexFrom2D, with
                    // parameters.Count as the width.
                    values[this.GetIndexFrom2D(i, j, parameters.Count)] = this.GetValue(sessions[j], parameters[i], this.parameterType);
                    // NaN fails both this test and the one below, so it gets no tag.
                    if (values[this.GetIndexFrom2D(i, j, parameters.Count)] < 0)
                    {
                        if (parameters[i] == "Vitesse Rotatoire" || parameters[i] == "Operating speed")
                        {
                            // Example: a value of -30 becomes 30, and that session's label gains "
                            // (Left)", or " (Gauche)" in French. A value of 30 stays 30 and gains
                            // " (Right)".
                            values[this.GetIndexFrom2D(i, j, parameters.Count)] = -values[this.GetIndexFrom2D(i, j, parameters.Count)];
                            groups[j] += LocalizationManager.CurrentLanguage == "French" ? " (Gauche)" : " (Left)";
                        }
                    }
                    else if (values[this.GetIndexFrom2D(i, j, parameters.Count)] >= 0)
                    {
                        if (parameters[i] == "Vitesse Rotatoire" || parameters[i] == "Operating speed")
                        {
                            groups[j] += LocalizationManager.CurrentLanguage == "French" ? " (Droite)" : " (Right)";
                        }
                    }
                }
            }

            for (int i = 0; i < this.graph.Length; i++)
            {
                // All graphs share one GraphDatas built from the same arrays.
                this.graph[i].graphdatas = new GraphDatas { categories = categories, groups = groups, values = values, sessions = sessions.ToArray(), suffixes = suffixes };

            }

            // Only the matching builder runs. Any other graph type gets its data set but nothing
            // drawn here.
            if( graphType == AModule.GraphType.HISTOGRAM)
            {
                this.CreateHistogramGraph(sessions, parameters);
            }

            if ( graphType == AModule.GraphType.LINECHART )
            {
                CreateLinesGraph(sessions, parameters);
            }

            if (graphType == AModule.GraphType.RADAR)
            {
                this.CreateRadarGraph(sessions, parameters);
            }

            if (graphType == AModule.GraphType.VVSCHART)
            {
                this.CreateVVSGraph(sessions, parameters);
            }
        }

    }
}
