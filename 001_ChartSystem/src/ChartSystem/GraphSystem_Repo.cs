/*
 * Builds chart data for measurement sessions and passes it to the graph objects. GetParameters
 * runs first: it stores the parameter type that CreateGraph later passes to every GetValue call,
 * and it offers either every custom parameter or a reduced set for VVS charts and multi-session
 * selections. CreateGraph then picks one of three layouts from the selection and the session
 * count. It fills parallel category, group and value arrays, gives every graph a GraphDatas built
 * from them, and calls the builder that matches the chart type.
 */
using Base;
using System.Collections.Generic;
using System;
using UnityEngine;
using System.Linq;

namespace ChartSystem
{
    public class GraphSystem_Repo : GraphSystemBase
    {
        /// <summary>
        /// Returns the French label when the current I2 language is exactly "French", and the
        /// English label for any other language. Callers pass the result of customParameters.Find,
        /// so a name that is missing from that list arrives as null and the member access throws.
        /// </summary>
        private string GetName(ParametersGroup p)
        {
            return I2.Loc.LocalizationManager.CurrentLanguage == "French" ? p.localization.French : p.localization.English;
        }

        /// <summary>
        /// An empty session list skips everything, so nothing is drawn and the graphs keep their
        /// previous data.
        /// </summary>
        public override void CreateGraph(List<Session> sessions, List<string> selectedCustomParameters, List<string> realsParameters, AModule.GraphType graphType, List<stringLocalized> localizedStrings)
        {
            // Session and AParameter not null
            if (sessions.Count > 0)
            {
                bool isVVSChart = (graphType == AModule.GraphType.VVSCHART);
                // This only counts sessions, so it is true for any chart type once two or more
                // sessions are passed, and that sends the call to the third layout.
                bool haveMultiSessionInVVSChart = sessions.Count > 1;

                // True only when exactly the two measurement series are selected and nothing else.
                // Selecting just one of them leads to the second layout.
                bool containMesureSelected = selectedCustomParameters.Count == 2 && selectedCustomParameters.Contains("Mesures") && selectedCustomParameters.Contains("Mesures des angles de tête");

                string[] groupsNames = null;
                string[] categoriesNames = null;
                float[] allValues = null;
                string[] allServiceNames = null;

                // First layout: one session, not a VVS chart, and both measurement series
                // selected. Each numbered measurement becomes a group holding one plain value and
                // one head-angle value.
                if (containMesureSelected && !isVVSChart && !haveMultiSessionInVVSChart)
                {
                    Debug.Log("VVS - Affichage 1");
                    int nbMesures = 0;
                    List<AParameter> allParams = sessions[0].OutputValues.SessionParametersManager.ParameterManager.Parameters.Values.ToList();
                    foreach (AParameter p in allParams)
                    {
                        // Counts numbered measurements by the first session's French names. The
                        // "Mesure " prefix plus a length of at most 9 keeps names such as "Mesure
                        // 1" to "Mesure 99" and drops "Mesure de tête 1". With Mesure 1, Mesure 2,
                        // Mesure 3 and Mesure de tête 1 the count is 3.
                        if (p.Name["French"].StartsWith("Mesure ") && p.Name["French"].Length <= "Mesure XX".Length)
                        {
                            nbMesures++;
                        }
                    }

                    // These literals only fix the array length at 2. Both entries are overwritten
                    // with localized labels just below.
                    categoriesNames = new string[] { "Mesures", "Mesures des angles de tête" };

                    groupsNames = new string[nbMesures];
                    allValues = new float[categoriesNames.Length * groupsNames.Length];
                    allServiceNames = new string[categoriesNames.Length];

                    // Find localization of "Mesures" parameter name
                    categoriesNames[0] = this.GetName(customParameters.Find(x => x.parameterName == "Mesures"));
                    categoriesNames[1] = this.GetName(customParameters.Find(x => x.parameterName == "Mesures des angles de tête"));

                    for (int i = 0; i < nbMesures; ++i)
                    {
                        // Group labels reuse the localized first category followed by 1 to
                        // nbMesures.
                        groupsNames[i] = categoriesNames[0] + " " + (i + 1);
                    }

                    for (int i = 0; i < categoriesNames.Length; ++i)
                    {
                        for (int j = 0; j < groupsNames.Length; ++j)
                        {
                            // Row 0 reads "Mesure n" and row 1 reads "Mesure de tête n", with head
                            // angles using the same count nbMesures. For example, i = 1 and j = 2
                            // fetch "Mesure de tête 3".
                            allValues[GetIndexFrom2D(i, j, categoriesNames.Length)] = GetValue(sessions[0], (i == 0 ? "Mesure " : "Mesure de tête ") + (j + 1), parameterType);
                        }
                    }

                    // For radar charts the three arrays are replaced by those in the GraphDatas
                    // that InvertDatas returns, before they are stored on the graphs.
                    if (graphType == AModule.GraphType.RADAR)
                    {
                        GraphDatas g = InvertDatas(categoriesNames, groupsNames, allValues, null);
                        categoriesNames = g.categories;
                        groupsNames = g.groups;
                        allValues = g.values;
                    }
                }
                else if (!containMesureSelected && !isVVSChart && !haveMultiSessionInVVSChart)
                {
                    // Second layout: one session, not a VVS chart, and any other selection. Each
                    // selected item becomes one or more categories, and the session is the only
                    // group.
                    Debug.Log("VVS - Affichage 2");
                    int nbMesures = 0;
                    List<AParameter> allParams = sessions[0].OutputValues.SessionParametersManager.ParameterManager.Parameters.Values.ToList();
                    foreach (AParameter p in allParams)
                    {
                        if (p.Name["French"].StartsWith("Mesure ") && p.Name["French"].Length <= "Mesure XX".Length)
                        {
                            nbMesures++;
                        }
                    }

                    Debug.Log("nbMesures : " + nbMesures);

                    List<string> categories = new List<string>();
                    List<float> values = new List<float>();

                    foreach (string selectedCustomParameter in selectedCustomParameters)
                    {
                        switch (selectedCustomParameter)
                        {
                            case "Mesures":
                                for (int i = 0; i < nbMesures; ++i)
                                {
                                    // Each measurement series expands into nbMesures categories,
                                    // and the localized name is looked up again on every pass.
                                    categories.Add(this.GetName(customParameters.Find(x => x.parameterName == selectedCustomParameter)) + " " + (i + 1));
                                    values.Add(GetValue(sessions[0], "Mesure " + (i + 1), parameterType));
                                }
                                break;

                            case "Mesures des angles de tête":
                                // Head angles reuse the count of plain measurements found by the
                                // name scan above.
                                for (int i = 0; i < nbMesures; ++i)
                                {
                                    categories.Add(this.GetName(customParameters.Find(x => x.parameterName == selectedCustomParameter)) + " " + (i + 1));
                                    values.Add(GetValue(sessions[0], "Mesure de tête " + (i + 1), parameterType));
                                }
                                break;

                            default:
                                // Any other parameter adds one category, valued from its first
                                // associated parameter. A name absent from customParameters adds
                                // nothing, so categories and values always grow together.
                                ParametersGroup paramGroup = customParameters.Find(x => x.parameterName == selectedCustomParameter);
                                if (paramGroup != null)
                                {
                                    categories.Add(this.GetName(paramGroup));
                                    values.Add(GetValue(sessions[0], paramGroup.associatedParameters[0], parameterType));
                                }
                                break;
                        }
                    }

                    groupsNames = new string[1];
                    categoriesNames = categories.ToArray();

                    allValues = new float[categoriesNames.Length * groupsNames.Length];
                    allServiceNames = new string[categoriesNames.Length];
                    // The single group is labelled with the session's end date in the interface's
                    // date-and-hour format.
                    groupsNames[0] = sessions[0].EndDate.Value.ToString(Interface.InterfaceManager.GetDateAndHourFormat());

                    // With one group, the flat value array matches the values list item for item.
                    for (int j = 0; j < categoriesNames.Length; ++j)
                    {
                        allValues[j] = values[j];
                    }
                }
                else
                {
                    // Third layout: a VVS chart or several sessions. Categories are the selected
                    // parameters, and each session is a group.
                    Debug.Log("VVS - Affichage 3");
                    // Create categories array & fill data
                    categoriesNames = new string[selectedCustomParameters.Count];
                    for (int i = 0; i < selectedCustomParameters.Count; ++i)
                    {
                        // Name of the categorie
                        categoriesNames[i] = LocalizeParameter(selectedCustomParameters[i], localizedStrings);
                        Debug.Log("Category : " + categoriesNames[i]);
                    }

                    // Create group array & fill data
                    groupsNames = new string[sessions.Count];
                    for (int i = 0; i < sessions.Count; ++i)
                    {
                        // Name of the group
                        groupsNames[i] = sessions[i].EndDate.Value.ToString(Interface.InterfaceManager.GetDateAndHourFormat());
                        Debug.Log("Group : " + groupsNames[i]);
                    }

                    // Cells whose parameter is not in customParameters keep the float default of
                    // 0. For 3 parameters and 2 sessions the array holds 6 cells, and parameter i
                    // with session j goes to GetIndexFrom2D(i, j, 3).
                    allValues = new float[selectedCustomParameters.Count * sessions.Count];
                    for (int i = 0; i < selectedCustomParameters.Count; ++i)
                    {
                        for (int j = 0; j < sessions.Count; ++j)
                        {
                            ParametersGroup paramGroup = customParameters.Find(x => x.parameterName == selectedCustomParameters[i]);
                            if (paramGroup != null)
                            {
                                int index = GetIndexFrom2D(i, j, selectedCustomParameters.Count);
                                allValues[index] = GetValue(sessions[j], paramGroup.associatedParameters[0], parameterType);
                                // The log line calls GetValue a second time for the same cell.
                                Debug.Log("Category: " + selectedCustomParameters[i] + " Group: " + groupsNames[j] + " Value: " + GetValue(sessions[j], paramGroup.associatedParameters[0], parameterType) + " Index: " + index);
                            }
                        }
                    }
                }

                // Apply debug variables on graphs
                foreach (var graph in this.graph)
                {
                    // Every graph gets a GraphDatas built from the same arrays and session list. A
                    // chart type outside the four below receives data but no builder call.
                    graph.graphdatas = new GraphDatas
                    {
                        categories = categoriesNames,
                        groups = groupsNames,
                        values = allValues,
                        sessions = sessions.ToArray()
                    };
                }


                if (graphType == AModule.GraphType.HISTOGRAM)
                {
                    CreateHistogramGraph(sessions);
                }

                if (graphType == AModule.GraphType.LINECHART)
                {
                    CreateLinesGraph(sessions);
                }

                if (graphType == AModule.GraphType.RADAR)
                {
                    CreateRadarGraph(sessions);
                }

                if (graphType == AModule.GraphType.VVSCHART)
                {
                    CreateVVSGraph(sessions);
                }
            }
        }

