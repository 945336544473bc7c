/*
 * Builds chart data for rotation sessions whose results are stored as one pipe-separated text
 * parameter. CreateGraph collects that text from every session and lets the nested RotationERI
 * parser split it into four numeric series. It lays those series out in a flat values array
 * indexed by selected parameter and session, assigns the same data to every graph, and calls the
 * builder for the requested chart type. GetParameters decides what the user may select: either the
 * configured custom list, filtered by a flag read from the first session, or the parameters common
 * to the selected sessions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


namespace ChartSystem
{
    public class GraphSystem_RotationVRERI : GraphSystemBase
    {
        public GraphSystem_RotationVRERI() : base() { }

        public override void CreateGraph(List<Session> sessions, List<string> selectedCustomParameters, List<string> realsParameters, AModule.GraphType graphType, List<stringLocalized> localizedStrings)
        {
            Debug.Log("CreateGraph(Rotation_ERI)");

            // With no sessions nothing is assigned to the graphs and no chart is built.
            if (sessions.Count <= 0)
                return;

            List<string> contents = new List<string>();
            foreach (Session s in sessions)
            {
                // Each session must hold an output parameter whose French name is "content";
                // otherwise Find returns null and reading Content throws. The contents list keeps
                // session order, so entry g belongs to groups[g] below.
                AParameter param = s.OutputValues.SessionParametersManager.ParameterManager.Parameters.Values.ToList().Find((x) => x.Name["French"] == "content");
                contents.Add(param.Content.ToString());
            }

            // Parsing happens once for all sessions. Each of the four series gets exactly one
            // entry per session, in session order, or parsing throws.
            RotationERI rotationERI = new RotationERI(contents.ToArray());


            ///On initialise un tableau de categories
            string[] categories = new string[selectedCustomParameters.Count];
            // There is one group per session, labelled below by its end date, and values holds one
            // cell for each pair of category and session.
            string[] groups = new string[sessions.Count];
            float[] values = new float[categories.Length * groups.Length];
            string[] specialValues = new string[categories.Length];

            //On place les catégories dans le tableau, correspondant aux paramètres sélectionnés
            for (int i = 0; i < categories.Length; i++)
                categories[i] = LocalizeParameter(selectedCustomParameters[i], localizedStrings);

            //On place les groupes dans le tableau, correspondant aux sessions choisies
            for (int i = 0; i < groups.Length; i++)
                groups[i] = Interface.InterfaceManager.DateToString(sessions[i].EndDate.Value);

            //On exporte pour chaque session les valeurs des paramètres à placer dans le tableau values
            for (int g = 0; g < groups.Length; g++)
            {
                for (int c = 0; c < categories.Length; c++)
                {
                    float value = 0;
                    // Categories hold localized labels, so each series is matched by either its
                    // French or its English label. A label that matches none of the cases, or a
                    // session past the end of a series, leaves the cell at 0.
                    switch (categories[c])
                    {
                        case "Nystagmus per rotation horaire":
                        case "Nystagmus per rotation clockwise":
                            if (rotationERI.NysPerCW.Count > g)
                                value = rotationERI.NysPerCW[g];
                            break;
                        case "Nystagmus post rotation horaire":
                        case "Nystagmus post rotation clockwise":
                            if (rotationERI.NysPostCW.Count > g)
                                value = rotationERI.NysPostCW[g];
                            break;
                        case "Nystagmus per rotation anti-horaire":
                        case "Nystagmus per rotation counterclockwise":
                            if (rotationERI.NysPerCCW.Count > g)
                                value = rotationERI.NysPerCCW[g];
                            break;
                        case "Nystagmus post rotation anti-horaire":
                        case "Nystagmus post rotation counterclockwise":
                            if (rotationERI.NysPostCCW.Count > g)
                                value = rotationERI.NysPostCCW[g];
                            break;
                    }
                    // GetIndexFrom2D receives the category count so that the flat array can be
                    // addressed as a two-dimensional table of category by session.
                    values[GetIndexFrom2D(c, g, categories.Length)] = value;
                }
            }


            // On affecte les données que l'on vient de calculer pour chaque graphique
            for (int i = 0; i < graph.Length; i++)
                graph[i].graphdatas = new GraphDatas()
                {
                    categories = categories,
                    groups = groups,
                    values = values,
                    sessions = sessions.ToArray()
                };

            // Only the builder matching graphType runs; a type not listed here gets its data
            // assigned but no builder call.
            if (graphType == AModule.GraphType.HISTOGRAM)
                CreateHistogramGraph(sessions);

            if (graphType == AModule.GraphType.LINECHART)
                CreateLinesGraph(sessions);

            if (graphType == AModule.GraphType.RADAR)
                CreateRadarGraph(sessions);

            if (graphType == AModule.GraphType.VVSCHART)
                CreateVVSGraph(sessions);
        }

        public override List<stringLocalized> GetParameters(List<Session> selectedSessions = null, ParameterType selectedParameterType = ParameterType.FINALS)
        {
            // This is stored in the shared parameterType field before any other work, so it is set
            // even when an empty list is returned below.
            parameterType = selectedParameterType;

            Debug.Log("Get Parameters");

            // F becomes true when some parameter of the first selected session has content
            // containing the letter F; with no sessions it stays false. Content is cast to string,
            // so it must be a string for this test.
            bool F = false;

            if (selectedSessions != null)
                if (selectedSessions.Count > 0)
                    F = selectedSessions[0].OutputValues.SessionParametersManager.ParameterManager.Parameters.Values.ToList().Find((x) => ((string)x.Content).Contains("F")) != null;

            if (useCustomParameters)
            {
                List<stringLocalized> parameters = new List<stringLocalized>();

                foreach (ParametersGroup param in customParameters)
                {
                    Debug.Log("New parameter : " + param.parameterName);

                    // The flag swaps one parameter for another: with F set "Temps de vection" is
                    // hidden, and without it "Temps de fixation" is hidden, so at most one of the
                    // two is listed.
                    if (F && param.parameterName == "Temps de vection")
                        continue;

                    if (!F && param.parameterName == "Temps de fixation")
                        continue;

                    // Each entry keeps the internal parameter name as key plus its French and
                    // English labels.
                    stringLocalized sl = new stringLocalized();
                    sl.key = param.parameterName;
                    sl.localized.Add("French", param.localization.French);
                    sl.localized.Add("English", param.localization.English);
                    parameters.Add(sl);
                }

                Debug.Log("Return custom parameters");

                return SortList(parameters);
            }
            else
            {
                // Without custom parameters the list comes from the sessions themselves, so a null
                // or empty selection yields an empty list.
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
                else
                    return GetCommonsParameters(selectedSessions);
            }
        }

        /// <summary>
        /// Holds four parallel series parsed from the content strings: per-rotation and
        /// post-rotation nystagmus, clockwise and counterclockwise, one value per session.
        /// </summary>
        private class RotationERI
        {
            public List<float> NysPerCW = new List<float>();
            public List<float> NysPostCW = new List<float>();
            public List<float> NysPerCCW = new List<float>();
            public List<float> NysPostCCW = new List<float>();

            public RotationERI(string[] contents)
            {
                Parse(contents);
            }

            public void Parse(string[] contents)
            {
                foreach (string s in contents)
                {
                    Debug.Log("Parsing : " + s);

                    // Spaces are removed and literal backslash-n sequences become newlines before
                    // splitting on '|'. For example, "12 | 8 | 10 | 6" becomes fields 12, 8, 10
                    // and 6.
                    string[] sc = s.Replace(" ", string.Empty).Replace("\\n", "\n").Split('|');
                    // Fields are read by position in a fixed order. Fewer than four fields throws
                    // IndexOutOfRangeException, and float.Parse uses the current culture's number
                    // format, throwing FormatException on text it cannot read.
                    NysPerCW.Add(float.Parse(sc[0]));
                    NysPostCW.Add(float.Parse(sc[1]));
                    NysPerCCW.Add(float.Parse(sc[2]));
                    NysPostCCW.Add(float.Parse(sc[3]));
                }
            }
        }
    }
}
