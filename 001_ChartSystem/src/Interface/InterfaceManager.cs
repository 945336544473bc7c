/*
 * Drives the main chart-system screen from the shared GPManager state reached through sceneScript.
 * On every frame Update rebuilds the patient search options, detects a change of patient, shows or
 * hides panels depending on whether a patient and a session are selected, and writes the
 * date-format dropdown back into the global settings. When the selected patient changes,
 * LoadSessions starts a background thread that reads the patient's session JSON files, adds them
 * to the session manager and raises flags. A coroutine polls one of those flags and invokes
 * NewSessionLoaded on the main thread. Static helpers turn dates, parameters and module names into
 * display strings using the global date format and the current language, and they reach the
 * manager through the singleton set in Awake.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Threading;
using UnityEngine.Events;
using I2.Loc;

namespace Interface
{
    public class InterfaceManager : MonoBehaviour
    {
        /// <summary>
        /// The first instance to run Awake sets this. The static helpers such as DateToString read
        /// the settings through it, so they need Awake to have run first.
        /// </summary>
        public static InterfaceManager singleton = null;

        [Header("Globals scene elements")]
        //Panels
        public InputFieldDropdown patientSearchBar;
        public Text patientName;
        public Button patientEdition;
        public LoginPanel loginPanel;
        public SceneScript sceneScript;
        public TMPro.TMP_InputField settingsInputPath;
        public GameObject settingsPanelContent;
        public LeftMiniPanel[] miniPanels;
        public GameObject buttonNewSession;
        public GameObject choiceGraphPanel;
        public GameObject templatePanel;
        public GameObject panel_Practitien;
        public Text practitionerName;
        public TMPro.TMP_InputField modulesPathContainer;
        public GameObject popUp_disconnectPatient;
        public Dropdown dateFormatDropdown;
        public Dropdown languageDropdown;
        public GameObject panel_blockedGP;
        public GameObject panel_ClickButtonGiant;

        [Header("Patients elements")]
        public GameObject content_sessions;
        public GameObject content_settings_1;
        public GameObject content_settings_2;
        public GameObject content_settings_3;
        public GameObject content_filters;
        public Text text_filters;
        public GameObject content_outputs;

        public GameObject panel_sessions;
        public GameObject panel_settings;
        public GameObject panel_comments;
        public GameObject panel_choice;
        public GameObject panel_outputs;
        public GameObject panel_account;
        public GameObject panel_GPsettings;
        public GameObject panel_softwares;

        public GameObject toggle_input;
        public GameObject toggle_default;
        public GameObject toggle_output;

        public GameObject graph_modulesContent;
        public GameObject graph_sessionContent;
        public GameObject graph_parametersContent;
        public GameObject legendContent;

        public TMPro.TMP_InputField content_text;

        /// <summary>
        /// Default data root built from the current user name. Awake replaces it with the value
        /// held by sceneScript. The Sessions, Practionners and Patients paths used below are all
        /// built from it.
        /// </summary>
        public string GPDataFolderPath = "C:/Users/" + Environment.UserName + "/AppData/LocalLow/Solvira/GPData";

        public GameObject prefab_outputs;
        public RectTransform ParametersViewport;
        public Text text_finalParameters;
        public Text text_resultParameters;

        public Toggle[] toggles_launchChoice;

        public InputField pageIndex;
        public Text pageMax;
        /// <summary>
        /// PageNext and PagePrevious read this to compute the page they pass to LoadSessions. It
        /// starts at -1.
        /// </summary>
        private int _pageIndex = -1;
        private int _sessionsCount;
        private int _pageCount;

        [Header("Settings")]
        public Patient prev_selectedPatient = null;
        public GameObject inputfield_patients;
        public GameObject inputfield_pathologies;
        public GameObject inputfield_doctors;
        public GameObject inputfield_specialities;
        public GameObject dropdown_GPversion;

        //===================================================================
        #region private Variables
        private Dictionary<string, Sprite> _sprites = new Dictionary<string, Sprite>();
        /// <summary>
        /// Both sprite caches are keyed by module name, so each sprite is loaded from Resources
        /// once per name. A failed load is not cached, so it is tried again on every call.
        /// </summary>
        private Dictionary<string, Sprite> _previews = new Dictionary<string, Sprite>();

        private ChartPanelScript _cps;

        /// <summary>
        /// The session loader thread. LoadSessions aborts a running loader before it starts a new
        /// one, and OnApplicationQuit aborts it too.
        /// </summary>
        private Thread _thread;

        /// <summary>
        /// Invoked from the SendRefreshPanelsEvent coroutine, so listeners run on the main thread
        /// even when the loader thread raised the request.
        /// </summary>
        public UnityEvent NewSessionLoaded;
        /// <summary>
        /// Set by Update on a patient change and by the loader thread. The coroutine reads and
        /// clears it at most once per second, so several sets within that second give a single
        /// Invoke.
        /// </summary>
        private bool _refreshPanelsEvent = false;
        #endregion

        private void Awake()
        {
            if(!singleton)
            {
                singleton = this;
            }
            else
            {
                // This destroys only this component, not its GameObject. The assignment after the
                // if still runs on the duplicate.
                Destroy(this);
            }
            GPDataFolderPath = sceneScript.GPDataFolderPath;
        }

        void Start()
        {
            _cps = singleton.choiceGraphPanel.GetComponent<ChartPanelScript>();
            // French maps to index 0 and any other language to 1, matching SetLanguage, which
            // stores French for 0 and English for 1.
            languageDropdown.value = LocalizationManager.CurrentLanguage == "French" ? 0 : 1;
            // Update copies the dropdown into the settings every frame, so it starts from the stored index.
            dateFormatDropdown.value = sceneScript.GPManager.GlobalSettings.dateFormatIndex;

            // Starts the endless poll that turns _refreshPanelsEvent into NewSessionLoaded events.
            StartCoroutine(SendRefreshPanelsEvent());
        }

        void Update()
        {
            // Stretches the parameters viewport to fill its parent on every frame.
            ParametersViewport.anchorMin = Vector2.zero;
            ParametersViewport.anchorMax = Vector2.one;

            // Another process can ask the application to close by creating a file named
            // close.param in the working directory. The file is deleted before quitting, so one
            // request is consumed once.
            if(File.Exists("close.param"))
            {
                File.Delete("close.param");
                Application.Quit();
            }

            #region Patient Search Bar
            // Options are rebuilt from all patients on every frame as "LastName FirstName" and
            // sorted with string CompareTo. SelectPatient matches against the same text.
            patientSearchBar.options.Clear();
            foreach(Patient p in singleton.sceneScript.GPManager.PatientManager.Patients)
            {
                patientSearchBar.options.Add(p.UserInformations.LastName + " " + p.UserInformations.FirstName);
            }
            patientSearchBar.options.Sort((x, y) => x.CompareTo(y));
            #endregion
            bool patientIsChanging = prev_selectedPatient != sceneScript.GPManager.CurrentPatient;
            // On a patient change the current session and its GameObject are cleared, so the
            // session-dependent panels hide this frame, and a refresh event is queued.
            if (prev_selectedPatient != sceneScript.GPManager.CurrentPatient)
            {
                sceneScript.GPManager.CurrentSession = null;
                sceneScript.GPManager.CurrentSessionGO = null;
                if (_refreshPanelsEvent == false)
                {
                    _refreshPanelsEvent = true;
                }
            }

            prev_selectedPatient = sceneScript.GPManager.CurrentPatient;

            panel_choice.SetActive(sceneScript.GPManager.CurrentPatient != null);

            // This runs on every frame while no patient is selected, and once on the frame of a
            // change. It turns the first toggle of panel_choice on and the second off, then
            // rebuilds the session list.
            if (sceneScript.GPManager.CurrentPatient == null || patientIsChanging)
            {
                panel_choice.transform.GetChild(0).GetComponent<Toggle>().isOn = true;
                panel_choice.transform.GetChild(1).GetComponent<Toggle>().isOn = false;

                sceneScript.RefreshSessionsLists(content_sessions);
                patientIsChanging = false;
                prev_selectedPatient = sceneScript.GPManager.CurrentPatient;
            }

            FromGP();
            ToGP();

            patientEdition.gameObject.SetActive(sceneScript.GPManager.CurrentPatient != null);

            if(sceneScript.GPManager.CurrentPatient != null)
            {
                patientName.text = sceneScript.GPManager.CurrentPatient.UserInformations.LastName + " " + sceneScript.GPManager.CurrentPatient.UserInformations.FirstName;
            }
            else
            {
                patientName.text = string.Empty;
            }

            bool VVD = false;

            AModule module = null;
            // The module is looked up by the current session's SelectedModuleID. With no session
            // or no matching module, VVD stays false.
            if (sceneScript.GPManager.CurrentSession != null)
            {
                // check if current module has VVD
                module = sceneScript.GPManager.ModuleManager.Modules.Find(x => x.Id == sceneScript.GPManager.CurrentSession.SelectedModuleID);
            }

            if (module != null)
            {
                // A module whose name starts with any of these prefixes counts as VVD. For such a
                // module the settings background turns darker and the third launch choice is
                // hidden. For example, a module named "RFT;..." sets it.
                VVD = 
                    module.Name.StartsWith("VVS") ||
                    module.Name.StartsWith("VVS Dynamique") ||
                    (module.Name.StartsWith("RFT")) || 
                    (module.Name.StartsWith("HemiNeg")) || 
                    (module.Name.StartsWith("Supermarket")) ||
                    (module.Name.StartsWith("AVD"));
            }

            // The sessions panel and the new-session button need a patient. The settings, comments
            // and outputs panels need a session.
            panel_sessions.SetActive(sceneScript.GPManager.CurrentPatient != null);
            panel_settings.SetActive(sceneScript.GPManager.CurrentSession != null);
            panel_comments.SetActive(sceneScript.GPManager.CurrentSession != null);
            panel_outputs.SetActive(sceneScript.GPManager.CurrentSession != null);

            buttonNewSession.SetActive(sceneScript.GPManager.CurrentPatient != null);

            text_resultParameters.gameObject.SetActive(false);
            // The background is white scaled by 0.75 for VVD modules and a fixed light grey
            // otherwise.
            singleton.content_settings_3.transform.parent.parent.gameObject.GetComponent<Image>().color = VVD? Color.white * 0.75f : new Color(0.95703125f, 0.95703125f, 0.95703125f, 1f);

            toggles_launchChoice[2].gameObject.SetActive(!VVD); // disable FullSimulation protcol if VVS is loaded
            // If the now hidden third choice was selected, the selection moves to the second
            // choice so no hidden option stays on.
            if (VVD && toggles_launchChoice[2].isOn) 
            {
                toggles_launchChoice[1].isOn = true;
                toggles_launchChoice[2].isOn = false;
            }

            if (sceneScript.GPManager.CurrentSession != null)
            {
                // Selects the list entry whose GameObject name equals the session id. The session
                // list must already contain a child with that name.
                content_sessions.transform.Find(sceneScript.GPManager.CurrentSession.Id).GetComponent<Toggle>().isOn = true;
            }

            if (practitionerName != null && sceneScript.GPManager.CurrentPractionner != null)
            {
                practitionerName.text = sceneScript.GPManager.CurrentPractionner.UserInformations.LastName + " " + sceneScript.GPManager.CurrentPractionner.UserInformations.FirstName;
            }

            // The dropdown is the source of the date format on every frame. Start seeds the
            // dropdown from the settings, so this write keeps a stored value.
            sceneScript.GPManager.GlobalSettings.dateFormatIndex = dateFormatDropdown.value;
            panel_Practitien.SetActive(!panel_account.activeSelf && !panel_GPsettings.activeSelf);

            // The language is reapplied from the global settings on every frame, so a SetLanguage
            // call takes effect on the next Update.
            LocalizationManager.CurrentLanguage = sceneScript.GPManager.GlobalSettings.language;
            text_filters.text = string.Empty;
            // Shows the localized name of the first hovered filter and leaves the text empty when
            // none is hovered. Every child of content_filters must carry a ModuleFilter.
            foreach (Transform t in singleton.content_filters.transform)
            {
                ModuleFilter mf = t.gameObject.GetComponent<ModuleFilter>();
                if (mf.hovered)
                {
                    text_filters.text = GetModuleName(mf.module);
                    break;
                }
            }
        }

        public void LogOut()
        {
            if (sceneScript.GPManager.CurrentPractionner == null)
                return;
            
            // The practitioner's name is logged here, before the practitioner is cleared below.
            LogManager.Log("Practitionner logged out : " + sceneScript.GPManager.CurrentPractionner.UserInformations.FirstName + " " + sceneScript.GPManager.CurrentPractionner.UserInformations.LastName);
            
            // The sceneScript disconnect and unselect calls run before the manager's practitioner,
            // patient and session are set to null.
            sceneScript.DisconnectPractionner(false);
            sceneScript.UnselectCurrentPatient();
            sceneScript.GPManager.CurrentPractionner = null;
            sceneScript.GPManager.CurrentPatient = null;
            sceneScript.GPManager.CurrentSession = null;
        }

        /// <summary>
        /// Registers the practitioner, saves it as Practionners/First.Last;Id.json under the data
        /// root, then makes it the current practitioner.
        /// </summary>
        public void NewPractitioner(Practionner practionner)
        {
            sceneScript.GPManager.AddPractionner(practionner);
            CommunicationManager.ExportClass(singleton.GPDataFolderPath + "/Practionners/" + practionner.UserInformations.FirstName + "." + practionner.UserInformations.LastName + ";" + practionner.Id + ".json", practionner, true);
            sceneScript.GPManager.CurrentPractionner = practionner;
        }

        public void RefreshSessions()
        {
            sceneScript.RefreshSessionsLists(content_sessions);
        }

        private void ToGP()
        {
        }

        private void FromGP()
        {
        }

        /// <summary>
        /// Picks the start mode from the toggles in this order: input values, then output values,
        /// and default values when neither is on.
        /// </summary>
        public void LaunchParameteredSession()
        {
            if(toggle_input.GetComponent<Toggle>().isOn)
            {
                sceneScript.StartModuleWithInputValues();
            }
            else if (toggle_output.GetComponent<Toggle>().isOn)
            {
                sceneScript.StartModuleWithOutputValues();
            }
            else
            {
                sceneScript.StartModuleWithDefaultValues();
            }
        }

        /// <summary>
        /// Returns the cached sprite when there is one. Otherwise it loads from Resources using the
        /// logo path's file name without extension, so a logo path "Logos/abc.png" loads "abc". A
        /// failure is logged and returns null.
        /// </summary>
        public Sprite GetSpriteFromModule(AModule module)
        {
            if (module == null)
                return null;

            if (_sprites.ContainsKey(module.Name))
                return _sprites[module.Name];

            Sprite toRet = Resources.Load<Sprite>(Path.GetFileNameWithoutExtension(module.GetLogoPath()));
            if (toRet)
            {
                _sprites.Add(module.Name, toRet);
                return toRet;
            }
            else
            {
                Debug.Log("Can't Load sprite " + Path.GetFileNameWithoutExtension(module.GetLogoPath()) + " at " + module.GetLogoPath());
            }

            return null;
        }

        /// <summary>
        /// Loads from Resources/Previews/&lt;module Id&gt; but caches under the module name. A
        /// failure is logged and returns null.
        /// </summary>
        public Sprite GetPreviewFromModule(AModule module)
        {
            if (module == null)
                return null;

            if (_previews.ContainsKey(module.Name))
                return _previews[module.Name];

            Sprite toRet = Resources.Load<Sprite>("Previews/" + module.Id);
            if (toRet)
            {
                _previews.Add(module.Name, toRet);
                return toRet;
            }
            else
            {
                Debug.Log("Can't Load preview " + Path.GetFileNameWithoutExtension(module.GetLogoPath()) + " at Previews/" + module.Id + " for module " + module.Name);
            }

            return null;
        }


        /// <summary>
        /// Picks the first patient whose "LastName FirstName" starts with the item's name, ignoring
        /// case; no match sets the current patient to null. Sessions reload only when the selection
        /// actually changes. The tab toggles are then switched, and any exception from missing
        /// objects is swallowed.
        /// </summary>
        public void SelectPatient(GameObject item)
        {
            Patient prev = singleton.sceneScript.GPManager.CurrentPatient;
            singleton.sceneScript.GPManager.CurrentPatient = singleton.sceneScript.GPManager.PatientManager.Patients.Find(x => (x.UserInformations.LastName + " " + x.UserInformations.FirstName).StartsWith(item.name, true, null));

            if (prev != singleton.sceneScript.GPManager.CurrentPatient)
            {
                LoadSessions();
            }

            try
            {
                GameObject.Find("Button_Patients").GetComponent<Toggle>().isOn = true;
                GameObject.Find("Button_Logiciels").GetComponent<Toggle>().isOn = false;
            }
            catch (Exception e)
            {
            }
        }

        public void SelectPatient(InputFieldDropdown ifd)
        {
            Debug.Log("Set Current Patient ifd");
            Patient prev = singleton.sceneScript.GPManager.CurrentPatient;
            // Empty input text matches no patient, so clearing the field clears the current
            // patient.
            singleton.sceneScript.GPManager.CurrentPatient = singleton.sceneScript.GPManager.PatientManager.Patients.Find(x => ifd.inputField.text != string.Empty && (x.UserInformations.LastName + " " + x.UserInformations.FirstName).StartsWith(ifd.inputField.text, true, null));
            if (prev != singleton.sceneScript.GPManager.CurrentPatient)
            {
                LoadSessions();
            }

            try
            {
                GameObject.Find("Button_Patients").GetComponent<Toggle>().isOn = true;
                GameObject.Find("Button_Logiciels").GetComponent<Toggle>().isOn = false;
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Creates the Sessions folder if needed, stops any running loader and starts a new
        /// LoadThreadSessions thread.
        /// </summary>
        public void LoadSessions(int page = -1)
        {
            if (!Directory.Exists(GPDataFolderPath + "/Sessions"))
            {
                Directory.CreateDirectory(GPDataFolderPath + "/Sessions");
            }

            if (_thread != null)
            {
                _thread.Abort();
                _thread = null;
            }

            _thread = new Thread(LoadThreadSessions);
            _thread.Start();
        }

        /// <summary>
        /// Runs off the main thread. It collects the existing session files listed in the current
        /// patient's SessionsID, orders them newest first, and imports those not yet in the session
        /// manager. Any exception, including a null current patient, is logged and ends the load.
        /// </summary>
        private void LoadThreadSessions()
        {
            Debug.Log("Start thread Load sessions");

            try
            {
                List<string> sessionsID = singleton.sceneScript.GPManager.CurrentPatient.SessionsID;
                Debug.Log("Session : " + sessionsID.Count);
                List<FileInfo> sessionFiles = new List<FileInfo>();
                foreach (string s in sessionsID)
                {
                    if (File.Exists(GPDataFolderPath + "/Sessions/" + s + ".json"))
                    {
                        sessionFiles.Add(new FileInfo(GPDataFolderPath + "/Sessions/" + s + ".json"));
                    }
                }
                // Descending order by file creation time in UTC, so the newest session comes
                // first.
                sessionFiles.Sort((x, y) => y.CreationTimeUtc.CompareTo(x.CreationTimeUtc));

                for (int i = 0; i < sessionFiles.Count; i++)
                {
                    // The session id is the file name with the 5-character ".json" suffix removed,
                    // e.g. "abc.json" becomes "abc". Already loaded sessions are skipped. The search is
                    // locked, as the main thread searches and removes in the list meanwhile.
                    Session loaded;
                    lock (sceneScript.GPManager.SessionManager.Sessions)
                        loaded = sceneScript.GPManager.SessionManager.Sessions.Find(x => x.Id == sessionFiles[i].Name.Substring(0, sessionFiles[i].Name.Length - 5));
                    if (loaded == null)
                    {
                        // After importing a session, _threadForceRefreshSessionList asks
                        // sceneScript to rebuild the session list, and the flag on the next line
                        // queues a panel refresh.
                        sceneScript.GPManager.SessionManager.AddSession(CommunicationManager.ImportClass(sessionFiles[i].FullName, typeof(Session), true) as Session);
                        sceneScript._threadForceRefreshSessionList = true;
                        _refreshPanelsEvent = true;
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                _thread = null;
            }
            // Set after a failure too, so the panels refresh once the thread ends.
            _refreshPanelsEvent = true;
        }

        public void PageNext()
        {
            LoadSessions(_pageIndex + 1);
        }

        public void PagePrevious()
        {
            LoadSessions(_pageIndex - 1);
        }

        public void SetPageIndex(string index)
        {
            // The text is one-based, so "3" gives 2. Non-numeric text makes int.Parse throw.
            LoadSessions(int.Parse(index) - 1);
        }

        /// <summary>
        /// Opens the disconnect pop-up only while a patient is selected.
        /// </summary>
        public void OpenLogicielPanel()
        {
            {
                if (sceneScript.GPManager.CurrentPatient != null)
                {
                    popUp_disconnectPatient.SetActive(true);
                }
            }
        }

        public void DisconnectPatient()
        {
            Debug.Log("Disconnect");
            sceneScript.GPManager.CurrentPatient = null;
            // Clearing prev_selectedPatient too means the next Update sees no change and queues no
            // refresh event. The null-patient branch in Update still resets the toggles and the
            // session list.
            prev_selectedPatient = null;

            try
            {
                GameObject.Find("InputField_PatientSearching").GetComponent<InputField>().text = string.Empty;
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Index 0 gives day first and any other index gives month first. Slashes are quoted so a
        /// literal "/" appears whatever the culture's date separator is. The three helpers below
        /// follow the same index rule.
        /// </summary>
        public static string DateToString(DateTime t)
        {
            switch (singleton.sceneScript.GPManager.GlobalSettings.dateFormatIndex)
            {
                case 0://DD/MM/YYYY
                    return t.ToString("dd'/'MM'/'yyyy HH:mm");
                default://MM/DD/YYYY
                    return t.ToString("MM'/'dd'/'yyyy HH:mm");
            }
        }
        public static string GetDateFormat()
        {
            switch (singleton.sceneScript.GPManager.GlobalSettings.dateFormatIndex)
            {
                case 0://DD/MM/YYYY
                    return "dd'/'MM'/'yyyy";
                default://MM/DD/YYYY
                    return "MM'/'dd'/'yyyy";
            }
        }
        public static string GetDateAndHourFormat()
        {
            switch (singleton.sceneScript.GPManager.GlobalSettings.dateFormatIndex)
            {
                case 0://DD/MM/YYYY
                    return "dd'/'MM'/'yyyy HH:mm";
                default://MM/DD/YYYY
                    return "MM'/'dd'/'yyyy HH:mm";
            }
        }
        public static string DateToBirthDate(DateTime t)
        {
            switch (singleton.sceneScript.GPManager.GlobalSettings.dateFormatIndex)
            {
                case 0://DD/MM/YYYY
                    return t.ToString("dd'/'MM'/'yyyy");
                default://MM/DD/YYYY
                    return t.ToString("MM'/'dd'/'yyyy");
            }
        }

        /// <summary>
        /// Picks a neighbour to select next from the patient's sessions: the following one,
        /// otherwise the preceding one. For example, removing index 2 of 3 picks index 1. The
        /// session is then removed from the manager and from the patient, the patient file is
        /// rewritten, the session file is deleted, the list is rebuilt and the neighbour is
        /// selected.
        /// </summary>
        public void RemoveCurrentSession()
        {
            if (sceneScript.GPManager.CurrentSession != null)
            {
                // Needs a current practitioner and patient, as the log reads their names.
                LogManager.Log("Practitionner " + sceneScript.GPManager.CurrentPractionner.UserInformations.FirstName + " " + sceneScript.GPManager.CurrentPractionner.UserInformations.LastName + " remove session " + sceneScript.GPManager.CurrentSession.Id + " for patient " + sceneScript.GPManager.CurrentPatient.UserInformations.FirstName + " " + sceneScript.GPManager.CurrentPatient.UserInformations.LastName);
                List<Session> sessionsList;
                lock (sceneScript.GPManager.SessionManager.Sessions)
                    sessionsList = sceneScript.GPManager.SessionManager.Sessions.FindAll(x => x.PatientID == sceneScript.GPManager.CurrentPatient.Id);

                int index = sessionsList.IndexOf(sceneScript.GPManager.CurrentSession);
                Session nextSession = null;
                if (index + 1 < sessionsList.Count)
                {
                    nextSession = sessionsList[index + 1];
                }
                else if (index - 1 >= 0)
                {
                    nextSession = sessionsList[index - 1];
                }
                else
                {
                    nextSession = null;
                }

                if (nextSession != null)
                {
                    Debug.Log("Next " + nextSession.Id);
                }

                lock (sceneScript.GPManager.SessionManager.Sessions)
                    sceneScript.GPManager.SessionManager.Sessions.Remove(sceneScript.GPManager.CurrentSession);

                if (sceneScript.GPManager.CurrentPatient != null)
                {
                    sceneScript.GPManager.CurrentPatient.SessionsID.Remove(sceneScript.GPManager.CurrentSession.Id);
                    CommunicationManager.ExportClass(singleton.GPDataFolderPath + "/Patients/" + sceneScript.GPManager.CurrentPatient.UserInformations.FirstName + "." + sceneScript.GPManager.CurrentPatient.UserInformations.LastName + ";" + sceneScript.GPManager.CurrentPatient.Id + ".json", sceneScript.GPManager.CurrentPatient, true);
                }

                if (File.Exists(singleton.GPDataFolderPath + "/Sessions/" + sceneScript.GPManager.CurrentSession.Id + ".json"))
                {
                    File.Delete(singleton.GPDataFolderPath + "/Sessions/" + sceneScript.GPManager.CurrentSession.Id + ".json");
                }

                sceneScript.GPManager.CurrentSession = null;
                sceneScript.GPManager.CurrentSessionGO = null;
                sceneScript.RefreshSessionsLists(content_sessions);

                if (nextSession != null)
                {
                    GameObject go = content_sessions.transform.Find(nextSession.Id).gameObject;
                    // Simulates a click with a null event on the rebuilt entry, then sets the
                    // session and the toggle directly.
                    go.GetComponent<SessionDebug>().OnPointerClick(null);
                    sceneScript.GPManager.CurrentSession = nextSession;
                    Debug.Log("Select");
                    go.GetComponent<Toggle>().isOn = true;
                    Debug.Log(go.GetComponent<Toggle>().isOn);
                }
            }
        }

        /// <summary>
        /// Null gives "-". A JObject gives the selected dropdown option when its index is in range,
        /// and the slider default otherwise. A "Time:" prefix, in any case, gives H:MM:SS. Numbers
        /// get one decimal with a trailing ".0" dropped, and any other text is returned unchanged.
        /// </summary>
        public static string GetStringFromParameter(AParameter p)
        {
            if (p == null || p.Content == null)
                return "-";

            if (p.Content is JObject)
            {
                JObject o = p.Content as JObject;
                if (o != null)
                {
                    SliderInfo si = o.ToObject<SliderInfo>();
                    DropdownInfo di = o.ToObject<DropdownInfo>();

                    if (di != null && di != new DropdownInfo() && di.IndexSelected >= 0 && di.Options != null && di.IndexSelected < di.Options.Count)
                    {
                        return di.Options[di.IndexSelected];
                    }
                    else
                    {
                        return si.DefaultValue.ToString();
                    }
                }
            }

            if (p.Content.ToString().StartsWith("Time:", true, null))
            {
                // Substring(5) skips the 5 characters of "Time:". For example, 3725 gives 1 hour,
                // leaving 125, which gives 2 minutes and 5 seconds, so the result is "1:02:05".
                // Negative values clamp to "0:00:00". A non-integer rest makes int.Parse throw out
                // of this method.
                int timeSec = int.Parse(p.Content.ToString().Substring(5));
                if (timeSec < 0)
                    timeSec = 0;

                int hours = Mathf.FloorToInt(timeSec / 3600);
                timeSec -= hours * 3600;

                int minutes = Mathf.FloorToInt(timeSec / 60);
                timeSec -= minutes * 60;

                return hours + ":" + (minutes < 10 ? "0" + minutes : minutes.ToString()) + ":" + (timeSec < 10 ? "0" + timeSec : timeSec.ToString());
            }
            
            try
            {
                float v = float.Parse(p.Content.ToString());
                // For example, "2.04" becomes "2.0" and then "2", while "3.14" becomes "3.1".
                string w = v.ToString("0.0");
                if (w.EndsWith(".0"))
                    return w.Substring(0, w.Length - 2);
                else
                    return w;
            }
            catch (Exception e) { }

            return p.Content.ToString();
        }

        /// <summary>
        /// Empty text gives "-". True, false and none words are translated for French or otherwise
        /// given in English. Whole numbers lose their decimals, fractions keep one decimal with
        /// "0.0" shown as "0" (so "0.04" gives "0"), and non-numeric text is returned unchanged.
        /// </summary>
        public static string FormatedString(string text)
        {
            if (text == string.Empty)
                return "-";
            
            if (LocalizationManager.CurrentLanguage == "French")
            {
                if (text == "true" || text == "True")
                    return "Oui";
                else if (text == "false" || text == "False")
                    return "Non";
                else if (text == "none" || text == "None")
                    return "Aucun";
            }
            else
            {
                if (text == "true" || text == "True")
                    return "Yes";
                else if (text == "false" || text == "False")
                    return "No";
                else if (text == "none" || text == "None")
                    return "None";
            }

            try
            {
                float v = float.Parse(text);
                if (v - Mathf.Floor(v) == 0)
                {
                    return v.ToString();
                }
                else
                {
                    string w = v.ToString("0.0");
                    if (w == "0.0")
                        return "0";
                    else
                        return w;
                }
            }
            catch (Exception e)
            {

            }

            return text;
        }

        public static string GetModuleName(AModule module)
        {
            if (module == null)
            {
                return string.Empty;
            }
            return GetModuleName(module.Name);
        }

        /// <summary>
        /// Splits the name on ';'. Five parts give part 3, or part 4 in English. Two parts give
        /// part 0, or part 1 in English. Any other count gives the first part. For example,
        /// "a;b;c;d;e" in English gives "e".
        /// </summary>
        public static string GetModuleName(string moduleName)
        {
            string[] splitted = moduleName.Split(';');

            int start = 0;
            if (LocalizationManager.CurrentLanguage == "English")
            {
                start = 1;
            }

            if ( splitted.Length == 5)
            {
                return splitted[3 + start];
            }
            if (splitted.Length == 2)
            {
                return splitted[start];
            }

            return splitted[0];
        }

        /// <summary>
        /// Dropdown values other than 0 and 1 leave the language unchanged.
        /// </summary>
        public void SetLanguage(Dropdown dropdown)
        {
            if (dropdown.value == 0)
            {
                sceneScript.GPManager.GlobalSettings.language = "French";
            }
            else if (dropdown.value == 1)
            {
                sceneScript.GPManager.GlobalSettings.language = "English";
            }
        }

        public void ShowNotInstalledModules(int value)
        {
            // Option 0 means not-installed modules are shown, and any other value hides them.
            sceneScript.GPManager.GlobalSettings.showNotInstalledModules = (value == 0);
        }

        public static GPManager GetGPManager()
        {
            return singleton.sceneScript.GPManager;
        }

        /// <summary>
        /// Waits half a second, then checks the flag once per second using real time, so a time
        /// scale of zero does not stop it.
        /// </summary>
        private IEnumerator SendRefreshPanelsEvent()
        {
            yield return new WaitForSecondsRealtime(0.5f);

            while (true)
            {
                if (_refreshPanelsEvent == true)
                {
                    NewSessionLoaded.Invoke();
                    _refreshPanelsEvent = false;
                }
                yield return new WaitForSecondsRealtime(1f);
            }
        }

        private void OnApplicationQuit()
        {
            if (_thread != null)
                _thread.Abort();
            _thread = null;
        }
    }
}
