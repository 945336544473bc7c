/*
 * Fills a scrolling list with one button per module, rebuilding it whenever the pathology tree
 * reports a change or the number of modules changes. Installed modules come first, each group
 * sorted by display name, and not-installed modules follow only when the global setting allows
 * them. Each module passes either the text search, when the search field is visible, or the
 * pathology hash-code check against the tree's current selection. When disconnectPatient is set
 * and a patient is loaded, the pop-up event fires on enable and on every frame.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Interface;
using System.Linq;
using I2.Loc;

public class NewLauncherPathologiesV3 : MonoBehaviour
{
    public Arborescence arborescence;

    public Transform contentModule;

    public GameObject templateModule;

    /// <summary>
    /// Module count seen at the last rebuild; Update compares it with the manager's current count
    /// to detect added or removed modules.
    /// </summary>
    int modulesCount;

	public bool disconnectPatient;

	public UnityEngine.Events.UnityEvent showPopUp;

	private void OnEnable()
	{
		if (disconnectPatient && InterfaceManager.singleton.sceneScript.GPManager.CurrentPatient != null)
			ShowPopUp();
	}

	private void Update()
	{
		// This check repeats every frame, so the pop-up event keeps firing for as long as a
		// patient stays loaded.
		if (disconnectPatient && InterfaceManager.singleton.sceneScript.GPManager.CurrentPatient != null)
			ShowPopUp();

		if (arborescence.isValueChanged || modulesCount != InterfaceManager.GetGPManager().ModuleManager.Modules.Count)
		{
			RefreshModulePanel();
			// The flag is cleared only after the rebuild, so a single change causes a single
			// rebuild.
			arborescence.isValueChanged = false;
		}
	}

	private void ShowPopUp()
	{
		showPopUp.Invoke();
	}

	void RefreshModulePanel()
    {
		// Children are destroyed from the last index down, so removing one does not shift the
		// indexes still to be visited.
		for (int i = contentModule.childCount - 1; i >= 0; i--)
		{
			Destroy(contentModule.GetChild(i).gameObject);
		}
		
		modulesCount = InterfaceManager.GetGPManager().ModuleManager.Modules.Count;

        List<AModule> modules = InterfaceManager.GetGPManager().ModuleManager.Modules;
        // The list is the manager's own instance, so this sort reorders the modules for every
        // other user of that list as well.
        modules.Sort((x, y) => InterfaceManager.GetModuleName(x).CompareTo(InterfaceManager.GetModuleName(y)));

        FillModulePanel(modules.FindAll(x => x.IsInstalled()));

        if (InterfaceManager.GetGPManager().GlobalSettings.showNotInstalledModules== true)
            FillModulePanel(modules.FindAll(x => !x.IsInstalled() && !x.Name.Contains("W_CTSIB")));
    }

    void FillModulePanel(List<AModule> modules)
    {
        string hashcode = arborescence.GetPathologieHashCode();
        string search = CommonText(arborescence.SearchInputField.text);

        foreach (AModule module in modules)
        {
            // The module with this id is always skipped.
            if (module.Id == "ab845b414eac48ffad340b1b1b7abf21")
                continue;

            // A visible search field switches filtering from the pathology selection to the typed
            // text. An empty search matches every module, because any string contains the empty
            // string.
            if (arborescence.SearchInputField.gameObject.activeSelf)
            {
                if (CommonText(InterfaceManager.GetModuleName(module)).Contains(search))
                {
                    GameObject currentButton = Instantiate(templateModule, contentModule);
                    currentButton.GetComponent<ModuleElement>().module = module;
                    currentButton.GetComponent<ModuleElement>().arborescence = arborescence;
                    currentButton.GetComponent<ModuleElement>().newLauncherPathologiesV3 = this;
                }
            }
            else
            {
                if (ModulePathologies.IsModuleValid(module, hashcode))
                {
                    GameObject currentButton = Instantiate(templateModule, contentModule);
                    currentButton.GetComponent<ModuleElement>().module = module;
                    currentButton.GetComponent<ModuleElement>().arborescence = arborescence;
                    currentButton.GetComponent<ModuleElement>().newLauncherPathologiesV3 = this;
                }
            }
        }
    }

    /// <summary>
    /// Normalizes text for matching: lower case, so that the accents below are folded, with
    /// dashes, underscores and spaces removed, so "Walk-Test" and "walk test" both become "walktest".
    /// </summary>
    string CommonText(string original)
    {
        return original.ToLower().Replace("-", string.Empty).Replace("_", string.Empty).Replace(" ", string.Empty).Replace("é", "e").Replace("è", "e").Replace("à", "e").Replace("'", "e");
    }
}
