/*
 * Fills content with one launch tile per module that passes the usage and family toggles, with
 * installed modules placed before not-installed ones. Refresh(true) destroys the tiles from the
 * last refresh and keeps new tiles only for installed matches. It then calls Refresh(false), which
 * appends the not-installed ones. Refresh runs on enable and again at the end of the first frame.
 * On enable, when disconnectPatient is set and a patient is selected, the pop-up event also fires.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Interface
{
    public class LauncherPanel : MonoBehaviour
    {
        public GameObject prefab_module;
        public GameObject content;
        public bool disconnectPatient;
        public UnityEvent showPopUp;

        public Toggle assessment;
        public Toggle rehabilitation;
        public Toggle neuro;
        public Toggle balance;
        public Toggle functional;
        public Toggle motionSickness;

        /// <summary>
        /// Tiles kept by the last refresh. Only these are destroyed by the next Refresh(true).
        /// </summary>
        private List<GameObject> _modulesGO = new List<GameObject>();
        private int lastIndexOn = -1;

        void Start()
        {
            StartCoroutine(WaitAframe());
        }

        void Update()
        {
        }

        void OnEnable()
        {
            Refresh();

            if (disconnectPatient && InterfaceManager.singleton.sceneScript.GPManager.CurrentPatient != null)
            {
                ShowPopUp();
            }
        }

        public void Refresh()
        {
            Refresh(true);
        }

        public void Refresh(bool drawInstalledModules)
        {
            if (drawInstalledModules)
            {
                foreach (GameObject go in _modulesGO)
                    Destroy(go);

                _modulesGO.Clear();
            }

            List<AModule> modules = InterfaceManager.singleton.sceneScript.GPManager.ModuleManager.Modules;
            if (modules != null)
            {
                // Sorts the shared module list in place by localized display name, so the order
                // also changes for other users of that list.
                modules.Sort((x, y) => InterfaceManager.GetModuleName(x).CompareTo(InterfaceManager.GetModuleName(y)));
                foreach (AModule module in modules)
                {
                    bool toAdd = true;
                    // Each toggle that is on narrows the set, so a module must carry every
                    // selected usage and family flag. With no toggle on, every module passes.
                    if (assessment.isOn) toAdd = toAdd && (module.Usage & AModule.ModuleUsage.RESULTS) > 0;
                    if (rehabilitation.isOn) toAdd = toAdd && (module.Usage & AModule.ModuleUsage.REEDUCATION) > 0;
                    if (neuro.isOn) toAdd = toAdd && (module.Family & AModule.ModuleFamily.NEURO) > 0;
                    if (balance.isOn) toAdd = toAdd && (module.Family & AModule.ModuleFamily.BALANCE) > 0;
                    if (functional.isOn) toAdd = toAdd && (module.Family & AModule.ModuleFamily.FUNCTIONAL) > 0;
                    if (motionSickness.isOn) toAdd = toAdd && (module.Family & AModule.ModuleFamily.MOTIONSICKNESS) > 0;
                    
                    Debug.Log(module.Name + " : " + toAdd);

                    if (toAdd && module != null)
                    {
                        GameObject go_module = Instantiate(prefab_module, content.transform);
                        go_module.GetComponent<LaunchModule>().module_ID = module.Id;
                        go_module.name = module.Name;
                        go_module.SetActive(true);
                        string moduleName = InterfaceManager.GetModuleName(module.Name);
                        go_module.GetComponent<LaunchModule>().logo = InterfaceManager.singleton.GetSpriteFromModule(module);
                        go_module.GetComponent<LaunchModule>().title = moduleName;
                        go_module.GetComponent<LaunchModule>().description = module.Description;
                        go_module.GetComponent<LaunchModule>().isInstalled = false;

                        // For each configured location, a package containing this module counts as
                        // installed when both its exe and its info.info file exist, either in a
                        // folder named after the package or in that name followed by a bracketed
                        // suffix. Because isInstalled is carried forward, a module found once
                        // stays installed for later locations.
                        for (int j = 0; j < InterfaceManager.singleton.sceneScript.GPManager.GlobalSettings.ModulesLocationPaths.Count; j++)
                        {
                            List<APackage> packages = InterfaceManager.singleton.sceneScript.GPManager.PackageManager.Packages.FindAll(x => x.ModuleIds.Contains(module.Id));
                            bool found = false;
                            foreach (APackage package in packages)
                            {
                                string modulePathClassic = InterfaceManager.singleton.sceneScript.GPManager.GlobalSettings.ModulesLocationPaths[j] + "/" + package.Name + "/" + package.Name + ".exe";
                                string modulePathMorph = InterfaceManager.singleton.sceneScript.GPManager.GlobalSettings.ModulesLocationPaths[j] + "/" + package.Name + " [PhysioVR]/" + package.Name + ".exe";
                                string moduleInfoPathClassic = InterfaceManager.singleton.sceneScript.GPManager.GlobalSettings.ModulesLocationPaths[j] + "/" + package.Name + "/" + package.Name + "_DATA/Resources/info.info";
                                string moduleInfoPathMorph = InterfaceManager.singleton.sceneScript.GPManager.GlobalSettings.ModulesLocationPaths[j] + "/" + package.Name + " [PhysioVR]/" + package.Name + "_DATA/Resources/info.info";
                                found = found || go_module.GetComponent<LaunchModule>().isInstalled || (File.Exists(modulePathClassic) && File.Exists(moduleInfoPathClassic)) || (File.Exists(modulePathMorph) && File.Exists(moduleInfoPathMorph));
                            }
                            go_module.GetComponent<LaunchModule>().isInstalled = found;
                        }

                        // A tile is kept only when its installed state matches this pass, so each
                        // of the two passes keeps the other's rejected half.
                        if (go_module.GetComponent<LaunchModule>().isInstalled == drawInstalledModules)
                        {
                            _modulesGO.Add(go_module);
                        }
                        else
                        {
                            Destroy(go_module);
                        }
                    }
                }
            }

            if (drawInstalledModules)
            {
                Refresh(false);
            }
        }

        private IEnumerator WaitAframe()
        {
            // Refreshes again at the end of the first frame after Start.
            yield return new WaitForEndOfFrame();
            Refresh();
        }

        private void ShowPopUp()
        {
            showPopUp.Invoke();
        }
    }
}
