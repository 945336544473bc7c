/*
 * Drives one module tile in the launcher: it shows the module's icon, name and preview, collects
 * the JSON templates that fit the current pathology selection, and launches the module or a chosen
 * template. Start runs ConvertOldTemplates and CheckPathologyHashCodes before searching, then
 * fills _templates with full paths from the language-specific default folder and the user folder.
 * GetTemplatesList, GetTemplatePath and UseTemplate all address that one list, and
 * GetTemplatesList sorts it in place, so an index only means something against the order last
 * read. Both launch paths hide the launcher afterwards unless disconnectPatient is set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using System.IO;
using System.Linq;
using ViveCodeImporter;

public class ModuleElement : MonoBehaviour
{
    public Image backgroundImage;
    public Image previewImage;
    public Image iconImage;
    public Text moduleName;
    public GameObject buttonProtocoles;
    public GameObject panelLaunch;
    public GameObject panelNotInstalled;

    public AModule module;

    private bool _containsTemplates = false;
    /// <summary>
    /// Full template paths: default-folder matches first, then user-folder matches not already
    /// present.
    /// </summary>
    private List<string> _templates = new List<string>();
    /// <summary>
    /// Search pattern "&lt;Id&gt;_*_"; the star lets any key sit between the module id and the
    /// pathology path.
    /// </summary>
    private string _templates_prefix = string.Empty;

    private bool _isInstalled = true;

    public Arborescence arborescence;
    public NewLauncherPathologiesV3 newLauncherPathologiesV3;

    /// <summary>
    /// Counts only matches from the default or French folder, not user templates.
    /// </summary>
    public int baseTemplateCount;

    private void Start()
    {
        // Conversion runs first so the files it writes into the default folder are already on disk
        // when the search below lists them.
        ConvertOldTemplates();
        CheckPathologyHashCodes();

        iconImage.sprite = Interface.InterfaceManager.singleton.GetSpriteFromModule(module);
        moduleName.text = Interface.InterfaceManager.GetModuleName(module);
        previewImage.sprite = Interface.InterfaceManager.singleton.GetPreviewFromModule(module);

        _templates_prefix = module.Id + "_*_";

        string patho_defaultPath = Interface.InterfaceManager.singleton.GPDataFolderPath + "/Templates";
        string patho_localizedPath = Interface.InterfaceManager.singleton.GPDataFolderPath + "/Templates_FR";
        string patho_userPath = Interface.InterfaceManager.singleton.GPDataFolderPath + "/UserTemplates";

        // Try to load templates from default path adapted to language.
        DirectoryInfo info = new DirectoryInfo(LocalizationManager.CurrentLanguage == "French" ? patho_localizedPath : patho_defaultPath);
        // Try to load templates from user path.
        DirectoryInfo info2 = new DirectoryInfo(patho_userPath);

        List<FileInfo> fileInfos = new List<FileInfo>();
        List<FileInfo> fileInfos2 = new List<FileInfo>();

        // Walks from the full path up to its ancestors. Example, path "A.B.C": i=3 matches
        // "A.B.C*" (the path and anything longer), i=2 matches exactly "A.B", i=1 exactly "A",
        // i=0 the empty-path file, and i=-1 adds nothing because the split is never empty.
        string[] hashCode_splits = arborescence.GetPathologieHashCode().Split('.');

        for (int i = hashCode_splits.Length; i >= -1; i--)
        {
            FileInfo[] possibleFileInfos = null;
            FileInfo[] possibleFileInfos2 = null;

            if (i == -1)
            {
                if (hashCode_splits.Length == 0)
                {
                    possibleFileInfos = info.GetFiles(_templates_prefix + "*.json");
                    possibleFileInfos2 = info2.GetFiles(_templates_prefix + "*.json");

                    if (_templates_prefix.StartsWith("76c"))
                    Debug.Log("Search for all templates Found in default : " + possibleFileInfos.Length + " Found in users : " + possibleFileInfos2.Length);
                }
            }
            else
            {
                if (i == hashCode_splits.Length)
                {
                    possibleFileInfos = info.GetFiles(_templates_prefix + string.Join(".", hashCode_splits) + "*.json");
                    possibleFileInfos2 = info2.GetFiles(_templates_prefix + string.Join(".", hashCode_splits) + "*.json");

                    if (_templates_prefix.StartsWith("76c"))
                    Debug.Log("Search for template with prefixes : " + _templates_prefix + string.Join(".", hashCode_splits) + "*.json" + " Found in default : " + possibleFileInfos.Length + " Found in users : " + possibleFileInfos2.Length);
                }
                else
                {
                    // GetRange(0, i) keeps the first i segments. At i = 0 the pattern is
                    // "<Id>_*_.json", which matches the files ConvertOldTemplates writes, since
                    // their names carry no path.
                    possibleFileInfos = info.GetFiles(_templates_prefix + string.Join(".", hashCode_splits.ToList().GetRange(0, i).ToArray()) + ".json");
                    possibleFileInfos2 = info2.GetFiles(_templates_prefix + string.Join(".", hashCode_splits.ToList().GetRange(0, i).ToArray()) + ".json");

                    if (_templates_prefix.StartsWith("76c"))
                    Debug.Log("Search for template with prefixes : " + _templates_prefix + string.Join(".", hashCode_splits.ToList().GetRange(0, i).ToArray()) + ".json" + " Found in default : " + possibleFileInfos.Length + " Found in users : " + possibleFileInfos2.Length);
                }
            }

            if (possibleFileInfos != null)
            {
                foreach (FileInfo fileInfo in possibleFileInfos)
                {
                    if (!fileInfos.Contains(fileInfo))
                    {
                        fileInfos.Add(fileInfo);
                    }
                }
            }

            if (possibleFileInfos2 != null)
            {
                foreach (FileInfo fileInfo in possibleFileInfos2)
                {
                    if (!fileInfos2.Contains(fileInfo))
                    {
                        fileInfos2.Add(fileInfo);
                    }
                }
            }
        }

        // Comparing FullName keeps each path once in _templates.
        foreach (FileInfo file in fileInfos)
        {
            if (!_templates.Contains(file.FullName))
            {
                _templates.Add(file.FullName);
            }
        }
        foreach (FileInfo file in fileInfos2)
        {
            if (!_templates.Contains(file.FullName))
            {
                _templates.Add(file.FullName);
            }
        }

        baseTemplateCount = fileInfos.Count;

        _containsTemplates = _templates.Count > 0;
        buttonProtocoles.SetActive(_containsTemplates);

        _isInstalled = module.IsInstalled();
        // Uninstalled modules are greyed and show panelNotInstalled instead of panelLaunch;
        // Launch_Module also returns early for them.
        backgroundImage.color = _isInstalled ? Color.white : new Color(0.7f, 0.7f, 0.7f, 1f);

        panelLaunch.SetActive(_isInstalled);
        panelNotInstalled.SetActive(!_isInstalled);
    }

    /// <summary>
    /// Replaces each entry with the path rebuilt from the elements ModulePathologies resolves from
    /// it, so later string comparisons see the form GetPathologieHashCode produces.
    /// </summary>
    private void CheckPathologyHashCodes()
    {
        for (int i = 0; i < module.PathologyHashCodeList.Count; i++)
        {
            ModulePathologies.SessionType sessionType;
            ModulePathologies.SessionType.Category category;
            ModulePathologies.SessionType.Category.Pathology pathology;
            ModulePathologies.SessionType.Category.Pathology.Work work;
            ModulePathologies.SessionType.Category.Pathology.Work.BodyRegion bodyRegion;

            ModulePathologies.GetElementsByHashCode(module.PathologyHashCodeList[i], out sessionType, out category, out pathology, out work, out bodyRegion);

            module.PathologyHashCodeList[i] = ModulePathologies.GetPathologieHashCode(sessionType, category, pathology, work, bodyRegion);
        }
    }

    /// <summary>
    /// Checks every configured modules location against every package listing this module id. It
    /// starts the package wherever both the executable and its info file exist, under
    /// "&lt;location&gt;/&lt;Name&gt;/" or "&lt;location&gt;/&lt;Name&gt; [PhysioVR]/". Example:
    /// location "L" and package "P" check "L/P/P.exe" with "L/P/P_DATA/Resources/info.info". A
    /// package found under several locations is started once per location.
    /// </summary>
    public void Launch_Module()
    {
        if (!_isInstalled || module == null)
            return;

        // Start all module
        List<APackage> packages = Interface.InterfaceManager.singleton.sceneScript.GPManager.PackageManager.Packages.FindAll(x => x.ModuleIds.Contains(module.Id));

        for (int i = 0; i < Interface.InterfaceManager.singleton.sceneScript.GPManager.GlobalSettings.ModulesLocationPaths.Count; i++)
        {
            foreach (var package in packages)
            {
                string path_exe = Interface.InterfaceManager.singleton.sceneScript.GPManager.GlobalSettings.ModulesLocationPaths[i] + "/" + package.Name + "/" + package.Name + ".exe";
                string path_exe_vr = Interface.InterfaceManager.singleton.sceneScript.GPManager.GlobalSettings.ModulesLocationPaths[i] + "/" + package.Name + " [PhysioVR]/" + package.Name + ".exe";

                string path_info = Interface.InterfaceManager.singleton.sceneScript.GPManager.GlobalSettings.ModulesLocationPaths[i] + "/" + package.Name + "/" + package.Name + "_DATA/Resources/info.info";
                string path_info_vr = Interface.InterfaceManager.singleton.sceneScript.GPManager.GlobalSettings.ModulesLocationPaths[i] + "/" + package.Name + " [PhysioVR]/" + package.Name + "_DATA/Resources/info.info";

                bool installed = (File.Exists(path_exe) && File.Exists(path_info)) || (File.Exists(path_exe_vr) && File.Exists(path_info_vr));
                if (installed)
                {
                    Interface.InterfaceManager.singleton.sceneScript.StartProcessFromModuleSelected(package, module, null);
                }
            }
        }

        if (!newLauncherPathologiesV3.disconnectPatient)
            newLauncherPathologiesV3.gameObject.SetActive(false);
    }

    /// <summary>
    /// The index refers to the current order of _templates; an out-of-range index throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public string GetTemplatePath(int index)
    {
        return _templates[index];
    }

    public void OpenTemplatePanel()
    {
        Interface.InterfaceManager.singleton.templatePanel.GetComponent<NewLauncherTemplate>().Open(this);
    }

    /// <summary>
    /// Uses the first package that lists this module id and passes the template's full path; with a
    /// null module or no such package the launcher stays open.
    /// </summary>
    public void UseTemplate(int index)
    {
        if (module == null)
            return;
        
        APackage package = Interface.InterfaceManager.singleton.sceneScript.GPManager.PackageManager.Packages.Find(x => x.ModuleIds.Contains(module.Id));

        if (package == null)
            return;

        Interface.InterfaceManager.singleton.sceneScript.StartTemplateFromModuleSelected(package, module, _templates[index]);

        if (!newLauncherPathologiesV3.disconnectPatient)
            newLauncherPathologiesV3.gameObject.SetActive(false);
    }

    /// <summary>
    /// Sorts in place by the integer between the last two underscores of each full path; for
    /// example ".../Id_3_.json" splits into [".../Id", "3", ".json"] and sorts by 3. If any path
    /// has no integer there, the exception is swallowed and the list comes back in no guaranteed
    /// order. The returned object is _templates itself, so changes made by callers alter this
    /// tile's list.
    /// </summary>
    public List<string> GetTemplatesList()
    {
        try
        {
            _templates.Sort((x, y) => int.Parse(x.Split('_')[x.Split('_').Length - 2]).CompareTo(int.Parse(y.Split('_')[y.Split('_').Length - 2])));
        }
        catch (Exception) { }

        return _templates;
    }

    /// <summary>
    /// Finds legacy templates in the default folder whose names start with "Input;" and the first
    /// one or two ';' parts of the module name. Each is re-exported as
    /// "&lt;Id&gt;_&lt;key&gt;_.json", with French and English names taken from the old file name.
    /// The old file is then deleted whether or not the new one already existed. Example:
    /// "Input;a;b;K;Fr;En" (six parts) becomes "&lt;Id&gt;_K_.json" with templateNameFR "Fr" and
    /// templateNameEN "En".
    /// </summary>
    private void ConvertOldTemplates()
    {
        string patho_defaultPath = Interface.InterfaceManager.singleton.GPDataFolderPath + "/Templates";

        string name = module.Name;
        string[] name_splits = name.Split(';');

        // Module names with more than three ';' parts select files by their first two parts; other
        // names select by the first part only.
        if (name_splits.Length > 3)
        {
            name = "Input;" + name_splits[0] + ";" + name_splits[1] + ";";
        }
        else
        {
            name = "Input;" + name_splits[0] + ";";
        }


        // Try to load templates from default path.
        DirectoryInfo info = new DirectoryInfo(patho_defaultPath);

        FileInfo[] fileInfos = info.GetFiles(name + "*.json");

        foreach (FileInfo file in fileInfos)
        {
            string[] file_name_splits = file.Name.Substring(0, file.Name.Length - file.Extension.Length).Split(';');

            string path_default = file.FullName;
            string path_new = patho_defaultPath + "/" + module.Id + "_" + (file_name_splits.Length == 6 ? file_name_splits[3] : file_name_splits.Length > 3 ? file_name_splits[2] : file_name_splits[1]) + "_.json";

            if (!File.Exists(path_new))
            {
                CommunicationSettings settings = CommunicationManager.ImportClass(path_default, typeof(CommunicationSettings), false) as CommunicationSettings;
                settings.templateNameFR = file_name_splits.Length == 6 ? file_name_splits[4] : file_name_splits.Length > 3 ? file_name_splits[3] : file_name_splits[2];
                settings.templateNameEN = file_name_splits.Length == 6 ? file_name_splits[5] : file_name_splits.Length > 3 ? file_name_splits[4] : file_name_splits[3];
                CommunicationManager.ExportClass(path_new, settings, false);

                Debug.Log("Convert <b>" + path_default + "</b> to <b>" + path_new + "</b>");
            }
            File.Delete(path_default);
        }
    }
}
