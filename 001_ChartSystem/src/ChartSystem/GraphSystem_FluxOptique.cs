/*
 * Graph system in which the "Vitesse de défilement" / "Defilement speed" parameter is signed. A
 * negative value is drawn as its magnitude, and the session's group label gets a backward or
 * forward tag. On Start it copies its configuration from a GraphSystem_Default on the same
 * GameObject. CreateGraph then fills one GraphDatas, gives it to every graph and calls the builder
 * for the requested graph type. RefreshLegendPanel rebuilds the legend items of one graph from its
 * legend elements and adds each category's unit suffix.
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
    /// ExecuteInEditMode makes Unity run Start in the editor too, so the copy from
    /// GraphSystem_Default also happens outside play mode.
    /// </summary>
    [ExecuteInEditMode]
    public class GraphSystem_FluxOptique : GraphSystemBase
    {
        public GraphSystem_FluxOptique() : base()
        {
        }


        /// <summary>
        /// When no GraphSystem_Default is attached, this component keeps its own serialized
        /// settings. The graph array is assigned, not copied, so both components write into the
        /// same graph objects.
        /// </summary>
        private void Start()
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
            // Items from the previous refresh are destroyed, and the caller's list is cleared so
            // that it ends up holding only the new items.
            foreach (GameObject legendElement in legendObjects)
            {
                GameObject.Destroy(legendElement);
            }
            legendObjects.Clear();

            // If graphIndex is at or beyond the number of graphs, the old items are still removed
            // but no legend is built, and a message is logged.
            if(this.graph.Length > graphIndex)
            {
                string[] elements = this.graph[graphIndex].GetLegendElements();
                for (int i = 0; i < elements.Length; i++)
                {
                    // Example: the element "Speed" with suffix "cm/s" gives the text "Speed
                    // (cm/s)". An empty suffix, or an index past the end of the suffixes array,
                    // adds nothing.
                    string suffix = string.Empty;
                    if (this.graph[graphIndex].graphdatas.suffixes != null && this.graph[graphIndex].graphdatas.suffixes.Length > i && this.graph[graphIndex].graphdatas.suffixes[i] != string.Empty)
                    {
                        suffix = " (" + this.graph[graphIndex].graphdatas.suffixes[i] + ")";
                    }
                    GameObject item = Instantiate(legendTemplate, legendContainer);
                    legendObjects.Add(item);
                    if(elements[i] == "Vitesse de défilement" || elements[i] == "Defilement speed")
                    {
                        item.transform.Find("Text").GetComponent<Text>().text = elements[i] + suffix;
                    }
                    else
                    {
                        item.transform.Find("Text").GetComponent<Text>().text = elements[i] + suffix;
                    }
                    // The colour comes from the fill material at the same index i, so each item
                    // matches the series in that position.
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
        /// At least one session is needed, because units are read from sessions[0], and every
        /// session's EndDate must have a value.
        /// </summary>
        public override void CreateGraph(List<Session> sessions, List<string> parameters, AModule.GraphType graphType, List<stringLocalized> localizedStrings)
        {
            string[] categories = new string[parameters.Count];
            string[] suffixes = new string[parameters.Count];
            for (int i = 0; i < parameters.Count; i++)
            {
                categories[i] = LocalizeParameter(parameters[i], localizedStrings);
                // If a parameter exists in both inputs and outputs, the output suffix is written
                // second and wins. If it exists in neither, its entry stays null.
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
                // Each session's group label starts as its end date in the interface's
                // date-and-hour format, and the direction tags below are appended to it.
                groups[i] = sessions[i].EndDate.Value.ToString(Interface.InterfaceManager.GetDateAndHourFormat());
            }
            float[] values = new float[parameters.Count * sessions.Count];

            for (int i = 0; i < parameters.Count; i++)
            {
                for (int j = 0; j < sessions.Count; j++)
                {
                    // The value of parameter i in session j goes to the slot GetIndexFrom2D gives
                    // for that pair, with parameters.Count as the width.
                    values[this.GetIndexFrom2D(i, j, parameters.Count)] = this.GetValue(sessions[j], parameters[i], this.parameterType);
                    // Values of zero or more get the forward tag in the branch below. A NaN value
                    // passes neither test and gets no tag.
                    if (values[this.GetIndexFrom2D(i, j, parameters.Count)] < 0)
                    {
                        if (parameters[i] == "Vitesse de défilement" || parameters[i] == "Defilement speed")
                        {
                            // Example: a value of -2.5 is stored as 2.5, and that session's label
                            // gains " (Backward)", or " (Arrière)" when the current language is
                            // French.
                            values[this.GetIndexFrom2D(i, j, parameters.Count)] = -values[this.GetIndexFrom2D(i, j, parameters.Count)];
                            groups[j] += LocalizationManager.CurrentLanguage == "French" ? " (Arrière)" : " (Backward)";
                        }
                    }
                    else if (values[this.GetIndexFrom2D(i, j, parameters.Count)] >= 0)
                    {
                        if (parameters[i] == "Vitesse de défilement" || parameters[i] == "Defilement speed")
                        {
                            groups[j] += LocalizationManager.CurrentLanguage == "French" ? " (Avant)" : " (Forward)";
                        }
                    }
                }
            }

            for (int i = 0; i < this.graph.Length; i++)
            {
                // Every graph gets a GraphDatas built from the same arrays, so all of them show
                // the same data.
                this.graph[i].graphdatas = new GraphDatas { categories = categories, groups = groups, values = values, sessions = sessions.ToArray(), suffixes = suffixes };

            }

            // Only the builder matching graphType runs. Other types, such as IMAGE, get their data
            // set but nothing is built here.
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
