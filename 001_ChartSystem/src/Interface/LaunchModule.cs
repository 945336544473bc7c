/*
 * Drives one module tile in the launcher. Start fills the logo, preview, title and description,
 * finds the module whose Id equals module_ID, builds a file prefix from the module's
 * semicolon-separated name, and collects matching JSON templates from the Templates folder. The
 * number of templates found decides whether the preset sub-panel is shown, and isInstalled tints
 * the tile and hides its third child. Launch_Module and UseTemplate look the module up again and
 * pass a package to the scene script, which starts a process or a template. UseTemplate and
 * GetTemplatePath index into the list that Start fills, so they depend on Start having run first.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

namespace Interface
{
    public class LaunchModule : MonoBehaviour
    {
        public Sprite logo;
        public string title;
        public string description;

        public Image image_logo;
        public Image image_preview;
        public Text text_title;
        public Text text_description;
        public Toggle helpIcon;
        bool _showPreview = false;
        public RectTransform preview;

        public bool isInstalled = true;
        public bool activePanelPreset;
        public string module_ID;

        public List<string> _template = new List<string>();
        string _template_prefix = string.Empty;

        public TemplateLauncher templatePanel;

        // Use this for initialization
        public void Start()
        {
            if (image_logo != null)
                image_logo.sprite = logo;
            if (image_preview != null)
                image_preview.sprite = Resources.Load<Sprite>(module_ID);
            if (text_title != null)
                text_title.text = title;
            if (text_description != null)
                text_description.text = description;


            var module = InterfaceManager.singleton.sceneScript.GPManager.ModuleManager.Modules.Find(x => x.Id == module_ID);
            _template_prefix = module.Name;
            // Example: the name "A;B;C;D" splits into four parts and gives the prefix
            // "Input;A;B;", while "A;B" gives "Input;A;". Three parts or fewer keep only the first
            // segment.
            string[] _prefix_parse = _template_prefix.Split(';');
            if (_prefix_parse.Length > 3)
                _template_prefix = "Input;" + _prefix_parse[0] + ";" + _prefix_parse[1] + ";";
            else
                _template_prefix = "Input;" + _prefix_parse[0] + ";";
            
            // Set Presets path
            string presets_path = InterfaceManager.singleton.GPDataFolderPath + "/Templates";
            DirectoryInfo dir = new DirectoryInfo(presets_path);
            // The search pattern keeps files whose names begin with the prefix and end in .json.
            // Their full paths are added in the order GetFiles returns them, and that order is the
            // meaning of the template index.
            FileInfo[] files = dir.GetFiles(_template_prefix + "*.json");
            foreach (var file in files)
                _template.Add(file.FullName);

            activePanelPreset = _template.Count > 0;
            // The preset control is child 1 of child 2, so this relies on the prefab's child
            // order.
            transform.GetChild(2).GetChild(1).gameObject.SetActive(activePanelPreset);

            // Is Installed (modula)
            GetComponent<Image>().color = (isInstalled) ? Color.white : new Color(0.7f, 0.7f, 0.7f, 1f);
            // Hiding child 2 also hides the preset control set above it, so a tile that is not
            // installed shows no presets.
            transform.GetChild(2).gameObject.SetActive(isInstalled);
        }

        void Update()
        { }

        public void Launch_Module(string moduleID = "")
        {
            if (!isInstalled) return;
            // An empty argument keeps the current module_ID, while a non-empty one replaces it for
            // every later call on this tile.
            if (moduleID != string.Empty)
                module_ID = moduleID;

            var module = InterfaceManager.singleton.sceneScript.GPManager.ModuleManager.Modules.Find(x => x.Id == module_ID);
            if(module == null)
            {
                return;
            }

            var packages = InterfaceManager.singleton.sceneScript.GPManager.PackageManager.Packages.FindAll(x => x.ModuleIds.Contains(module.Id));
            for (int locationIndex = 0; locationIndex < InterfaceManager.singleton.sceneScript.GPManager.GlobalSettings.ModulesLocationPaths.Count; locationIndex++)
            {
                foreach (var p in packages)
                {
                    // Each configured location is checked in two folder layouts: the plain package
                    // name, or the name followed by " [PhysioVR]". A layout counts only when both
                    // its exe and its info.info exist.
                    string modulePathClassic = InterfaceManager.singleton.sceneScript.GPManager.GlobalSettings.ModulesLocationPaths[locationIndex] + "/" + p.Name + "/" + p.Name + ".exe";
                    string modulePathMorph = InterfaceManager.singleton.sceneScript.GPManager.GlobalSettings.ModulesLocationPaths[locationIndex] + "/" + p.Name + " [PhysioVR]/" + p.Name + ".exe";
                    string moduleInfoPathClassic = InterfaceManager.singleton.sceneScript.GPManager.GlobalSettings.ModulesLocationPaths[locationIndex] + "/" + p.Name + "/" + p.Name + "_DATA/Resources/info.info";
                    string moduleInfoPathMorph = InterfaceManager.singleton.sceneScript.GPManager.GlobalSettings.ModulesLocationPaths[locationIndex] + "/" + p.Name + " [PhysioVR]/" + p.Name + "_DATA/Resources/info.info";
                    bool packageInstalled = File.Exists(modulePathClassic) && File.Exists(moduleInfoPathClassic) || File.Exists(modulePathMorph) && File.Exists(moduleInfoPathMorph);
                    if (packageInstalled)
                    {
                        // Every match starts a process, so a package installed in two locations,
                        // or in both layouts of one location, is started once per location.
                        InterfaceManager.singleton.sceneScript.StartProcessFromModuleSelected(p, module, null);
                    }
                }
            }
        }

        // Difficulty Level = [1;2;3]
        public string GetInputFilePath(string path, int difficultyLevel)
        {
            // Example: path "Input;A;" with level 2 gives "<data>/Templates/Input;A;2.json". An
            // empty string is returned when that file does not exist.
            string file = InterfaceManager.singleton.GPDataFolderPath + "/Templates/" + path + difficultyLevel + ".json";

            if (!File.Exists(file))
                return string.Empty;

            return file;
        }

        public string GetTemplatePath(int index)
        {
            // The index must lie within the list that Start fills; the List indexer throws for
            // anything outside that range.
            return _template[index];
        }

        public void OpenTemplatePanel()
        {
            templatePanel.gameObject.SetActive(true);

            Debug.LogError("Not used !");
            templatePanel.Open(this);
        }

        public void UseTemplate(int index)
        {
            var module = InterfaceManager.singleton.sceneScript.GPManager.ModuleManager.Modules.Find(x => x.Id == module_ID);
            if (module == null)
            {
                return;
            }
            // Only the first package that lists the module is used, and unlike Launch_Module no
            // files on disk are checked.
            var p = InterfaceManager.singleton.sceneScript.GPManager.PackageManager.Packages.Find(x => x.ModuleIds.Contains(module.Id));
            if (p == null)
            {
                return;
            }
            InterfaceManager.singleton.sceneScript.StartTemplateFromModuleSelected(p, module, _template[index]);
        }

        public List<string> GetTemplatesList()
        {
            // The live list is returned, so a caller that changes it also changes the paths
            // UseTemplate launches.
            return _template;
        }
    }
}
