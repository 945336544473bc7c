/*
 * Collects the current session's parameters and lets the user save them as a named user template
 * under one or more of the module's pathology codes. Open merges input and output parameters into
 * a three-column table, normalizes the module's pathology codes and builds one toggle per code.
 * Validate picks a fresh index above every index in use in the base and user template folders,
 * then writes one JSON file per checked code, named module id, index and code. Each file stores
 * either the session's inputs or, for parameters also found in the outputs, their output values.
 */
using I2.Loc;
using Interface;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class NewSaveAsTemplate : MonoBehaviour
{
    public Transform content_params;
    public GameObject template_params;
    public GameObject template_paramsDropdown;

    public Transform content_tree;
    public GameObject template_tree;

	public InputField inputFieldName;

    public Toggle useInputParameters;

	public RectTransform panelArborecenceContainer;

	AModule _module;
	Session _session;
	/// <summary>
	/// Maps each pathology hash code to its toggle. Open rebuilds it, and Validate saves one file
	/// for each entry that is switched on.
	/// </summary>
	public Dictionary<string, Toggle> _togglePairs = new Dictionary<string, Toggle>();

	/// <summary>
	/// One row of the table. GetInput and GetOutput fall back to the other column when their own
	/// column is empty.
	/// </summary>
	public class ParameterElement
	{
		public string Name;
		public string Input;
		public string Output;
		
		public string GetName()
		{
			return Name;
		}

		public string GetInput()
		{
			return Input == string.Empty ? Output : Input;
		}

		public string GetOutput()
		{
			return Output == string.Empty ? Input : Output;
		}
	}

	public void Open()
	{
		Open(InterfaceManager.GetGPManager().CurrentSession);
	}

	public void Open(Session session)
	{
		inputFieldName.text = LocalizationManager.CurrentLanguage == "French" ? "Nouveau protocole" : "New protocol";

		_session = session;
		_module = InterfaceManager.GetGPManager().ModuleManager.Modules.Find(x => x.Id == session.SelectedModuleID);

		List<string> nestedParameters = new List<string>();

		// Both loops stop at index 1, keeping child 0 of each container.
		for (int i = content_params.childCount - 1; i > 0; i--)
		{
			Destroy(content_params.GetChild(i).gameObject);
		}
		
		for (int i = content_tree.childCount - 1; i > 0; i--)
		{
			Destroy(content_tree.GetChild(i).gameObject);
		}

		List<ParameterElement> parametersList = new List<ParameterElement>();
		foreach (AParameter parameter in session.InputValues.SessionParametersManager.ParameterManager.Parameters.Values)
		{
			parametersList.Add(new ParameterElement { Name = parameter.Name[LocalizationManager.CurrentLanguage], Input = InterfaceManager.GetStringFromParameter(parameter), Output = InterfaceManager.GetStringFromParameter(parameter) });
		}

		// Result parameters are left out. An output whose localized name matches an input only
		// updates that row's output column, and any other output is added as a new row.
		foreach (AParameter parameter in session.OutputValues.SessionParametersManager.ParameterManager.Parameters.Values)
		{
			if (parameter.ParamType != AParameter.Type.RESULTPARAMETER)
			{
				ParameterElement param = parametersList.Find(x => x.Name == parameter.Name[LocalizationManager.CurrentLanguage]);

				if (param == null)
					parametersList.Add(new ParameterElement { Name = parameter.Name[LocalizationManager.CurrentLanguage], Input = InterfaceManager.GetStringFromParameter(parameter), Output = InterfaceManager.GetStringFromParameter(parameter) });
				else
					param.Output = InterfaceManager.GetStringFromParameter(parameter);
			}
		}

		foreach (ParameterElement param in parametersList)
		{
			GameObject item = Instantiate(template_params, content_params);

			item.transform.Find("Name/Text").GetComponent<Text>().text = param.Name;
			item.transform.Find("Input/Text").GetComponent<Text>().text = param.Input;
			item.transform.Find("Output/Text").GetComponent<Text>().text = param.Output;
		}
		
		Debug.Log("<color=#ff8844>PathologyHashCodeList : \n" + string.Join("\n", _module.PathologyHashCodeList.ToArray()) + "</color>");

		// Each code is rebuilt from its parsed elements, so the toggle keys and the saved file
		// names use the normalized form.
		CheckPathologyHashCodes(_module);

		Debug.Log("<color=#008800>PathologyHashCodeList : \n" + string.Join("\n", _module.PathologyHashCodeList.ToArray()) + "</color>");

		// Each tree row gets 48 units of height, and the container is capped at 5 rows (240); 2
		// codes give 96.
		panelArborecenceContainer.sizeDelta = new Vector2(panelArborecenceContainer.sizeDelta.x, 48 * Mathf.Min(5, _module.PathologyHashCodeList.Count));

		foreach (KeyValuePair<string, Toggle> pair in _togglePairs)
		{
			Destroy(pair.Value.gameObject);
		}
		_togglePairs.Clear();

		foreach (string node in _module.PathologyHashCodeList)
		{
			string[] levels = node.Split('.');
			
			for (int i = 0; i < levels.Length; i++)
			{
				levels[i] = GetTranslation(levels[i]);
			}

			GameObject item = Instantiate(template_tree, content_tree);
			item.transform.Find("Label").GetComponent<Text>().text = string.Join(" > ", levels);
			// The key is the code as stored. The dictionary's Add throws if the same code appears
			// twice in the list.
			_togglePairs.Add(node, item.GetComponent<Toggle>());
		}

		gameObject.SetActive(true);
	}

	void CheckPathologyHashCodes(AModule module)
	{
		for (int i = 0; i < module.PathologyHashCodeList.Count; i++)
		{
			ModulePathologies.SessionType type; ModulePathologies.SessionType.Category category; ModulePathologies.SessionType.Category.Pathology pathology; ModulePathologies.SessionType.Category.Pathology.Work work; ModulePathologies.SessionType.Category.Pathology.Work.BodyRegion bodyRegion;

			ModulePathologies.GetElementsByHashCode(module.PathologyHashCodeList[i], out type, out category, out pathology, out work, out bodyRegion);
			
			module.PathologyHashCodeList[i] = ModulePathologies.GetPathologieHashCode(type, category, pathology, work, bodyRegion);
		}
	}

	string GetTranslation(string term)
	{
		// A term missing from the localization list is logged and shown as it is.
		if (LocalizationManager.GetTermsList().Contains(term))
		{
			return LocalizationManager.GetTermTranslation(term);
		}
		else
		{
			Debug.LogError("Not translated term : " + term);
			return term;
		}
	}

	public void Validate()
	{
		if (inputFieldName.text == string.Empty)
		{
			return;
		}

		string templatesDirectory = InterfaceManager.singleton.GPDataFolderPath + "/Templates";
		string userTemplateDirectory = InterfaceManager.singleton.GPDataFolderPath + "/UserTemplates";

		// The second underscore field of each file name is taken as its index. Base templates
		// named with a double underscore yield an empty field, which counts as 0 below.
		List<string> templatesIndexes = new DirectoryInfo(templatesDirectory).GetFiles(_module.Id + "*.json").Select(x => x.Name.Split('_')[1]).ToList();
		List<string> userTemplatesIndexesTemp = new DirectoryInfo(userTemplateDirectory).GetFiles(_module.Id + "*.json").Select(x => x.Name.Split('_')[1]).ToList();
		List<string> userTemplatesIndexes = new List<string>();

		foreach (string index in templatesIndexes)
		{
			if (!userTemplatesIndexes.Contains(index))
				userTemplatesIndexes.Add(index);
		}

		foreach (string index in userTemplatesIndexesTemp)
		{
			if (!userTemplatesIndexes.Contains(index))
				userTemplatesIndexes.Add(index);
		}

		// The new index follows the highest one in use; with indexes 0,1,2 it is 3, and with 0,2
		// (one protocol removed) it is 3 as well.
		int index_new = userTemplatesIndexes.Select(x => int.TryParse(x, out int index) ? index + 1 : 0).DefaultIfEmpty(0).Max();

		// Every checked pathology gets its own file, and all of them share the same new index.
		// With no toggle on, nothing is written.
		foreach (KeyValuePair<string, Toggle> pair in _togglePairs.Where(x => x.Value.isOn))
		{
			string templateName = "[MODULEID]_[INDEX]_[HASHCODE].json";
			templateName = templateName.Replace("[MODULEID]", _module.Id);
			templateName = templateName.Replace("[HASHCODE]", pair.Key);
			templateName = templateName.Replace("[INDEX]", index_new.ToString());
			templateName = templateName.Replace("[NAMEFR]", inputFieldName.text);
			templateName = templateName.Replace("[NAMEEN]", inputFieldName.text);

			SaveAsTemplate(_session, templateName, inputFieldName.text, useInputParameters.isOn);
		}
	}

	void SaveAsTemplate(Session session, string completeTemplateName, string templateName, bool saveInputs = true)
	{
		// Each input key is written with its output value when the outputs hold that key, and with
		// its input value otherwise.
		AModule module = InterfaceManager.GetGPManager().ModuleManager.Modules.Find(x => x.Id == session.SelectedModuleID);

		SettingsManager settingManager = new SettingsManager();
		foreach (KeyValuePair<string, AParameter> pair in session.InputValues.SessionParametersManager.ParameterManager.Parameters)
		{
			if (session.OutputValues.SessionParametersManager.ParameterManager.Parameters.ContainsKey(pair.Key))
			{
				settingManager.SessionParametersManager.AddParameter(pair.Key, session.OutputValues.SessionParametersManager.ParameterManager.Parameters[pair.Key]);
			}
			else
			{
				Debug.LogWarning("Add input value for " + pair.Key);
				settingManager.SessionParametersManager.AddParameter(pair.Key, pair.Value);
			}
		}

		string userTemplateDirectory = InterfaceManager.singleton.GPDataFolderPath + "/UserTemplates";

		if (!Directory.Exists(userTemplateDirectory))
		{
			Directory.CreateDirectory(userTemplateDirectory);
		}

		// The template records the current patient's id, or an empty string when no patient is
		// loaded. saveInputs chooses between the raw inputs and the merged set built above.
		CommunicationSettings newCommunicationSettings = new CommunicationSettings(module.Name, InterfaceManager.GetGPManager().CurrentPatient != null ? InterfaceManager.GetGPManager().CurrentPatient.Id.Clone() as string : string.Empty, saveInputs ? session.InputValues : settingManager);

		// One name typed by the user is stored as both the French and the English display name.
		newCommunicationSettings.templateNameFR = templateName;
		newCommunicationSettings.templateNameEN = templateName;

		CommunicationManager.ExportClass(userTemplateDirectory + "/" + completeTemplateName, newCommunicationSettings);

		Debug.Log("<color=#008800>New template created : " + completeTemplateName + "</color>");
	}
}
