/*
 * Turns VVS sessions into chart data and lists the parameters a user can select for those charts.
 * CreateGraph chooses one of three layouts from the selected parameters, the graph type and the
 * session count. It fills category labels, group labels and a flat value array, gives that data to
 * every graph in the inherited graph array, then calls the drawing routine that matches the graph
 * type. GetParameters stores the requested parameter type in the inherited parameterType field,
 * which CreateGraph later passes to every GetValue call. It then returns either localized custom
 * parameter groups or the parameters the selected sessions share.
 */
using static AModule;
using Interface;
using ModuleVVS;
using System;
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;
using System.Linq;
using static ModuleManager;

namespace ChartSystem
{
    public class GraphSystem_VVS : GraphSystemBase
    {
        public GraphSystem_VVS()
        {
        }
        
        /// <summary>
        /// Returns the French label only when the current language is exactly "French"; every other
        /// language falls back to the English label.
        /// </summary>
        private string GetName(ParametersGroup p)
        {
            if(LocalizationManager.CurrentLanguage == "French")
            {
                return p.localization.French;
            }
            else
            {
                return p.localization.English;
            }
        }
        
        /// <summary>
        /// Fills the shared chart data and draws it. An empty session list returns at once, so the
        /// graphs keep whatever data they had before.
        /// </summary>
        public override void CreateGraph(List<Session> sessions, List<string> selectedCustomParameters, List<string> realsParameters, GraphType graphType, List<stringLocalized> localizedStrings)
        {
            if (sessions.Count <= 0)
            {
                return;
            }

            bool isVVSChart = graphType == GraphType.VVSCHART;
            bool isMultipleVVSChart = sessions.Count > 1;

            // Actual VVS chart with clean, non-indexed generic parameter names
            bool vvsChartWithClearParameters = selectedCustomParameters.Count == 2 && selectedCustomParameters.Contains("Mesures") && selectedCustomParameters.Contains("Mesures des angles de tête");

            // Case 1: Affichage du graphique principal
            string[] outCategories = null;
            string[] outGroup = null;
            float[] outValues = null;
            string[] sortedSessionType = null;

            // Case 1 applies only when exactly the two measurement groups are selected, the graph
            // type is not VVSCHART and there is one session.
            if (vvsChartWithClearParameters && !isVVSChart && !isMultipleVVSChart)
            {
                Debug.Log("VVS - Affichage 1");

                // Count number of measurements
                int nbMeasurements = 0;
                List<AParameter> parameters = sessions[0].OutputValues.SessionParametersManager.ParameterManager.Parameters.Values.ToList<AParameter>();
                // A name counts when it starts with "Mesure " and has at most 9 characters, so
                // "Mesure 12" counts and "Mesure de tête 1" does not. Values are later read as
                // "Mesure 1" up to "Mesure n", so the count only lines up with them when the
                // numbering is contiguous from 1.
                foreach (AParameter param in parameters)
                {
                    // Count the parameters that start with "Mesure X"
                    if (param.Name["French"].StartsWith("Mesure ") && param.Name["French"].Length <= "Mesure XX".Length)
                    {
                        nbMeasurements++;
                    }
                }

                outCategories = new string[2];
                outGroup = new string[nbMeasurements];

                // Holds one value per category and measurement pair, for example 2 categories and
                // 5 measurements give 10 slots.
                outValues = new float[outCategories.Length * outGroup.Length];

                sortedSessionType = new string[outCategories.Length];

                // The category labels come from the custom parameter groups, in the language
                // GetName chooses.
                outCategories[0] = GetName(customParameters.Find(x => x.parameterName == "Mesures"));
                outCategories[1] = GetName(customParameters.Find(x => x.parameterName == "Mesures des angles de tête"));

                for (int i = 0; i < nbMeasurements; i++)
                {
                    // Each group is labelled with the first category's label plus its 1-based
                    // measurement number.
                    outGroup[i] = outCategories[0] + " " + (i + 1);
                }

                for (int categoryId = 0; categoryId < outCategories.Length; categoryId++)
                {
                    for (int groupIndex = 0; groupIndex < outGroup.Length; groupIndex++)
                    {
                        // Category 0 reads "Mesure n" and category 1 reads "Mesure de tête n" for
                        // the same n. GetIndexFrom2D places each value using the category count as
                        // the row width.
                        outValues[GetIndexFrom2D(categoryId, groupIndex, outCategories.Length)] = GetValue(sessions[0], categoryId == 0 ? "Mesure " + (groupIndex + 1) : "Mesure de tête " + (groupIndex + 1), parameterType);
                    }
                }

                // For a radar chart, all three arrays are replaced by the result of InvertDatas.
                if (graphType == GraphType.RADAR)
                {
                    GraphDatas invertedDatas = InvertDatas(outCategories, outGroup, outValues, null);
                    outCategories = invertedDatas.categories;
                    outGroup = invertedDatas.groups;
                    outValues = invertedDatas.values;
                }
            }
            // Case 2: Affichage de la seconde modalité (Cf ticket #341)
            else if (!vvsChartWithClearParameters && !isVVSChart && !isMultipleVVSChart)
            {
                // Case 2 handles a single non-VVSCHART session whose selection is anything other
                // than exactly the two measurement groups. It builds one bar per name, kept in two
                // parallel lists.
                Debug.Log("VVS - Affichage 2");

                // Count number of measurements
                int nbMeasurements = 0;
                List<AParameter> parameters = sessions[0].OutputValues.SessionParametersManager.ParameterManager.Parameters.Values.ToList<AParameter>();
                foreach (AParameter param in parameters)
                {
                    // Count the parameters that start with "Mesure X"
                    if (param.Name["French"].StartsWith("Mesure ") && param.Name["French"].Length <= "Mesure XX".Length)
                    {
                        nbMeasurements++;
                    }
                }

                Debug.Log("nbMesures : " + nbMeasurements);
                List<string> names = new List<string>();
                List<float> values = new List<float>();

                foreach(string selectedCustomParameter in selectedCustomParameters)
                {
                    // Mesures
                    if (selectedCustomParameter == "Mesures")
                    {
                        // Each selected measurement group expands into one entry per counted
                        // measurement. Entries follow the order of selectedCustomParameters.
                        for (int i = 0; i < nbMeasurements; i++)
                        {
                            names.Add(GetName(customParameters.Find(x => x.parameterName == selectedCustomParameter)) + " " + (i + 1));
                            values.Add(GetValue(sessions[0], "Mesure " + (i + 1), parameterType));
                        }
                    }
                    // angles de tête
                    else if (selectedCustomParameter == "Mesures des angles de tête")
                    {
                        for (int i = 0; i < nbMeasurements; i++)
                        {
                            names.Add(GetName(customParameters.Find(x => x.parameterName == selectedCustomParameter)) + " " + (i + 1));
                            values.Add(GetValue(sessions[0], "Mesure de tête " + (i + 1), parameterType));
                        }
                    }
                    // Other
                    else
                    {
                        // Names with no matching group are skipped, and only the group's first
                        // associated parameter is read.
                        ParametersGroup group = customParameters.Find(x => x.parameterName == selectedCustomParameter);
                        if (group != null)
                        {
                            names.Add(GetName(group));
                            values.Add(GetValue(sessions[0], group.associatedParameters[0], parameterType));
                        }
                    }
                }

                // Uses a single group, labelled with the session end date, so the value array is
                // as long as the name list and is copied one index at a time.
                outGroup = new string[1];
                outCategories = names.ToArray();
                outValues = new float[outCategories.Length * outGroup.Length];
                sortedSessionType = new string[outCategories.Length];

                outGroup[0] = sessions[0].EndDate.Value.ToString(InterfaceManager.GetDateAndHourFormat());

                for (int i = 0; i < outCategories.Length; i++)
                {
                    outValues[i] = values[i];
                }
            }
            // Case 3: Affiche la comparaison (Cf ticket 340)
            else
            {
                // Case 3 covers every remaining case, meaning a VVSCHART graph or more than one
                // session. Each selected parameter becomes a category and each session becomes a
                // group.
                Debug.Log("VVS - Affichage 3");

                outCategories = new string[selectedCustomParameters.Count];
                for (int i = 0; i < selectedCustomParameters.Count; i++)
                {
                    // Category labels come from LocalizeParameter and the caller's
                    // localizedStrings, not from GetName.
                    outCategories[i] = LocalizeParameter(selectedCustomParameters[i], localizedStrings);
                    Debug.Log("Category : " + outCategories[i]);
                }

                outGroup = new string[sessions.Count];
                for (int i = 0; i < sessions.Count; i++)
                {
                    outGroup[i] = sessions[i].EndDate.Value.ToString(InterfaceManager.GetDateAndHourFormat());
                    Debug.Log("Group : " + outGroup[i]);
                }

                // For example, 3 parameters and 2 sessions give 6 slots. Slots whose parameter
                // name matches no group keep the default 0.
                outValues = new float[selectedCustomParameters.Count * sessions.Count];
                
                for (int i = 0; i < selectedCustomParameters.Count; i++)
                {
                    for (int j = 0; j < sessions.Count; j++)
                    {
                        // The group lookup repeats for every session, but it returns the same
                        // group each time for a given parameter.
                        ParametersGroup group = customParameters.Find(x => x.parameterName == selectedCustomParameters[i]);
                        if (group != null)
                        {
                            int index = GetIndexFrom2D(i, j, selectedCustomParameters.Count);
                            outValues[index] = GetValue(sessions[j], group.associatedParameters[0], parameterType);

                            Debug.Log("Category: " + selectedCustomParameters[i] + " Group: " + outGroup[j] + " Value: " + GetValue(sessions[j], group.associatedParameters[0], parameterType) + " Index: " + index);
                        }
                    }
                }
            }

            // Set the data to all graphs using that GraphSystem
            for (int i = 0; i < graph.Length; i++)
            {
                // Each graph gets its own GraphDatas object, but all of them share the same
                // arrays.
                graph[i].graphdatas = new GraphDatas()
                {
                    categories = outCategories,
                    groups = outGroup,
                    values = outValues,
                    sessions = sessions.ToArray()
                };
            }

            // At most one of these branches runs. Any other graph type gets its data assigned but
            // is not drawn here.
            if (graphType == GraphType.HISTOGRAM)
                CreateHistogramGraph(sessions, null);

            if (graphType == GraphType.LINECHART)
                CreateLinesGraph(sessions, null);

            if (graphType == GraphType.RADAR)
                CreateRadarGraph(sessions, null);

            if (graphType == GraphType.VVSCHART)
                CreateVVSGraph(sessions, null);
        }

