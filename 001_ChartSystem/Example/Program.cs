// The engine's part of the launcher's start: Unity would load the scene that holds SceneScript and
// InterfaceManager; here the scene root is built in code, with what their messages need, and frames
// run until close.param (read by InterfaceManager) makes the program quit.
using System;
using System.Linq;
using System.Threading;
using Interface;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Builds in code the scene that the launcher's start would otherwise load, runs it frame by frame,
/// and prints on the console what it loaded.
/// </summary>
public static class Program
{
    /// <summary>
    /// The first RunFrame comes before Print, because Print reads InterfaceManager.singleton and
    /// the GPManager that SceneScript's Awake fills. The loop then runs frames until Engine.HasQuit
    /// is set, and returns 0.
    /// </summary>
    public static int Main()
    {
        Engine.LoadScene("Main", () => BuildScene());
        Engine.RunFrame();
        Print(InterfaceManager.singleton.sceneScript);

        while (!Engine.HasQuit)
        {
            Engine.RunFrame();
            // Converts FrameTime from seconds to milliseconds. The cast truncates: a FrameTime of
            // 0.0166 gives a 16 ms sleep.
            Thread.Sleep((int)(Engine.FrameTime * 1000));
        }
        Console.WriteLine("close.param: quit");
        return 0;
    }

    /// <summary>
    /// The scene root: SceneScript and InterfaceManager with their inspector fields filled.
    /// </summary>
    public static void BuildScene()
    {
        Transform root = new GameObject("Scene").transform;
        // SceneScript and InterfaceManager each sit on their own child of "Scene". Every UI object
        // built below hangs under InterfaceManager's transform.
        SceneScript sceneScript = Add<SceneScript>(root, "SceneScript");

        InterfaceManager im = Add<InterfaceManager>(root, "InterfaceManager");
        Transform ui = im.transform;
        im.sceneScript = sceneScript;
        im.NewSessionLoaded = new UnityEvent();
        im.choiceGraphPanel = Add<ChartPanelScript>(ui, "ChoiceGraphPanel").gameObject;
        // The chart panel starts hidden.
        im.choiceGraphPanel.SetActive(false);
        im.languageDropdown = Add<Dropdown>(ui, "LanguageDropdown");
        im.dateFormatDropdown = Add<Dropdown>(ui, "DateFormatDropdown");
        // Options in the order SetLanguage and the date helpers read the index.
        im.languageDropdown.AddOptions(new[] { "Français", "English" }.ToList());
        im.dateFormatDropdown.AddOptions(new[] { "DD/MM/YYYY", "MM/DD/YYYY" }.ToList());
        im.ParametersViewport = Add<RectTransform>(ui, "ParametersViewport");
        im.patientSearchBar = Add<InputFieldDropdown>(ui, "InputField_PatientSearching");
        // The search bar's inputField must be set, because InputFieldDropdown.Update reads its
        // text. content and template stay null here, so that Update returns early and no
        // suggestion rows are ever built.
        im.patientSearchBar.inputField = im.patientSearchBar.gameObject.AddComponent<InputField>();
        im.panel_choice = Child(ui, "Panel_Choice");
        Add<Toggle>(im.panel_choice.transform, "Choice0");
        Add<Toggle>(im.panel_choice.transform, "Choice1");
        // The three launch-choice toggles, in the order Input, Output, Default.
        im.toggles_launchChoice = new[] { Add<Toggle>(ui, "Input"), Add<Toggle>(ui, "Output"), Add<Toggle>(ui, "Default") };
        im.content_sessions = Child(ui, "Content_Sessions");
        // Content_Settings_3 sits two levels deep, under Settings/Viewport, and the Settings
        // object carries an Image.
        im.content_settings_3 = Child(Child(Add<Image>(ui, "Settings").transform, "Viewport").transform, "Content_Settings_3");
        im.content_filters = Child(ui, "Content_Filters");
        im.patientEdition = Add<Button>(ui, "PatientEdition");
        im.patientName = Add<Text>(ui, "PatientName");
        im.practitionerName = Add<Text>(ui, "PractitionerName");
        im.text_resultParameters = Add<Text>(ui, "Text_ResultParameters");
        im.text_filters = Add<Text>(ui, "Text_Filters");
        im.panel_sessions = Child(ui, "Panel_Sessions");
        im.panel_settings = Child(ui, "Panel_Settings");
        im.panel_comments = Child(ui, "Panel_Comments");
        im.panel_outputs = Child(ui, "Panel_Outputs");
        im.buttonNewSession = Child(ui, "ButtonNewSession");
        im.panel_Practitien = Child(ui, "Panel_Practitien");
        im.panel_account = Child(ui, "Panel_Account");
        im.panel_GPsettings = Child(ui, "Panel_GPsettings");
        // The log-in screen is built by BuildLoginPanel and hangs under the same UI root.
        im.loginPanel = BuildLoginPanel(ui);
        ChangeLogPanel changeLog = Add<ChangeLogPanel>(ui, "ChangeLogPanel");
        changeLog.dontShowAgain = Add<Toggle>(changeLog.transform, "DontShowAgain");
        // Clicking Close calls OnClickClose on the changelog panel through a persistent listener.
        ButtonTo(changeLog.transform, "Close", changeLog, "OnClickClose");
    }

