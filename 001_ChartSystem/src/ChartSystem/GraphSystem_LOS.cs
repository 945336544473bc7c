/*
 * Builds graphs from single-choice selectors, in one of two modes chosen by the graph type. In
 * IMAGE mode, GetParameters offers five selectors. CreateGraph then reads content strings from the
 * first session through GetContent, which looks parameters up by their French name, and stores
 * those strings as the special values of every graph. In the other modes, GetParameters offers ten
 * selectors, and CreateGraph expands the chosen one into eight or four French directional
 * parameter names that it passes to the base CreateGraph. GetUncompatibleParameters makes each
 * selector exclude all the others, and CreateGraph reads only the first selected custom parameter.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Module;
using System.Linq;
using I2.Loc;

namespace ChartSystem
{
    public class GraphSystem_LOS : GraphSystemBase
    {
        public GraphSystem_LOS()
        {
        }

        public override void CreateGraph(List<Session> sessions, List<string> selectedCustomParameters, List<string> realsParameters, AModule.GraphType graphType, List<stringLocalized> localizedStrings)
        {
            // Here the mode comes from the graphType argument, while GetParameters takes it from
            // GraphSystemManager.GetGraphType().
            bool isImageMode = graphType == AModule.GraphType.IMAGE;


            Debug.LogWarning("CreateGraph " + graphType.ToString());
            Debug.LogWarning("Selected custom parameters : " + string.Join(", ", selectedCustomParameters));
            Debug.LogWarning("Selected real parameters : " + string.Join(", ", realsParameters));
            // Neither list may be null, because both are enumerated for these log lines.
            Debug.LogWarning("Selected localizedStrings : " + string.Join(", ", localizedStrings.Select(x => x.key)));


            if (isImageMode)
            {
                // With no sessions, the graphs are left untouched.
                if (sessions.Count <= 0) return;

                // There are zero categories when nothing is selected and one otherwise, named
                // after the first selector. specialValue is sized to match.
                string[] categories = new string[selectedCustomParameters.Count == 0 ? 0 : 1];
                string[] groups = new string[6];
                string[] values = new string[categories.Length];
                string[] specialValue = new string[categories.Length];

                for (int i = 0; i < categories.Length; i++)
                {
                    categories[i] = LocalizeParameter(selectedCustomParameters[i], localizedStrings);
                }
                // Six fixed groups, labelled "Sequence 0" to "Sequence 5".
                for (int i = 0; i < groups.Length; i++)
                {
                    groups[i] = "Sequence " + i;
                }

                // This stays empty unless "Result" is chosen. It decides below whether the four
                // contents or the single specialValue become the special values.
                string[] contents = new string[0];


                if (selectedCustomParameters.Count > 0)
                {
                    switch (selectedCustomParameters[0])
                    {
                        case "Ellipses":
                            // Each named selector maps to the French name of a stored parameter,
                            // which is looked up in the first session only.
                            specialValue[0] = GetContent(sessions[0], "ellipses_mxe");
                            break;

                        case "Graphics":
                            specialValue[0] = GetContent(sessions[0], "graphiques");
                            break;

                        case "Composite graphics":
                            specialValue[0] = GetContent(sessions[0], "graphiques_composites");
                            break;

                        case "Statokinesigram":
                            specialValue[0] = GetContent(sessions[0], "statokinesigramme");
                            break;
                        case "Result":
                            // Result gathers four contents in the fixed order ellipses, graphics,
                            // composite graphics, statokinesigram. In this case specialValue[0]
                            // stays null.
                            contents = new string[4] { GetContent(sessions[0], "ellipses_mxe"), GetContent(sessions[0], "graphiques"), GetContent(sessions[0], "graphiques_composites"), GetContent(sessions[0], "statokinesigramme") };
                            break;

                        default:
                            // Any other selector is used directly as the French name to search
                            // for.
                            specialValue[0] = GetContent(sessions[0], selectedCustomParameters[0]);
                            break;
                    }
                }

                for (int i = 0; i < this.graph.Length; i++)
                {
                    // values holds six zeros, one per group. The content read above goes into
                    // specialValues instead.
                    this.graph[i].graphdatas = new GraphDatas { categories = categories, groups = groups, values = new float[6], sessions = sessions.ToArray() };
                    if (contents.Length > 0)
                    {
                        this.graph[i].graphdatas.specialValues = contents;
                    }
                    else
                    {
                        this.graph[i].graphdatas.specialValues = specialValue;
                    }
                }
                if( graphType == AModule.GraphType.HISTOGRAM)
                {
                    CreateHistogramGraph(sessions, null);
                }

                if (graphType == AModule.GraphType.LINECHART)
                {
                    CreateLinesGraph(sessions, null);
                }

                if (graphType == AModule.GraphType.RADAR)
                {
                    CreateRadarGraph(sessions, null);
                }

                if (graphType == AModule.GraphType.VVSCHART)
                {
                    CreateVVSGraph(sessions, null);
                }

                if (graphType == AModule.GraphType.IMAGE)
                {
                    // Parameters are passed as null, so what was read above reaches the builder
                    // only through the graphdatas set earlier.
                    CreateImageGraph(sessions, null);
                }
            }
            else
            {
                // With no selection, the base graph is drawn with an empty parameter list and the
                // method returns.
                if (selectedCustomParameters.Count == 0) { base.CreateGraph(sessions, new List<string> { }, graphType, localizedStrings); return; }
                // Example: "Reaction time" becomes "Temps de réaction - Avant", "Temps de réaction
                // - Avant Droite" and so on, eight names in this order. Composite selectors use
                // the four entries of placement4 instead.
                List<string> placement8 = new List<string>() { "Avant", "Avant Droite", "Droite", "Arrière Droite", "Arrière", "Arrière Gauche", "Gauche", "Avant Gauche" };
                List<string> placement4 = new List<string>() { "Avant", "Droite", "Arrière", "Gauche", };


                // Only the first selector is used. These English keys are the ones GetParameters
                // builds.
                switch (selectedCustomParameters[0])
                {

                    case "Reaction time":
                        base.CreateGraph(sessions, placement8.Select(x => "Temps de réaction - " + x).ToList(), graphType, localizedStrings);
                        break;

                    case "Average velocity":
                        base.CreateGraph(sessions, placement8.Select(x => "Vélocité moyenne - " + x).ToList(), graphType, localizedStrings);
                        break;

                    case "End-point excursion":
                        base.CreateGraph(sessions, placement8.Select(x => "Première limite - " + x).ToList(), graphType, localizedStrings);
                        break;

                    case "Maximum excursion":
                        base.CreateGraph(sessions, placement8.Select(x => "Limite maximum - " + x).ToList(), graphType, localizedStrings);
                        break;

                    case "Directional control":
                        base.CreateGraph(sessions, placement8.Select(x => "Contrôle directionnel - " + x).ToList(), graphType, localizedStrings);
                        break;

                    case "Composite - Reaction time":
                        base.CreateGraph(sessions, placement4.Select(x => "Composite - Temps de réaction - " + x).ToList(), graphType, localizedStrings);
                        break;

                    case "Composite - Average velocity":
                        base.CreateGraph(sessions, placement4.Select(x => "Composite - Vélocité moyenne - " + x).ToList(), graphType, localizedStrings);
                        break;

                    case "Composite - End-point excursion":
                        base.CreateGraph(sessions, placement4.Select(x => "Composite - Première limite - " + x).ToList(), graphType, localizedStrings);
                        break;

                    case "Composite - Maximum excursion":
                        base.CreateGraph(sessions, placement4.Select(x => "Composite - Limite maximum - " + x).ToList(), graphType, localizedStrings);
                        break;

                    case "Composite - Directional control":
                        base.CreateGraph(sessions, placement4.Select(x => "Composite - Contrôle directionnel - " + x).ToList(), graphType, localizedStrings);
                        break;

                    default:
                        // An unknown selector is also drawn with an empty parameter list.
                        base.CreateGraph(sessions, new List<string> { }, graphType, localizedStrings);
                        break;

                }

            }

        }

        /// <summary>
        /// Returns the Content of the first parameter whose French name matches, as text. It
        /// searches in four passes: exact match in outputs, exact match in inputs, prefix match in
        /// outputs, prefix match in inputs. Outputs are searched only when parameterType is FINALS,
        /// and an exact match in either list beats any prefix match. Example: under FINALS, a
        /// "graphiques" held in inputs wins over "graphiques_composites" in outputs, which matches
        /// only by prefix. Returns an empty string when nothing matches.
        /// </summary>
        private string GetContent(Session session, string parameterName)
        {
            Debug.Log("Selected parameter : " + parameterName);

            if (parameterType == ParameterType.FINALS)
            {
                foreach (KeyValuePair<string, AParameter> param in session.OutputValues.SessionParametersManager.ParameterManager.Parameters)
                {
                    if (param.Value.Name["French"] == parameterName)
                    {
                        Debug.Log("Return : " + param.Value.Content.ToString());
                        return param.Value.Content.ToString();
                    }
                }
            }

            foreach (KeyValuePair<string, AParameter> param in session.InputValues.SessionParametersManager.ParameterManager.Parameters)
            {
                if (param.Value.Name["French"] == parameterName)
                {
                    Debug.Log("Return : " + param.Value.Content.ToString());
                    return param.Value.Content.ToString();
                }
            }

            // The prefix passes run only after both exact passes fail, so a longer name that
            // starts with the searched name is only a fallback.
            if (parameterType == ParameterType.FINALS)
            {
                foreach (KeyValuePair<string, AParameter> param in session.OutputValues.SessionParametersManager.ParameterManager.Parameters)
                {
                    if (param.Value.Name["French"].StartsWith(parameterName))
                    {
                        Debug.Log("Return : " + param.Value.Content.ToString());
                        return param.Value.Content.ToString();
                    }
                }
            }

            foreach (KeyValuePair<string, AParameter> param in session.InputValues.SessionParametersManager.ParameterManager.Parameters)
            {
                if (param.Value.Name["French"].StartsWith(parameterName))
                {
                    Debug.Log("Return : " + param.Value.Content.ToString());
                    return param.Value.Content.ToString();
                }
            }

            Debug.Log("Return : Nothing");
            return string.Empty;
        }

        /// <summary>
        /// Builds a selector whose key is the English text, with an English label and a French
        /// label.
        /// </summary>
        private stringLocalized NewParameter(string EN, string FR)
        {
            return new stringLocalized { key = EN, localized = new Dictionary<string, string> { { "English", EN }, { "French", FR } } };
        }


        public override List<stringLocalized> GetParameters(List<Session> selectedSessions = null, ParameterType selectedParameterType = ParameterType.FINALS)
        {
            // Stored for GetContent, which reads outputs only for FINALS.
            parameterType = selectedParameterType;
            // The selectors offered follow the manager's current graph type, not an argument.
            bool isImageMode = GraphSystemManager.GetGraphType() == AModule.GraphType.IMAGE;
            if (isImageMode)
            {
                // These keys are the English strings that CreateGraph's image-mode switch tests.
                stringLocalized ELLIPSES = NewParameter("Ellipses", "Ellipses");
                stringLocalized GRAPHIQUES = NewParameter("Graphics", "Graphiques");
                stringLocalized GRAPHIQUES_COMPOSITES = NewParameter("Composite graphics", "Graphiques composites");
                stringLocalized STATOKINESIGRAMME = NewParameter("Statokinesigram", "Statokinesigramme");
                stringLocalized BILAN = NewParameter("Result", "Bilan");

                return new List<stringLocalized> { ELLIPSES, GRAPHIQUES, GRAPHIQUES_COMPOSITES, STATOKINESIGRAMME, BILAN };
            }
            else
            {

                // These ten keys are the ones CreateGraph expands into directional parameter
                // names.
                stringLocalized tpsRctn = NewParameter("Reaction time", "Temps de réaction");
                stringLocalized vMoyenne = NewParameter("Average velocity", "Vélocité moyenne");
                stringLocalized lim1 = NewParameter("End-point excursion", "Première limite");
                stringLocalized lim2 = NewParameter("Maximum excursion", "Limite maximale");
                stringLocalized ctrlDir = NewParameter("Directional control", "Contrôle directionnel");

                stringLocalized cpstTpsRctn = NewParameter("Composite - Reaction time", "Composite - Temps de réaction");
                stringLocalized cpstVMoyenne = NewParameter("Composite - Average velocity", "Composite - Vélocité moyenne");
                stringLocalized cpstLim1 = NewParameter("Composite - End-point excursion", "Composite - Première limite");
                stringLocalized cpstLim2 = NewParameter("Composite - Maximum excursion", "Composite - Limite maximale");
                stringLocalized cpstCtrlDir = NewParameter("Composite - Directional control", "Composite - Contrôle directionnel");

                return new List<stringLocalized> { tpsRctn, vMoyenne, lim1, lim2, ctrlDir, cpstTpsRctn, cpstVMoyenne, cpstLim1, cpstLim2, cpstCtrlDir };
            }
        }

        public override List<string> GetUncompatibleParameters(string newParameter, List<Session> sessions = null)
        {
            // Every LOS selector excludes all the others, so only one can be active.
            List<string> uncompatibleParameters = new List<string>() { "Ellipses", "Graphics", "Composite graphics", "Statokinesigram", "Result",
        "Reaction time", "Average velocity", "End-point excursion", "Maximum excursion", "Directional control", "Composite - Reaction time", "Composite - Average velocity", "Composite - End-point excursion", "Composite - Maximum excursion", "Composite - Directional control" };
            // A name outside this list gets all fifteen selectors back as incompatible.
            if (uncompatibleParameters.Contains(newParameter))
            {
                // The selector itself is not incompatible with itself.
                uncompatibleParameters.Remove(newParameter);
            }
            return uncompatibleParameters;
        }
    }
}
