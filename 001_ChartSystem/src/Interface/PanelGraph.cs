/*
 * Drives a chart panel that slides between a normal and a full-screen anchor layout and keeps its
 * chart type in step with the module selected in the chart panel script. Each frame, Update
 * advances or rewinds a 0-to-1 transition value, lerps the anchors and the arrow image from it,
 * and then, when the selected module object changes, looks the module up by the object's name and
 * refills the type dropdown. After that it passes the chosen graph type, or UNKNOWN when there is
 * no usable module, to the graph manager. ToggleFullScreen only flips the target state, and Update
 * performs the animation.
 */
using I2.Loc;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Interface
{
	public class PanelGraph : MonoBehaviour
	{
		/// <summary>
		/// Anchors used when the transition is 0; the two _Full fields below are the anchors used
		/// at 1.
		/// </summary>
		public Vector2 anchorMin;
		public Vector2 anchorMax;

		public Vector2 anchorMin_Full;
		public Vector2 anchorMax_Full;

		public bool fullscreen;

		RectTransform _recttransform;

		public RectTransform image;

		/// <summary>
		/// Animation progress between the normal layout (0) and full screen (1), always clamped to
		/// that range.
		/// </summary>
		float _transition;

	    public Dropdown dropdown_types;

	    public GraphManager graphManager;

	    public ChartPanelScript chartPanelScript;

	    AModule _currentModule;

		// Use this for initialization
		void Start ()
		{
			_recttransform = GetComponent<RectTransform>();
			_transition = 0;
		}
		
		// Update is called once per frame
		void Update ()
		{
			// At 5 units per second, a full slide from 0 to 1 takes about 0.2 s; with a 0.05 s
			// frame the value moves by 0.25.
			if (fullscreen == true && _transition < 1)
				_transition += Time.deltaTime * 5;

			if (fullscreen == false && _transition > 0)
				_transition -= Time.deltaTime * 5;

			_transition = Mathf.Clamp(_transition, 0f, 1f);

			_recttransform.anchorMin = Vector2.Lerp(anchorMin, anchorMin_Full, _transition);
			_recttransform.anchorMax = Vector2.Lerp(anchorMax, anchorMax_Full, _transition);

			// The image turns from 90 degrees in the normal layout to -90 in full screen, so at
			// 0.5 it sits at 0.
			image.localEulerAngles = Vector3.forward * Mathf.Lerp(90, -90, _transition);

	        if (chartPanelScript.CurrentModuleGO != null)
	        {
	            // The module is looked up and the dropdown rebuilt only when the selected object's
	            // name differs from the cached module's Id. When no module matches, the cache
	            // stays null and the lookup runs again on the next frame.
	            if (_currentModule == null || _currentModule.Id != chartPanelScript.CurrentModuleGO.name)
	            {
	                _currentModule = InterfaceManager.singleton.sceneScript.GPManager.ModuleManager.Modules.Find(x => x.Id == chartPanelScript.CurrentModuleGO.name);

	                if (_currentModule != null)
	                {
	                    List<string> options = new List<string>();
	                    dropdown_types.ClearOptions();

	                    // Each graph type gets a label in French or in English, chosen from the
	                    // current localization language.
	                    foreach (AModule.GraphType type in _currentModule.GraphTypes)
	                    {
	                        switch (type)
	                        {
	                            case AModule.GraphType.HISTOGRAM:
	                                options.Add(LocalizationManager.CurrentLanguage == "French" ? "HISTOGRAMME" : "HISTOGRAM");
	                                break;

	                            case AModule.GraphType.LINECHART:
	                                options.Add(LocalizationManager.CurrentLanguage == "French" ? "LIGNES" : "LINE CHART");
	                                break;

	                            case AModule.GraphType.PIE:
	                                options.Add(LocalizationManager.CurrentLanguage == "French" ? "CIRCULAIRE" : "PIE");
	                                break;

	                            case AModule.GraphType.RADAR:
	                                options.Add(LocalizationManager.CurrentLanguage == "French" ? "RADAR" : "RADAR");
	                                break;

	                            case AModule.GraphType.UNKNOWN:
	                                options.Add(LocalizationManager.CurrentLanguage == "French" ? "UNKNOWN" : "UNKNOWN");
	                                break;

	                            case AModule.GraphType.VVSCHART:
	                                options.Add(LocalizationManager.CurrentLanguage == "French" ? "GRAPH VVS" : "VVS CHART");
	                                break;

	                            default:
	                                break;
	                        }
	                    }

	                    dropdown_types.AddOptions(options);
	                }
	            }

	            // The type is pushed to the graph manager every frame. A dropdown value beyond the
	            // module's type list falls back to the first type.
	            if (_currentModule != null && _currentModule.GraphTypes.Count > 0)
	            {
	                dropdown_types.interactable = true;

	                if (dropdown_types.value < _currentModule.GraphTypes.Count)
	                {
	                    graphManager.SetType(_currentModule.GraphTypes[dropdown_types.value]);
	                }
	                else
	                {
	                    graphManager.SetType(_currentModule.GraphTypes[0]);
	                }
	            }
	            else
	            {
	                graphManager.SetType(AModule.GraphType.UNKNOWN);
	                dropdown_types.interactable = false;
	            }
	        }
	        else
	        {
	            graphManager.SetType(AModule.GraphType.UNKNOWN);
	            dropdown_types.interactable = false;
	        }
	    }

		/// <summary>
		/// The state flips only once the animation has settled at 0 or 1, so a click during a slide
		/// is ignored.
		/// </summary>
		public void ToggleFullScreen()
		{
			if ((fullscreen == true && _transition == 1) || (fullscreen == false && _transition == 0))
				fullscreen = !fullscreen;
		}
	}
}