    /// <summary>
    /// The log-in screen: the log-in, new-account and forgotten-password forms with their buttons wired
    /// to the handlers; logging in or creating an account hides it.
    /// </summary>
    public static LoginPanel BuildLoginPanel(Transform parent)
    {
        LoginPanel login = Add<LoginPanel>(parent, "LoginPanel");
        Transform t = login.transform;
        // Fills the LoginPanel fields directly, as the inspector would.
        login.allowUpdater = true;
        login.failColor = Color.red;
        login.username = Add<InputFieldDropdown>(t, "Username");
        // The username object carries an Image as well as its InputField.
        login.username.gameObject.AddComponent<Image>();
        login.username.inputField = login.username.gameObject.AddComponent<InputField>();
        login.password = Field(t, "Password");
        login.toggle_rememberMe = Add<Toggle>(t, "Toggle_RememberMe");
        login.image_button_login = ButtonTo(t, "Button_LogIn", login, "LogIn");
        login.new_usernameFirstName = Field(t, "NewFirstName");
        login.new_usernameLastName = Field(t, "NewLastName");
        login.new_password = Field(t, "NewPassword");
        login.new_password_confirmation = Field(t, "NewPasswordConfirmation");
        login.image_button_newUser = ButtonTo(t, "Button_NewAccount", login, "NewAccount");
        // ButtonTo returns the Image that sits on the button's own object, so buttonNewAccount is
        // the "Button_NewAccount" object itself.
        login.buttonNewAccount = login.image_button_newUser.gameObject;
        login.passwordRequirement = Child(t, "PasswordRequirement");
        login.lostPasswordButton = ButtonTo(t, "Button_LostPassword", login, "LoadInformation").gameObject;
        login.lost_question = Add<Text>(t, "LostQuestion");
        login.lost_answer = Field(t, "LostAnswer");
        login.lost_password = Field(t, "LostPassword");
        login.lost_password_confirmation = Field(t, "LostPasswordConfirmation");
        login.image_button_forgot = ButtonTo(t, "Button_Forgot", login, "ForgotPassword");
        login.lockedAccount = Child(t, "LockedAccount");
        login.lockedAccount_text = Add<Text>(login.lockedAccount.transform, "Text");
        login.panel_waitForUpdate = Child(t, "Panel_WaitForUpdate");
        // The wait-for-update panel starts hidden.
        login.panel_waitForUpdate.SetActive(false);
        // A single version label.
        login.softwareVersion_texts = new[] { Add<Text>(t, "SoftwareVersion") };
        login.onLogIn = new UnityEvent();
        // The persistent listener calls SetActive(false) on the panel's object, so onLogIn and
        // onSignIn hide the log-in screen. onNewPassword gets no listener.
        login.onLogIn.AddPersistentListener(login.gameObject, "SetActive", false);
        login.onSignIn = new UnityEvent();
        login.onSignIn.AddPersistentListener(login.gameObject, "SetActive", false);
        login.onNewPassword = new UnityEvent();
        return login;
    }

