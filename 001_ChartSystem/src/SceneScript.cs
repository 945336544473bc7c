using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Interface;
using Debug = UnityEngine.Debug;

/// <summary>
/// The launcher's start: finds the data folder (GPData), loads into its GPManager the settings,
/// practitioners, patients, doctors, pathologies and specialities found there and the module and
/// package catalogue shipped with the program, then serves the scene: session list, module
/// launches, settings saving.
/// </summary>
public class SceneScript : MonoBehaviour
{
    /// <summary>
    /// Used when ./GPData.path (written by the settings panel) is absent or empty.
    /// </summary>
    public static readonly string DefaultGPDataFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "AppData/LocalLow/Solvira/GPData").Replace('\\', '/');

    /// <summary>
    /// The folders of GPData that the scripts read and write; File.WriteAllText needs them to exist.
    /// </summary>
    private static readonly string[] _dataFolders = { "Practionners", "Patients", "Doctors", "Sessions", "Pathologies", "Specialities", "Templates", "Templates_FR", "UserTemplates" };

    public GPManager GPManager = new GPManager();

    /// <summary>
    /// Row copied once per session by RefreshSessionsLists: a Toggle, a SessionDebug and a Text.
    /// </summary>
    public GameObject prefab_session;

    /// <summary>
    /// Set to rebuild the session list at the next frame; the second one is set by the session
    /// loader thread.
    /// </summary>
    public bool _forceRefreshSessionList;
    public volatile bool _threadForceRefreshSessionList;

    private string _GPDataFolderPath;

    /// <summary>
    /// Read from ./GPData.path on first use, so it is known before any Awake asks for it.
    /// </summary>
    public string GPDataFolderPath
    {
        get
        {
            if (_GPDataFolderPath == null)
            {
                _GPDataFolderPath = File.Exists("GPData.path") ? File.ReadAllText("GPData.path").Trim() : string.Empty;
                if (_GPDataFolderPath == string.Empty)
                {
                    _GPDataFolderPath = DefaultGPDataFolderPath;
                }
            }
            return _GPDataFolderPath;
        }
        set
        {
            _GPDataFolderPath = value;
        }
    }

    private void Awake()
    {
        LoadGPData();
    }

    private void Update()
    {
        if (_forceRefreshSessionList || _threadForceRefreshSessionList)
        {
            _forceRefreshSessionList = false;
            _threadForceRefreshSessionList = false;
            RefreshSessionsLists(InterfaceManager.singleton.content_sessions);
        }
    }

    /// <summary>
    /// Fills GPManager from the data folder and the catalogue, creating the missing folders.
    /// </summary>
    public void LoadGPData()
    {
        foreach (string folder in _dataFolders)
        {
            Directory.CreateDirectory(GPDataFolderPath + "/" + folder);
        }

        GPManager = new GPManager();
        if (File.Exists(GPDataFolderPath + "/Settings.json"))
        {
            GPManager.GlobalSettings = Import<GPManagerSettings>(GPDataFolderPath + "/Settings.json") ?? new GPManagerSettings();
        }

        GPManager.PractionnerManager.Practionners.AddRange(ImportFolder<Practionner>("Practionners"));
        GPManager.PatientManager.Patients.AddRange(ImportFolder<Patient>("Patients"));
        GPManager.DoctorManager.Doctors.AddRange(ImportFolder<Doctor>("Doctors"));
        GPManager.pathologies.AddRange(ImportFolder<APathologie>("Pathologies"));
        GPManager.specialities.AddRange(ImportFolder<ASpeciality>("Specialities"));

        // The catalogue ships with the program as plain JSON: {"Modules": [...], "Packages": [...]}.
        string cataloguePath = Application.streamingAssetsPath + "/Catalogue.json";
        if (File.Exists(cataloguePath))
        {
            string catalogue = File.ReadAllText(cataloguePath);
            GPManager.ModuleManager = JsonConvert.DeserializeObject<ModuleManager>(catalogue);
            GPManager.PackageManager = JsonConvert.DeserializeObject<PackageManager>(catalogue);
        }
        else
        {
            Debug.LogWarning("No module catalogue at " + cataloguePath);
        }

        Debug.Log("GPData " + GPDataFolderPath + " loaded: " + GPManager.PractionnerManager.Practionners.Count + " practitioners, " + GPManager.PatientManager.Patients.Count + " patients, " + GPManager.DoctorManager.Doctors.Count + " doctors, " + GPManager.ModuleManager.Modules.Count + " modules");
    }

    /// <summary>
    /// A file that cannot be read is logged and skipped: ImportClass gives null on bad JSON and
    /// throws on content that does not decrypt (plain text, another key).
    /// </summary>
    private T Import<T>(string path) where T : class
    {
        try
        {
            T item = CommunicationManager.ImportClass(path, typeof(T), true) as T;
            if (item == null)
            {
                Debug.LogWarning("Can't load " + path);
            }
            return item;
        }
        catch (Exception e)
        {
            Debug.LogWarning("Can't load " + path + ": " + e.Message);
            return null;
        }
    }

    private List<T> ImportFolder<T>(string folder) where T : class
    {
        List<T> items = new List<T>();
        foreach (string file in Directory.GetFiles(GPDataFolderPath + "/" + folder, "*.json").OrderBy(x => x, StringComparer.Ordinal))
        {
            T item = Import<T>(file);
            if (item != null)
            {
                items.Add(item);
            }
        }
        return items;
    }

    /// <summary>
    /// The stored form of a password: the Base64 of its SHA-256 hash.
    /// </summary>
    public static string EncodePasswordToBase64(string password)
    {
        using (SHA256 sha = SHA256.Create())
        {
            return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(password)));
        }
    }

    /// <summary>
    /// Writes GlobalSettings to &lt;GPData&gt;/Settings.json. Unless quick, the module locations are
    /// first taken from the settings panel's field, one folder a line.
    /// </summary>
    public void SaveGPGlobalSettings(bool quick = false)
    {
        if (!quick && InterfaceManager.singleton != null && InterfaceManager.singleton.modulesPathContainer != null)
        {
            GPManager.GlobalSettings.ModulesLocationPaths = InterfaceManager.singleton.modulesPathContainer.text
                .Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(x => x.Trim()).Where(x => x != string.Empty).ToList();
        }
        CommunicationManager.ExportClass(GPDataFolderPath + "/Settings.json", GPManager.GlobalSettings, true);
    }

    /// <summary>
    /// Shows the module locations in the settings panel's field, one folder a line.
    /// </summary>
    public void RefreshPackagesDetectedSettingsPanel(TMP_InputField field)
    {
        field.text = string.Join("\n", GPManager.GlobalSettings.ModulesLocationPaths.ToArray());
    }

    /// <summary>
    /// Ends the practitioner's use of the launcher; forgetRemembered also clears the remembered
    /// log-in and saves the settings.
    /// </summary>
    public void DisconnectPractionner(bool forgetRemembered)
    {
        if (forgetRemembered)
        {
            GPManager.GlobalSettings.PractionnerIDRemembered = string.Empty;
            SaveGPGlobalSettings(true);
        }
        GPManager.CurrentDoctor = null;
        GPManager.CurrentPractionner = null;
    }

    public void UnselectCurrentPatient()
    {
        GPManager.CurrentPatient = null;
        GPManager.CurrentSession = null;
        GPManager.CurrentSessionGO = null;
        if (InterfaceManager.singleton != null && InterfaceManager.singleton.patientSearchBar != null)
        {
            InterfaceManager.singleton.patientSearchBar.inputField.text = string.Empty;
        }
    }

    /// <summary>
    /// Rebuilds the rows under content: one copy of prefab_session per loaded session of the
    /// current patient, newest first, named by the session Id; rows whose module does not pass
    /// ModuleIDsFilter stay hidden.
    /// </summary>
    public void RefreshSessionsLists(GameObject content)
    {
        foreach (Transform t in content.transform)
        {
            Destroy(t.gameObject);
        }

        if (GPManager.CurrentPatient == null || prefab_session == null)
            return;

        List<Session> sessions;
        lock (GPManager.SessionManager.Sessions)
        {
            sessions = GPManager.SessionManager.Sessions.FindAll(x => x.PatientID == GPManager.CurrentPatient.Id);
        }
        sessions.Sort((x, y) => (y.EndDate ?? y.BeginDate ?? DateTime.MinValue).CompareTo(x.EndDate ?? x.BeginDate ?? DateTime.MinValue));

        foreach (Session session in sessions)
        {
            AModule module = GPManager.ModuleManager.Modules.Find(x => x.Id == session.SelectedModuleID);
            GameObject row = Instantiate(prefab_session, content.transform);
            row.name = session.Id;
            SessionDebug sessionDebug = row.GetComponent<SessionDebug>();
            sessionDebug.item = row;
            sessionDebug.session = session;
            sessionDebug.module = module;
            Text text = row.GetComponentInChildren<Text>(true);
            if (text != null)
            {
                DateTime? date = session.EndDate ?? session.BeginDate;
                text.text = InterfaceManager.GetModuleName(module) + (date.HasValue ? " " + InterfaceManager.DateToString(date.Value) : string.Empty);
            }
            row.SetActive(GPManager.ModuleIDsFilter.Count == 0 || GPManager.ModuleIDsFilter.Contains(session.SelectedModuleID));
        }
    }

    /// <summary>
    /// Makes the clicked session the current one and shows its comment.
    /// </summary>
    public void OnSessionChange(GameObject item, Session session, AModule module)
    {
        GPManager.CurrentSession = session;
        GPManager.CurrentSessionGO = item;
        if (InterfaceManager.singleton.content_text != null)
        {
            InterfaceManager.singleton.content_text.text = session.Comment;
        }
    }

    public void StartModuleWithInputValues()
    {
        StartCurrentSessionModule(GPManager.CurrentSession != null ? GPManager.CurrentSession.InputValues : null);
    }

    public void StartModuleWithOutputValues()
    {
        StartCurrentSessionModule(GPManager.CurrentSession != null ? GPManager.CurrentSession.OutputValues : null);
    }

    public void StartModuleWithDefaultValues()
    {
        StartCurrentSessionModule(null);
    }

    /// <summary>
    /// Starts again the module of the current session, with the given parameters or, when null,
    /// the module's own.
    /// </summary>
    private void StartCurrentSessionModule(SettingsManager settings)
    {
        if (GPManager.CurrentSession == null)
            return;

        AModule module = GPManager.ModuleManager.Modules.Find(x => x.Id == GPManager.CurrentSession.SelectedModuleID);
        if (module == null)
        {
            Debug.LogWarning("Unknown module " + GPManager.CurrentSession.SelectedModuleID);
            return;
        }
        APackage package = GPManager.PackageManager.Packages.Find(x => x.ModuleIds.Contains(module.Id) && GetPackageFolder(x) != null);
        if (package == null)
        {
            Debug.LogWarning("Module not installed " + module.Name);
            return;
        }
        StartProcessFromModuleSelected(package, module, settings);
    }

    /// <summary>
    /// The first module location holding the package's exe and its info file, in the plain or the
    /// " [PhysioVR]" folder; null when it is not installed.
    /// </summary>
    private string GetPackageFolder(APackage package)
    {
        foreach (string location in GPManager.GlobalSettings.ModulesLocationPaths)
        {
            foreach (string folder in new[] { location + "/" + package.Name, location + "/" + package.Name + " [PhysioVR]" })
            {
                if (File.Exists(folder + "/" + package.Name + ".exe") && File.Exists(folder + "/" + package.Name + "_DATA/Resources/info.info"))
                {
                    return folder;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Writes the module's input file, &lt;Package&gt;_DATA/Resources/Communication/Input.json, plain:
    /// the module's Name, the full path of the current patient's file (empty with no patient; the
    /// module finds the data folder and the practitioner through it) and the parameters (settings,
    /// or the module's own when null), then starts the package's exe in its folder.
    /// </summary>
    public void StartProcessFromModuleSelected(APackage package, AModule module, SettingsManager settings)
    {
        string folder = GetPackageFolder(package);
        if (folder == null)
        {
            Debug.LogWarning("Package not installed " + package.Name);
            return;
        }

        Patient patient = GPManager.CurrentPatient;
        string patientFile = patient != null ? Path.GetFullPath(GPDataFolderPath + "/Patients/" + patient.UserInformations.FirstName + "." + patient.UserInformations.LastName + ";" + patient.Id + ".json").Replace('\\', '/') : string.Empty;
        CommunicationSettings input = new CommunicationSettings(module.Name, patientFile, settings ?? module.SettingsManager);
        string communicationFolder = folder + "/" + package.Name + "_DATA/Resources/Communication";
        Directory.CreateDirectory(communicationFolder);
        CommunicationManager.ExportClass(communicationFolder + "/Input.json", input, true);

        Process.Start(new ProcessStartInfo(Path.GetFullPath(folder + "/" + package.Name + ".exe")) { WorkingDirectory = Path.GetFullPath(folder), UseShellExecute = false });
        LogManager.Log("Module started : " + module.Name + (GPManager.CurrentPatient != null ? " for patient " + GPManager.CurrentPatient.Id : string.Empty));
    }

    /// <summary>
    /// Starts the module with the parameters of a template file (a CommunicationSettings).
    /// </summary>
    public void StartTemplateFromModuleSelected(APackage package, AModule module, string templatePath)
    {
        CommunicationSettings template = CommunicationManager.ImportClass(templatePath, typeof(CommunicationSettings), true) as CommunicationSettings;
        if (template == null)
        {
            Debug.LogWarning("Can't load template " + templatePath);
            return;
        }
        StartProcessFromModuleSelected(package, module, template.Settings);
    }
}
