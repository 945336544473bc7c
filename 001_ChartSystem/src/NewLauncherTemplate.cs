/*
 * Shows the templates saved for one module as a toggle list, with position 0 as the default entry
 * that launches the module without a template. Selecting an entry shows that template's comment
 * and its sorted parameters. StartModule, RemoveSelectedTempate and Edit all act on the selected
 * position, which maps to template list item position minus 1. Template files are named module id,
 * index and pathology hash code joined by underscores, and removal and editing match user files by
 * that module id, index and the active tree's hash code. Open must run first, because it sets the
 * module element that the other methods use.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using Interface;

public class NewLauncherTemplate : MonoBehaviour
{
	public Transform content_list;
	public GameObject template_list;
	public Transform content_parameters;
	public GameObject template_parameters;
	public GameObject template_comment;

	[HideInInspector]
	public ModuleElement moduleElement;

	public Toggle defaultToggle;

	/// <summary>
	/// 0 means the default entry; n &gt; 0 means the (n-1)th item of the module's template list.
	/// </summary>
	int currentSelectedIndex;

	public Button removeProtocol;
	public Button editProtocol;

	/// <summary>
	/// Only one tree is expected to be active at a time. Remove and Edit use the first tree when it
	/// is active in the hierarchy, otherwise the second.
	/// </summary>
	public Arborescence arborescence1;
	public Arborescence arborescence2;

	public EditTemplateData editTemplateData;

	public void Open(ModuleElement moduleElement)
	{
		currentSelectedIndex = 0;
		removeProtocol.gameObject.SetActive(false);
		editProtocol.gameObject.SetActive(false);

		this.moduleElement = moduleElement;

		RefreshList();

		gameObject.SetActive(true);
	}

	/// <summary>
	/// Renames templates stored under the old "Input;...;" naming to the id-based form. For a
	/// module named "A;B;C;D", files starting "Input;A;B;" are matched, and the new name is module
	/// id, a double underscore, then three fields of the old name. Those fields are positions 2, 3
	/// and 4 when the old name has more than three parts, otherwise positions 1, 2 and 3. If the
	/// new name already exists, the old file is deleted instead of moved.
	/// </summary>
	void ConvertOldTemplates()
	{
		string templatesDirectory = InterfaceManager.singleton.GPDataFolderPath + "/Templates";

		foreach (AModule module in InterfaceManager.GetGPManager().ModuleManager.Modules)
		{
			string moduleNameOld = module.Name;
			string[] module_names = moduleNameOld.Split(';');
			if (module_names.Length > 3)
			{
				moduleNameOld = "Input;" + module_names[0] + ";" + module_names[1] + ";";
			}
			else
			{
				moduleNameOld = "Input;" + module_names[0] + ";";
			}

			DirectoryInfo dir = new DirectoryInfo(templatesDirectory);
			FileInfo[] info = dir.GetFiles(moduleNameOld + "*.json");
			foreach (FileInfo file in info)
			{
				string[] elements = file.Name.Substring(0, file.Name.Length - file.Extension.Length).Split(';');

				string oldName = file.FullName;
				string newName = templatesDirectory + "/" + module.Id + "__" + (elements.Length > 3 ? elements[2] : elements[1]) + "_" + (elements.Length > 3 ? elements[3] : elements[2]) + "_" + (elements.Length > 3 ? elements[4] : elements[3]) + ".json";

				if (!File.Exists(newName))
				{
					File.Move(oldName, newName);
				}
				else
				{
					File.Delete(oldName);
				}
			}
		}
	}

	void RefreshList()
	{
		// The loop stops at index 1, so child 0, the default entry, survives each refresh.
		for (int i = content_list.childCount - 1; i > 0; i--)
		{
			DestroyImmediate(content_list.GetChild(i).gameObject);
		}


		if (moduleElement != null)
		{
			List<int> createdTemplates = new List<int>();
			int position = 0;
			foreach (string template_item in moduleElement.GetTemplatesList())
			{
				Debug.Log("Instantiate template : " + template_item);
				// This entry's own position in the list, after the default entry, which the listener
				// hands to RefreshParameters(index); an entry skipped below still counts.
				int index = ++position;

				// The second-to-last underscore field is the template's index. For
				// "id_3_hash.json" the split gives ["id","3","hash"] and the index is "3".
				string[] template_splits = template_item.Replace(".json", string.Empty).Split('_'); 

				if (template_item == null || File.Exists(template_item) == false)
					continue;

				CommunicationSettings communication = CommunicationManager.ImportClass(template_item, typeof(CommunicationSettings)) as CommunicationSettings;

				string templateNameFR = communication.templateNameFR;
				string templateNameEN = communication.templateNameEN;

				string templateDisplayName = LocalizationManager.CurrentLanguage == "French" ? templateNameFR : templateNameEN;

				GameObject current_button = Instantiate(template_list, content_list);
				current_button.name = templateDisplayName;
				current_button.transform.Find("Text").GetComponent<Text>().text = templateDisplayName;
				// Placing the button at its own list position keeps sibling order equal to the
				// position that its listener passes to RefreshParameters.
				current_button.transform.SetSiblingIndex(index);

				current_button.GetComponent<Toggle>().onValueChanged.AddListener(delegate (bool booleanValue)
				{
					if (booleanValue)
						RefreshParameters(index);
				});

				try
				{
					int protocolIndex = int.Parse(template_splits[template_splits.Length - 2]);
					// Several files can share one index, one per pathology. Only the first button
					// for each index stays visible, and the later ones are hidden.
					if (createdTemplates.Contains(protocolIndex))
					{
						current_button.SetActive(false);
					}
					else
					{
						createdTemplates.Add(protocolIndex);
					}
				}
				catch (System.Exception e)
				{
					if (template_splits.Length > 1)
						Debug.Log("Can't parse " + template_splits[template_splits.Length - 2] + " to int!");
					else
						Debug.Log("Not enought element in " + template_item.Replace(".json", string.Empty) + " (" + template_splits.Length + ")");
					Debug.LogException(e);
				}
			}
		}

		// Selecting the default entry on each refresh resets the parameter pane to the
		// template-less state.
		defaultToggle.isOn = true;
	}

	public void RemoveSelectedTempate()
	{
		Debug.Log("Remove index : " + currentSelectedIndex + "/" + moduleElement.GetTemplatesList().Count);

		string currentTemplate = moduleElement.GetTemplatePath(currentSelectedIndex - 1);
		// The second underscore field is the index. Names written with a double underscore, as
		// ConvertOldTemplates writes them, leave that field empty and are refused below.
		string[] elements = Path.GetFileName(currentTemplate).Split(new char[]{'_'});

		if (elements[1] != string.Empty)
		{
			string userTemplateDirectory = InterfaceManager.singleton.GPDataFolderPath + "/UserTemplates";
			DirectoryInfo dir = new DirectoryInfo(userTemplateDirectory);

			Arborescence arborescence = arborescence1.gameObject.activeInHierarchy ? arborescence1 : arborescence2;

			// Every user file with this module id and index under the active tree's pathology code
			// is deleted. Deletion errors are swallowed, so a locked file simply stays, and the
			// RemoveAll step below then keeps it in the list.
			FileInfo[] info = dir.GetFiles(moduleElement.module.Id + "_" + elements[1] + "_" + arborescence.GetPathologieHashCode() + "*.json");
			for (int i = info.Length - 1; i >= 0; i--)
			{
				Debug.Log("Try to remove " + info[i].FullName);
				try
				{
					File.Delete(info[i].FullName);
				}
				catch (System.Exception)
				{
				}
			}

			currentSelectedIndex = 0;
			// The module's list drops the deleted files, so list positions keep matching the
			// remaining ones; reopening resets buttons and rebuilds the list from them.
			moduleElement.GetTemplatesList().RemoveAll(x => !File.Exists(x));
			Open(moduleElement);
		}
		else
		{
			Debug.LogError("Can't remove templates : " + currentTemplate);
		}
	}

	public void RefreshParameters(int index)
	{
		// Remove and edit apply only to entries after the base templates. With 3 base templates,
		// positions 1–3 hide the buttons and position 4 shows them.
		removeProtocol.gameObject.SetActive(index >= moduleElement.baseTemplateCount + 1);
		editProtocol.gameObject.SetActive(index >= moduleElement.baseTemplateCount + 1);

		Clear(content_parameters);
		if (index > 0)
		{
			Debug.Log("Refresh parameters for " + InterfaceManager.GetModuleName(moduleElement.module) + " " + moduleElement.module.Id + " : " + index);

            string current_template = moduleElement.GetTemplatesList()[index - 1];
            CommunicationSettings communication = CommunicationManager.ImportClass(current_template, typeof(CommunicationSettings)) as CommunicationSettings;

            // The French comment is shown for French, and the English comment for any other
            // language; an empty comment adds no row.
            if(LocalizationManager.CurrentLanguage == "French")
            {
                if (communication.comment != string.Empty)
                {
                    GameObject comment_obj = Instantiate(template_comment, content_parameters);

                    if (comment_obj.transform.Find("Text"))
                    {
                        Text text = comment_obj.transform.Find("Text").GetComponent<Text>();

                        if (text)
                        {
                            text.text = communication.comment;
                        }
                    }
                }
            }
            else if (communication.commentEN != string.Empty)
            {
                GameObject comment_obj = Instantiate(template_comment, content_parameters);

                if (comment_obj.transform.Find("Text"))
                {
                    Text text = comment_obj.transform.Find("Text").GetComponent<Text>();

                    if (text)
                    {
                        text.text = communication.commentEN;
                    }
                }
            }

			List<AParameter> parameters = communication.Settings.SessionParametersManager.ParameterManager.Parameters.Values.ToList();
			// Parameters are sorted by their name in the current language before display.
			parameters.Sort((AParameter x, AParameter y) => x.Name[LocalizationManager.CurrentLanguage].CompareTo(y.Name[LocalizationManager.CurrentLanguage]));
			int i = 0;
			Color color = Color.white;
			foreach (AParameter parameter in parameters)
			{
				string parameter_name = parameter.Name[LocalizationManager.CurrentLanguage];
				string parameter_value = InterfaceManager.FormatedString(InterfaceManager.GetStringFromParameter(parameter));

				// One parameter, identified by its French name, is never displayed.
				if (parameter.Name["French"] == "Zone d'apparition des insectes")
					continue;

				GameObject current_item = Instantiate(template_parameters, content_parameters);

				// Replaces a mis-decoded form of "é" in the displayed value.
				parameter_value = parameter_value.Replace("Ã©", "é");

				if (parameter.IsDirector)
				{
					parameter_name = "<b>" + parameter_name + "</b>";
					parameter_value = "<b>" + parameter_value + "</b>";
				}

				current_item.name = parameter_name;
				current_item.transform.Find("Left/Text").GetComponent<Text>().text = parameter_name;
				current_item.transform.Find("Right/Text").GetComponent<Text>().text = parameter_value;

				// The counter advances only for displayed rows, so skipped parameters do not break
				// the alternating 0.95 and 0.9 grey shading.
				color = Color.white * (i % 2 == 0 ? 0.95f : 0.9f);
				i++;
				current_item.transform.Find("Left").GetComponent<Image>().color = color;
				current_item.transform.Find("Right").GetComponent<Image>().color = color;
			}
		}

		currentSelectedIndex = index;
	}

	void Clear(Transform t)
	{
		for (int i = t.childCount - 1; i >= 0; i--)
		{
			Destroy(t.GetChild(i).gameObject);
		}
	}

	public void StartModule()
	{
		// Position 0 starts the module plainly; any other position applies template list item
		// position minus 1.
		if (currentSelectedIndex == 0)
		{
			moduleElement.Launch_Module();
		}
		else
		{
			moduleElement.UseTemplate(currentSelectedIndex - 1);
		}
	}

	public void Edit()
	{
		string currentTemplate = moduleElement.GetTemplatePath(currentSelectedIndex - 1);
		string[] elements = Path.GetFileName(currentTemplate).Split(new char[] { '_' });

		if (elements[1] != string.Empty)
		{
			string userTemplateDirectory = InterfaceManager.singleton.GPDataFolderPath + "/UserTemplates";
			DirectoryInfo dir = new DirectoryInfo(userTemplateDirectory);

			Arborescence arborescence = arborescence1.gameObject.activeInHierarchy ? arborescence1 : arborescence2;

			// All user files for this index under the active pathology are handed to the editor.
			// As with removal, an empty index field opens nothing.
			FileInfo[] info = dir.GetFiles(moduleElement.module.Id + "_" + elements[1] + "_" + arborescence.GetPathologieHashCode() + "*.json");

			editTemplateData.Open(info);
		}
	}
}