        /// <summary>
        /// Returns the selectable parameters and records selectedParameterType for later
        /// CreateGraph calls.
        /// </summary>
        public override List<stringLocalized> GetParameters(List<Session> selectedSessions = null, ParameterType selectedParameterType = ParameterType.FINALS)
        {
            parameterType = selectedParameterType;

            // We need to sort the parameter in certain situations 
            Debug.Log("Get Parameters");

            if (useCustomParameters)
            {
                // The VVS chart check reads the graph type from GraphSystemManager. A null session
                // list counts as a single session.
                bool isVVSChart = GraphSystemManager.GetGraphType() == GraphType.VVSCHART;
                bool isMultipleVVSChart = selectedSessions != null && selectedSessions.Count > 1;

                List<stringLocalized> localizedParameters = new List<stringLocalized>();

                // For VVS or multi-session charts, only the first three custom groups are offered,
                // or fewer if the list is shorter.
                if (isVVSChart || isMultipleVVSChart)
                {
                    // We only want to show the first three parameters
                    for (int i = 0; i < 3; i++)
                    {
                        if (customParameters.Count > i)
                        {
                            stringLocalized localizedParameter = new stringLocalized();
                            localizedParameter.key = customParameters[i].parameterName;
                            localizedParameter.localized.Add("French", customParameters[i].localization.French);
                            localizedParameter.localized.Add("English", customParameters[i].localization.English);
                            localizedParameters.Add(localizedParameter);
                        }

                    }

                    // The sixth group is added only when there are exactly six groups, giving
                    // entries 0, 1, 2 and 5.
                    if (customParameters.Count == 6)
                    {
                        stringLocalized localizedParameter = new stringLocalized();
                        localizedParameter.key = customParameters[5].parameterName;
                        localizedParameter.localized.Add("French", customParameters[5].localization.French);
                        localizedParameter.localized.Add("English", customParameters[5].localization.English);
                        localizedParameters.Add(localizedParameter);
                    }
                }
                else
                {
                    // We want to show all the parameters
                    foreach (ParametersGroup parameter in customParameters)
                    {
                        stringLocalized localizedParameter = new stringLocalized();
                        localizedParameter.key = parameter.parameterName;
                        localizedParameter.localized.Add("French", parameter.localization.French);
                        localizedParameter.localized.Add("English", parameter.localization.English);
                        localizedParameters.Add(localizedParameter);
                    }
                }

                Debug.Log("Return custom parameters");
                // Both custom branches pass through SortList before returning.
                return SortList(localizedParameters);
            }

            // Without custom parameters a session list is required, and both null and empty lists
            // give an empty result.
            if (selectedSessions == null)
            {
                Debug.Log("Null session selected");
                return new List<stringLocalized>();
            }
            else if (selectedSessions.Count == 0)
            {
                Debug.Log("No session selected");
                return new List<stringLocalized>();
            }

            // Returns only the parameters shared by all the selected sessions.
            return GetCommonsParameters(selectedSessions);
        }
    }

    /// <summary>
    /// Pairs a parameter key with its labels, keyed by language name ("French", "English"), as
    /// GetParameters fills them.
    /// </summary>
    [Serializable]
    public class stringLocalized
    {
        public string key;
        public Dictionary<string, string> localized = new Dictionary<string, string>();
    }
}
