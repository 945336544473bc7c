/*
 * Builds the parameter checklist and the chart for the sessions ticked in the session list, and
 * keeps the two in step. Update watches the module shown by the chart panel. When it changes,
 * Update wipes the toggles and state and calls LoadScrollView, which collects each ticked
 * session's input or output parameters, keeps those common to all sessions (or a fixed set of
 * synthetic entries for some module families), and instantiates one toggle per entry. Each toggle
 * adds or removes French names in _selectedParametersName and calls UpdateGraph, whose CreateGraph
 * turns that selection into labels, a value matrix and suffixes for graphManager. Parse turns
 * stored contents into floats, and presets restore or save the selection per module.
 */
namespace Interface
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Linq;
	using Newtonsoft.Json;
	using Newtonsoft.Json.Linq;
	using TMPro;
	using UnityEngine;
	using UnityEngine.UI;
	using I2.Loc;

	/// <summary>
	/// One component holds all the chart-selection state. The public fields are set in the Unity
	/// inspector. _selectedSessions and _parametersLists are filled and cleared together, so index
	/// i of both refers to the same session.
	/// </summary>
	public class LoadParams : MonoBehaviour
	{
		/// <summary>
		/// Instantiated once per listed entry. LoadScrollView needs a Toggle on its root and a
		/// TextMeshProUGUI on its first child, since it reads both.
		/// </summary>
		public GameObject prefab_parameter;
		public GraphManager graphManager;
		/// <summary>
		/// When _OUT is on, LoadScrollView lists outputs merged with inputs; otherwise it lists
		/// inputs only, so _IN's own state is not read there.
		/// </summary>
		public Toggle _IN;
		public Toggle _OUT;
		/// <summary>
		/// Its index selects the graph type from the module's GraphTypes when a custom preset is
		/// saved.
		/// </summary>
		public Dropdown graphDropdown;

		/// <summary>
		/// Key of the charted module. Update and ResetScrollView store the chart panel's module
		/// GameObject name here, LoadScrollView stores the ticked sessions' module id, and module
		/// lookups and presets compare it with AModule.Id.
		/// </summary>
		private string _module;
		/// <summary>
		/// Toggle GameObjects created by LoadScrollView, one per entry of _commonsLists and in the
		/// same order.
		/// </summary>
		private List<GameObject> _parameters = new List<GameObject>();
		/// <summary>
		/// Union of French names over every selected session's list, without duplicates; GetValue's
		/// log line reads it.
		/// </summary>
		private List<string> _parametersName = new List<string>();
		/// <summary>
		/// French names of the ticked entries, in the order they were ticked. CreateGraph derives
		/// column and series order from this order, and a saved preset takes this list.
		/// </summary>
		private List<string> _selectedParametersName = new List<string>();
		private List<Session> _selectedSessions = new List<Session>();
		/// <summary>
		/// Parameter list built for each ticked session, in the hierarchy order of the session
		/// toggles.
		/// </summary>
		private List<List<AParameter>> _parametersLists = new List<List<AParameter>>();
		/// <summary>
		/// Entries shown as toggles; the rotation charts use it to map a selected French name back
		/// to its current-language label.
		/// </summary>
		private List<AParameter> _commonsLists = new List<AParameter>();
		/// <summary>
		/// Session count when a preset was last auto-loaded. LoadScrollView loads a preset only
		/// when the selection is empty and this count differs from the current one.
		/// </summary>
		private int prev_nbSessionSelected = 0;

		/// <summary>
		/// Module-family flags set by LoadScrollView and read by CreateGraph to pick a layout. The
		/// VVS flag only changes the layout for a single session with a graph type other than
		/// VVSCHART; otherwise the AVD flag is tested first, then the rotation flag, then the
		/// amplitude flag.
		/// </summary>
		private bool _isVVSType = false;
		private bool _isAVDType = false;
		private bool _isRotationType = false;
		/// <summary>
		/// Set by LoadRotationTypeScrollView from the first session's outputs; it swaps the
		/// vection-duration entry and its column for fixation duration.
		/// </summary>
		private bool _RotationFixationType = false;
		private bool _isAmplitudeType = false;

		/// <summary>
		/// Matrix most recently stored by a CreateGraph layout and returned by GetValues. The two
		/// rotation layouts leave it as it was.
		/// </summary>
		private float[,] _values;

		void Start()
		{
		}
		

		/// <summary>
		/// Polls every frame for a change of the chart panel's module. On a change it destroys the
		/// toggles, clears the selection and the per-session lists, then rebuilds the list and the
		/// chart.
		/// </summary>
		void Update()
		{
			// While CurrentModuleGO is null this condition stays true, because _module keeps its
			// last value, so the rebuild repeats each frame until a module is shown.
			if (InterfaceManager.singleton.choiceGraphPanel.GetComponent<ChartPanelScript>().CurrentModuleGO == null || InterfaceManager.singleton.choiceGraphPanel.GetComponent<ChartPanelScript>().CurrentModuleGO.name != _module)
			{
				foreach (GameObject go in _parameters)
				{
					Destroy(go);
				}
				_parameters.Clear();
				// Children not tracked in _parameters are removed too. Unity carries out Destroy
				// only after the current Update loop, so these objects are still children during
				// the rebuild below.
				foreach (Transform child in InterfaceManager.singleton.graph_parametersContent.transform)
				{
					Destroy(child.gameObject);
				}
				if(InterfaceManager.singleton.choiceGraphPanel.GetComponent<ChartPanelScript>().CurrentModuleGO != null)
                {
					_module = InterfaceManager.singleton.choiceGraphPanel.GetComponent<ChartPanelScript>().CurrentModuleGO.name;
				}
				// Clearing the selection here means a module change never carries ticked names
				// over to the new module.
				_selectedParametersName.Clear();
				_parametersLists.Clear();
				_selectedSessions.Clear();
				_parametersName.Clear();
				LoadScrollView();
				// LoadScrollView has already redrawn once; this call redraws again from the same
				// state.
				UpdateGraph();
			}
		}

		/// <summary>
		/// Same teardown as Update's module-change path without the extra UpdateGraph.
		/// LoadScrollView still redraws and may schedule a preset load.
		/// </summary>
		public void ResetScrollView()
		{
			foreach (GameObject go in _parameters)
			{
				Destroy(go);
			}
			_parameters.Clear();
			foreach (Transform child in InterfaceManager.singleton.graph_parametersContent.transform)
			{
				Destroy(child.gameObject);
			}
			if (InterfaceManager.singleton.choiceGraphPanel.GetComponent<ChartPanelScript>().CurrentModuleGO != null)
			{
				_module = InterfaceManager.singleton.choiceGraphPanel.GetComponent<ChartPanelScript>().CurrentModuleGO.name;
			}
			_selectedParametersName.Clear();
			_parametersLists.Clear();
			_selectedSessions.Clear();
			_parametersName.Clear();
			LoadScrollView();
		}

		/// <summary>
		/// Rebuilds the per-session lists and the toggles from the ticked session toggles, and
		/// keeps any selected names that still have an entry. skipPreset suppresses the automatic
		/// preset load that otherwise runs when nothing is selected and the session count has
		/// changed.
		/// </summary>
		public void LoadScrollView(bool skipPreset = false)
		{
			foreach (GameObject go in _parameters)
			{
				Destroy(go);
			}
			_parameters.Clear();
			string currentModule = string.Empty;
			_parametersLists.Clear();
			_selectedSessions.Clear();
			_parametersName.Clear();
			int nbSessionSelected = 0;
			// Each child of the session list is a Toggle named by its session id. Only ticked
			// children are taken, in hierarchy order.
			foreach (Transform child in InterfaceManager.singleton.graph_sessionContent.transform)
			{
				if (child.gameObject.GetComponent<Toggle>().isOn)
				{
					Session session;
					// The Sessions list is locked for the search. Find returns null when no
					// session has that id.
					lock (InterfaceManager.singleton.sceneScript.GPManager.SessionManager.Sessions)
						session = InterfaceManager.singleton.sceneScript.GPManager.SessionManager.Sessions.Find(x => x.Id == child.gameObject.name);
					List<AParameter> parameters = null;
					// Output mode starts from the session's outputs, then appends inputs whose
					// French name is not already present, so an output wins over an input of the
					// same name.
					if (_OUT.isOn)
					{
						parameters = session.OutputValues.SessionParametersManager.ParameterManager.Parameters.Values.ToList();
						// The lookup uses this session's own SelectedModuleID. A null result
						// leaves the session treated as not VVS-type.
						AModule sessionAModule = InterfaceManager.singleton.sceneScript.GPManager.ModuleManager.Modules.Find(module => module.Id == session.SelectedModuleID);
						_isVVSType = false;
						if (sessionAModule != null)
						{
							// A module counts as VVS-type when its name begins with one of these
							// prefixes, compared case-sensitively.
							_isVVSType = sessionAModule.Name.StartsWith("VVS") || sessionAModule.Name.StartsWith("VVS Dynamique") || sessionAModule.Name.StartsWith("RFT") || sessionAModule.Name.StartsWith("HemiNeg");
						}
						if (!_isVVSType)
						{
							List<AParameter> sessionInputParameters = session.InputValues.SessionParametersManager.ParameterManager.Parameters.Values.ToList();
							foreach (AParameter ap in sessionInputParameters)
							{
								if (parameters.Find(x => x.Name["French"] == ap.Name["French"]) == null)
								{
									parameters.Add(ap);
								}
							}
						}
						else
						{
							List<AParameter> sessionInputParameters = session.InputValues.SessionParametersManager.ParameterManager.Parameters.Values.ToList();
							foreach (AParameter ap in sessionInputParameters)
							{
								// For VVS-type modules, only inputs whose French name starts with
								// "Angle du décor" are appended.
								if (parameters.Find(x => x.Name["French"] == ap.Name["French"]) == null && ap.Name["French"].StartsWith("Angle du décor"))
								{
									parameters.Add(ap);
								}
							}
						}
					}
					else
					{
						parameters = session.InputValues.SessionParametersManager.ParameterManager.Parameters.Values.ToList();
					}

					_selectedSessions.Add(session);
					_parametersLists.Add(parameters);

					// Overwritten for each ticked session, so after the loop this holds the module
					// of the last ticked session.
					currentModule = session.SelectedModuleID;
					nbSessionSelected++;
				}
			}
			// A change of module, including to empty when no session is ticked, drops the previous
			// selection.
			if (currentModule != _module)
			{
				_module = currentModule;
				_selectedParametersName.Clear();
			}



			// Find yields null when no session is ticked (currentModule is empty) or the id is
			// unknown, and each family check below guards for that.
			AModule currentAModule = InterfaceManager.singleton.sceneScript.GPManager.ModuleManager.Modules.Find(module => module.Id == currentModule);
			_isVVSType = false;
			if (currentAModule != null)
			{
				_isVVSType = currentAModule.Name.StartsWith("VVS") || currentAModule.Name.StartsWith("VVS Dynamique") || currentAModule.Name.StartsWith("RFT") || currentAModule.Name.StartsWith("HemiNeg");
			}
				// Intersection over all sessions, in the first session's order; see
				// GetCommonsParameters.
				List<AParameter> commons = GetCommonsParameters(_parametersLists, _isVVSType);

			// The VVS step filters the common list. The AVD, rotation and amplitude steps below
			// replace it with fixed synthetic entries.
			if (currentAModule != null && _isVVSType)
			{
				commons = LoadVVSTypeScrollView(currentAModule, _selectedSessions.Count, commons);
			}

			_isAVDType = false;
			// A non-null module here implies at least one ticked session, so _parametersLists[0]
			// exists. An AVD module is AVD-type only when the first session has a parameter whose
			// displayed string is one of these two labels.
			if (currentAModule != null && currentAModule.Name.StartsWith("AVD"))
            {
				foreach (AParameter ap in _parametersLists[0])
                {
					if(InterfaceManager.GetStringFromParameter(ap) == "Dynamic Assessment" || InterfaceManager.GetStringFromParameter(ap) =="Bilan Dynamique")
                    {
						_isAVDType = true;
						break;
                    }
                }
            }
			_isRotationType = false;
			if (currentAModule != null && currentAModule.Name.StartsWith("RotationVR"))
			{
				_isRotationType = true;
			}
			_isAmplitudeType = false;
			// Only module names starting with this exact prefix, semicolon included, count as
			// amplitude type.
			if (currentAModule != null && currentAModule.Name.StartsWith("CibleVR;Button_Amplitude"))
			{
				_isAmplitudeType = true;
			}

			// The module-name prefixes tested above differ, so at most one of these three
			// replacements applies.
			if (_isAVDType)
			{
				commons = LoadAVDTypeScrollView(currentAModule, _selectedSessions.Count, commons);
			}
			if (_isRotationType)
			{
				commons = LoadRotationTypeScrollView(currentAModule, _selectedSessions.Count, commons);
			}
			if (_isAmplitudeType)
			{
				commons = LoadAmplitudeTypeScrollView(currentAModule, _selectedSessions.Count, commons);
			}


			// AVD entries keep their fixed order, with losses first. Every other list is sorted by
			// the current-language name using culture-sensitive CompareTo. After sorting,
			// "Amplitudes" precedes the pain entry in both French and English.
			if (currentAModule == null || !currentAModule.Name.StartsWith("AVD"))
			{
				commons.Sort((x, y) => x.Name[LocalizationManager.CurrentLanguage].CompareTo(y.Name[LocalizationManager.CurrentLanguage]));
			}



			// Walked backwards so RemoveAt does not shift names not yet checked. Selected names
			// without an entry in the new list are dropped, for example after switching from
			// outputs to inputs.
			for (int i = _selectedParametersName.Count - 1; i >= 0; i--)
			{
				if (commons.Find(x => x.Name["French"] == _selectedParametersName[i]) == null)
				{
					_selectedParametersName.RemoveAt(i);
				}
			}
			_commonsLists = commons;

			// The toggle GameObject is named by the French name, which the selection, the presets
			// and CreateGraph's label lookup all match against. The visible label uses the current
			// language.
			for (int i = 0; i < commons.Count; i++)
			{
				GameObject go = Instantiate(prefab_parameter, InterfaceManager.singleton.graph_parametersContent.transform);
				_parameters.Add(go);
				go.transform.GetChild(0).gameObject.GetComponent<TextMeshProUGUI>().text = commons[i].Name[LocalizationManager.CurrentLanguage];
				go.name = commons[i].Name["French"];
				// The lambda captures its own go, so each toggle adds or removes only its own
				// names before redrawing.
				go.GetComponent<Toggle>().onValueChanged.AddListener(delegate (bool value)
				{
					if (value)
					{
						//mesures_Recepteurs
						if (go.name == "Mesures")
						{
							foreach (AParameter ap in _parametersLists[0])
							{
								if (ap.Name["French"].StartsWith("Mesure ", true, null) && !ap.Name["French"].StartsWith("Mesure de", true, null) && ap.Name["French"].Length < "Mesure 999".Length && !_selectedParametersName.Contains(ap.Name["French"]))
								{
									_selectedParametersName.Add(ap.Name["French"]);
								}
							}
						}
						else if (go.name == "Mesures angle de tête")
						{
							foreach (AParameter ap in _parametersLists[0])
							{
								if (ap.Name["French"].StartsWith("Mesure de", true, null) && !_selectedParametersName.Contains(ap.Name["French"]))
								{
									_selectedParametersName.Add(ap.Name["French"]);
								}
							}
						}
						//Amplitudes_Pains
						else if (go.name == "Amplitudes" && _selectedSessions.Count > 1)
                        {
							if (_selectedParametersName.Contains("Seuil de douleurs"))
                            {
								_selectedParametersName.Remove("Seuil de douleurs");
							}
							if (!_selectedParametersName.Contains(go.name))
                            {
								_selectedParametersName.Add(go.name);
                            }
							foreach (GameObject parameter in _parameters)
                            {
								if(parameter.name == "Seuil de douleurs")
                                {
									parameter.GetComponent<Toggle>().isOn = false;
                                }
                            }
						}
						else if (go.name == "Seuil de douleurs" && _selectedSessions.Count > 1)
						{
							if (_selectedParametersName.Contains("Amplitudes"))
							{
								_selectedParametersName.Remove("Amplitudes");
							}
							if (!_selectedParametersName.Contains(go.name))
							{
								_selectedParametersName.Add(go.name);
							}
							foreach (GameObject parameter in _parameters)
							{
								if (parameter.name == "Amplitudes")
								{
									parameter.GetComponent<Toggle>().isOn = false;
								}
							}
						}
						else if (!_selectedParametersName.Contains(go.name))
						{
							_selectedParametersName.Add(go.name);
                        }
						UpdateGraph();
					}
					else
					{
						//Mesures_Recepteurs
						if (go.name == "Mesures")
						{
							foreach (AParameter ap in _parametersLists[0])
							{
								if (ap.Name["French"].StartsWith("Mesure ", true, null) && !ap.Name["French"].StartsWith("Mesure de", true, null) && ap.Name["French"].Length < "Mesure 999".Length)
								{
									_selectedParametersName.Remove(ap.Name["French"]);
								}
							}
						}
						else if (go.name == "Mesures angle de tête")
						{
							foreach (AParameter ap in _parametersLists[0])
							{
								if (ap.Name["French"].StartsWith("Mesure de", true, null))
								{
									_selectedParametersName.Remove(ap.Name["French"]);
								}
							}
						}
						else if (_selectedParametersName.Contains(go.name))
						{
							_selectedParametersName.Remove(go.name);
						}
						UpdateGraph();
					}
				}
				);
				// Restores the tick for names that are still selected. In Unity the isOn setter
				// fires onValueChanged when the value changes, so a restored tick also runs the
				// listener and redraws.
				go.GetComponent<Toggle>().isOn = _selectedParametersName.Contains(go.name);
			}
			// Rebuilds the name union from every session's list.
			for (int i = 0; i < _parametersLists.Count; i++)
			{
				for (int j = 0; j < _parametersLists[i].Count; j++)
				{
					if (!_parametersName.Contains(_parametersLists[i][j].Name["French"]))
					{
						_parametersName.Add(_parametersLists[i][j].Name["French"]);
					}
				}
			}
			
			UpdateGraph();

			// The preset loads automatically only when nothing is selected, the ticked-session
			// count has changed since the last automatic load, and the caller did not pass
			// skipPreset.
			if(_selectedParametersName.Count == 0 && prev_nbSessionSelected != nbSessionSelected && !skipPreset)
            {
				StartCoroutine(WaitAndLoadCustomPreset());
				// The count is recorded when the coroutine starts, not when the preset is applied.
				prev_nbSessionSelected = nbSessionSelected;
			}



		}

		/// <summary>
		/// Waits for the end of the current frame, then applies the custom or default preset. By
		/// then Unity has carried out this frame's Destroy calls, so only the new toggles remain
		/// under the content.
		/// </summary>
		IEnumerator WaitAndLoadCustomPreset()
        {
			yield return new WaitForEndOfFrame();
			LoadCustomPreset();

			yield return null;
        }

		/// <summary>
		/// Narrows the VVS common list to entries whose French name starts, in any case, with
		/// "Moyenne" or "Angle du décor", in their original order. With a single session and a
		/// graph type other than VVSCHART, the synthetic "Mesures" and "Mesures angle de tête"
		/// entries come first.
		/// </summary>
		public List<AParameter> LoadVVSTypeScrollView(AModule module, int sessionsCount, List<AParameter> commons)
		{
			List<AParameter> newCommons = new List<AParameter>();
			//Single
			if (sessionsCount == 1)
			{
				if (graphManager.type == AModule.GraphType.VVSCHART)
				{
					foreach (AParameter ap_V in commons)
					{
						if (ap_V.Name["French"].StartsWith("Moyenne", true, null) && !newCommons.Contains(ap_V))
						{
							newCommons.Add(ap_V);
                        }
						if (ap_V.Name["French"].StartsWith("Angle du décor", true, null) && !newCommons.Contains(ap_V))
						{
							newCommons.Add(ap_V);
						}
					}
				}
				else
				{
					// These two entries appear in no session's list; the toggle listener expands
					// them into the real measure names.
					AParameter ap_M = new AParameter(new Dictionary<string, string>() { { "French", "Mesures" }, { "English", "Measures" } }, 0, true, AParameter.Type.RESULTPARAMETER, string.Empty, string.Empty, false);
					AParameter ap_R = new AParameter(new Dictionary<string, string>() { { "French", "Mesures angle de tête" }, { "English", "Head Angles Measures" } }, 0, true, AParameter.Type.RESULTPARAMETER, string.Empty, string.Empty, false);
					newCommons.Add(ap_M);
					newCommons.Add(ap_R);
					foreach (AParameter ap_V in commons)
					{
						if (ap_V.Name["French"].StartsWith("Moyenne", true, null) && !newCommons.Contains(ap_V))
						{
							newCommons.Add(ap_V);
						}
						if (ap_V.Name["French"].StartsWith("Angle du décor", true, null) && !newCommons.Contains(ap_V))
						{
							newCommons.Add(ap_V);
						}
					}
				}
				
			}
			//Multi
			else
			{
				foreach (AParameter ap_V in commons)
				{
					if (ap_V.Name["French"].StartsWith("Moyenne", true, null) && !newCommons.Contains(ap_V))
					{
						newCommons.Add(ap_V);
					}
					if (ap_V.Name["French"].StartsWith("Angle du décor", true, null) && !newCommons.Contains(ap_V))
					{
						newCommons.Add(ap_V);
					}
				}
			}
			


			return newCommons;
		}

		/// <summary>
		/// Ignores the common list and returns two synthetic entries, "Pertes" and "Acuité
		/// visuelle"; CreateGraph expands each into six direction parameters.
		/// </summary>
		public List<AParameter> LoadAVDTypeScrollView(AModule module, int sessionsCount, List<AParameter> commons)
        {
			List<AParameter> newCommons = new List<AParameter>();

			AParameter Losses = new AParameter(new Dictionary<string, string>() { { "French", "Pertes" }, { "English", "Losses" } }, 0, true, AParameter.Type.RESULTPARAMETER, string.Empty, string.Empty, false);
			AParameter VA = new AParameter(new Dictionary<string, string>() { { "French", "Acuité visuelle" }, { "English", "Visual acuity" } }, 0, true, AParameter.Type.RESULTPARAMETER, string.Empty, string.Empty, false);
			newCommons.Add(Losses);
			newCommons.Add(VA);

			return newCommons;
        }

		/// <summary>
		/// Returns the two synthetic entries "Seuil de douleurs" and "Amplitudes"; CreateGraph
		/// expands each into six movement directions.
		/// </summary>
		public List<AParameter> LoadAmplitudeTypeScrollView(AModule module, int sessionsCount, List<AParameter> commons)
        {
			Debug.Log("Amplitude Type");
			List<AParameter> newCommons = new List<AParameter>();

			AParameter Pains = new AParameter(new Dictionary<string, string>() { { "French", "Seuil de douleurs" }, { "English", "Pain threshold" } }, 0, true, AParameter.Type.RESULTPARAMETER, string.Empty, string.Empty, false);
			AParameter Amplitudes = new AParameter(new Dictionary<string, string>() { { "French", "Amplitudes" }, { "English", "Amplitudes" } }, 0, true, AParameter.Type.RESULTPARAMETER, string.Empty, string.Empty, false);
			newCommons.Add(Pains);
			newCommons.Add(Amplitudes);

			return newCommons;
		}

		/// <summary>
		/// Builds the synthetic rotation entries. Modules whose name contains "ERI" get four
		/// nystagmus entries. Other modules get seven entries, one of which is fixation or vection
		/// duration depending on _RotationFixationType. CreateGraph's switch matches these entries
		/// by their French or English labels.
		/// </summary>
		public List<AParameter> LoadRotationTypeScrollView(AModule module, int sessionsCount, List<AParameter> commons)
        {
			List<AParameter> newCommons = new List<AParameter>();

			AParameter averageSpeed = new AParameter(new Dictionary<string, string>() { { "French", "Vitesse moyenne" }, { "English", "Average speed" } }, 0, true, AParameter.Type.RESULTPARAMETER, string.Empty, string.Empty, false);
			AParameter rotationNumber = new AParameter(new Dictionary<string, string>() { { "French", "Nombre de tours" }, { "English", "Rotation number" } }, 0, true, AParameter.Type.RESULTPARAMETER, string.Empty, string.Empty, false);
			AParameter rotationDirection = new AParameter(new Dictionary<string, string>() { { "French", "Sens de rotation" }, { "English", "Rotation direction" } }, 0, true, AParameter.Type.RESULTPARAMETER, string.Empty, string.Empty, false);
			AParameter acceleration = new AParameter(new Dictionary<string, string>() { { "French", "Accélération maximum" }, { "English", "Maximum acceleration" } }, 0, true, AParameter.Type.RESULTPARAMETER, string.Empty, string.Empty, false);
			AParameter fixationTime = new AParameter(new Dictionary<string, string>() { { "French", "Temps de fixation" }, { "English", "Fixation duration" } }, 0, true, AParameter.Type.RESULTPARAMETER, string.Empty, string.Empty, false);
			AParameter vectionTime = new AParameter(new Dictionary<string, string>() { { "French", "Temps de vection" }, { "English", "Vection duration" } }, 0, true, AParameter.Type.RESULTPARAMETER, string.Empty, string.Empty, false);
			AParameter lowPhaseSpeed = new AParameter(new Dictionary<string, string>() { { "French", "Vitesse de phase lente" }, { "English", "Low-phase speed" } }, 0, true, AParameter.Type.RESULTPARAMETER, string.Empty, string.Empty, false);
			AParameter nystagmusFrequency = new AParameter(new Dictionary<string, string>() { { "French", "Fréquence nystagmus" }, { "English", "Nystagmus frequency" } }, 0, true, AParameter.Type.RESULTPARAMETER, string.Empty, string.Empty, false);
			
			AParameter leftEyes1 = new AParameter(new Dictionary<string, string>() { { "French", "Nystagmus per rotation horaire" }, { "English", "Nystagmus per rotation clockwise" } }, 0, true, AParameter.Type.RESULTPARAMETER, string.Empty, string.Empty, false);
			AParameter leftEyes2 = new AParameter(new Dictionary<string, string>() { { "French", "Nystagmus post rotation horaire" }, { "English", "Nystagmus post rotation clockwise" } }, 0, true, AParameter.Type.RESULTPARAMETER, string.Empty, string.Empty, false);

			AParameter rightEyes1 = new AParameter(new Dictionary<string, string>() { { "French", "Nystagmus per rotation anti-horaire" }, { "English", "Nystagmus per rotation counterclockwise" } }, 0, true, AParameter.Type.RESULTPARAMETER, string.Empty, string.Empty, false);
			AParameter rightEyes2 = new AParameter(new Dictionary<string, string>() { { "French", "Nystagmus post rotation anti-horaire" }, { "English", "Nystagmus post rotation counterclockwise" } }, 0, true, AParameter.Type.RESULTPARAMETER, string.Empty, string.Empty, false);

			bool ERIModule = module.Name.Contains("ERI");

			_RotationFixationType = false;
			// Only the first selected session is examined. Each output's Content is cast to
			// string, and any that contains a capital "F" (ordinal, case-sensitive search) sets
			// the fixation flag.
			if (_selectedSessions.Count > 0)
            {
                var output = _selectedSessions[0].OutputValues.SessionParametersManager.ParameterManager.Parameters.Values.ToList();				
				var isFixation = output.Find(x => ((string)x.Content).Contains("F"));
				
				if (isFixation != null)
				{
					_RotationFixationType = true;
				}
			}
			//eri		
			if (ERIModule)
			{
				newCommons.Add(leftEyes1);
				newCommons.Add(rightEyes1);
				newCommons.Add(leftEyes2);
				newCommons.Add(rightEyes2);	
            }
			//rotation
			else
            {
				newCommons.Add(averageSpeed);
				newCommons.Add(rotationNumber);
				newCommons.Add(rotationDirection);
				newCommons.Add(acceleration);
				if(_RotationFixationType) newCommons.Add(fixationTime);
				if(!_RotationFixationType) newCommons.Add(vectionTime);
				newCommons.Add(lowPhaseSpeed);
				newCommons.Add(nystagmusFrequency);
			}

			return newCommons;
		}

		/// <summary>
		/// The graph type and IN/OUT are set first (their toggles rebuild the list), then every
		/// toggle is cleared before the preset's names are switched on. Names with no matching
		/// toggle are ignored. A preset with no parameters falls back to outputs only.
		/// </summary>
		void LoadPreset(Preset preset)
		{
			if (preset != null)
			{
				foreach(string ps in preset.ActivatedPropertyStates)
                {
				}
				// The module handed to ForceType is found by matching _module against AModule.Id.
				graphManager.ForceType(preset.GraphType, InterfaceManager.singleton.sceneScript.GPManager.ModuleManager.Modules.Find(x => x.Id == _module));
				_IN.isOn = preset.DisplayInputValues;
				_OUT.isOn = preset.DisplayOutputValues;
				if (preset.ActivatedPropertyStates.Count == 0)
				{
					_IN.isOn = false;
					_OUT.isOn = true;
				}
				foreach (GameObject parameter in _parameters)
				{
					parameter.GetComponent<Toggle>().isOn = false;
				}
				_selectedParametersName.Clear();
				// Each tick fires that toggle's listener, which adds the name and redraws, so the
				// chart is rebuilt once per matching name.
				foreach (string param in preset.ActivatedPropertyStates)
				{
					foreach (GameObject go in _parameters)
					{
						if (go.name == param)
						{
							go.GetComponent<Toggle>().isOn = true;
						}
					}
				}
			}
		}

		/// <summary>
		/// When _module matches no module or that module has no default preset, clears the
		/// selection and switches to outputs only; the parameter toggles are left as they are on
		/// that path.
		/// </summary>
		public void LoadDefaultPreset()
		{
			AModule aModule = InterfaceManager.singleton.sceneScript.GPManager.ModuleManager.Modules.Find(x => x.Id == _module);
			if (aModule == null || aModule.DefaultPreset == null)
			{
				_selectedParametersName.Clear();
				_IN.isOn = false;
				_OUT.isOn = true;
				return;
			}
			LoadPreset(aModule.DefaultPreset);
		}

		/// <summary>
		/// A preset the current practitioner saved for _module takes priority over the module's
		/// default preset.
		/// </summary>
		public void LoadCustomPreset()
		{
			Practionner p = InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner;
			Preset customPreset = p.UserPresets.ContainsKey(_module) ? p.UserPresets[_module] : null;
			if (customPreset != null)
			{
				LoadPreset(customPreset);
			}
			else
            {
				LoadDefaultPreset();

			}
		}

		/// <summary>
		/// Stores the current graph type, IN/OUT state and selection as the practitioner's preset
		/// for _module, replacing any earlier one. Then writes the whole practitioner object to
		/// JSON.
		/// </summary>
		public void SaveCustomPreset()
		{
			Practionner p = InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner;
			AModule aModule = InterfaceManager.singleton.sceneScript.GPManager.ModuleManager.Modules.Find(x => x.Id == _module);
			// Throws if _module matches no module or the dropdown index is beyond GraphTypes. The
			// preset keeps its own copy of the selection list.
			Preset customPreset = new Preset(_module, aModule.GraphTypes[graphDropdown.value], _IN.isOn, _OUT.isOn, _selectedParametersName);
			if (p.UserPresets.ContainsKey(_module))
			{
				p.UserPresets[_module] = customPreset;
			}
			else
			{
				p.UserPresets.Add(_module, customPreset);
			}
			// The file goes in the data folder's "Practionners" directory and is named from the
			// practitioner's first name, last name and id, in the form First.Last;Id.json.
			CommunicationManager.ExportClass(InterfaceManager.singleton.GPDataFolderPath + "/Practionners/" + p.UserInformations.FirstName + "." + p.UserInformations.LastName + ";" + p.Id + ".json", p, true);
		}

		/// <summary>
		/// Clears the selection, destroys the tracked toggles and redraws. The per-session lists
		/// are kept, so the chart is drawn with nothing selected.
		/// </summary>
		public void Reset()
		{
			_selectedParametersName.Clear();
			foreach (GameObject go in _parameters)
			{
				Destroy(go);
			}
			_parameters.Clear();
			CreateGraph();
		}

		/// <summary>
		/// Returns, in the first list's order, the entries of parametersLists[0] whose French name
		/// appears in every other list and whose value parses. Hidden entries are skipped unless
		/// VVSType is true. Example: lists [A, B, C] and [C, A] give [A, C] when A and C are
		/// visible and their first-session contents parse.
		/// </summary>
		public List<AParameter> GetCommonsParameters(List<List<AParameter>> parametersLists, bool VVSType = false)
		{
			List<AParameter> commons = new List<AParameter>();
			if (parametersLists != null && parametersLists.Count > 0)
			{
				int index = 0;
				foreach (AParameter ap in parametersLists[0])
				{
					bool b = VVSType ? true : ap.Visibility;
					for (int i = 1; i < parametersLists.Count; i++)
					{
						b = b && parametersLists[i].Find(x => x.Name["French"] == ap.Name["French"]) != null;
					}
					// The parse check reads the _parametersLists field at the same index;
					// LoadScrollView passes that same list as the argument. An entry whose
					// first-session value parses to -1, the error marker, is left out.
					if (b && Parse(_parametersLists, 0, index) != -1)
					{
						commons.Add(ap);
					}
					index++;
				}
			}
			return commons;
		}

		/// <summary>
		/// Public redraw entry, called after each selection change and rebuild; all chart layouts
		/// live in CreateGraph.
		/// </summary>
		public void UpdateGraph()
		{
			CreateGraph();
		}

		/// <summary>
		/// Redraws from _selectedParametersName, _selectedSessions and _parametersLists. It first
		/// makes "Moyenne" and "Moyenne sans extrêmes" mutually exclusive, then picks one layout:
		/// VVS measures, AVD, rotation, amplitude, or the default layout with one column per
		/// parameter and one series per session. Each layout fills groups, results, values and
		/// suffix for graphManager.CreateGraph; the first label array always spans the matrix's
		/// second dimension.
		/// </summary>
		void CreateGraph()
		{
#region repare_moyennes
			//(Enlève moyenne sans extreme si moyenne est true ou vice versa)
			for (int i = _selectedParametersName.Count - 1; i >= 0; i--)
			{
				if (_selectedParametersName[i] == "Moyenne")
				{
					for(int j = i - 1; j >= 0; j--)
                    {
						if(_selectedParametersName[j] == "Moyenne sans extrêmes")
                        {
							Transform moyenne = InterfaceManager.singleton.graph_parametersContent.transform.Find("Moyenne sans extrêmes");
							if (moyenne != null)
							{
								moyenne.gameObject.GetComponent<Toggle>().isOn = false;
							}
							_selectedParametersName.Remove("Moyenne sans extrêmes");
							break;
						}
					}
				}
				// i is checked against Count again because a removal above can shorten the list
				// below i.
				if (i < _selectedParametersName.Count && _selectedParametersName[i] == "Moyenne sans extrêmes")
				{
					for (int j = i - 1; j >= 0; j--)
					{
						if (_selectedParametersName[j] == "Moyenne")
						{
							Transform moyenne = InterfaceManager.singleton.graph_parametersContent.transform.Find("Moyenne");
							if (moyenne != null)
							{
								moyenne.gameObject.GetComponent<Toggle>().isOn = false;
							}
							_selectedParametersName.Remove("Moyenne");
							break;
						}
					}
				}
			}
#endregion
			// VVS measure layout, for a single session when the graph type is not VVSCHART. If
			// every selected name is a plain measure or a head-angle measure, columns are numbered
			// measures with one series per measure kind. Otherwise columns are the selected names,
			// with a single series. Example: "Mesure 1", "Mesure 2" and "Mesure de tête 1" give
			// nbMesures 2, nbMesureTete 1, two columns and two series.
			if (graphManager.type != AModule.GraphType.VVSCHART  && _isVVSType && _selectedSessions.Count == 1)
			{
				bool isMesures_Recepteurs = true;
				int nbMesures = 0;
				int nbMesureTete = 0;
				int others = 0;

				// The loop stops at the first name of any other kind, leaving isMesures_Recepteurs
				// false.
				foreach (string s in _selectedParametersName)
				{
					if (s.StartsWith("Mesure ", true, null) && !s.StartsWith("Mesure de", true, null) && s.Length < "Mesure 999".Length)
					{
						nbMesures++;
					}
					else if (s.StartsWith("Mesure de", true, null))
					{
						nbMesureTete++;
					}
					else
					{
						isMesures_Recepteurs = false;
						break;
					}
				}
				// Counts the measure kinds present: 0, 1 or 2.
				others = ((nbMesures > 0) ? 1 : 0) + ((nbMesureTete > 0) ? 1 : 0);

				string[] groups = new string[isMesures_Recepteurs ? Mathf.Max(nbMesures, nbMesureTete) : _selectedParametersName.Count];
				string[] results = new string[isMesures_Recepteurs ? others : 1];
				float[,] values = new float[results.Length, groups.Length];
				string[] suffix = new string[groups.Length];
				string m = LocalizationManager.CurrentLanguage == "French" ? "Mesure" : "Measure";
				string mt = LocalizationManager.CurrentLanguage == "French" ? "Mesure angle de tête" : "Head Angle Measure";

				for (int i = 0; i < groups.Length; i++)
				{
					// Columns are labelled "Mesure 1", "Mesure 2" and so on in the current
					// language; the head-angle label is used when only head-angle measures are
					// selected.
					groups[i] = isMesures_Recepteurs ? ((others == 1 && nbMesureTete > 0 ? mt : m) + " " + (i + 1)) : _selectedParametersName[i];
				}
				if (results.Length == 1)
				{
					results[0] = m + "s " + _selectedSessions[0];
				}
				// Series labels are filled from the last slot down. With both kinds the result is
				// [head-angle label, measure label]. A single series gets the measure label if any
				// plain measure was counted, otherwise the head-angle label.
				for (int i = 0; i < results.Length; i++)
				{
					results[results.Length - 1 - i] = (i == 0 && nbMesures > 0) ? m : mt;
				}
				for (int i = 0; i < results.Length; i++)
				{
					for (int j = 0; j < groups.Length; j++)
					{
						string p = isMesures_Recepteurs ? string.Empty : groups[j];

						// In measure mode the parameter name is rebuilt from row and column.
						// Example with both kinds: for column 0, i = 0 reads "Mesure 1" into row 1
						// (the measure row), and i = 1 reads "Mesure de tête 1" into row 0 (the
						// head-angle row).
						if (p == string.Empty)
						{
							if (results.Length == 2)
							{
								if (i == 0)
								{
									p = "Mesure " + (j + 1);
									Debug.Log("Add value : " + p);
								}
								else
								{
									p = "Mesure de tête " + (j + 1);
								}
							}
							else
							{
								if (nbMesures > 0)
								{
									p = "Mesure " + (j + 1);
								}
								else if (nbMesureTete > 0)
								{
									p = "Mesure de tête " + (j + 1);
								}
							}
						}
						Debug.Log("Check value : " + p);

						// Series are written in reverse row order, as their labels, so the
						// last-built series ends up in row 0.
						values[results.Length - 1 - i, j] = GetValue(_parametersLists, 0, p);
					}
				}
				_values = values;
				graphManager.CreateGraph(groups, results, values, suffix);
			}
			else
			{
				// AVD layout. Each selected family ("Pertes" or "Acuité visuelle", also matched by
				// English name) expands into six direction parameters, always in the order Haut,
				// Inclinaison Droite, Droite, Bas, Gauche, Inclinaison Gauche, the same order as
				// directions_fr below.
				if (_isAVDType)
                {

					List<string> newSelectedParametersName_Losses = new List<string>();
					List<string> newSelectedParametersName_VA = new List<string>();
					
					foreach (string sp in _selectedParametersName)
					{
						if (sp == "Losses" || sp == "Pertes")
						{
							newSelectedParametersName_Losses.Add("Perte Haut");
							newSelectedParametersName_Losses.Add("Perte Inclinaison Droite");
							newSelectedParametersName_Losses.Add("Perte Droite");
							newSelectedParametersName_Losses.Add("Perte Bas");
							newSelectedParametersName_Losses.Add("Perte Gauche");
							newSelectedParametersName_Losses.Add("Perte Inclinaison Gauche");
						}
						if (sp == "Acuité visuelle" || sp == "Visual acuity")
						{
							newSelectedParametersName_VA.Add("AV Haut");
							newSelectedParametersName_VA.Add("AV Inclinaison Droite");
							newSelectedParametersName_VA.Add("AV Droite");
							newSelectedParametersName_VA.Add("AV Bas");
							newSelectedParametersName_VA.Add("AV Gauche");
							newSelectedParametersName_VA.Add("AV Inclinaison Gauche");
						}
					}

					// Single session: the six directions are the series array passed first, and
					// the families are rows listed in reverse selection order.
					if (_selectedSessions.Count == 1)
					{
						// Gives 6 when either family or both are selected, and 0 when neither is.
						int va_losses_length = Mathf.Min(newSelectedParametersName_VA.Count, newSelectedParametersName_Losses.Count);
						if (va_losses_length == 0 && newSelectedParametersName_VA.Count != 0)
						{
							va_losses_length = newSelectedParametersName_VA.Count;
						}
						if (va_losses_length == 0 && newSelectedParametersName_Losses.Count != 0)
						{
							va_losses_length = newSelectedParametersName_Losses.Count;
						}

						string[] groups = new string[_selectedParametersName.Count];
						string[] results = new string[va_losses_length];
						float[,] values = new float[groups.Length, results.Length];
						string[] suffix = new string[results.Length];

						List<string> directions_fr = new List<string>() { "Haut", "Inclinaison Droite", "Droite", "Bas", "Gauche", "Inclinaison Gauche" };
						List<string> directions_en = new List<string>() { "Up", "Right Tilt", "Right", "Down", "Left", "Left Tilt" };

						for (int r = 0; r < results.Length; r++)
						{
							if(newSelectedParametersName_VA.Count != 0 && newSelectedParametersName_Losses.Count != 0)
							results[r] = LocalizationManager.CurrentLanguage == "French" ? "AV/Perte " + directions_fr[r] : directions_en[r] + " VA/Loss";
							else if (newSelectedParametersName_VA.Count != 0)
								results[r] = LocalizationManager.CurrentLanguage == "French" ? "AV " + directions_fr[r] : directions_en[r] +" VA";
							else
								results[r] = LocalizationManager.CurrentLanguage == "French" ? "Perte " + directions_fr[r] : directions_en[r] + " Loss";
						}

						for (int g = 0; g < groups.Length; g++)
						{
							groups[groups.Length - 1 - g] = _selectedParametersName[g];
						}

						for (int g = 0; g < groups.Length; g++)
						{
							for (int r = 0; r < results.Length; r++)
							{
								// Looks up direction r of the family at position g by French name
								// in the first session. The row is mirrored to match the reversed
								// family labels above.
								int index = _parametersLists[0].FindIndex(x => _selectedParametersName[g] == "Pertes" ? x.Name["French"] == newSelectedParametersName_Losses[r] : x.Name["French"] == newSelectedParametersName_VA[r]);
								AParameter p = _parametersLists[0][index];
								values[groups.Length - 1 - g, r] = Parse(_parametersLists, 0, index);
								suffix[r] = p.Suffix;
							}
						}
						_values = values;
						
						graphManager.CreateGraph(results, groups, values, suffix);
					}					
					else
					{
					
						// Several sessions: one row per session and family, labelled with the
						// session end date and the family name, and the six directions remain the
						// first label array.
						int va_losses_length = Mathf.Min(newSelectedParametersName_VA.Count, newSelectedParametersName_Losses.Count);
						if (va_losses_length == 0 && newSelectedParametersName_VA.Count != 0)
						{
							va_losses_length = newSelectedParametersName_VA.Count;
						}
						if (va_losses_length == 0 && newSelectedParametersName_Losses.Count != 0)
						{
							va_losses_length = newSelectedParametersName_Losses.Count;
						}

						string[] results = new string[va_losses_length];
						string[] groups = new string[_selectedSessions.Count * _selectedParametersName.Count];
						float[,] values = new float[groups.Length, results.Length];
						string[] suffix = new string[results.Length];

						List<string> directions_fr = new List<string>() { "Haut", "Inclinaison Droite", "Droite", "Bas", "Gauche", "Inclinaison Gauche" };
						List<string> directions_en = new List<string>() { "Up", "Right Tilt", "Right", "Down", "Left", "Left Tilt" };
						List<string> parametersToSearch = new List<string>();

						// parametersToSearch receives one name per family for each direction, in
						// selection order. With both families and "Pertes" ticked first, it holds
						// 12 names: ["Perte Haut", "AV Haut", "Perte Inclinaison Droite", ...].
						for (int r = 0; r < results.Length; r++)
						{
							if(newSelectedParametersName_VA.Count != 0 && newSelectedParametersName_Losses.Count != 0)
							{
								results[r] = LocalizationManager.CurrentLanguage == "French" ? "AV/Perte " + directions_fr[r] : directions_en[r] + " VA/Loss";
								parametersToSearch.Add((_selectedParametersName[0] == "Pertes" ? "Perte " : "AV ") + directions_fr[r]);
								parametersToSearch.Add((_selectedParametersName[0] == "Pertes" ? "AV " : "Perte ") + directions_fr[r]);
                            }
							else if(newSelectedParametersName_VA.Count != 0)
                            {
								results[r] = LocalizationManager.CurrentLanguage == "French" ? "AV " + directions_fr[r] : directions_en[r] + " VA";
								parametersToSearch.Add("AV " + directions_fr[r]);
							}
                            else if (newSelectedParametersName_Losses.Count != 0)
                            {
								results[r] = LocalizationManager.CurrentLanguage == "French" ? "Perte " + directions_fr[r] : directions_en[r] + " Loss";
								parametersToSearch.Add("Perte " + directions_fr[r]);
							}
						}

						// Entry g belongs to session g / familyCount and to family g %
						// familyCount, and labels are written mirrored. Example: 2 sessions and 2
						// families give 4 entries; g = 3 is session 1, second family, stored at
						// label index 0.
						for (int g = 0; g < groups.Length; g++)
						{
							string group_name = _selectedParametersName[g % _selectedParametersName.Count] == "Pertes" ? (LocalizationManager.CurrentLanguage == "French" ? "Pertes" : "Losses") : (LocalizationManager.CurrentLanguage == "French" ? "Acuité visuelle" : "Visual acuity");
							groups[groups.Length - 1 - g] = InterfaceManager.DateToString((DateTime)_selectedSessions[Mathf.FloorToInt(g/ Mathf.Max(_selectedParametersName.Count, 1))].EndDate) + (_selectedParametersName.Count > 0 ? " - " + group_name : String.Empty);
						}

						for (int g = 0; g < groups.Length; g++)
						{
							for (int r = 0; r < results.Length; r++)
							{
								// With a single family, g / 1 equals g, so both branches give the
								// same session.
								int id_session = g;
								if (_selectedParametersName.Count > 1)
								{
									id_session = Mathf.FloorToInt(g / Mathf.Max(_selectedParametersName.Count, 1));
								}
								// parametersToSearch holds each direction's names in selection
								// order, so it is indexed by r * family count + family.
								string param_name = parametersToSearch[r * _selectedParametersName.Count + g % _selectedParametersName.Count];
								values[groups.Length - 1 - g, r] = GetValue(_parametersLists, id_session, param_name);
								AParameter p = GetParameter(_parametersLists, id_session, param_name);
								if(p != null)
									suffix[r] = p.Suffix;
							}
						}
						_values = values;
						graphManager.CreateGraph(results, groups, values, suffix);
					}
				}
				else if (_isRotationType)
                {
					List<float> lefteyesOnTurn = new List<float>();
					List<float> lefteyesPostTurn = new List<float>();
					List<float> righteyesOnTurn = new List<float>();
					List<float> righteyesPostTurn = new List<float>();
					List<float> averageSpeed = new List<float>();
					List<float> rotationNumber = new List<float>();
					List<float> rotationDirection = new List<float>();
					List<float> acceleration = new List<float>();
					List<float> fixationDuration = new List<float>();
					List<float> vectionDuration = new List<float>();
					List<float> lowPhaseSpeed = new List<float>();
					List<float> nystagmusFrequency = new List<float>();
					List<float> nbTurns = new List<float>();

					// The module is found by _module as an id, and the ERI variant is chosen when
					// its name contains "ERI".
					bool ERIModule = InterfaceManager.singleton.sceneScript.GPManager.ModuleManager.Modules.Find(x => x.Id == _module).Name.Contains("ERI");

					if (_selectedSessions.Count > 0)
					{
						// ERI: each selected session that has content adds one value to each of
						// the four lists.
						if (ERIModule)
                        {
							foreach(Session session in _selectedSessions)
                            {
								var contents = session.OutputValues.SessionParametersManager.ParameterManager.Parameters.Values.ToList();
								var content = contents.Find(x => x.Name["French"] == "content");
								if (content != null)
								{
									string content_str = InterfaceManager.GetStringFromParameter(content);
									content_str = content_str.Replace(" ", string.Empty).Replace(",", ".");
									content_str = content_str.Replace("\\n", "\n");
									// ERI content is read as four '|'-separated numbers: clockwise
									// per-rotation, clockwise post-rotation, anti-clockwise
									// per-rotation, anti-clockwise post-rotation. Spaces are
									// removed first, a decimal comma becomes a point, and literal
									// "\n" escapes are turned into real newlines.
									string[] firstLine = content_str.Split('|');
									lefteyesOnTurn.Add(float.Parse(firstLine[0], CultureInfo.InvariantCulture));
									lefteyesPostTurn.Add(float.Parse(firstLine[1], CultureInfo.InvariantCulture));
									righteyesOnTurn.Add(float.Parse(firstLine[2], CultureInfo.InvariantCulture));
									righteyesPostTurn.Add(float.Parse(firstLine[3], CultureInfo.InvariantCulture));
								}
							}
						}
						else
						{
							//RotationVR

							Session session = _selectedSessions[0];
							// Non-ERI rotation reads only the first selected session. Its content
							// is a header line followed by one '|'-separated line per rotation.
							var contents = session.OutputValues.SessionParametersManager.ParameterManager.Parameters.Values.ToList();
							var content = contents.Find(x => x.Name["French"] == "content");
							if (content != null)
							{
								string content_str = InterfaceManager.GetStringFromParameter(content);
								content_str = content_str.Replace(" ", string.Empty).Replace(",", ".");
								content_str = content_str.Replace("\\n", "\n");
								string firstLineStr = content_str.Substring(0, content_str.IndexOf('\n'));
								string[] firstLine = firstLineStr.Split('|');

								// The rest of the text, starting at that newline, is split into
								// lines and each line into '|' fields. The empty first line this
								// produces is skipped by the emptiness test below.
								content_str = content_str.Substring(content_str.IndexOf('\n'));
								if (content_str.StartsWith("\n"))
								{
									content_str.Substring(1);
								}

								List<List<string>> lines = new List<List<string>>();
								string[] linesString = content_str.Split('\n');
								foreach (string line in linesString)
								{
									List<string> elements = new List<string>();
									string[] el = line.Split('|');
									foreach (string e in el)
									{
										elements.Add(e);
									}
									lines.Add(elements);
								}

								bool isFixation = firstLine[1] == "0";
								int j = 0;
								// Each non-empty line is one rotation. Field 0 is the turn count
								// and field 1 the direction ("Horaire" gives +1, anything else
								// -1). Field 2 is fixation or vection time, chosen by
								// _RotationFixationType. Fields 3 to 6 feed averageSpeed,
								// lowPhaseSpeed, nystagmusFrequency and acceleration. j counts the
								// rotations read.
								foreach (List<string> line in lines)
								{
									if (String.Join("|", line.ToArray()) != string.Empty)
									{
										nbTurns.Add(float.Parse(line[0], CultureInfo.InvariantCulture));
										rotationDirection.Add(line[1] == "Horaire" ? 1f : -1f);
										if (_RotationFixationType)
										{
											fixationDuration.Add(float.Parse(line[2], CultureInfo.InvariantCulture));
                                        }
										else
                                        {
											vectionDuration.Add(float.Parse(line[2], CultureInfo.InvariantCulture));
										}
										averageSpeed.Add(float.Parse(line[3], CultureInfo.InvariantCulture));
										lowPhaseSpeed.Add(float.Parse(line[4], CultureInfo.InvariantCulture));
										nystagmusFrequency.Add(float.Parse(line[5], CultureInfo.InvariantCulture));
										acceleration.Add(float.Parse(line[6], CultureInfo.InvariantCulture));
										j++;
									}
								}
								// rotationNumber receives a single entry: the number of rotation
								// lines in the first session.
								rotationNumber.Add(j);
							}
						}
					}
					
					
					
					// ERI chart: columns are the selected entries' current-language labels, and
					// series are sessions labelled by end date from the last slot down. Each cell
					// takes session i's value from the list that matches the column label.
					if(ERIModule)
                    {
						string[] groups = new string[_selectedParametersName.Count];
						string[] results = new string[_selectedSessions.Count];
						float[,] values = new float[results.Length, groups.Length];
						string[] suffix = new string[groups.Length];

						for (int i = 0; i < groups.Length; i++)
						{
							// _commonsLists maps each French selection name back to its
							// current-language label, which is why the switch below lists both
							// French and English labels.
							groups[i] = _commonsLists.Find(x => x.Name["French"] == _selectedParametersName[i]).Name[LocalizationManager.CurrentLanguage];
						}
						for (int i = 0; i < results.Length; i++)
						{
							results[results.Length - 1 - i] = InterfaceManager.DateToString((DateTime)_selectedSessions[i].EndDate);
						}
						for (int i = 0; i < results.Length; i++)
						{
							for (int j = 0; j < groups.Length; j++)
							{
								// A value missing for session i stays 0.
								float o = 0;
								switch (groups[j])
								{
									case "Nystagmus per rotation horaire":
									case "Nystagmus per rotation clockwise":
										if (lefteyesOnTurn.Count > i)
										{
											o = lefteyesOnTurn[i];
										}
										break;
									case "Nystagmus post rotation horaire":
									case "Nystagmus post rotation clockwise":
										if (lefteyesPostTurn.Count > i)
										{
											o = lefteyesPostTurn[i];
										}
										break;
									case "Nystagmus per rotation anti-horaire":
									case "Nystagmus per rotation counterclockwise":
										if (righteyesOnTurn.Count > i)
										{
											o = righteyesOnTurn[i];
										}
										break;
									case "Nystagmus post rotation anti-horaire":
									case "Nystagmus post rotation counterclockwise":
										if (righteyesPostTurn.Count > i)
										{
											o = righteyesPostTurn[i];
										}
										break;
									default:
										break;
								}
								values[results.Length - 1 - i, j] = o;
							}
						}
						graphManager.CreateGraph(groups, results, values, suffix);
					}
					else
					{
						// Non-ERI chart: one series per rotation read, labelled "Rotation 0",
						// "Rotation 1" and so on from the last slot down, and one column per
						// selected entry. Without content there are no series.
						float max = rotationNumber.Count > 0 ? Mathf.Max(rotationNumber.ToArray()) : 0;
						
						string[] groups = new string[_selectedParametersName.Count];
						string[] results = new string[(int)max];
						
						float[,] values = new float[results.Length, groups.Length];
						string[] suffix = new string[groups.Length];

						for (int i = 0; i < groups.Length; i++)
						{
							groups[i] = _commonsLists.Find(x => x.Name["French"] == _selectedParametersName[i]).Name[LocalizationManager.CurrentLanguage];
						}
						for (int i = 0; i < results.Length; i++)
						{
							results[results.Length - 1 - i] = "Rotation " + i;
						}

						for (int i = 0; i < results.Length; i++)
						{
							for (int j = 0; j < groups.Length; j++)
							{
								float o = 0;
								// Every value of rotation i is multiplied by that rotation's
								// direction. Example: an average speed of 2.5 on a rotation not
								// marked "Horaire" is stored as -2.5. Each suffix starts with
								// "[ABS]", followed by the unit where there is one.
								float rds = rotationDirection[i];
								Debug.Log("Group : " + results[i] + " (Sens de rotation)  : " + rds);
								suffix[j] = "[ABS]";
								switch (groups[j])
								{
									case "Vitesse moyenne":
									case "Average speed":
										if (averageSpeed.Count > i)
										{
											o = averageSpeed[i];
										}
										suffix[j] = "[ABS] m/s";
										break;
									case "Nombre de tours":
									case "Rotation number":
										if (nbTurns.Count > i)
										{
											o = nbTurns[i];
										}
										
										break;
									case "Sens de rotation":
									case "Rotation direction":
										if (rotationDirection.Count > i)
										{
											// The direction column stores 1 before the
											// multiplication, so it ends up as +1 or -1.
											o = 1f;
										}
										break;
									case "Accélération maximum":
									case "Maximum acceleration":
										
										if (acceleration.Count > i)
										{
											o = acceleration[i];
										}
										
										suffix[j] = "[ABS] m/s²";
										break;
									case "Temps de fixation":
									case "Fixation duration":
										if (fixationDuration.Count > i)
										{
											o = fixationDuration[i];
										}
										suffix[j] = "[ABS] s";
										break;
									case "Temps de vection":
									case "Vection duration":
										if (vectionDuration.Count > i)
										{
											o = vectionDuration[i];
										}
										suffix[j] = "[ABS] s";
										break;
									case "Vitesse de phase lente":
									case "Low-phase speed":
										if (lowPhaseSpeed.Count > i)
										{
											o = lowPhaseSpeed[i];
										}
										suffix[j] = "[ABS] m/s";
										break;
									case "Fréquence nystagmus":
									case "Nystagmus frequency":
										if (nystagmusFrequency.Count > i)
										{
											o = nystagmusFrequency[i];
										}
										suffix[j] = "[ABS] Hz";
										break;
									default:
										break;
								}
								values[results.Length - 1 - i, j] = o * rds;
								
							}
						}
						graphManager.CreateGraph(groups, results, values, suffix);
					}
					
				}
				else if (_isAmplitudeType)
				{
					// Amplitude layout. "Amplitudes" expands into six movement names. "Seuil de
					// douleurs" expands into the same six names with " (Douleur)" appended. Both
					// follow the fixed direction order of directions_fr below.
					Debug.Log("Amplitude Type");

					List<string> newSelectedParametersName_Amplitudes = new List<string>();
					List<string> newSelectedParametersName_Pains = new List<string>();

					foreach (string sp in _selectedParametersName)
					{
						if (sp == "Amplitudes" )
						{
							newSelectedParametersName_Amplitudes.Add("Flexion");
							newSelectedParametersName_Amplitudes.Add("Rotation Droite");
							newSelectedParametersName_Amplitudes.Add("Inclinaison Droite");
							newSelectedParametersName_Amplitudes.Add("Extension");
							newSelectedParametersName_Amplitudes.Add("Inclinaison Gauche");
							newSelectedParametersName_Amplitudes.Add("Rotation Gauche");
						}
						if (sp == "Seuil de douleurs" || sp == "Pain threshold")
                        {
							newSelectedParametersName_Pains.Add("Flexion (Douleur)");
							newSelectedParametersName_Pains.Add("Rotation Droite (Douleur)");
							newSelectedParametersName_Pains.Add("Inclinaison Droite (Douleur)");
							newSelectedParametersName_Pains.Add("Extension (Douleur)");
							newSelectedParametersName_Pains.Add("Inclinaison Gauche (Douleur)");
							newSelectedParametersName_Pains.Add("Rotation Gauche (Douleur)");
						}
					}

					// Single session on a RADAR graph: six direction series and one row per
					// selected family, in selection order, not reversed.
					if (_selectedSessions.Count == 1 && graphManager.type == AModule.GraphType.RADAR)
					{
						int pains_amplitudes_length = Mathf.Min(newSelectedParametersName_Amplitudes.Count, newSelectedParametersName_Pains.Count);
						if (pains_amplitudes_length == 0 &&  newSelectedParametersName_Amplitudes.Count != 0)
						{
							pains_amplitudes_length = newSelectedParametersName_Amplitudes.Count;
						}
						if (pains_amplitudes_length == 0 && newSelectedParametersName_Pains.Count != 0)
						{
							pains_amplitudes_length = newSelectedParametersName_Pains.Count;
						}

						string[] results = new string[pains_amplitudes_length];
						string[] groups = new string[_selectedParametersName.Count];
						float[,] values = new float[groups.Length, results.Length];
						string[] suffix = new string[results.Length];

						List<string> directions_fr = new List<string>() { "Flexion", "Rotation Droite", "Inclinaison Droite", "Extension", "Inclinaison Gauche", "Rotation Gauche" };
						List<string> directions_en =  new List<string>() { "Flexion", "Right Rotation", "Right Inclinaison", "Extension", "Left Inclinaison", "Left Rotation" };

						for (int r = 0; r < results.Length; r++)
						{
							if(newSelectedParametersName_Amplitudes.Count != 0 && newSelectedParametersName_Pains.Count != 0)
							results[r] = LocalizationManager.CurrentLanguage == "French" ? "Amplitudes/Pains " + directions_fr[r] : directions_en[r] + " Amplitudes/Pains";
							else if (newSelectedParametersName_Amplitudes.Count != 0)
								results[r] = LocalizationManager.CurrentLanguage == "French" ? "Amplitudes " + directions_fr[r] : directions_en[r] + " Amplitudes";
							else
								results[r] = LocalizationManager.CurrentLanguage == "French" ? directions_fr[r] + " (Douleur)" : directions_en[r] + " (Pain)";
						}
						
						for (int g = 0; g < groups.Length; g++)
						{
							groups[g] = _selectedParametersName[g];
						}

						for (int g = 0; g < groups.Length; g++)
						{
							for (int r = 0; r < results.Length; r++)
							{
								// Here values[g, r] is family g, direction r, read from the first
								// session by French name.
								int index = _parametersLists[0].FindIndex(x => groups[g] == "Amplitudes" ? x.Name["French"] == newSelectedParametersName_Amplitudes[r] : x.Name["French"] == newSelectedParametersName_Pains[r]);
								AParameter p = _parametersLists[0][index];
								values[g, r] = Parse(_parametersLists, 0, index);
								suffix[r] = p.Suffix;
							}
						}
						_values = values;

						graphManager.CreateGraph(results, groups, values, suffix);
					}
					else
                    {
						List<string> directions_fr = new List<string>() { "Flexion", "Rotation Droite", "Inclinaison Droite", "Extension", "Inclinaison Gauche", "Rotation Gauche" };
						List<string> directions_en = new List<string>() { "Flexion", "Right Rotation", "Right Inclinaison", "Extension", "Left Inclinaison", "Left Rotation" };

						// Otherwise, with two families selected, each session becomes one row, and
						// the series are twelve names: six amplitudes followed by six pain
						// thresholds.
						int pains_amplitudes_length = 0;
						//if selected parameter count is 2 then pains area mode that means an area will be display between amplitude and pains
						if (_selectedParametersName.Count == 2)
						{
							pains_amplitudes_length = newSelectedParametersName_Amplitudes.Count + newSelectedParametersName_Pains.Count;
							directions_fr = new List<string>() { "Flexion", "Rotation Droite", "Inclinaison Droite", "Extension", "Inclinaison Gauche", "Rotation Gauche",
							"Flexion (Douleur)", "Rotation Droite (Douleur)", "Inclinaison Droite (Douleur)", "Extension (Douleur)", "Inclinaison Gauche (Douleur)", "Rotation Gauche (Douleur)"};
							directions_en = new List<string>() { "Flexion", "Right Rotation", "Right Inclinaison", "Extension", "Left Inclinaison", "Left Rotation", 
							"Flexion (Pain)", "Right Rotation (Pain)", "Right Inclinaison (Pain)", "Extension (Pain)", "Left Inclinaison (Pain)", "Left Rotation (Pain)"};
						}
						else
                        {
							// With one family, Min gives 0, and the checks below raise it to 6.
							pains_amplitudes_length = Mathf.Min(newSelectedParametersName_Amplitudes.Count, newSelectedParametersName_Pains.Count);
							directions_fr = new List<string>() { "Flexion", "Rotation Droite", "Inclinaison Droite", "Extension", "Inclinaison Gauche", "Rotation Gauche"};
							directions_en = new List<string>() { "Flexion", "Right Rotation", "Right Inclinaison", "Extension", "Left Inclinaison", "Left Rotation" };
						}

						if (pains_amplitudes_length == 0 && newSelectedParametersName_Amplitudes.Count != 0)
						{
							pains_amplitudes_length = newSelectedParametersName_Amplitudes.Count;
						}
						if (pains_amplitudes_length == 0 && newSelectedParametersName_Pains.Count != 0)
						{
							pains_amplitudes_length = newSelectedParametersName_Pains.Count;
						}
						
						string[] results = new string[pains_amplitudes_length];
						
						// One row per session in two-family mode; otherwise sessions times
						// families, which with one family is just the session count.
						string[] groups = new string[(_selectedParametersName.Count == 2) ? _selectedSessions.Count : (_selectedSessions.Count * _selectedParametersName.Count)] ;
						
						float[,] values = new float[groups.Length, results.Length];
						string[] suffix = new string[results.Length];
						
						List<string> parametersToSearch = new List<string>();

						if (_selectedParametersName.Count == 2)
						{
							for (int r = 0; r < results.Length; r++)
							{
								results[r] = LocalizationManager.CurrentLanguage == "French" ? directions_fr[r] : directions_en[r];
								parametersToSearch.Add(directions_fr[r]);
							}
						}
						else
						{
							for (int r = 0; r < results.Length; r++)
							{
								if (newSelectedParametersName_Amplitudes.Count != 0 && newSelectedParametersName_Pains.Count != 0)
								{
									results[r] = LocalizationManager.CurrentLanguage == "French" ? "Amplitude/Douleur " + directions_fr[r] : directions_en[r] +" Amplitude/Pain";
									parametersToSearch.Add(directions_fr[r]);
									parametersToSearch.Add(directions_fr[r] + " (Douleur)");
								}
								else if (newSelectedParametersName_Amplitudes.Count != 0)
								{
									results[r] = LocalizationManager.CurrentLanguage == "French" ? "Amplitude " + directions_fr[r] : directions_en[r] + " Amplitude";
									parametersToSearch.Add(directions_fr[r]);
								}
								else
								{
									results[r] = LocalizationManager.CurrentLanguage == "French" ? directions_fr[r] + " (Douleur)" : directions_en[r] + " (Pain)";
									parametersToSearch.Add(directions_fr[r] + " (Douleur)");
								}
							}
						}

						// Labels combine the end date of session g / familyCount with the family
						// name of g % familyCount, written from the last slot down.
						for (int g = 0; g < groups.Length; g++)
						{
							string group_name = _selectedParametersName[g % _selectedParametersName.Count] == "Amplitudes" ? (LocalizationManager.CurrentLanguage == "French" ? "Amplitudes" : "Amplitudes") : (LocalizationManager.CurrentLanguage == "French" ? "Seuil de douleurs" : "Pain threshold");
							groups[groups.Length - 1 - g] = InterfaceManager.DateToString((DateTime)_selectedSessions[Mathf.FloorToInt(g / Mathf.Max(_selectedParametersName.Count, 1))].EndDate) + (_selectedParametersName.Count > 0 ? " - " + group_name : String.Empty);
						}
						for (int g = 0; g < groups.Length; g++)
						{
							for (int r = 0; r < results.Length; r++)
							{
								string param_name;
								int id_session = g;
								// Two-family mode reads all twelve names from session g. Otherwise
								// the index follows the AVD layout, r * familyCount + g %
								// familyCount.
								if (_selectedParametersName.Count == 2)
								{
									param_name = parametersToSearch[r];
									values[groups.Length - 1 - g, r] = GetValue(_parametersLists, id_session, param_name);
									Debug.Log("Value [" + id_session + "][" + results[r] + "] : " + values[groups.Length - 1 - g, r]);
								}
								else
								{
									if (_selectedParametersName.Count > 1)
									{
										id_session = Mathf.FloorToInt(g / Mathf.Max(_selectedParametersName.Count, 1));
									}
									param_name = parametersToSearch[r * _selectedParametersName.Count + g % _selectedParametersName.Count];

									values[groups.Length - 1 - g, r] = GetValue(_parametersLists, id_session, param_name);
									Debug.Log("Value [" + id_session + "][" + results[r] + "] : " + values[groups.Length - 1 - g, r]);
								}
								AParameter p = GetParameter(_parametersLists, id_session, param_name);
								if (p != null)
									suffix[r] = p.Suffix;
							}
						}
						_values = values;
						graphManager.CreateGraph(results, groups, values, suffix);
					}
				}
                else
				{
					// Default layout: one column per selected parameter and one series per
					// session. Series labels are end dates filled from the last slot down, so
					// session 0 lands in the last row.
					string[] groups = new string[_selectedParametersName.Count];
					string[] results = new string[_selectedSessions.Count];
					float[,] values = new float[_selectedSessions.Count, _selectedParametersName.Count];
					string[] suffix = new string[groups.Length];
					// Column labels are the visible text of the toggle whose GameObject has that
					// French name, and a label stays null if no child matches. Toggles destroyed
					// this frame are still children, but the new toggles are appended after them
					// and so overwrite their match.
					for (int i = 0;i < groups.Length;i++) {
						foreach (Transform child in InterfaceManager.singleton.graph_parametersContent.transform)
						{
							if (child.gameObject.name == _selectedParametersName[i])
							{
								groups[i] = child.GetChild(0).gameObject.GetComponent<TextMeshProUGUI>().text;
							}
						}
					}
					for (int i = 0; i < results.Length; i++)
					{
						results[results.Length - 1 - i] = InterfaceManager.DateToString((DateTime)_selectedSessions[i].EndDate);
					}
					for (int i = 0; i < results.Length; i++)
					{
						for (int j = 0; j < groups.Length; j++)
						{
							// A parameter missing from session i shows -1. A column's suffix comes
							// from the last session that has that parameter.
							values[results.Length - 1 - i, j] = GetValue(_parametersLists, i, _selectedParametersName[j]);
							AParameter p = GetParameter(_parametersLists, i, _selectedParametersName[j]);
							if(p != null)
								suffix[j] = p.Suffix;
						}
					}
					_values = values;
					graphManager.CreateGraph(groups, results, values, suffix);
				}
			}
		}

		/// <summary>
		/// Returns the stored matrix itself, not a copy; it is null until a layout has stored one.
		/// </summary>
		public float[,] GetValues()
        {
			return _values;
        }

		/// <summary>
		/// Values are looked up by the parameter's French name in the given session's own list, so
		/// sessions may list their parameters in any order.
		/// </summary>
		float GetValue(List<List<AParameter>> list, int session, string parameter)
		{
			int index = list[session].FindIndex(x => x.Name["French"] == parameter);
			Debug.Log("Get value " + session + " " + parameter + " -> " + index +"(" + string.Join(";",_parametersName.ToArray()));
			// -1 marks a missing name, the same value Parse returns for unreadable content.
			if (index == -1)
			{
				Debug.Log("Error GetValue " + parameter + " not found!");
				return -1;
			}
			return Parse(list, session, index);
		}

		/// <summary>
		/// Uses the same French-name lookup as GetValue but returns the parameter itself, or null
		/// when it is absent; the layouts use it for suffixes.
		/// </summary>
		AParameter GetParameter(List<List<AParameter>> list, int session, string parameter)
		{
			int index = list[session].FindIndex(x => x.Name["French"] == parameter);
			if (index == -1)
			{
				return null;
			}
			return list[session][index];
		}

		/// <summary>
		/// Turns a stored Content into a float. It returns -1 when the session or index is at or
		/// past the list size, when the entry or its content is null, or when the text does not
		/// parse. A JObject content is read first as a dropdown (the selected option's text) and
		/// otherwise as a slider (its DefaultValue).
		/// </summary>
		float Parse(List<List<AParameter>> list, int session, int indexOfParameter)
		{
			if (list == null || list.Count <= session || list[session].Count <= indexOfParameter || list[session][indexOfParameter] == null || list[session][indexOfParameter].Content == null)
			{
				return -1;
			}
			// The raw Content's ToString is the text used when the JObject cases below do not
			// apply.
			string strValue = list[session][indexOfParameter].Content.ToString();
            if (list[session][indexOfParameter].Content is JObject)
            {
                JObject jObject = list[session][indexOfParameter].Content as JObject;
                if (jObject != null)
                {
					SliderInfo sliderInfo = jObject.ToObject<SliderInfo>();
					var dropdownInfo = jObject.ToObject<DropdownInfo>();
					// The same JObject is converted to both types. The dropdown reading wins
					// whenever its selected index lies within Options.
					if (dropdownInfo != null && dropdownInfo != new DropdownInfo() && dropdownInfo.Options != null && dropdownInfo.IndexSelected >= 0 && dropdownInfo.IndexSelected < dropdownInfo.Options.Count)
					{
						strValue = dropdownInfo.Options[dropdownInfo.IndexSelected];
					}
					else if (sliderInfo != null && sliderInfo != new SliderInfo())
					{
						strValue = sliderInfo.DefaultValue.ToString();
					}
				}
			}
			try
			{
				// Everything from the first '%' onward is cut, so "45%" parses as 45 and "3,5 %"
				// becomes "3,5 ", which parses below as 3.5.
				if (strValue.Contains('%'))
				{
					strValue = strValue.Substring(0, strValue.IndexOf('%'));
				}
				// A "Time:" prefix, in any case, is followed by an integer: "Time:30" gives 30,
				// while "Time:12.5" fails int.Parse and the catch returns -1.
				if (strValue.StartsWith("Time:", true, null))
                {
					strValue = strValue.Substring("Time:".Length);
					return int.Parse(strValue);
				}
                // A comma or a dot is read as the decimal separator, whatever the machine's culture.
                return float.Parse(strValue.Replace(",", "."), CultureInfo.InvariantCulture);
			}
			catch (System.Exception)
			{
				// Text that is not a number gives -1, the same marker as missing data.
				return -1;
			}
		}

        /// <summary>
        /// Returns the live selection list itself, so any change the caller makes alters the
        /// selection.
        /// </summary>
        public List<string> getActiveParameters()
        {
			return _selectedParametersName;
        }
		/// <summary>
		/// Maps each selected French name to its current-language label through the first session's
		/// parameters. Names missing from that list are left out, so the result can be shorter than
		/// the selection.
		/// </summary>
		public List<string> getActiveParametersName()
		{
			List<string> ret = new List<string>();
			foreach(string sp in _selectedParametersName)
            {
				foreach(AParameter ap in _parametersLists[0])
                {
					if(ap.Name["French"] == sp)
                    {
						ret.Add(ap.Name[LocalizationManager.CurrentLanguage]);
						break;
                    }
                }
            }
			return ret;
		}
    }
}
