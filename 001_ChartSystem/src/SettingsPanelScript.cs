/*
 * Settings panel for language, date format, locations and the data folder. A baseline of three
 * field values is kept in _previousInformations, in the same order as _images. Update compares the
 * fields to it every frame, tints changed fields with colorUnsaved and sets _modifications, which
 * LeavePanel uses to show the save popup. Saving takes a new baseline, and Revert restores the
 * fields from it. Changing the data folder is picked in ChangeGPDataPath and confirmed in
 * ValideChangeGPData, which writes GPData.path and reloads the scene.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using LorreNix.PatientManagement.Utilities;

using SFB;

using TMPro;

public class SettingsPanelScript : MonoBehaviour
{
    public Dropdown language;
    public Dropdown dateformat;
    public TMP_InputField locations;
    public GameObject popup_saveModifications;

    /// <summary>
    /// Only UnsavedFeedback sets this, so it is up to date only right after that runs.
    /// </summary>
    private bool _modifications;

    public Color colorBase = Color.white;
    public Color colorUnsaved = new Color(0.95f, 0.4f, 0.4f, 1.0f);

    /// <summary>
    /// Index 0 is language, 1 is date format and 2 is locations, matching _previousInformations.
    /// </summary>
    List<Image> _images = new List<Image>();
    List<string> _previousInformations = new List<string>();

    private string newPath;
    public GameObject popUp;
    public GameObject popUpWaiting;

    public Dropdown ShowNotInstalledModule;

    void Start()
    {
        _images.Clear();
        _images.Add(language.GetComponent<Image>());
        _images.Add(dateformat.GetComponent<Image>());
        _images.Add(locations.GetComponent<Image>());

        Interface.InterfaceManager.singleton.sceneScript.RefreshPackagesDetectedSettingsPanel(Interface.InterfaceManager.singleton.modulesPathContainer);

        // If problem the settings file wasn't load correctly
        try
        {
            var isFrench = Interface.InterfaceManager.singleton.sceneScript.GPManager.GlobalSettings.language == "French";
            // Dropdown value 0 means French and 1 any other language; if the settings are not
            // loaded, it falls back to 1.
            language.value = isFrench ? 0 : 1;
        }
        catch (Exception)
        {
            language.value = 1;
        }

        // 0 means modules that are not installed are shown.
        ShowNotInstalledModule.value = Interface.InterfaceManager.singleton.sceneScript.GPManager.GlobalSettings.showNotInstalledModules ? 0 : 1;

        // OnEnable took the baseline before the fields were filled from the settings above.
        CopyToPrevious();
    }

    void Update()
    {
        UnsavedFeedback();
    }

    void OnEnable()
    {
        // Each re-enable makes the current values the baseline, so edits left unsaved earlier are
        // no longer tinted.
        CopyToPrevious();
    }

    public void Export()
    {
        ExternalSavesManager.SaveDataFolderAsZip();
    }

    public void LeavePanel(Toggle button)
    {
        Debug.Log("Try To Leave");
        UnsavedFeedback();
        // The popup appears only when something changed and the toggle is off.
        if (_modifications && !button.isOn)
        {
            Debug.Log("Active PopUp");
            popup_saveModifications.SetActive(true);
        }
    }

    private void CopyToPrevious()
    {
        _previousInformations.Clear();
        _previousInformations.Add(language.value.ToString());
        _previousInformations.Add(dateformat.value.ToString());
        _previousInformations.Add(locations.text);
    }

    private void UnsavedFeedback()
    {
        // Does nothing until Start has filled _images.
        if (_images.Count <= 0)
            return;

        _modifications = false;

        // Is Modified ?
        int index = 0;
        // Compares as strings: dropdown value 1 against a stored "0" tints the field.
        _images[index].color = (_previousInformations[index] != language.value.ToString()) ? colorUnsaved : colorBase;
        index++;

        _images[index].color = (_previousInformations[index] != dateformat.value.ToString()) ? colorUnsaved : colorBase;
        index++;

        _images[index].color = (_previousInformations[index] != locations.text) ? colorUnsaved : colorBase;
        index++;

        // Have any Modifications ?
        foreach (var image in _images)
        {
            // Relies on exact equality with colorUnsaved; if colorBase equals colorUnsaved, every
            // field counts as modified.
            if (image.color == colorUnsaved)
            {
                _modifications = true;
                break;
            }
        }
    }

    /// <summary>
    /// Unity also calls a MonoBehaviour method with this name in the editor when serialized values
    /// change; the singleton check skips saving when no InterfaceManager exists.
    /// </summary>
    public void OnValidate()
    {
        if (Interface.InterfaceManager.singleton != null)
        {
            Interface.InterfaceManager.singleton.sceneScript.SaveGPGlobalSettings();
        }

        // Refresh
        CopyToPrevious();
    }

    public void Revert()
    {
        // Parses the baseline strings back to dropdown indices; this does not save anything.
        language.value = int.Parse(_previousInformations[0]);
        dateformat.value = int.Parse(_previousInformations[1]);
        locations.text = _previousInformations[2];
    }

    public void ChangeGPDataPath()
    {
        string[] paths = StandaloneFileBrowser.OpenFolderPanel("Select GPData Folder", Interface.InterfaceManager.singleton.GPDataFolderPath, false);
        // An empty array means the folder dialog was cancelled.
        if (paths.Length == 0)
        {
            return;   //cancel the select folder
        }
        string path = paths[0];
        if (path == string.Empty)
        {
            return;
        }

        Debug.Log("Change GPData Folder to " + path);

        // Kept until the user confirms in ValideChangeGPData.
        newPath = path;
        popUp.SetActive(true);
    }

    public void SaveGPDatas(bool quick)
    {
        Interface.InterfaceManager.singleton.sceneScript.SaveGPGlobalSettings(quick);
        CopyToPrevious();
    }

    public void ValideChangeGPData()
    {
        Interface.InterfaceManager.singleton.sceneScript.GPDataFolderPath = newPath;
        Interface.InterfaceManager.singleton.GPDataFolderPath = newPath;

        // A relative path, so the file is overwritten in the process's working directory.
        var sw = new System.IO.StreamWriter("GPData.path", false);
        sw.WriteLine(newPath);
        sw.Close();

        popUpWaiting.SetActive(true);

        // Reloading the active scene makes everything read the new folder; popUpWaiting is shown
        // before the reload.
        UnityEngine.SceneManagement.SceneManager.LoadScene(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
    }
}
