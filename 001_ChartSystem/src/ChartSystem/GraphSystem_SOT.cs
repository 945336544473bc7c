/*
 * Builds image chart data from stored session parameters and hands every other chart type to the
 * base class. In image mode CreateGraph uses only the first session and the first selected
 * parameter, and maps that parameter to one, two or six images. It fetches them through two
 * GetContent overloads: one turns a display name and index into a stored parameter name, the other
 * looks that name up in output and then input parameters. GetParameters reads "Mode d'utilisation"
 * from the first session to pick which list to offer, and CanSelectMultipleElements limits image
 * mode to one selection.
 */
using Interface;
using Newtonsoft.Json.Linq;
using SimpleFileBrowser;
using Ookii.Dialogs;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace ChartSystem
{
    public class GraphSystem_SOT : GraphSystemBase
    {
        /// <summary>
        /// Parameter groups that the non-image branch of CreateGraph turns into entries with French
        /// and English labels.
        /// </summary>
        public List<ParametersGroup> parametersStandard = new List<ParametersGroup>();

        public GraphSystem_SOT() : base() { }

        public override void CreateGraph(List<Session> sessions, List<string> selectedCustomParameters, List<string> realsParameters, AModule.GraphType graphType, List<stringLocalized> localizedStrings)
        {
            if (graphType == AModule.GraphType.IMAGE)
            {
                if (sessions.Count <= 0)
                    return;

                // Image mode keeps at most one category, so only the first selected parameter is
                // shown.
                string[] categories = new string[selectedCustomParameters.Count == 0 ? 0 : 1];
                string[] groups = null;
                string[] specialValues = null;
                string[] specialValuesToLoad = new string[categories.Length];

                for (int i = 0; i < categories.Length; i++)
                    categories[i] = LocalizeParameter(selectedCustomParameters[i], localizedStrings);

                // With nothing selected, groups and specialValues stay null and are assigned to
                // the graphs as null.
                if (selectedCustomParameters.Count > 0)
                {
                    Debug.Log("Load image for " + selectedCustomParameters[0]);
                    // Each of these names stands for a single stored image. The index -1 is passed
                    // because GetContent ignores the index for these names.
                    if (selectedCustomParameters[0] == "Résultats" || selectedCustomParameters[0] == "Scores" || selectedCustomParameters[0] == "Stratégie" || selectedCustomParameters[0] == "CoG" ||
                        selectedCustomParameters[0] == "Courbes_Oscillation")
                    {
                        groups = new string[1];
                        groups[0] = selectedCustomParameters[0];
                        Debug.Log("--> Single Image");
                        specialValues = new string[1];
                        specialValues[0] = GetContent(sessions[0], -1, selectedCustomParameters[0]);
                    }
                    else if (selectedCustomParameters[0] == "Bilan" && sessions[0].SelectedModuleID == "ab845b414eac48ffad340b1b1b7abf20")
                    {
                        groups = new string[2];
                        groups[0] = "Scores";
                        groups[1] = "Sequences";
                        Debug.Log("--> 2 Images");
                        specialValues = new string[2];
                        specialValues[0] = GetContent(sessions[0], 0, selectedCustomParameters[0]);
                        specialValues[1] = GetContent(sessions[0], 1, selectedCustomParameters[0]);
                    }
                    else
                    {
                        // Any other parameter, including "Bilan" outside that module, gets six
                        // images indexed 0 to 5 and labelled "Sequence 0" to "Sequence 5". For
                        // example, "Polaires" fetches Polar_0 to Polar_5.
                        groups = new string[6];

                        for (int i = 0; i < groups.Length; i++)
                            groups[i] = "Sequence " + i;

                        Debug.Log("--> 6 Images");
                        specialValues = new string[6];
                        for (int i = 0; i < 6; i++)
                            specialValues[i] = GetContent(sessions[0], i, selectedCustomParameters[0]);
                    }
                }


                for (int i = 0; i < graph.Length; i++)
                {
                    // Every graph receives the same arrays. values is six zeros, while the image
                    // contents travel in specialValues.
                    graph[i].graphdatas = new GraphDatas()
                    {
                        categories = categories,
                        groups = groups,
                        values = new float[6],
                        sessions = sessions.ToArray()
                    };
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

                // Inside this branch graphType is IMAGE, so CreateImageGraph is the builder that
                // runs.
                if (graphType == AModule.GraphType.IMAGE)
                    CreateImageGraph(sessions);
            }
            else
            {
                List<stringLocalized> parameters = new List<stringLocalized>();

                foreach (ParametersGroup param in parametersStandard)
                {
                    Dictionary<string, string> loc = new Dictionary<string, string>();
                    loc.Add("French", param.localization.French);
                    loc.Add("English", param.localization.English);
                    parameters.Add(new stringLocalized() { key = param.parameterName, localized = loc });
                }

                // Non-image charts are built by the base-class overload that takes no
                // realsParameters argument.
                base.CreateGraph(sessions, selectedCustomParameters, graphType, localizedStrings);
            }
        }

        /// <summary>
        /// Maps a display name and an image index to the French name of a stored parameter; for
        /// example, "Statokinésigrammes" with index 2 becomes "Stato_2". Names with a single image
        /// ignore the index, and an unknown name or unmapped index returns an empty string.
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
            else if (parameterName == "Bilan")
            {
                // The "Bilan" mapping depends on the name of the GameObject this component sits
                // on. Under "hCTSIB" only indices 0 and 1 map to images, and every other index
                // falls through to an empty string.
                if (this.gameObject.name == "hCTSIB")
                {
                    switch (i)
                    {
                        case 0:
                            return GetContent(session, "Image_SOT");
                        case 1:
                            return GetContent(session, "Image_Essais");
                    }
                }
                else
                {
                    //index in the "Bilan"'s groups 
                    switch (i)
                    {
                        // Here indices 0 and 2 have no image and return empty, while 1, 3, 4 and 5
                        // map to Image_Essais, Image_SOT, Image_Strat and Image_COG.
                        case 0:
                            return string.Empty;

                        case 1:
                            return GetContent(session, "Image_Essais");
                        case 2:
                            return string.Empty;
                        case 3:
                            return GetContent(session, "Image_SOT");
                        case 4:
                            return GetContent(session, "Image_Strat");
                        case 5:
                            return GetContent(session, "Image_COG");
                    }
                }

            }
            else if (parameterName == "Résultats")
                return GetContent(session, "Image_SOT");
            else if (parameterName == "Scores")
                return GetContent(session, "Image_Essais");
            else if (parameterName == "Stratégie")
                return GetContent(session, "Image_Strat");
            else if (parameterName == "CoG")
                return GetContent(session, "Image_COG");
            else if (parameterName == "Courbes_Oscillation")
                return GetContent(session, "Courbes_Oscillation");
            return string.Empty;
        }

        /// <summary>
        /// Looks up a parameter by its exact French name and returns its content as text. In FINALS
        /// mode outputs are searched first, so an output beats an input with the same name; in any
        /// other mode only inputs are searched. No match gives an empty string.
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
                    return p.Value.Content.ToString();
                }
            }

            return string.Empty;
        }

        public override List<stringLocalized> GetParameters(List<Session> selectedSessions = null, ParameterType selectedParameterType = ParameterType.FINALS)
        {
            // The graph type is read from GraphSystemManager, not passed in, so it must already be
            // set there when parameters are requested.
            bool graphTypeImage = GraphSystemManager.GetGraphType() == AModule.GraphType.IMAGE;

            bool customMode = false;
            // Only the first session is inspected. Its "Mode d'utilisation" input must hold a
            // JObject convertible to DropdownInfo, and customMode is true when option 0 is
            // selected. If several parameters share that name, the last one read decides.
            if (selectedSessions != null && selectedSessions.Count > 0)
                foreach (KeyValuePair<string, AParameter> p in selectedSessions[0].InputValues.SessionParametersManager.ParameterManager.Parameters)
                    if (p.Value.Name["French"] == "Mode d'utilisation")
                    {
                        JObject tmp = p.Value.Content as JObject;
                        DropdownInfo di = tmp.ToObject<DropdownInfo>();
                        customMode = di.IndexSelected == 0;
                    }

            if (graphTypeImage)
            {
                // Image mode offers the reduced list in custom mode and the base list otherwise;
                // other chart types get the parameters common to the selected sessions.
                if (customMode)
                    return GetSpecialCommonsParameters(selectedSessions);
                else
                    return base.GetParameters(selectedSessions, selectedParameterType);
            }
            else
            {
                return base.GetCommonsParameters(selectedSessions);
            }
        }

        /// <summary>
        /// Keeps only the custom parameter groups named "Statokinésigrammes", "Résultats" or
        /// "Scores", with their French and English labels, then sorts them. A name repeated in
        /// customParameters is listed once per occurrence.
        /// </summary>
        protected List<stringLocalized> GetSpecialCommonsParameters(List<Session> selectedSessions)
        {
            Debug.Log("Get SOT Commons Parameters; ModeCasque.");

            List<stringLocalized> parameters = new List<stringLocalized>();
            foreach (ParametersGroup param in customParameters)
            {
                if (param.parameterName == "Statokinésigrammes")
                {
                    stringLocalized sl = new stringLocalized();
                    sl.key = param.parameterName;
                    sl.localized.Add("French", param.localization.French);
                    sl.localized.Add("English", param.localization.English);
                    parameters.Add(sl);
                }

                if (param.parameterName == "Résultats")
                {
                    stringLocalized sl = new stringLocalized();
                    sl.key = param.parameterName;
                    sl.localized.Add("French", param.localization.French);
                    sl.localized.Add("English", param.localization.English);
                    parameters.Add(sl);
                }

                if (param.parameterName == "Scores")
                {
                    stringLocalized sl = new stringLocalized();
                    sl.key = param.parameterName;
                    sl.localized.Add("French", param.localization.French);
                    sl.localized.Add("English", param.localization.English);
                    parameters.Add(sl);
                }
            }

            return SortList(parameters);
        }

        /// <summary>
        /// Image mode allows one element at a time, in line with CreateGraph, which reads only the
        /// first session and the first selected parameter.
        /// </summary>
        public override bool CanSelectMultipleElements()
        {
            if (GraphSystemManager.GetGraphType() == AModule.GraphType.IMAGE)
                return false;
            else
                return true;
        }
    }
}
