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

public static class Program
{
    public static int Main()
    {
        Engine.LoadScene("Main", () => BuildScene());
        Engine.RunFrame();
        Print(InterfaceManager.singleton.sceneScript);

        while (!Engine.HasQuit)
        {
            Engine.RunFrame();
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
        SceneScript sceneScript = Add<SceneScript>(root, "SceneScript");

        InterfaceManager im = Add<InterfaceManager>(root, "InterfaceManager");
        Transform ui = im.transform;
        im.sceneScript = sceneScript;
        im.NewSessionLoaded = new UnityEvent();
        im.choiceGraphPanel = Add<ChartPanelScript>(ui, "ChoiceGraphPanel").gameObject;
        im.choiceGraphPanel.SetActive(false);
        im.languageDropdown = Add<Dropdown>(ui, "LanguageDropdown");
        im.dateFormatDropdown = Add<Dropdown>(ui, "DateFormatDropdown");
        im.ParametersViewport = Add<RectTransform>(ui, "ParametersViewport");
        im.patientSearchBar = Add<InputFieldDropdown>(ui, "InputField_PatientSearching");
        im.patientSearchBar.inputField = im.patientSearchBar.gameObject.AddComponent<InputField>();
        im.panel_choice = Child(ui, "Panel_Choice");
        Add<Toggle>(im.panel_choice.transform, "Choice0");
        Add<Toggle>(im.panel_choice.transform, "Choice1");
        im.toggles_launchChoice = new[] { Add<Toggle>(ui, "Input"), Add<Toggle>(ui, "Output"), Add<Toggle>(ui, "Default") };
        im.content_sessions = Child(ui, "Content_Sessions");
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
    }

    private static GameObject Child(Transform parent, string name)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent);
        return go;
    }

    private static T Add<T>(Transform parent, string name) where T : Component
    {
        return Child(parent, name).AddComponent<T>();
    }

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
        Console.WriteLine("Modules (" + gp.ModuleManager.Modules.Count + "): " + string.Join(", ", gp.ModuleManager.Modules.Select(x => InterfaceManager.GetModuleName(x))));
        Console.WriteLine("Packages (" + gp.PackageManager.Packages.Count + "): " + string.Join(", ", gp.PackageManager.Packages.Select(x => x.Name)));
    }
}
