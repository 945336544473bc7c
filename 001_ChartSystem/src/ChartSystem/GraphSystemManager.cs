/*
 * Drives a charting panel for the current patient. It lists the modules used in that patient's
 * sessions, then the ended sessions of the chosen module, then the parameters those sessions
 * offer, as toggle rows. Each toggle change is passed to a graph component for that module, found
 * by name. Start wraps each child of moduleGraphContainer in a ModuleGraphSelector, and every
 * module lookup goes through GetModuleGraphSelector. The usual order is OnEnable filling the
 * module list, then the module, session and parameter toggle handlers. Each handler updates the
 * selection lists and then rebuilds the panels, graph and legend from them. Static accessors
 * expose the selection, graph type and material palettes through the single instance.
 */
using Interface;
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ChartSystem
{
    public class GraphSystemManager : MonoBehaviour
    {
        /// <summary>
        /// Pairs a module name with its graph component, and mostly forwards calls to it. Only
        /// CanSelectMultipleElements, GetParametersList and RefreshGraph check for a missing
        /// moduleGraph. The other members call it directly.
        /// </summary>
        [Serializable]
        public class ModuleGraphSelector
        {
            /// <summary>
            /// Set from a child GameObject's name in Start, and compared with AModule.Name (not Id)
            /// in GetModuleGraphSelector.
            /// </summary>
            public string moduleName;
            public GraphSystemBase moduleGraph;

            private Coroutine _coroutine;

            public void SetFullscreen(bool f)
            {
                moduleGraph.isInFullScreen = f;
            }

            /// <summary>
            /// A missing graph counts as allowing several sessions. OnTriggerSessionSelection only
            /// forces a single selection when this returns false.
            /// </summary>
            public bool CanSelectMultipleElements()
            {
                if (moduleGraph == null)
                    return true;
                return moduleGraph.CanSelectMultipleElements();
            }

            /// <summary>
            /// Gives an empty list when no session is selected or no graph exists. Deselecting the
            /// last session therefore empties the parameter panel.
            /// </summary>
            public List<stringLocalized> GetParametersList(List<Session> selectedSessionsList, GraphSystemBase.ParameterType selectedParameterType)
            {
                if (selectedSessionsList == null || selectedSessionsList.Count == 0 || moduleGraph == null)
                    return new List<stringLocalized>();
                return moduleGraph.GetParameters(selectedSessionsList, selectedParameterType);
            }

            /// <summary>
            /// Returns the keys of already-selected parameters that must be switched off when
            /// newParameter is turned on. The session list defaults to null.
            /// </summary>
            public List<string> UncompatibleParameters(string newParameter, List<Session> selectedSessionsList = null)
            {
                return moduleGraph.GetUncompatibleParameters(newParameter, selectedSessionsList);
            }

            /// <summary>
            /// With custom parameters, each group whose parameterName is selected adds its
            /// associated parameters once to an extra list. Example: with A and B selected, group A
            /// lists x and y, and group B lists y and z, so the extra list is x, y, z. Groups whose
            /// name is not selected add nothing.
            /// </summary>
            public void RefreshGraph(List<Session> sessions, List<string> parameters, AModule.GraphType graphType, List<stringLocalized> localizedStrings)
            {
                if (moduleGraph)
                {
                    if (moduleGraph.useCustomParameters)
                    {
                        List<string> additionalParameters = new List<string>();
                        // FindAll keeps the groups in customParameters order, not in selection
                        // order, so the extra list follows that order.
                        List<GraphSystemBase.ParametersGroup> currentGroup = moduleGraph.customParameters.FindAll(x => parameters.Contains(x.parameterName));
                        foreach (GraphSystemBase.ParametersGroup group in currentGroup)
                        {
                            foreach (string param in group.associatedParameters)
                            {
                                if (!additionalParameters.Contains(param))
                                    additionalParameters.Add(param);
                            }
                        }
                        moduleGraph.CreateGraph(sessions, parameters, additionalParameters, graphType, localizedStrings);
                    }
                    else
                    {
                        moduleGraph.CreateGraph(sessions, parameters, graphType, localizedStrings);
                    }
                }
                else
                {
                    Debug.Log("Error: no graph!");
                }
                _coroutine = null;
            }

            /// <summary>
            /// The order is fixed: histogram, lines, radar, VVS, image. Dropdown indices map
            /// straight into this list. Example: if only lines and image are allowed, the list is
            /// LINECHART, IMAGE, and dropdown index 1 means IMAGE.
            /// </summary>
            public List<AModule.GraphType> GetAutorizedGraphs()
            {
                List<AModule.GraphType> autorizedGraphTypes = new List<AModule.GraphType>();
                if (moduleGraph.autorizedGraphTypes.histogram)
                    autorizedGraphTypes.Add(AModule.GraphType.HISTOGRAM);
                if (moduleGraph.autorizedGraphTypes.lines)
                    autorizedGraphTypes.Add(AModule.GraphType.LINECHART);
                if (moduleGraph.autorizedGraphTypes.radar)
                    autorizedGraphTypes.Add(AModule.GraphType.RADAR);
                if (moduleGraph.autorizedGraphTypes.vvsChart)
                    autorizedGraphTypes.Add(AModule.GraphType.VVSCHART);
                if (moduleGraph.autorizedGraphTypes.image)
                    autorizedGraphTypes.Add(AModule.GraphType.IMAGE);

                return autorizedGraphTypes;
            }

            public void ClearGraphs()
            {
                moduleGraph.ClearGraphs();
            }

            /// <summary>
            /// graphIndex is the view slot computed by the manager's RefreshLegendPanel, not the
            /// dropdown position.
            /// </summary>
            public void RefreshLegendPanel(List<GameObject> legendObjects,
                                            Transform legendContainer,
                                            GameObject legendTemplate,
                                            AModule.GraphType graphType,
                                            int graphIndex)
            {
                moduleGraph.RefreshLegendPanel(legendObjects, legendContainer, legendTemplate, graphType, graphIndex);
            }

            public void ClearLegendPanel(List<GameObject> legendObjects)
            {
                moduleGraph.ClearLegendPanel(legendObjects);
            }
        }
        
        [Header("Graphs")]
        public Transform moduleGraphContainer;
        /// <summary>
        /// Only used by ResetGraphActivation, which hides every entry when the module changes.
        /// </summary>
        public StandardGraph_Base[] graphs;
        /// <summary>
        /// Shown by index through DisplayGraphErrorPanel. All of them are hidden again by
        /// ResetGraphErrorPanels and ClearGraphErrorPanel.
        /// </summary>
        public GameObject[] graphErrorPanels;
        /// <summary>
        /// The three material arrays are palettes. The static getters cycle through them by index
        /// modulo length.
        /// </summary>
        public Material[] lineMaterials;
        public Material[] fillMaterials;
        public Material[] pointMaterials;
        /// <summary>
        /// Null means no module is chosen. Update then disables the dropdown and options button,
        /// and most refresh methods return early or only hide the graph.
        /// </summary>
        AModule _SelectedModule;
        /// <summary>
        /// Set from the module graph's BaseGraph on module change, from the dropdown index, or
        /// forced to HISTOGRAM when the module does not allow it.
        /// </summary>
        AModule.GraphType _SelectedGraphType;

        [Header("Elements")]
        public GameObject template_modulesList;
        public Transform content_modulesList;
        public GameObject template_sessionsList;
        public Transform content_sessionsList;
        public GameObject template_parametersList;
        public Transform content_parametersList;
        public GameObject content_graph;
        public Dropdown dropdownGraphChoice;
        public Transform legendContainer;
        public GameObject legendTemplate;
        public Button buttonOptions;
        public Image buttonInitial;
        public Image buttonFinals;
        /// <summary>
        /// Tint that Update puts on whichever of buttonInitial or buttonFinals matches the current
        /// parameter type. The other button is white.
        /// </summary>
        public Color vertPriratix;

        /// <summary>
        /// Filled in Start, in child order. The entry at index 0 can act as the fallback in
        /// GetModuleGraphSelector. It is empty until Start runs, so lookups made earlier return
        /// null.
        /// </summary>
        List<ModuleGraphSelector> _moduleGraphSelectors = new List<ModuleGraphSelector>();

        Patient _oldCurrentPatient;
        /// <summary>
        /// _ListModulesFound holds distinct modules from the patient's sessions. _ListSessionsFound
        /// holds all of those sessions. _ListSessionsInModule holds the ended sessions of the
        /// selected module. _SelectedSessionsList holds the toggled sessions, ordered by end date.
        /// _SessionParametersList holds the parameters offered. _SelectedParametersList holds the
        /// toggled keys.
        /// </summary>
        [Header("Lists")]
        List<AModule> _ListModulesFound                = new List<AModule>();
        List<Session> _ListSessionsFound               = new List<Session>();
        List<Session> _ListSessionsInModule            = new List<Session>();
        List<Session> _SelectedSessionsList            = new List<Session>();
        List<stringLocalized> _SessionParametersList   = new List<stringLocalized>();
        List<string> _SelectedParametersList           = new List<string>();
        /// <summary>
        /// Starts as FINALS. It is changed by UseInitialParameters, UseFinalParameters and preset
        /// loading, and highlighted by Update.
        /// </summary>
        GraphSystemBase.ParameterType _SelectedParameterType            = GraphSystemBase.ParameterType.FINALS;

        /// <summary>
        /// Row objects owned by this manager. Each Refresh*Panel destroys its list's rows and
        /// instantiates new ones.
        /// </summary>
        List<GameObject> _objects_modulesList       = new List<GameObject>();
        List<GameObject> _objects_sessionsList      = new List<GameObject>();
        List<GameObject> _objects_parametersList    = new List<GameObject>();
        List<GameObject> _legendObject              = new List<GameObject>();

        /// <summary>
        /// Set in Awake. Static accessors read it without a check, except the material getters,
        /// which first locate a manager in the scene.
        /// </summary>
        public static GraphSystemManager instance = null;
        int _sessionsCount = 0;

        /// <summary>
        /// Last dropdown index. OnDropdownGraphTypeChange and FillGraphTypeDropdown write it, and
        /// OnEnable restores it to the dropdown.
        /// </summary>
        int FillGraphTypeDropdown_Value = 0;

        /// <summary>
        /// A second manager destroys only its own component (Destroy(this)), not its GameObject, so
        /// the first one stays in instance. The material getters also call this directly when
        /// instance is still null, taking the first branch.
        /// </summary>
        private void Awake()
        {
            if (instance == null || instance == this)
            {
                instance = this;
            }
            else
            {
                Destroy(this);
            }
        }

        /// <summary>
        /// foreach over a Transform visits only direct children. A child without a GraphSystemBase
        /// still gets a selector, with a null moduleGraph.
        /// </summary>
        private void Start()
        {
            if(moduleGraphContainer)
            {
                _moduleGraphSelectors.Clear();
                foreach(Transform t in moduleGraphContainer)
                {
                    _moduleGraphSelectors.Add(new ModuleGraphSelector()
                    {
                        moduleName = t.gameObject.name, 
                        moduleGraph = t.GetComponent<GraphSystemBase>()
                    });
                }
            }
        }

        /// <summary>
        /// Runs every frame. While no module is chosen, the dropdown options are cleared again each
        /// frame.
        /// </summary>
        void Update()
        {
            if (_SelectedModule == null)
            {
                dropdownGraphChoice.ClearOptions();
            }
            dropdownGraphChoice.interactable = (_SelectedModule != null);
            buttonOptions.interactable = (_SelectedModule != null);

            buttonInitial.color = (_SelectedParameterType == GraphSystemBase.ParameterType.INITIALS) ? vertPriratix : Color.white;
            buttonFinals.color = (_SelectedParameterType == GraphSystemBase.ParameterType.FINALS) ? vertPriratix : Color.white;
        }

        /// <summary>
        /// Resets every list, then rebuilds the three panels empty with listeners muted, so no
        /// toggle handler fires. With the module now null, RefreshGraphType does nothing and
        /// ClearGraph only hides the graph content. Legend rows are destroyed here directly.
        /// </summary>
        private void OnDisable()
        {
            _SelectedModule = null;
            _SelectedSessionsList.Clear();
            _SelectedParametersList.Clear();
            _ListModulesFound.Clear();
            _ListSessionsFound.Clear();
            _ListSessionsInModule.Clear();
            _SessionParametersList.Clear();
            RefreshModulesPanel(false);
            RefreshSessionsPanel(false);
            RefreshParametersPanel(false);

            RefreshGraphType();
            ClearGraph();
            foreach (var legend in _legendObject)
                Destroy(legend);
            _legendObject.Clear();
        }

        /// <summary>
        /// Clears the selection, rebuilds the empty panels quietly, then reloads modules and
        /// sessions from the current patient. On first activation this runs before Start, so no
        /// module graph selector exists yet.
        /// </summary>
        private void OnEnable()
        {
            dropdownGraphChoice.value = FillGraphTypeDropdown_Value;
            _SelectedModule = null;
            _SelectedSessionsList.Clear();
            _SelectedParametersList.Clear();
            RefreshModulesPanel(false);
            RefreshSessionsPanel(false);
            RefreshParametersPanel(false);
            RefreshGraphType();
            FillSessionsAndModulesListFromGP();
        }

        /// <summary>
        /// Does nothing while the panel is inactive in the hierarchy; OnEnable calls it again. Each
        /// session ID of the current patient is looked up, and its module is collected once. A
        /// module ID with no match adds a single null entry, which RefreshModulesPanel skips.
        /// </summary>
        public void FillSessionsAndModulesListFromGP()
        {
            if (!gameObject.activeInHierarchy)
                return;
            if (InterfaceManager.GetGPManager().CurrentPatient == null)
            {
                Debug.Log("Error: No patient selected !");
                return;
            }

            _ListModulesFound.Clear();
            _ListSessionsFound.Clear();
            foreach (string sessionID in InterfaceManager.GetGPManager().CurrentPatient.SessionsID)
            {
                Session session;
                // Searched under a lock on the shared sessions list, the same lock
                // OnTriggerSessionSelection takes.
                lock (InterfaceManager.GetGPManager().SessionManager.Sessions)
                    session = InterfaceManager.GetGPManager().SessionManager.Sessions.Find(x => x.Id == sessionID);
                if (session != null)
                {
                    AModule module = InterfaceManager.GetGPManager().ModuleManager.Modules.Find(x => x.Id == session.SelectedModuleID);

                    // Several sessions of one module still produce a single module row.
                    if (!_ListModulesFound.Contains(module))
                    {
                        _ListModulesFound.Add(module);
                    }
                    if (!_ListSessionsFound.Contains(session))
                    {
                        _ListSessionsFound.Add(session);
                    }
                }
            }
            // Modules are sorted by display name. Sessions are sorted by BeginDate, newest first,
            // so each found session is expected to carry a begin date.
            _ListModulesFound.Sort((x, y) => InterfaceManager.GetModuleName(x).CompareTo(InterfaceManager.GetModuleName(y)));
            _ListSessionsFound.Sort((x, y) => y.BeginDate.Value.CompareTo(x.BeginDate.Value));

            // Only the module rows are rebuilt with listeners live. Session and parameter rows are
            // rebuilt quietly and are empty at this point unless a module was already selected.
            RefreshModulesPanel();
            RefreshSessionsPanel(false);
            RefreshParametersPanel(false);
        }

        /// <summary>
        /// Destroys the old rows and creates one per non-null module. Each row's name is set to the
        /// module ID, which OnTriggerModuleSelection reads back. With triggerOnValueChange false,
        /// only the first persistent listener is switched off while isOn is set. It is then set to
        /// RuntimeOnly, whatever state it had before.
        /// </summary>
        public void RefreshModulesPanel(bool triggerOnValueChange = true)
        {
            foreach (GameObject g in _objects_modulesList)
                Destroy(g);
            _objects_modulesList.Clear();
            foreach (AModule m in _ListModulesFound)
            {
                if (m == null)
                    continue;
                GameObject instance = GameObject.Instantiate(template_modulesList, content_modulesList);
                instance.transform.Find("Image").GetComponent<Image>().sprite = InterfaceManager.singleton.GetSpriteFromModule(m);
                instance.transform.Find("Text").GetComponent<Text>().text = InterfaceManager.GetModuleName(m);
                instance.name = m.Id;
                Toggle toggle = instance.GetComponent<Toggle>();
                if (!triggerOnValueChange)
                    toggle.onValueChanged.SetPersistentListenerState(0, UnityEngine.Events.UnityEventCallState.Off);
                toggle.isOn = (_SelectedModule == null) ? false : (_SelectedModule.Id == m.Id);
                if (!triggerOnValueChange)
                    toggle.onValueChanged.SetPersistentListenerState(0, UnityEngine.Events.UnityEventCallState.RuntimeOnly);
                _objects_modulesList.Add(instance);
            }
        }

        /// <summary>
        /// Builds one row per ended session of the selected module. The label is the module name,
        /// followed by the director parameter's value in brackets when one exists. Example: a
        /// module named Reach with director value 12 reads Reach(12). Row names are session IDs.
        /// </summary>
        public void RefreshSessionsPanel(bool triggerOnValueChange = true)
        {
            foreach (GameObject g in _objects_sessionsList)
                Destroy(g);
            _objects_sessionsList.Clear();
            foreach (Session s in _ListSessionsInModule)
            {
                GameObject instanceG = GameObject.Instantiate(template_sessionsList, content_sessionsList);

                AModule module = InterfaceManager.GetGPManager().ModuleManager.Modules.Find(x => x.Id == s.SelectedModuleID);
                // The director is looked up in the output values first, so an output director
                // takes priority over an input one.
                AParameter directorParameter = s.OutputValues.SessionParametersManager.ParameterManager.Parameters.Values.ToList().Find(x => x.IsDirector);

                // get the director parameter if there is no director on outputs
                if (directorParameter == null)
                    directorParameter = s.InputValues.SessionParametersManager.ParameterManager.Parameters.Values.ToList().Find(x => x.IsDirector);

                string sessionText = InterfaceManager.GetModuleName(module) + ((directorParameter != null) ? "(" + InterfaceManager.GetStringFromParameter(directorParameter) + ")" : string.Empty);
                instanceG.transform.Find("Text").GetComponent<Text>().text = sessionText;
                // Every listed session has an end date (see FillSessionListFromModule).
                instanceG.transform.Find("Text_Date").GetComponent<Text>().text = s.EndDate.Value.ToString(InterfaceManager.GetDateAndHourFormat());
                instanceG.name = s.Id;

                Toggle toggle = instanceG.GetComponent<Toggle>();
                if (!triggerOnValueChange)
                    toggle.onValueChanged.SetPersistentListenerState(0, UnityEngine.Events.UnityEventCallState.Off);
                // A row is on only if its session is in the selected list, so rebuilding keeps the
                // current selection visible.
                toggle.isOn = _SelectedSessionsList.Contains(s);
                if (!triggerOnValueChange)
                    toggle.onValueChanged.SetPersistentListenerState(0, UnityEngine.Events.UnityEventCallState.RuntimeOnly);
                _objects_sessionsList.Add(instanceG);
            }
        }

        /// <summary>
        /// Builds one row per offered parameter, labelled in the current language and named by its
        /// key. Selected keys show as on.
        /// </summary>
        public void RefreshParametersPanel(bool triggerOnValueChange = true)
        {
            foreach (GameObject g in _objects_parametersList)
                Destroy(g);
            _objects_parametersList.Clear();
            foreach (stringLocalized str in _SessionParametersList)
            {
                GameObject instance = GameObject.Instantiate(template_parametersList, content_parametersList);
                instance.transform.Find("Text").GetComponent<Text>().text = str.localized[I2.Loc.LocalizationManager.CurrentLanguage];
                instance.name = str.key;
                Toggle toggle = instance.GetComponent<Toggle>();
                if (!triggerOnValueChange)
                    toggle.onValueChanged.SetPersistentListenerState(0, UnityEngine.Events.UnityEventCallState.Off);
                toggle.isOn = _SelectedParametersList.Contains(str.key);
                if (!triggerOnValueChange)
                    toggle.onValueChanged.SetPersistentListenerState(0, UnityEngine.Events.UnityEventCallState.RuntimeOnly);
                // This runs after the listener is restored, even when triggers were muted. A lone
                // parameter row turned on here therefore fires OnTriggerParametersSelection and
                // gets selected and drawn.
                if (_SessionParametersList.Count == 1)
                    toggle.isOn = true;
                _objects_parametersList.Add(instance);
            }
        }

        public void RefreshGraphType()
        {
            FillGraphTypeDropdown();
        }

        /// <summary>
        /// Needs a module, its graph selector and at least one session. An empty parameter
        /// selection still draws. In any other case the graph is cleared and its container hidden.
        /// </summary>
        public void RefreshGraph()
        {
            if (_SelectedModule != null && GetModuleGraphSelector(_SelectedModule) != null && _SelectedSessionsList.Count > 0)
            {
                GetModuleGraphSelector(_SelectedModule).RefreshGraph(_SelectedSessionsList, _SelectedParametersList, _SelectedGraphType, _SessionParametersList);
                content_graph.SetActive(true);
            }
            else
            {
                ClearGraph();
            }
        }

        /// <summary>
        /// A legend is built only when at least one session and one parameter are selected, and is
        /// cleared otherwise. It reads the view slot of the shown type (0 histogram, 1 lines,
        /// 2 radar, 3 VVS or image), not the dropdown position.
        /// </summary>
        public void RefreshLegendPanel()
        {
            // GetModuleGraphSelector returns null for a null module, so this also covers the case
            // where nothing is chosen.
            if (GetModuleGraphSelector(_SelectedModule) == null)
                return;
            if (_SelectedSessionsList.Count > 0 && _SelectedParametersList.Count > 0)
                GetModuleGraphSelector(_SelectedModule).RefreshLegendPanel(_legendObject, legendContainer, legendTemplate, _SelectedGraphType, _SelectedGraphType >= AModule.GraphType.VVSCHART ? 3 : (int)_SelectedGraphType);
            else
                GetModuleGraphSelector(_SelectedModule).ClearLegendPanel(_legendObject);
        }

        /// <summary>
        /// Clears through the selected module's graph if there is one, and always hides
        /// content_graph.
        /// </summary>
        public void ClearGraph()
        {
            ClearCurrentGraphs();
            content_graph.SetActive(false);
        }

        /// <summary>
        /// Row handler for module toggles; the module ID comes from the row name. Turning a row on
        /// switches off every other row. Each of those rows that was on re-enters this method on
        /// the off path, so the previously selected module is cleared and set to null before the
        /// new one is taken. Turning on the module already selected returns without clearing
        /// anything.
        /// </summary>
        public void OnTriggerModuleSelection(Toggle moduleToggle)
        {
            string moduleID = moduleToggle.gameObject.name;
            AModule module = InterfaceManager.GetGPManager().ModuleManager.Modules.Find(x => x.Id == moduleID);
            bool isSameModule = false;

            if (module == null)
                return;

            if (moduleToggle.isOn)
            {
                // set all other modules off :
                foreach (GameObject otherToggle in _objects_modulesList)
                {
                    Toggle t = otherToggle.GetComponent<Toggle>();
                    if (t != moduleToggle)
                    {
                        t.isOn = false;
                    }
                }

                if (module != _SelectedModule)
                {
                    // The graph type is reset to the module graph's base type before the dropdown
                    // is refilled. FillGraphTypeDropdown then points the dropdown at that same
                    // base type. A module with no graph keeps the current type.
                    if (GetModuleGraphSelector(module) != null)
                        _SelectedGraphType = GetModuleGraphSelector(module).moduleGraph.BaseGraph;
                    dropdownGraphChoice.value = FillGraphTypeDropdown_Value;
                    // The old module's graphs are cleared before _SelectedModule is reassigned, so
                    // the clearing reaches the graph that was actually showing. The session and
                    // parameter lists are filled only after the reassignment.
                    ResetGraphActivation();
                    ClearCurrentGraphs();
                    ClearSessionListInModule();
                    ClearParametersListFromSessions();
                    _SelectedModule = module;
                    FillSessionListFromModule();
                    FillParametersListFromSessions();
                    RefreshGraphType();
                }
                else
                {
                    isSameModule = true;
                }
            }
            else
            {
                // The legend is cleared through the module that owned it, before _SelectedModule
                // may be set to null below. A module with no graph has no legend to clear.
                if (GetModuleGraphSelector(_SelectedModule) != null)
                    GetModuleGraphSelector(_SelectedModule).ClearLegendPanel(_legendObject);
                // This runs whether or not the toggled-off row was the selected module. Only a
                // matching module is deselected.
                ClearCurrentGraphs();
                ClearSessionListInModule();
                ClearParametersListFromSessions();

                if (module == _SelectedModule)
                {
                    _SelectedModule = null;
                }
            }
            if (isSameModule)
                return;

            // After a change of module, selected parameters are dropped, error panels hidden, and
            // the legend cleared, since no parameter is selected. The rows are rebuilt with
            // listeners live and the graph stays hidden until a session is chosen.
            _SelectedParametersList.Clear();
            ResetGraphErrorPanels();

            RefreshLegendPanel();

            RefreshSessionsPanel(true);
            RefreshParametersPanel(true);
            ClearGraph();
        }

        void ResetGraphActivation()
        {
            foreach (var graph in graphs)
            {
                graph.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Row handler for session toggles; the session ID comes from the row name. Both the module
        /// and the session must resolve. Turning a row on adds the session and keeps the list in
        /// ascending end-date order.
        /// </summary>
        public void OnTriggerSessionSelection(Toggle sessionToggle)
        {
            string sessionID = sessionToggle.gameObject.name;
            Session session;
            lock (InterfaceManager.GetGPManager().SessionManager.Sessions)
                session = InterfaceManager.GetGPManager().SessionManager.Sessions.Find(x => x.Id == sessionID);
            if (_SelectedModule == null)
            {
                Debug.Log("Error : Can't select a session : null module");
                return;
            }
            if (session == null)
            {
                Debug.Log("Error : Can't select a session : null session");
                return;
            }
            if (sessionToggle.isOn)
            {
                if (!_SelectedSessionsList.Contains(session))
                    _SelectedSessionsList.Add(session);

                _SelectedSessionsList.Sort((x, y) => x.EndDate.Value.CompareTo(y.EndDate.Value));

                // In single-selection mode, every other row that is on is switched off, and each
                // one re-enters this method to remove its session. Example: S1 selected, then S2
                // turned on: the list briefly holds S1 and S2, then S1's row goes off and only S2
                // remains.
                if (GetModuleGraphSelector(_SelectedModule) != null && !GetModuleGraphSelector(_SelectedModule).CanSelectMultipleElements() && _SelectedSessionsList.Count > 0)
                {
                    foreach (GameObject toggle in _objects_sessionsList)
                    {
                        Toggle t = toggle.GetComponent<Toggle>();
                        if (t && t.isOn && toggle.name != session.Id)
                            t.isOn = false;
                    }
                }
            }
            else
            {
                if (_SelectedSessionsList.Contains(session))
                {
                    _SelectedSessionsList.Remove(session);
                }
            }
            // Offered parameters are re-fetched and selected keys no longer offered are dropped.
            // If that leaves nothing selected and this was a selection, a preset chooses the
            // parameters and the initial or final type.
            FillParametersListFromSessions();
            if(_SelectedParametersList.Count == 0 && sessionToggle.isOn)
                LoadPreset();

            // Removing the last session hides the graph and empties both parameter lists.
            // Otherwise the parameter rows are rebuilt with listeners live and the graph is
            // redrawn.
            if (_SelectedSessionsList.Count == 0)
            {
                ClearGraph();
                ClearParametersListFromSessions();
                _SelectedParametersList.Clear();
            }
            else
            {
                RefreshParametersPanel(true);
                RefreshGraph();
            }
            RefreshLegendPanel();
        }

        /// <summary>
        /// Row handler for parameter toggles; the key comes from the row name. Turning a row on
        /// first switches off each selected row the graph marks as incompatible. Each of those
        /// re-enters this method to remove its key and redraw, and then the new key is added and
        /// drawn.
        /// </summary>
        public void OnTriggerParametersSelection(Toggle parameterToggle)
        {
            string parameter = parameterToggle.gameObject.name;
            if (parameterToggle.isOn)
            {
                List<string> uncompatibleParameters = GetModuleGraphSelector(_SelectedModule).UncompatibleParameters(parameter, _SelectedSessionsList);
                foreach (GameObject toggle in _objects_parametersList)
                {
                    Toggle t = toggle.GetComponent<Toggle>();
                    if (t && t.isOn && uncompatibleParameters.Contains(toggle.name))
                        t.isOn = false;
                }

                if (!_SelectedParametersList.Contains(parameter))
                    _SelectedParametersList.Add(parameter);
                
            }
            else
            {
                if (_SelectedParametersList.Contains(parameter))
                {
                    _SelectedParametersList.Remove(parameter);
                }
            }
            RefreshGraph();
            RefreshLegendPanel();
        }

        /// <summary>
        /// Maps the dropdown index into GetAutorizedGraphs, the same list FillGraphTypeDropdown
        /// builds the options from, so index and type stay aligned. With no module, only the stored
        /// index changes. Parameters are then re-fetched and pruned, and the rows rebuilt quietly
        /// before the legend and graph are redrawn.
        /// </summary>
        public void OnDropdownGraphTypeChange(Dropdown dropdown)
        {
            FillGraphTypeDropdown_Value = dropdown.value;
            Debug.Log("Change graph Type to " + dropdown.value);
            if(_SelectedModule != null && GetModuleGraphSelector(_SelectedModule) != null)
            {
                _SelectedGraphType = GetModuleGraphSelector(_SelectedModule).GetAutorizedGraphs()[dropdown.value];
            }
            Debug.Log("_SelectedGraphType = " + _SelectedGraphType);

            FillParametersListFromSessions();
            Debug.Log("FillParametersListFromSessions : SelectedSessions.count = " + _SelectedSessionsList.Count + ", SelectedParameters.count = " + _SelectedParametersList.Count);
            RefreshParametersPanel(false);
            Debug.Log("RefreshParametersPanel : SelectedSessions.count = " + _SelectedSessionsList.Count + ", SelectedParameters.count = " + _SelectedParametersList.Count);
            ResetGraphErrorPanels();
            Debug.Log("ResetGraphErrorPanels : SelectedSessions.count = " + _SelectedSessionsList.Count + ", SelectedParameters.count = " + _SelectedParametersList.Count);
            RefreshLegendPanel();
            RefreshGraph();
        }

        /// <summary>
        /// StopAllCoroutines halts any coroutine on this behaviour before the move starts. The
        /// panel's top anchor becomes 1, and CloseGraphPanel sets it to 0.5.
        /// </summary>
        public void OpenGraphPanel(RectTransform recttransform)
        {
            StopAllCoroutines();
            StartCoroutine(MoveGraphPanel(recttransform, recttransform.anchorMax, new Vector2(1, 1)));
        }

        public void CloseGraphPanel(RectTransform recttransform)
        {
            StopAllCoroutines();
            StartCoroutine(MoveGraphPanel(recttransform, recttransform.anchorMax, new Vector2(1, 0.5f)));
        }

        /// <summary>
        /// A preset the current practitioner saved for this module's ID wins over the module's
        /// default preset.
        /// </summary>
        public void LoadPreset()
        {
            if (_SelectedModule == null || GetModuleGraphSelector(_SelectedModule) == null)
                return;
            if (InterfaceManager.GetGPManager().CurrentPractionner.UserPresets.ContainsKey(_SelectedModule.Id))
            {
                LoadCustomPreset();
            }
            else
            {
                LoadDefaultPreset();
            }
        }

        /// <summary>
        /// The default preset is used only when it lists at least one activated state. Otherwise
        /// LoadPreset(null) falls back to final parameters with the current selection.
        /// </summary>
        public void LoadDefaultPreset()
        {
            Preset preset = _SelectedModule.DefaultPreset;

            if (preset != null && preset.ActivatedPropertyStates != null && preset.ActivatedPropertyStates.Count > 0)
            {
                if (preset.DisplayInputValues)
                    _SelectedParameterType = GraphSystemBase.ParameterType.INITIALS;
                else
                    _SelectedParameterType = GraphSystemBase.ParameterType.FINALS;
                LoadPreset(preset);

                Debug.Log("Load default preset : " + string.Join(",", preset.ActivatedPropertyStates.ToArray()) + " -> " + string.Join(",", _SelectedParametersList.ToArray()));
            }
            else
            {
                LoadPreset(null);
            }
        }

        /// <summary>
        /// Saves the current module, graph type, parameter type and selected keys as this
        /// practitioner's preset for the module ID, replacing any earlier one. The practitioner is
        /// then written to a JSON file named from first name, last name and ID. A module must be
        /// selected, since its Id is read directly.
        /// </summary>
        public void SaveAsPreset()
        {
            Practionner practionner = InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner;

            Preset preset = new Preset(_SelectedModule.Id, _SelectedGraphType, 
                (_SelectedParameterType == GraphSystemBase.ParameterType.INITIALS), 
                (_SelectedParameterType == GraphSystemBase.ParameterType.FINALS),
                _SelectedParametersList);

            if (practionner.UserPresets.ContainsKey(_SelectedModule.Id))
                practionner.UserPresets[_SelectedModule.Id] = preset;
            else
                practionner.UserPresets.Add(_SelectedModule.Id, preset);

            CommunicationManager.ExportClass(InterfaceManager.singleton.GPDataFolderPath + "/Practionners/" + practionner.UserInformations.FirstName + "." + practionner.UserInformations.LastName + ";" + practionner.Id + ".json", practionner, true);
        }

        /// <summary>
        /// A missing entry, a null preset or one with no activated states falls back to
        /// LoadDefaultPreset.
        /// </summary>
        public void LoadCustomPreset()
        {
            if (InterfaceManager.GetGPManager().CurrentPractionner.UserPresets.ContainsKey(_SelectedModule.Id))
            {
                Preset preset = InterfaceManager.GetGPManager().CurrentPractionner.UserPresets[_SelectedModule.Id];
                if (preset != null && preset.ActivatedPropertyStates != null && preset.ActivatedPropertyStates.Count > 0)
                {
                    if (preset.DisplayInputValues)
                        _SelectedParameterType = GraphSystemBase.ParameterType.INITIALS;
                    else
                        _SelectedParameterType = GraphSystemBase.ParameterType.FINALS;

                    LoadPreset(preset);
                    Debug.Log("Load custom preset : " + string.Join(",", preset.ActivatedPropertyStates.ToArray()) + " -> " + string.Join(",", _SelectedParametersList.ToArray()));
                    return;
                }
            }
            LoadDefaultPreset();
        }

        /// <summary>
        /// The preset's flags call UseInitialParameters and/or UseFinalParameters. Each re-fetches,
        /// rebuilds and redraws, and if both flags are set, finals are applied last. The selected
        /// keys are replaced by the preset's states, and each state's group name is appended once.
        /// Example: state x, with group A listing x and y, gives x, A.
        /// </summary>
        private void LoadPreset(Preset preset)
        {
            if (preset != null)
            {
                Debug.Log("Preset != null");
                if (preset.DisplayInputValues)
                    UseInitialParameters();
                if (preset.DisplayOutputValues)
                    UseFinalParameters();
                // The dropdown is set to the preset's graph type, at its place among the module
                // graph's authorized types; a type the module does not allow is left alone.
                int graphTypeIndex = GetModuleGraphSelector(_SelectedModule).GetAutorizedGraphs().IndexOf(preset.GraphType);
                if (graphTypeIndex != -1)
                    dropdownGraphChoice.value = graphTypeIndex;
                // Keys are taken from the preset as they are, without checking them against the
                // offered parameters. A key not offered stays selected until the next fill prunes
                // it.
                _SelectedParametersList = new List<string>(preset.ActivatedPropertyStates);
                foreach (string propertyState in preset.ActivatedPropertyStates)
                {
                    // This line throws when the module graph selector is null. It is only reached
                    // from LoadPreset, which returns early without a module or its graph.
                    GraphSystemBase.ParametersGroup parameterGroup = GetModuleGraphSelector(_SelectedModule).moduleGraph.customParameters.Find(x => (x.associatedParameters.Contains(propertyState) || x.parameterName == propertyState));
                    if (parameterGroup == null)
                        Debug.Log("Can't select parameter : " + propertyState + "(parameterGroup == null)");
                    else if (_SelectedParametersList.Contains(parameterGroup.parameterName))
                        Debug.Log("Can't select parameter : " + propertyState + "(Already added in SelectedParametersList)");
                    else
                    {
                        _SelectedParametersList.Add(parameterGroup.parameterName);
                        Debug.Log("Add parameter : " + parameterGroup.parameterName);
                    }
                }
            }
            else
                UseFinalParameters();
            // The graph is redrawn before the rows are rebuilt. Rebuilding happens with listeners
            // live.
            RefreshGraph();
            RefreshParametersPanel();
        }

        /// <summary>
        /// Switching the type re-fetches the offered parameters for the selected sessions, which
        /// drops selected keys the new type does not offer. It then rebuilds the rows and redraws.
        /// Update moves the button highlight.
        /// </summary>
        public void UseInitialParameters()
        {
            _SelectedParameterType = GraphSystemBase.ParameterType.INITIALS;
            FillParametersListFromSessions();
            RefreshParametersPanel();
            RefreshGraph();
        }

        public void UseFinalParameters()
        {
            _SelectedParameterType = GraphSystemBase.ParameterType.FINALS;
            FillParametersListFromSessions();
            RefreshParametersPanel();
            RefreshGraph();
        }

        /// <summary>
        /// Delegates to the selected module's graph, without a null check.
        /// </summary>
        public void ExportCSV()
        {
            GetModuleGraphSelector(_SelectedModule).moduleGraph.ExportCSV();
        }

        /// <summary>
        /// Sets the anchor at once, then redraws at the new size. The from argument is not read.
        /// </summary>
        private IEnumerator MoveGraphPanel(RectTransform recttransform, Vector2 from, Vector2 to)
        {
            recttransform.anchorMax = to;
            RefreshGraph();
            yield return null;
        }

        static public AModule GetSelectedModule()
        {
            return instance._SelectedModule;
        }

        /// <summary>
        /// Returns the live list itself, so callers see later changes to the selection.
        /// </summary>
        static public List<Session> GetSelectedSessions()
        {
            return instance._SelectedSessionsList;
        }

        /// <summary>
        /// Returns display labels in selection order. A key with no localized entry is returned
        /// unchanged.
        /// </summary>
        static public List<string> GetSelectedParameters()
        {
            List<string> names = new List<string>();
            foreach (string str in instance._SelectedParametersList)
                names.Add(LocalizeParameter(str, instance._SessionParametersList));
            return names;
        }

        public void ClearGraphErrorPanel()
        {
            foreach (GameObject go in graphErrorPanels)
            {
                go.SetActive(false);
            }
        }

        /// <summary>
        /// An index at or beyond the array length is ignored.
        /// </summary>
        static public void DisplayGraphErrorPanel(int index, bool active = true)
        {
            if (instance.graphErrorPanels != null && instance.graphErrorPanels.Length > index)
                instance.graphErrorPanels[index].SetActive(active);
        }

        /// <summary>
        /// When called before any Awake, the first manager in the scene is found and its Awake run
        /// to set instance. Indices wrap: with three materials, index 4 gives 4 % 3 = 1. A null or
        /// empty palette gives null. The two getters below follow the same rules.
        /// </summary>
        static public Material GetLineMaterial(int index)
        {
            if (instance == null)
                FindObjectOfType<GraphSystemManager>().Awake();

            if (instance.lineMaterials == null || instance.lineMaterials.Length == 0)
                return null;
            return instance.lineMaterials[index % instance.lineMaterials.Length];
        }

        static public Material GetFillMaterial(int index)
        {
            if (instance == null)
                FindObjectOfType<GraphSystemManager>().Awake();

            if (instance.fillMaterials == null || instance.fillMaterials.Length == 0)
                return null;
            return instance.fillMaterials[index % instance.fillMaterials.Length];
        }

        public static Material GetPointMaterial(int index)
        {
            if (instance == null)
                FindObjectOfType<GraphSystemManager>().Awake();

            if (instance.pointMaterials == null || instance.pointMaterials.Length == 0)
                return null;
            return instance.pointMaterials[index % instance.pointMaterials.Length];
        }

        static public AModule.GraphType GetGraphType() { return instance._SelectedGraphType; }

        /// <summary>
        /// Linear search; the first entry whose key matches gives the label for the current
        /// language.
        /// </summary>
        public static string LocalizeParameter(string name, List<stringLocalized> localizedStrings)
        {
            foreach (stringLocalized str in localizedStrings)
            {
                if (str.key == name)
                    return str.localized[I2.Loc.LocalizationManager.CurrentLanguage];
            }
            return name;
        }

        /// <summary>
        /// Matches the module's Name against selector names, and the first match wins. When nothing
        /// matches and the first selector is named DefautModuleGraph, that selector serves every
        /// unmatched module. Otherwise the result is null.
        /// </summary>
        ModuleGraphSelector GetModuleGraphSelector(AModule module)
        {
            if(module == null)
            {
                return null;
            }
            string name = module.Name;
            foreach(ModuleGraphSelector mgs in _moduleGraphSelectors)
            {
                if(mgs.moduleName == name)
                {
                    return mgs;
                }
            }
            if (_moduleGraphSelectors.Count > 0 && _moduleGraphSelectors[0].moduleName == "DefautModuleGraph")
            {
                return _moduleGraphSelectors[0];
            }
            return null;
        }

        /// <summary>
        /// Uses the current _SelectedModule, so callers that change the module must call this
        /// before reassigning it.
        /// </summary>
        void ClearCurrentGraphs()
        {
            if (_SelectedModule != null && GetModuleGraphSelector(_SelectedModule) != null)
            {
                GetModuleGraphSelector(_SelectedModule).ClearGraphs();
            }
        }

        /// <summary>
        /// Rebuilds the options from the allowed types, with French labels when that is the current
        /// language. The stored index points at the module graph's BaseGraph. Example: allowed
        /// LINECHART and RADAR with base RADAR gives Lines and Radar in English, and index 1. A
        /// base type not allowed leaves the index at 0.
        /// </summary>
        void FillGraphTypeDropdown()
        {
            if (dropdownGraphChoice == null || _SelectedModule == null || GetModuleGraphSelector(_SelectedModule) == null)
                return;

            List<AModule.GraphType> autorizedGraphTypes = GetModuleGraphSelector(_SelectedModule).GetAutorizedGraphs();

            FillGraphTypeDropdown_Value = 0;
            dropdownGraphChoice.ClearOptions();
            List<string> listOptions = new List<string>();
            foreach (AModule.GraphType g in autorizedGraphTypes)
            {
                switch (g)
                {
                    case AModule.GraphType.HISTOGRAM:
                        if (I2.Loc.LocalizationManager.CurrentLanguage == "French")
                            listOptions.Add("Histogramme");
                        else
                            listOptions.Add("Histogram");
                        break;
                    case AModule.GraphType.LINECHART:
                        if (I2.Loc.LocalizationManager.CurrentLanguage == "French")
                            listOptions.Add("Lignes");
                        else
                            listOptions.Add("Lines");
                        break;
                    case AModule.GraphType.RADAR:
                        if (I2.Loc.LocalizationManager.CurrentLanguage == "French")
                            listOptions.Add("Radar");
                        else
                            listOptions.Add("Radar");
                        break;
                    case AModule.GraphType.VVSCHART:
                        if (I2.Loc.LocalizationManager.CurrentLanguage == "French")
                            listOptions.Add("Angles");
                        else
                            listOptions.Add("Angles");
                        break;
                    case AModule.GraphType.IMAGE:
                        if (I2.Loc.LocalizationManager.CurrentLanguage == "French")
                            listOptions.Add("Images");
                        else
                            listOptions.Add("Images");
                        break;
                    default:
                        break;
                }
                if (GetModuleGraphSelector(_SelectedModule).moduleGraph.BaseGraph == g)
                {
                    FillGraphTypeDropdown_Value = listOptions.Count - 1;
                }
            }
            // A selected type that this module does not allow is replaced with HISTOGRAM before
            // the options are added.
            if (!autorizedGraphTypes.Contains(_SelectedGraphType))
            {
                _SelectedGraphType = AModule.GraphType.HISTOGRAM;
                dropdownGraphChoice.value = 0;
            }
            dropdownGraphChoice.AddOptions(listOptions);
            dropdownGraphChoice.value = FillGraphTypeDropdown_Value;
            Debug.Log("---------------------------------------------Refresh dropdown");
        }

        /// <summary>
        /// Keeps the found order, newest begin date first, and takes only the selected module's
        /// sessions. A module must be selected.
        /// </summary>
        void FillSessionListFromModule()
        {
            _ListSessionsInModule.Clear();
            // A session with no end date (interrupted) has no results to chart and is not listed.
            foreach (Session s in _ListSessionsFound)
            {
                if (s.SelectedModuleID == _SelectedModule.Id && s.EndDate.HasValue)
                {
                    _ListSessionsInModule.Add(s);
                }
            }
        }

        /// <summary>
        /// Also empties the selected sessions and the parameter lists, so nothing from the previous
        /// module survives.
        /// </summary>
        void ClearSessionListInModule()
        {
            _ListSessionsInModule.Clear();
            _SelectedSessionsList.Clear();
            ClearParametersListFromSessions();
        }

        /// <summary>
        /// Replaces the offered list with the one the graph returns for the selected sessions and
        /// type. An empty session selection gives an empty list. Selected keys are pruned
        /// afterwards.
        /// </summary>
        void FillParametersListFromSessions()
        {
            _SessionParametersList.Clear();

            if (_SelectedModule != null && GetModuleGraphSelector(_SelectedModule) != null)
            {
                _SessionParametersList = GetModuleGraphSelector(_SelectedModule).GetParametersList(_SelectedSessionsList, _SelectedParameterType);
            }

            CheckParametersListFromSessions();
        }

        /// <summary>
        /// Asks the graph again and removes selected keys it no longer offers. It walks backward so
        /// RemoveAt does not skip items. Example: selected a, b, c with a and c offered: i=2 keeps
        /// c, i=1 removes b, i=0 keeps a.
        /// </summary>
        void CheckParametersListFromSessions()
        {
            if (_SelectedModule == null || GetModuleGraphSelector(_SelectedModule) == null)
            {
                ClearParametersListFromSessions();
                return;
            }
            List<stringLocalized> ParametersList = GetModuleGraphSelector(_SelectedModule).GetParametersList(_SelectedSessionsList, _SelectedParameterType);

            for (int i = _SelectedParametersList.Count - 1; i >= 0; --i)
            {
                if (ParametersList.Find(x => x.key == _SelectedParametersList[i]) == null)
                    _SelectedParametersList.RemoveAt(i);
            }

            Debug.Log("SessionParametersList : " + ParametersList.Count);
        }

        /// <summary>
        /// Rows already destroyed are skipped. Turning a row off with listeners live fires
        /// OnTriggerParametersSelection, which removes that key and redraws before both lists are
        /// emptied here.
        /// </summary>
        void ClearParametersListFromSessions()
        {
            foreach (GameObject toggle in _objects_parametersList)
            {
                if (toggle)
                {
                    Toggle t = toggle.GetComponent<Toggle>();
                    if (t)
                        t.isOn = false;
                }
            }
            _SessionParametersList.Clear();
            _SelectedParametersList.Clear();
        }

        /// <summary>
        /// Hides each error panel, the same as ClearGraphErrorPanel, and is used after module and
        /// graph-type changes.
        /// </summary>
        void ResetGraphErrorPanels()
        {
            foreach(GameObject panel in graphErrorPanels)
            {
                panel.SetActive(false);
            }
        }
    }
}