    /// <summary>
    /// An InputField with an Image on the same object.
    /// </summary>
    private static InputField Field(Transform parent, string name)
    {
        InputField field = Add<InputField>(parent, name);
        field.gameObject.AddComponent<Image>();
        return field;
    }

    /// <summary>
    /// Adds a Button whose click calls the named method on target. It returns the Image added to
    /// the same object, so callers can keep that Image or take its gameObject.
    /// </summary>
    private static Image ButtonTo(Transform parent, string name, UnityEngine.Object target, string method)
    {
        Button button = Add<Button>(parent, name);
        button.onClick.AddPersistentListener(target, method);
        return button.gameObject.AddComponent<Image>();
    }

    /// <summary>
    /// Makes a new empty GameObject and parents it under parent.
    /// </summary>
    public static GameObject Child(Transform parent, string name)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent);
        return go;
    }

    /// <summary>
    /// Child plus one component of type T. For example, Add&lt;Text&gt;(ui, "PatientName") gives a
    /// Text on a new "PatientName" object under ui.
    /// </summary>
    public static T Add<T>(Transform parent, string name) where T : Component
    {
        return Child(parent, name).AddComponent<T>();
    }

    /// <summary>
    /// Prints one console line per loaded collection: its count, then its entries joined with ", ".
    /// People are shown as "LastName FirstName".
    /// </summary>
    private static void Print(SceneScript sceneScript)
    {
        GPManager gp = sceneScript.GPManager;
        Console.WriteLine("GPData: " + sceneScript.GPDataFolderPath);
        Console.WriteLine("Language: " + gp.GlobalSettings.language + ", module locations: " + string.Join(", ", gp.GlobalSettings.ModulesLocationPaths));
        Console.WriteLine("Practitioners (" + gp.PractionnerManager.Practionners.Count + "): " + string.Join(", ", gp.PractionnerManager.Practionners.Select(x => x.UserInformations.LastName + " " + x.UserInformations.FirstName)));
        Console.WriteLine("Patients (" + gp.PatientManager.Patients.Count + "): " + string.Join(", ", gp.PatientManager.Patients.Select(x => x.UserInformations.LastName + " " + x.UserInformations.FirstName)));
        Console.WriteLine("Doctors (" + gp.DoctorManager.Doctors.Count + "): " + string.Join(", ", gp.DoctorManager.Doctors.Select(x => x.UserInformations.LastName + " " + x.UserInformations.FirstName)));
        Console.WriteLine("Pathologies (" + gp.pathologies.Count + "): " + string.Join(", ", gp.pathologies.Select(x => x.value)));
        Console.WriteLine("Specialities (" + gp.specialities.Count + "): " + string.Join(", ", gp.specialities.Select(x => x.value)));
        // Module names go through InterfaceManager.GetModuleName, the same helper the session rows
        // use.
        Console.WriteLine("Modules (" + gp.ModuleManager.Modules.Count + "): " + string.Join(", ", gp.ModuleManager.Modules.Select(x => InterfaceManager.GetModuleName(x))));
        Console.WriteLine("Packages (" + gp.PackageManager.Packages.Count + "): " + string.Join(", ", gp.PackageManager.Packages.Select(x => x.Name)));
        // Prints whatever text the log-in username field holds after the first frame.
        Console.WriteLine("Log-in screen, remembered practitioner: " + InterfaceManager.singleton.loginPanel.username.inputField.text);
        // Transform.Find searches only the direct children of InterfaceManager's transform.
        // ChangeLogPanel was added right under it, so the lookup finds it. activeSelf gives the
        // panel's own flag, whatever its parents' state.
        Console.WriteLine("Changelog shown: " + InterfaceManager.singleton.transform.Find("ChangeLogPanel").gameObject.activeSelf);
    }
}
