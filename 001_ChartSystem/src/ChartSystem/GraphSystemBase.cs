/*
 * Turns session parameter values into chart data and shows them on one of several child graphs. A
 * caller first calls GetParameters, which lists the parameters the selected sessions can plot and
 * also sets parameterType, the field that later decides whether GetValue reads initial or final
 * values. One of the CreateGraph overloads then builds a GraphDatas of localized categories,
 * session date groups, units and a flat value table, and hands it to every graph. The chosen graph
 * type's Create method calls RefreshGraph, which shows only one graph and redraws it a frame later
 * through a coroutine. The legend methods read the shown graph's data back to build labelled
 * colour rows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json.Linq;

namespace ChartSystem {
    public class GraphSystemBase : MonoBehaviour {
        /// <summary>
        /// Inspector flags, one per graph type; each is false until set in the Inspector.
        /// </summary>
        [Serializable]
        public class AutorizedGraphTypes {
            public bool histogram = false;
            public bool lines = false;
            public bool radar = false;
            public bool vvsChart = false;
            public bool image = false;
        }

        /// <summary>
        /// Pairs a parameter name and its French and English labels with a list of other parameter
        /// names; customParameters uses it to list plottable custom parameters, and
        /// uncompatibleParameters uses it to map a parameter to the parameters it excludes.
        /// </summary>
        [Serializable]
        public class ParametersGroup
        {
            [Serializable]
            public class ParameterLocalization
            {
                public string English = "";
                public string French = "";
            }

            public string parameterName;
            public ParameterLocalization localization;
            public List<string> associatedParameters = new List<string>();
        }

        public bool canSelectMultipleElements = true;
        [HideInInspector] public bool isInFullScreen = false;
        /// <summary>
        /// Child graphs in a fixed order: index 0 histogram, 1 lines, 2 radar, 3 VVS chart, which
        /// RefreshGraph also uses for image.
        /// </summary>
        public StandardGraph_Base[] graph;

        public enum ParameterType { INITIALS, FINALS }
        [Space(10)]
        public bool sortParameters = true;
        public bool sortAlphabetically = true;
        /// <summary>
        /// Set by GetParameters and read by both CreateGraph overloads through GetValue, so
        /// GetParameters must run first for the values to come from the same input or output side
        /// as the listed parameters.
        /// </summary>
        public ParameterType parameterType;

        public AutorizedGraphTypes autorizedGraphTypes;
        public AModule.GraphType BaseGraph = AModule.GraphType.HISTOGRAM;
        public bool useCustomParameters;
        public List<ParametersGroup> customParameters = new List<ParametersGroup>();
        public List<ParametersGroup> uncompatibleParameters = new List<ParametersGroup>();

        /// <summary>
        /// Running refresh coroutine, or null when none is pending; RefreshGraph stops it before
        /// starting a new one.
        /// </summary>
        Coroutine _coroutine = null;

        /// <summary>
        /// Returns the label of the first entry whose key equals name, in the current I2 language;
        /// with no matching entry the raw name is returned unchanged.
        /// </summary>
        protected virtual string LocalizeParameter(string name, List<stringLocalized> localizedStrings)
        {
            foreach (var l in localizedStrings)
            {
                if (l.key == name)
                {
                    return l.localized[I2.Loc.LocalizationManager.CurrentLanguage];
                }
            }
            return name;
        }

        /// <summary>
        /// Builds chart data from a custom parameter selection; sessions must hold at least one
        /// session, since the units come from sessions[0], and every session needs an EndDate
        /// because Value is read without a check.
        /// </summary>
        public virtual void CreateGraph(List<Session> sessions, List<string> selectedCustomParameters, List<string> realsParameters, AModule.GraphType graphType, List<stringLocalized> localizedStrings)
        {
            string[] categories = null;
            string[] suffixes = null;
            string[] groups = null;
            float[] values = null;
            categories = new string[realsParameters.Count];
            suffixes = new string[realsParameters.Count];
            for (int id = 0; id < realsParameters.Count; id++)
            {
                categories[id] = LocalizeParameter(realsParameters[id], localizedStrings);

                // When a parameter exists on both sides of the first session, the output suffix is
                // written second and so wins.
                if (sessions[0].InputValues.SessionParametersManager.ParameterManager.Parameters.ContainsKey(realsParameters[id]))
                    suffixes[id] = sessions[0].InputValues.SessionParametersManager.ParameterManager.Parameters[realsParameters[id]].Suffix;
                if (sessions[0].OutputValues.SessionParametersManager.ParameterManager.Parameters.ContainsKey(realsParameters[id]))
                    suffixes[id] = sessions[0].OutputValues.SessionParametersManager.ParameterManager.Parameters[realsParameters[id]].Suffix;
            }

            groups = new string[sessions.Count];
            for (int id = 0; id < sessions.Count; id++)
            {
                // Each session becomes one group labelled by its end date in the interface's date
                // and hour format; two sessions that end at the same moment get identical labels.
                groups[id] = sessions[id].EndDate.Value.ToString(Interface.InterfaceManager.GetDateAndHourFormat());
                Debug.Log("New custom base group : " + groups[id]);
            }

            values = new float[realsParameters.Count * sessions.Count];
            for (int i = 0; i < realsParameters.Count; i++)
            {
                for (int j = 0; j < sessions.Count; j++)
                {
                    // Only parameters listed in some customParameters group get a value; any other
                    // entry keeps the array's default 0.
                    ParametersGroup refGroup = customParameters.Find(x => x.associatedParameters.Contains(realsParameters[i]));
                    if (refGroup != null)
                    {
                        // Values are stored session-major: with 3 parameters, parameter 1 of
                        // session 2 lands at 2*3+1 = 7.
                        values[GetIndexFrom2D(i, j, realsParameters.Count)] = GetValue(sessions[j], realsParameters[i], parameterType);
                        Debug.Log("New custom base value : " + values[GetIndexFrom2D(i, j, realsParameters.Count)]);
                    }
                }
            }

            for (int id = 0; id < graph.Length; id++)
            {
                Debug.Log("Set graph data [" + id + "] : " + categories.Length + "x" + groups.Length);
                // Each graph gets its own GraphDatas object, but all of them point to the same
                // categories, groups, values and suffixes arrays.
                graph[id].graphdatas = new GraphDatas()
                {
                    categories = categories,
                    groups = groups,
                    values = values,
                    sessions = sessions.ToArray(),
                    suffixes = suffixes
                };
            }

            // This overload passes null parameters to the Create methods and covers the histogram,
            // line, radar and VVS types only.
            if (graphType == AModule.GraphType.HISTOGRAM) { CreateHistogramGraph(sessions, null); }
            if (graphType == AModule.GraphType.LINECHART) { CreateLinesGraph(sessions, null); }
            if (graphType == AModule.GraphType.RADAR) { CreateRadarGraph(sessions, null); }
            if (graphType == AModule.GraphType.VVSCHART) { CreateVVSGraph(sessions, null); }

        }


        // Legend pannel methods
        public virtual void RefreshLegendPanel(List<GameObject> legendObjects, Transform legendContainer, GameObject legendTemplate, AModule.GraphType graphType, int graphIndex)
        {
            // Destroy all previous legend objects from legend container
            foreach (GameObject o in legendObjects)
            {
                // Unity's Destroy takes effect at the end of the frame, so old rows may still be
                // visible until then.
                Destroy(o);
            }

            legendObjects.Clear();

            // A graphIndex past the end of graph only logs, after the old rows have already been
            // removed.
            if (graph.Length > graphIndex)
            {
                // Row id of the legend is paired with suffixes[id], the unit of parameter id, only
                // where the legend's rows are the parameters (the categories); rows of sessions get
                // no unit.
                for (int id = 0; id < graph[graphIndex].GetLegendElements().Length; id++)
                {
                    string suffix = string.Empty;
                    // The unit is added only when the legend lists exactly the categories in the
                    // same order; if the legend lists the session groups instead, row id is a
                    // session, and suffixes[id] would give it the wrong unit.
                    if (graph[graphIndex].graphdatas.suffixes != null && graph[graphIndex].graphdatas.suffixes.Length > id && graph[graphIndex].graphdatas.suffixes[id] != string.Empty && graph[graphIndex].GetLegendElements().SequenceEqual(graph[graphIndex].graphdatas.categories))
                        suffix = " (" + graph[graphIndex].graphdatas.suffixes[id] + ")";

                    // legendTemplate needs children named Text and Image carrying Text and Image
                    // components, or the Find and GetComponent calls below yield null and the
                    // assignments throw.
                    GameObject tmp = Instantiate(legendTemplate, legendContainer);
                    legendObjects.Add(tmp);
                    tmp.transform.Find("Text").GetComponent<Text>().text = Tmp_CheckLengendElement(graph[graphIndex].GetLegendElements()[id]) + suffix;
                    tmp.transform.Find("Image").GetComponent<Image>().color = graph[graphIndex].GetFillMaterial(id).color;
                    // The row keeps the raw legend element as its name, while the visible text
                    // goes through Tmp_CheckLengendElement and gets the unit.
                    tmp.name = graph[graphIndex].GetLegendElements()[id];
                }
            }
            else
                Debug.Log("Error : Not enought graph");
        }

        /// <summary>
        /// Splits the name on underscores, swaps only the first token when it is one of five codes
        /// for a French or English phrase chosen by the current language, and joins the tokens with
        /// spaces; in English "RT_Left" becomes "Reaction time Left", and an unmatched name only
        /// has its underscores turned into spaces.
        /// </summary>
        protected string Tmp_CheckLengendElement(string name)
        {
            string[] splitedName = name.Split('_');
            if (splitedName[0] == "RT")
                splitedName[0] = (I2.Loc.LocalizationManager.CurrentLanguage == "French" ? "Temps de réation" : "Reaction time");
            if (splitedName[0] == "MVL")
                splitedName[0] = (I2.Loc.LocalizationManager.CurrentLanguage == "French" ? "Velocité de mouvement" : "Movement velocity");
            if (splitedName[0] == "EPE")
                splitedName[0] = (I2.Loc.LocalizationManager.CurrentLanguage == "French" ? "Point final d'excursion" : "End point excursion");
            if (splitedName[0] == "MXE")
                splitedName[0] = I2.Loc.LocalizationManager.CurrentLanguage == "French" ? "Excursion maximale" : "Max excursion";
            if (splitedName[0] == "DCL")
                splitedName[0] = I2.Loc.LocalizationManager.CurrentLanguage == "French" ? "Contrôle directionnel" : "Directional control";
            return string.Join(" ", splitedName);
        }


        /// <summary>
        /// Removes every legend row without building new ones, leaving the list empty for the next
        /// RefreshLegendPanel.
        /// </summary>
        public virtual void ClearLegendPanel(List<GameObject> legendObjects)
        {
            // Destroy all previous legend objects from legend container
            foreach (GameObject o in legendObjects)
            {
                Destroy(o);
            }

            legendObjects.Clear();
        }

        //Main graph methods
        public virtual void CreateGraph(List<Session> sessions, List<string> parameters, AModule.GraphType graphType, List<stringLocalized> localizedStrings)
        {
            // Like the custom overload, this needs at least one session and an EndDate on each
            // session, and a suffix from outputs overrides one from inputs.
            string[] categories = new string[parameters.Count];
            string[] suffixes = new string[parameters.Count];
            // Base categories names are initialized with simple strings
            for (int i = 0; i < parameters.Count; i++)
            {
                categories[i] = LocalizeParameter(parameters[i], localizedStrings);

                if (sessions[0].InputValues.SessionParametersManager.ParameterManager.Parameters.ContainsKey(parameters[i]))
                    suffixes[i] = sessions[0].InputValues.SessionParametersManager.ParameterManager.Parameters[parameters[i]].Suffix;
                if (sessions[0].OutputValues.SessionParametersManager.ParameterManager.Parameters.ContainsKey(parameters[i]))
                    suffixes[i] = sessions[0].OutputValues.SessionParametersManager.ParameterManager.Parameters[parameters[i]].Suffix;


                Debug.Log("New real base category : " + categories[i]);
            }

            string[] groups = new string[sessions.Count];

            for (int j = 0; j < sessions.Count; j++)
            {
                groups[j] = sessions[j].EndDate.Value.ToString(Interface.InterfaceManager.GetDateAndHourFormat());
                Debug.Log("New real base group : " + groups[j]);
            }

            // Unlike the custom overload, every parameter gets a value for every session; a value
            // that cannot be read becomes -1 through GetValue.
            float[] values = new float[parameters.Count * sessions.Count];
            for (int i = 0; i < parameters.Count; i++)
                for (int j = 0; j < sessions.Count; j++)
                    values[GetIndexFrom2D(i, j, parameters.Count)] = GetValue(sessions[j], parameters[i], parameterType);

            for (int id = 0; id < graph.Length; id++)
            {
                graph[id].graphdatas = new GraphDatas()
                {
                    categories = categories,
                    groups = groups,
                    values = values,
                    sessions = sessions.ToArray(),
                    suffixes = suffixes
                };
            }

            // Each Create method picks the graph index for its type; this overload also covers
            // IMAGE.
            if (graphType == AModule.GraphType.HISTOGRAM) { CreateHistogramGraph(sessions, parameters); }
            if (graphType == AModule.GraphType.LINECHART) { CreateLinesGraph(sessions, parameters); }
            if (graphType == AModule.GraphType.RADAR) { CreateRadarGraph(sessions, parameters); }
            if (graphType == AModule.GraphType.VVSCHART) { CreateVVSGraph(sessions, parameters); }
            if (graphType == AModule.GraphType.IMAGE) { CreateImageGraph(sessions, parameters); }
        }

        /// <summary>
        /// The histogram is graph index 0; the sessions and parameters arguments are only there for
        /// overrides.
        /// </summary>
        public virtual void CreateHistogramGraph(List<Session> sessions, List<string> parameters = null)
        {
            RefreshGraph(0);
        }

        public virtual void CreateLinesGraph(List<Session> sessions, List<string> parameters = null)
        {
            RefreshGraph(1);
        }

        public virtual void CreateRadarGraph(List<Session> sessions, List<string> parameters = null)
        {
            RefreshGraph(2);
        }

        public virtual void CreateVVSGraph(List<Session> sessions, List<string> parameters = null)
        {
            RefreshGraph(3);
        }

        public virtual void CreateImageGraph(List<Session> sessions, List<string> parameters = null)
        {
            // Image charts reuse index 3, the same graph object as the VVS chart.
            RefreshGraph(3);
        }

        // Accessors functions
        public virtual List<stringLocalized> GetParameters(List<Session> selectedSessions = null, ParameterType selectedParameterType = ParameterType.FINALS)
        {
            // This assignment is a side effect that both CreateGraph overloads rely on, even when
            // custom parameters skip the session lookup below.
            parameterType = selectedParameterType;
            // Custom parameters come from the Inspector list and ignore the sessions entirely, so
            // they are returned even when selectedSessions is null or empty.
            if (useCustomParameters)
            {
                List<stringLocalized> res = new List<stringLocalized>();
                foreach (var p in customParameters)
                {
                    stringLocalized locale = new stringLocalized();
                    locale.key = p.parameterName;
                    locale.localized.Add("French", p.localization.French);
                    locale.localized.Add("English", p.localization.English);
                    res.Add(locale);
                }

                return SortList(res);
            }
            else
            {
                // Null and empty selections both give an empty list.
                if (selectedSessions == null)
                {
                    Debug.Log("Null session selected");
                    return new List<stringLocalized>();
                }
                if (selectedSessions.Count == 0)
                {
                    Debug.Log("No session selected");
                    return new List<stringLocalized>();
                }
                return GetCommonsParameters(selectedSessions);

            }
        }

        // Here is handle the common parameter between two sessions

        /*
        Action : Create a list of the visible parameters of each session,
                 then keep only those present in every session.

        Output : List of only common parameters between selected sessions
         */
        protected virtual List<stringLocalized> GetCommonsParameters(List<Session> selectedSessions)
        {
            // List of parameters of each session
            List<List<stringLocalized>> listOfParameters = new List<List<stringLocalized>>();

            // Iterate over the selected sessions
            foreach (Session session in selectedSessions)
            {
                List<stringLocalized> tmpParameterList = new List<stringLocalized>();
                //Check if we are getting inputs or ouputs parameters
                if (parameterType == ParameterType.INITIALS)
                {
                    // Get the initial values of a session
                    foreach (KeyValuePair<string, AParameter> entry in session.InputValues.SessionParametersManager.ParameterManager.Parameters)
                    {
                        // A parameter is offered only when it is marked visible and its content
                        // parses as a number, a time, or a JSON object, as tested by IsGraphValid.
                        if (entry.Value.Visibility && IsGraphValid(entry.Value))
                        {
                            stringLocalized locale = new stringLocalized();
                            locale.key = entry.Key;
                            // The parameter's Name must hold both French and English entries,
                            // since they are read without a check.
                            locale.localized.Add("French", entry.Value.Name["French"]);
                            locale.localized.Add("English", entry.Value.Name["English"]);
                            tmpParameterList.Add(locale);
                        }
                    }
                }

                else
                {
                    // Get the final values of a session
                    foreach (KeyValuePair<string, AParameter> entry in session.OutputValues.SessionParametersManager.ParameterManager.Parameters)
                    {
                        if (entry.Value.Visibility && IsGraphValid(entry.Value))
                        {
                            stringLocalized locale = new stringLocalized();
                            locale.key = entry.Key;
                            locale.localized.Add("French", entry.Value.Name["French"]);
                            locale.localized.Add("English", entry.Value.Name["English"]);
                            tmpParameterList.Add(locale);
                        }
                    }
                }

                // Add all the remaining parameters to the main list
                listOfParameters.Add(tmpParameterList);
            }


            // Try to find common parameters in all sessions
            List<stringLocalized> commonsParameters = new List<stringLocalized>();

            // if the list is empty
            if (listOfParameters.Count == 0)
                return SortList(commonsParameters);

            // Iterate over first session parameters and check if all other sessions
            // contain this parameter
            foreach (stringLocalized parameterName in listOfParameters[0])
            {
                // A parameter is kept only if every other session has one with the same key, so
                // the result is the intersection by key, in the first session's order until
                // SortList runs; with a single session every parameter is kept.
                bool cond = true;
                for (int i = 1; i < listOfParameters.Count; ++i)
                {
                    cond = cond && listOfParameters[i].Find(x => x.key == parameterName.key) != null;
                }
                if (cond)
                {
                    commonsParameters.Add(parameterName);
                }

            }
            return SortList(commonsParameters);
        }

        /// <summary>
        /// Returns the input list itself when sorting is off; otherwise it returns a sorted copy,
        /// ascending by key when sortAlphabetically is set and descending otherwise, using
        /// string.CompareTo.
        /// </summary>
        protected List<stringLocalized> SortList(List<stringLocalized> list)
        {
            if (!sortParameters)
            {
                return list;
            }

            List<stringLocalized> rcList = new List<stringLocalized>(list);
            if (sortAlphabetically)
                rcList.Sort((x, y) => x.key.CompareTo(y.key));
            else
                rcList.Sort((x, y) => y.key.CompareTo(x.key));

            return rcList;
        }

        /// <summary>
        /// Tells whether GetValue can chart a parameter: any JObject passes, and other content is
        /// cut at the first '%', then parsed as an int after a case-insensitive "Time:" prefix or
        /// else as a float in the current culture.
        /// </summary>
        protected bool IsGraphValid(AParameter parameter)
        {
            if (parameter.Content is JObject)
            {
                return true;
            }
            try
            {
                string content = parameter.Content.ToString();
                // "45%" becomes "45" before parsing.
                if (content.Contains("%"))
                    content = content.Substring(0, content.IndexOf('%'));
                if (content.StartsWith("Time:", true, null))
                {
                    content = content.Substring("Time:".Length);
                    int d = int.Parse(content);
                    return true;
                }
                else
                {
                    float f = float.Parse(content);
                    return true;
                }
            }
            catch (Exception)
            {
                try
                {
                    // The retry works on the uncut text with dots turned into commas, so "12.5"
                    // passes in a culture that uses the comma; text with '%' or "Time:" passes
                    // only through the first attempt.
                    float f = float.Parse(parameter.Content.ToString().Replace(".", ","));
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Finds the raw content, turns it into text, and parses it to a float; any failure returns
        /// -1, which callers store like a real value.
        /// </summary>
        protected float GetValue(Session session, string parameterName, ParameterType parameterType)
        {
            object content = null;

            if (parameterType == ParameterType.INITIALS && session.InputValues.SessionParametersManager.ParameterManager.Parameters.ContainsKey(parameterName))
            {
                Debug.Log("Parameter find in Initial inputs");
                content = session.InputValues.SessionParametersManager.ParameterManager.Parameters[parameterName].Content;
            }
            else if (parameterType == ParameterType.FINALS && session.OutputValues.SessionParametersManager.ParameterManager.Parameters.ContainsKey(parameterName))
            {
                Debug.Log("Parameter find in Final outputs");
                content = session.OutputValues.SessionParametersManager.ParameterManager.Parameters[parameterName].Content;
            }
            else if (parameterType == ParameterType.FINALS && session.InputValues.SessionParametersManager.ParameterManager.Parameters.ContainsKey(parameterName))
            {
                Debug.Log("Parameter find in Final inputs");
                content = session.InputValues.SessionParametersManager.ParameterManager.Parameters[parameterName].Content;
            }
            else
            {
                // When the name is found nowhere, content stays null; the lines below only log the
                // existing names and keys for the side being searched, and the value then falls
                // through to the -1 result.
                Debug.Log("Can't find parameter : " + parameterName);
                List<string> tmpNames = new List<string>();
                List<string> keys = (parameterType == ParameterType.INITIALS) ? session.InputValues.SessionParametersManager.ParameterManager.Parameters.Keys.ToList() : session.OutputValues.SessionParametersManager.ParameterManager.Parameters.Keys.ToList();
                List<AParameter> parameters = (parameterType == ParameterType.INITIALS) ? session.InputValues.SessionParametersManager.ParameterManager.Parameters.Values.ToList() : session.OutputValues.SessionParametersManager.ParameterManager.Parameters.Values.ToList();
                foreach (AParameter parameter in parameters)
                    tmpNames.Add(parameter.Name["French"]);


                Debug.Log("Existing parameters are {" + string.Join(";", tmpNames.ToArray()) + "}");
                Debug.Log("Existing keys are {" + string.Join(";", keys.ToArray()) + "}");
            }
            string value = string.Empty;
            if (content is JObject)
            {
                // The JSON is read as both a dropdown and a slider; a dropdown whose IndexSelected
                // is in range of its Options gives that index as the value, otherwise the slider's
                // DefaultValue is used.
                SliderInfo infoSlider = (content as JObject).ToObject<SliderInfo>();
                DropdownInfo infoDropdown = (content as JObject).ToObject<DropdownInfo>();
                if (infoDropdown != null && infoDropdown != new DropdownInfo() && infoDropdown.Options != null && infoDropdown.IndexSelected >= 0 && infoDropdown.IndexSelected < infoDropdown.Options.Count)
                {
                    value = string.Empty + infoDropdown.IndexSelected;
                }
                else if (infoSlider != null && infoSlider != new SliderInfo())
                {
                    value = infoSlider.DefaultValue.ToString();
                }
            }
            else
            {
                try
                {
                    // A null content throws here, and the catch turns it into -1.
                    value = content.ToString();
                }
                catch (Exception)
                {
                    Debug.Log("Can't convert parameterName to string: " + content);
                    return -1f;
                }
            }
            try
            {
                // The text is cut at the first '/' and then at the first '%': "3/10" gives 3 and
                // "80%" gives 80.
                if (value.Contains("/"))
                    value = value.Substring(0, value.IndexOf('/'));
                if (value.Contains("%"))
                    value = value.Substring(0, value.IndexOf('%'));
                if (value.StartsWith("Time:", true, null))
                {
                    value = value.Substring("Time:".Length);
                    // "Time:45" returns 45; the prefix match ignores case, but the number must be
                    // a plain integer.
                    return int.Parse(value);
                }
                else
                {
                    // The current thread's culture is set to en-US and stays set after this call;
                    // with commas turned into dots, "12,5" parses as 12.5.
                    System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
                    return float.Parse(value.Replace(",", "."));
                }
            }
            catch (Exception e)
            {
                Debug.Log("Exception catched on string : " + value);
                Debug.LogException(e);
                return -1;
            }

        }

        /// <summary>
        /// Returns the configured group's own list, not a copy, so a caller that changes it also
        /// changes the Inspector data; an unknown name gives a new empty list.
        /// </summary>
        public virtual List<string> GetUncompatibleParameters(string newParameter, List<Session> sessions = null)
        {
            ParametersGroup incompatibleGroup = uncompatibleParameters.Find(x => x.parameterName == newParameter);
            if (incompatibleGroup == null)
                return new List<string>();
            return incompatibleGroup.associatedParameters;
        }

        // Screens management
        protected void RefreshGraph(int graphIndex)
        {
            Debug.Log("Refresh (" + graphIndex + ")");
            // Stopping the pending coroutine means that, of several calls in the same frame, only
            // the last index is applied.
            if (_coroutine != null)
            {
                StopCoroutine(_coroutine);
            }

            _coroutine = StartCoroutine(_RefreshGraph(graphIndex));
        }

        IEnumerator _RefreshGraph(int graphIndex)
        {
            // Waiting until the end of the frame lets the data assigned by CreateGraph and any
            // layout changes settle before the graph redraws.
            yield return new WaitForEndOfFrame();
            // Only the requested graph stays active; an out-of-range index such as -1 hides all
            // graphs and redraws none.
            for (int i = 0; i < graph.Length; ++i)
                graph[i].gameObject.SetActive(i == graphIndex);
            if (graphIndex >= 0 && graphIndex < graph.Length)
            {
                // The full-screen flag is copied onto the graph just before its redraw, so a
                // change to isInFullScreen takes effect on the next refresh.
                graph[graphIndex].isInFullScreen = isInFullScreen;
                graph[graphIndex].RefreshGraph();
            }
            _coroutine = null;
        }

        public void ClearGraphs()
        {
            for (int i = 0; i < graph.Length; ++i)
            {
                // Each graph is cleared and hidden; a refresh coroutine that is still pending can
                // show one again afterwards.
                graph[i].ClearGraph();
                graph[i].gameObject.SetActive(false);
            }
        }

        protected GraphDatas InvertDatas(GraphDatas datas)
        {
            // The datas' suffixes are not passed on, so the inverted result has none.
            return InvertDatas(datas.categories, datas.groups, datas.values, datas.sessions);
        }

        /// <summary>
        /// Transposes the table so the groups become categories: with 3 categories and 2 groups,
        /// category 1 of group 1 moves from 1*3+1 = 4 to 1*2+1 = 3.
        /// </summary>
        protected GraphDatas InvertDatas(string[] categories, string[] groups, float[] values, Session[] sessions = null)
        {
            string[] tmp_groups = groups;
            string[] tmp_categories = categories;
            float[] tmp_values = new float[tmp_groups.Length * tmp_categories.Length];
            for (int i = 0; i < tmp_groups.Length; ++i)
                for (int j = 0; j < tmp_categories.Length; ++j)
                    tmp_values[GetIndexFrom2D(i, j, tmp_groups.Length)] = values[GetIndexFrom2D(j, i, tmp_categories.Length)];
            return new GraphDatas() { categories = tmp_groups, groups = tmp_categories, values = tmp_values, sessions = sessions };
        }


        /// <summary>
        /// Flattens (x, y) as row-major on y. x must be less than length_x, or indices collide.
        /// </summary>
        protected int GetIndexFrom2D(int x, int y, int length_x)
        {
            return y * length_x + x;
        }

        /// <summary>
        /// Only graphs that are active right now export, which after a finished refresh is the one
        /// shown graph.
        /// </summary>
        internal void ExportCSV()
        {
            foreach (var g in graph)
            {
                if (g.gameObject.activeSelf)
                    g.ExportCSV();
            }
        }

        /// <summary>
        /// Virtual so derived systems can decide from their own state whether several elements may
        /// be selected at once.
        /// </summary>
        public virtual bool CanSelectMultipleElements() { return canSelectMultipleElements; }

    }
}