        // Sélection des paramètres à afficher
        public override List<stringLocalized> GetParameters(List<Session> selectedSessions = null, ParameterType selectedParameterType = ParameterType.FINALS)
        {
            // CreateGraph passes this field to every GetValue call, so the type chosen here
            // applies to the graph built afterwards.
            parameterType = selectedParameterType;
            Debug.Log("Get Parameters");
            if (useCustomParameters)
            {
                // The reduced list applies when the manager's current chart type is VVS or more
                // than one session is selected, mirroring the test CreateGraph uses for its third
                // layout.
                bool isVVSChart = GraphSystemManager.GetGraphType() == AModule.GraphType.VVSCHART;
                bool haveMultiSessionInVVSChart = selectedSessions != null && selectedSessions.Count > 1;

                List<stringLocalized> strings = new List<stringLocalized>();

                if (isVVSChart || haveMultiSessionInVVSChart)
                {
                    // Offers the first two custom parameters, or fewer if the list is shorter.
                    for (int i = 0; i < 2; ++i)
                    {
                        if (customParameters.Count > i)
                        {
                            stringLocalized loc = new stringLocalized();
                            loc.key = customParameters[i].parameterName;
                            loc.localized.Add("French", customParameters[i].localization.French);
                            loc.localized.Add("English", customParameters[i].localization.English);
                            strings.Add(loc);
                        }
                    }

                    // The sixth entry is added only when the list has exactly six items. Any other
                    // length leaves it out.
                    if (customParameters.Count == 6)
                    {
                        stringLocalized loc = new stringLocalized();
                        loc.key = customParameters[5].parameterName;
                        loc.localized.Add("French", customParameters[5].localization.French);
                        loc.localized.Add("English", customParameters[5].localization.English);
                        strings.Add(loc);
                    }
                }
                else
                {
                    // Outside the reduced case, every custom parameter is offered with both its
                    // French and English labels.
                    foreach (ParametersGroup g in customParameters)
                    {
                        stringLocalized loc = new stringLocalized();
                        loc.key = g.parameterName;
                        loc.localized.Add("French", g.localization.French);
                        loc.localized.Add("English", g.localization.English);
                        strings.Add(loc);
                    }
                }

                Debug.Log("Return custom parameters");
                return SortList(strings);
            }
            else if (selectedSessions == null)
            {
                // Without custom parameters, null and empty selections both return an empty list
                // instead of querying the sessions.
                Debug.Log("Null session selected");
                return new List<stringLocalized>();
            }
            else if (selectedSessions.Count == 0)
            {
                Debug.Log("No session selected");
                return new List<stringLocalized>();
            }

            // Reached only when custom parameters are off and at least one session is selected.
            return GetCommonsParameters(selectedSessions);
        }
    }
}
