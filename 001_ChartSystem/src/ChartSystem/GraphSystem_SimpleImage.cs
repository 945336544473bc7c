/*
 * Supplies image chart data from stored session parameters and passes every non-image chart type
 * to the base class. In image mode CreateGraph takes the first session, looks up contents by the
 * names in realsParameters, and assigns them with six fixed sequence groups to every graph before
 * building the image chart. The name-based GetContent searches output parameters (in FINALS mode)
 * and input parameters, first for an exact French name and then for a name starting with the
 * requested text. GetParameters returns the base list in image mode and the parameters common to
 * the sessions otherwise.
 */
using Interface;
using SimpleFileBrowser;
using Ookii.Dialogs;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ChartSystem
{
    public class GraphSystem_SimpleImage : GraphSystemBase
    {
        public GraphSystem_SimpleImage() : base() { }

        public override void CreateGraph(List<Session> sessions, List<string> selectedCustomParameters, List<string> realsParameters, AModule.GraphType graphType, List<stringLocalized> localizedStrings)
        {
            if (graphType == AModule.GraphType.IMAGE)
            {
                // With no sessions nothing is assigned and no chart is built.
                if (sessions.Count <= 0)
                    return;

                // There is at most one category, taken from the first selected parameter.
                string[] categories = new string[selectedCustomParameters.Count == 0 ? 0 : 1];
                // Groups are always the six labels "Sequence 0" to "Sequence 5", whatever was
                // selected.
                string[] groups = new string[6];
                string[] specialValues = new string[categories.Length];

                for (int i = 0; i < categories.Length; i++)
                    categories[i] = LocalizeParameter(selectedCustomParameters[i], localizedStrings);

                for (int i = 0; i < groups.Length; i++)
                    groups[i] = "Sequence " + i;

                string[] bilanValues = new string[0];
                if (selectedCustomParameters.Count > 0)
                {
                    // For "Bilan" the first four realsParameters are looked up, so realsParameters
                    // then needs at least four entries. realsParameters[0] is read for every
                    // selection, so it needs at least one whenever a parameter is selected.
                    if (selectedCustomParameters[0] == "Bilan")
                    {
                        bilanValues = new string[4];
                        for (int i = 0; i < 4; i++)
                            bilanValues[i] = GetContent(sessions[0], realsParameters[i]);
                        Debug.Log("<b>" + selectedCustomParameters[0] + "</b>");
                    }
                    // specialValues has exactly one slot here, because categories has one entry
                    // when a parameter is selected.
                    specialValues[0] = GetContent(sessions[0], realsParameters[0]);
                }

                for (int i = 0; i < graph.Length; i++)
                {
                    graph[i].graphdatas = new GraphDatas()
                    {
                        categories = categories,
                        groups = groups,
                        values = new float[6],
                        sessions = sessions.ToArray()
                    };
                    // Bilan results, when present, replace the single value. A "Bilan" selection
                    // gives four special values, any other selection gives one, and no selection
                    // gives an empty array.
                    if (bilanValues.Length > 0)
                        graph[i].graphdatas.specialValues = bilanValues;
                    else
                        graph[i].graphdatas.specialValues = specialValues;
                }

                if (graphType == AModule.GraphType.HISTOGRAM)
                    CreateHistogramGraph(sessions);

                if (graphType == AModule.GraphType.LINECHART)
                    CreateLinesGraph(sessions);

                if (graphType == AModule.GraphType.RADAR)
                    CreateRadarGraph(sessions);

                if (graphType == AModule.GraphType.VVSCHART)
                    CreateVVSGraph(sessions);

                if (graphType == AModule.GraphType.IMAGE)
                    CreateImageGraph(sessions);
            }
            else
                base.CreateGraph(sessions, selectedCustomParameters, graphType, localizedStrings);


        }

        /// <summary>
        /// Turns a display name and an index into a stored parameter name; for example, "Ondelettes
        /// médio-latérales" with index 4 becomes "Ondel_ML_4". Any other name yields an empty
        /// string.
        /// </summary>
        private string GetContent(Session session, int i, string parameterName)
        {
            Debug.Log("Selected parameter : " + parameterName + " index : " + i);

            if (parameterName == "Ondelettes médio-latérales")
                return GetContent(session, "Ondel_ML_" + i);
            else if (parameterName == "Ondelettes antéro-postérieures")
                return GetContent(session, "Ondel_AP_" + i);
            else if (parameterName == "Polaires")
                return GetContent(session, "Polar_" + i);
            else if (parameterName == "Statokinésigrammes")
                return GetContent(session, "Stato_" + i);
            return string.Empty;
        }

        /// <summary>
        /// Returns the first hit as text, searching in up to four passes: exact French name among
        /// outputs, then among inputs, then names starting with parameterName among outputs, then
        /// among inputs. The output passes run only in FINALS mode.
        /// </summary>
        private string GetContent(Session session, string parameterName)
        {
            Debug.Log("Selected parameter : " + parameterName);

            if (parameterType == ParameterType.FINALS)
            foreach (KeyValuePair<string, AParameter> p in session.OutputValues.SessionParametersManager.ParameterManager.Parameters)
            {
                if (p.Value.Name["French"] == parameterName)
                {
                    Debug.Log("Return : " + p.Value.Content.ToString());
                    return p.Value.Content.ToString();
                }
            }

            foreach (KeyValuePair<string, AParameter> p in session.InputValues.SessionParametersManager.ParameterManager.Parameters)
            {
                if (p.Value.Name["French"] == parameterName)
                {
                    Debug.Log("Return : " + p.Value.Content.ToString());
                    return p.Value.Content.ToString();
                }
            }

            // An exact match always wins over a prefix match, so asking for "Stato_1" returns
            // Stato_1 even when Stato_10 exists. With only prefix matches, the first one in
            // dictionary enumeration order is returned.
            if (parameterType == ParameterType.FINALS)
                foreach (KeyValuePair<string, AParameter> p in session.OutputValues.SessionParametersManager.ParameterManager.Parameters)
                {
                    if (p.Value.Name["French"].StartsWith(parameterName))
                    {
                        Debug.Log("Return : " + p.Value.Content.ToString());
                        return p.Value.Content.ToString();
                    }
                }

            foreach (KeyValuePair<string, AParameter> p in session.InputValues.SessionParametersManager.ParameterManager.Parameters)
            {
                if (p.Value.Name["French"].StartsWith(parameterName))
                {
                    Debug.Log("Return : " + p.Value.Content.ToString());
                    return p.Value.Content.ToString();
                }
            }

            Debug.Log("Return : Nothing");
            return string.Empty;
        }

        public override List<stringLocalized> GetParameters(List<Session> selectedSessions = null, ParameterType selectedParameterType = ParameterType.FINALS)
        {
            // The graph type is read from GraphSystemManager; image mode returns the base
            // parameter list and other types return the parameters common to the selected
            // sessions.
            bool graphTypeImage = GraphSystemManager.GetGraphType() == AModule.GraphType.IMAGE;

            if (graphTypeImage)
                return base.GetParameters(selectedSessions, selectedParameterType);
            else
                return base.GetCommonsParameters(selectedSessions);
        }


    }

}
