/*
 * Runs the settings, data-folder, backup, encryption, logging and information-panel behaviour end
 * to end, each test in its own temporary working directory given by InData. StartScene and
 * StartInformation rebuild the Main scene and run two frames before a test reads the result, and
 * Engine.RunFrame lets the panels react between steps. Dialog answers are fed through Console.In:
 * a path line chooses that path and an empty line stands for a cancelled dialog. Static state the
 * tests change is put back in InData's finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using I2.Loc;
using Interface;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SettingsTests
{
    /// <summary>
    /// Settings panel: the stored settings show at opening unmarked, a change is marked and Revert
    /// undoes it, SaveGPDatas writes Settings.json, and the next start reads it back.
    /// </summary>
    [Fact]
    public void SettingsPanelMarksRevertsSavesAndNextStartReadsBack()
    {
        InData(data =>
        {
            // The file is written before the scene starts, so the values shown at opening can only
            // come from reading it.
            CommunicationManager.ExportClass(data + "/Settings.json", new GPManagerSettings { language = "English", dateFormatIndex = 1, ModulesLocationPaths = { "M:/Modules" }, showNotInstalledModules = false }, true);
            SettingsPanelScript panel = StartScene();
            // English is index 1 (index 0 gives French below), the date format is stored as 1, and
            // showNotInstalledModules false is index 1, "Hide" in the Show/Hide options added by
            // StartScene.
            Assert.Equal(new[] { 1, 1, 1 }, new[] { panel.language.value, panel.dateformat.value, panel.ShowNotInstalledModule.value });
            Assert.Equal("M:/Modules", panel.locations.text);
            // Format index 1 puts the month first, so 25 March 2024 at 14:07 prints as 03/25/2024
            // 14:07.
            Assert.Equal("03/25/2024 14:07", InterfaceManager.DateToString(new DateTime(2024, 3, 25, 14, 7, 0)));
            // Marks follows the order language, date format, locations; nothing is marked straight
            // after loading.
            Assert.Equal(new[] { false, false, false }, Marks(panel));

            panel.dateformat.value = 0;
            Engine.RunFrame();
            Assert.Equal(new[] { false, true, false }, Marks(panel));
            // Leaving for another toggle while a change is unsaved opens the save popup instead of
            // leaving.
            panel.LeavePanel(new GameObject().AddComponent<Toggle>());
            Assert.True(panel.popup_saveModifications.activeSelf);
            panel.Revert();
            Engine.RunFrame();
            Assert.Equal(new[] { false, false, false }, Marks(panel));

            panel.language.value = 0;
            // The show-not-installed dropdown is not among the marked fields, so its change shows
            // only in the saved settings.
            Engine.Type(panel.locations.gameObject, "M:/A\nM:/B");
            panel.ShowNotInstalledModule.value = 0;
            Engine.RunFrame();
            // The language applies at once through the SetLanguage listener, before anything is
            // saved.
            Assert.Equal("French", LocalizationManager.CurrentLanguage);
            // The date format is back at 1 after Revert, so only language and locations are
            // marked.
            Assert.Equal(new[] { true, false, true }, Marks(panel));
            panel.SaveGPDatas(false);
            Engine.RunFrame();
            Assert.Equal(new[] { false, false, false }, Marks(panel));

            panel = StartScene();
            GPManagerSettings settings = InterfaceManager.singleton.sceneScript.GPManager.GlobalSettings;
            // ShowNotInstalledModule index 0 is "Show", so the saved flag is true.
            Assert.Equal(("French", 1, true), (settings.language, settings.dateFormatIndex, settings.showNotInstalledModules));
            Assert.Equal(new[] { "M:/A", "M:/B" }, settings.ModulesLocationPaths);
            Assert.Equal(new[] { 0, 1, 0 }, new[] { panel.language.value, panel.dateformat.value, panel.ShowNotInstalledModule.value });
        });
    }

    /// <summary>
    /// Changing the data folder: a cancelled dialog changes nothing; a chosen folder, once confirmed,
    /// is written to ./GPData.path and the reloaded scene reads from it.
    /// </summary>
    [Fact]
    public void ChangeDataFolderWritesGPDataPathAndReloadsFromIt()
    {
        InData(data =>
        {
            // Slashes are normalised so the path compares equal to what the app writes to
            // GPData.path, as data already is.
            string other = Path.GetFullPath("Other").Replace('\\', '/');
            Directory.CreateDirectory(other);
            CommunicationManager.ExportClass(other + "/Settings.json", new GPManagerSettings { ModulesLocationPaths = { "M:/Other" } }, true);
            SettingsPanelScript panel = StartScene();

            Console.SetIn(new StringReader("\n"));
            panel.ChangeGPDataPath();
            Assert.False(panel.popUp.activeSelf);

            Console.SetIn(new StringReader(other + "\n"));
            panel.ChangeGPDataPath();
            Assert.True(panel.popUp.activeSelf);
            // Until the change is confirmed, GPData.path still names the first folder.
            Assert.Equal(data, File.ReadAllText("GPData.path").Trim());
            panel.ValideChangeGPData();
            Assert.True(panel.popUpWaiting.activeSelf);
            // The reload spans two frames, after which a new settings panel exists.
            Engine.RunFrames(2);

            Assert.Equal(other, File.ReadAllText("GPData.path").Trim());
            Assert.Equal(other, InterfaceManager.singleton.GPDataFolderPath);
            Assert.Equal("M:/Other", UnityEngine.Object.FindObjectOfType<SettingsPanelScript>().locations.text);
            // The reloaded scene creates a Patients folder in the new data folder.
            Assert.True(Directory.Exists(other + "/Patients"));
        });
    }

    /// <summary>
    /// Backup: Export zips the data folder to the file the dialog names, replacing an older one;
    /// a cancelled dialog writes nothing.
    /// </summary>
    [Fact]
    public void ExportZipsTheDataFolderWhereTheDialogSays()
    {
        InData(data =>
        {
            SettingsPanelScript panel = StartScene();
            panel.SaveGPDatas(true);
            string zip = Path.GetFullPath("Save.zip");
            // An older file at the target shows that Export replaces it rather than failing.
            File.WriteAllText(zip, "old");

            Console.SetIn(new StringReader(zip + "\n"));
            panel.Export();
            using (ZipArchive archive = new ZipArchive(File.OpenRead(zip)))
            using (StreamReader reader = new StreamReader(archive.GetEntry("Settings.json").Open()))
                Assert.Equal(File.ReadAllText(data + "/Settings.json"), reader.ReadToEnd());

            File.Delete(zip);
            // With the zip deleted first, any file found afterwards would have come from the
            // cancelled export.
            Console.SetIn(new StringReader("\n"));
            panel.Export();
            Assert.False(File.Exists(zip));
        });
    }

    /// <summary>
    /// The Encrypter rewrites plain data files encrypted; the next start loads them, and running it
    /// again leaves the encrypted files whole.
    /// </summary>
    [Fact]
    public void EncrypterRewritesPlainFilesEncryptedAndTheyLoad()
    {
        InData(data =>
        {
            Directory.CreateDirectory(data + "/Patients");
            Patient patient = new Patient();
            patient.UserInformations.LastName = "Durand";
            string file = data + "/Patients/Paul.Durand;" + patient.Id + ".json";
            // The patient is written in plain text so the Encrypter has something to convert; the
            // flag is restored at once so the app works in encrypted mode.
            CommunicationManager.encryptedFiles = false;
            CommunicationManager.ExportClass(file, patient, true);
            CommunicationManager.encryptedFiles = true;

            // The second run finds files already encrypted and must leave them readable, which the
            // checks after the loop confirm.
            for (int run = 0; run < 2; run++)
            {
                Engine.LoadScene("Main", () =>
                {
                    Program.BuildScene();
                    new GameObject("Encrypter").AddComponent<Encrypter>().encryptAllFilesOnStart = true;
                });
                Engine.RunFrames(2);
                Assert.DoesNotContain("Durand", File.ReadAllText(file));
            }
            // Single also proves the encrypted file loaded as exactly one patient.
            Assert.Equal(patient.Id, InterfaceManager.singleton.sceneScript.GPManager.PatientManager.Patients.Single().Id);
            Assert.Equal("Durand", ((Patient)CommunicationManager.ImportClass(file, typeof(Patient))).UserInformations.LastName);
        });
    }

    /// <summary>
    /// The activity log: a log-out is a dated line of the run's Logs/Log_ file, the next message goes
    /// to the same file, and RemoveOlds removes the files 30 days old or more.
    /// </summary>
    [Fact]
    public void LogOutIsLoggedInTheRunsFileAndRemoveOldsRemovesOldFiles()
    {
        InData(data =>
        {
            StartScene();
            Practionner practionner = new Practionner();
            practionner.UserInformations.FirstName = "Anne";
            practionner.UserInformations.LastName = "Martin";
            InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner = practionner;
            InterfaceManager.singleton.LogOut();
            LogManager.Log("Next");

            string log = Assert.Single(Directory.GetFiles(data + "/Logs"));
            // The name is Log_ followed by six numeric groups of 2, 2, 4, 2, 2 and 2 digits.
            Assert.Matches(@"/Log_\d\d_\d\d_\d{4}_\d\d_\d\d_\d\d\.txt$", log.Replace('\\', '/'));
            string[] lines = File.ReadAllLines(log);
            // Both the log-out and the next message went into the one file of this run.
            Assert.Equal(2, lines.Length);
            Assert.Matches(@"^\[.*\d.*\] Practitionner logged out : Anne Martin$", lines[0]);
            Assert.EndsWith("] Next", lines[1]);

            // 29 and 30 days bracket the limit: the 30-day file must go and the 29-day one must
            // stay.
            foreach (int days in new[] { 29, 30 })
            {
                string old = data + "/Logs/Log_" + days + ".txt";
                File.WriteAllText(old, string.Empty);
                // Both creation and write times are set back so the age is the same whichever time
                // the cleanup reads.
                File.SetCreationTime(old, DateTime.Now.AddDays(-days));
                File.SetLastWriteTime(old, DateTime.Now.AddDays(-days));
            }
            LogManager.RemoveOlds();
            // Both lists are sorted because Directory.GetFiles does not promise an order.
            Assert.Equal(new[] { data + "/Logs/Log_29.txt", log }.OrderBy(x => x), Directory.GetFiles(data + "/Logs").OrderBy(x => x));
        });
    }

    /// <summary>
    /// Information panels: the changelog shows until closed with "don't show again", and again once
    /// info.info changes; the Prilato panel shows only while Prilato.lock exists.
    /// </summary>
    [Fact]
    public void ChangeLogShowsUntilDismissedAndPrilatoOnlyWithItsLock()
    {
        InData(data =>
        {
            // The shipped info.info is read before dataPath is redirected, then copied so this
            // test can edit its copy.
            string shipped = Application.dataPath + "/Resources/info.info";
            Application.dataPath = Path.GetFullPath("Launcher_Data");
            Directory.CreateDirectory(Application.dataPath + "/Resources");
            File.Copy(shipped, Application.dataPath + "/Resources/info.info");

            ChangeLogPanel changeLog = StartInformation();
            Assert.True(changeLog.gameObject.activeSelf);
            // The PrilatoPanel added by StartInformation is not found as an active object without
            // Prilato.lock.
            Assert.False(UnityEngine.Object.FindObjectOfType<PrilatoPanel>(), "Prilato without its lock");
            changeLog.dontShowAgain.isOn = true;
            Engine.Click(GameObject.Find("Close"));
            Assert.False(changeLog.gameObject.activeSelf);
            // Dismissing stores the current info.info text in changelog.lock; the changelog stays
            // hidden while the two match.
            Assert.Equal(File.ReadAllText(Application.dataPath + "/Resources/info.info"), File.ReadAllText("changelog.lock"));

            File.WriteAllText("Prilato.lock", string.Empty);
            // The changelog stays dismissed, and with the lock present the Prilato panel remains.
            Assert.False(StartInformation().gameObject.activeSelf);
            Assert.True(UnityEngine.Object.FindObjectOfType<PrilatoPanel>());

            // New info.info text no longer matches changelog.lock, so the changelog shows again.
            File.WriteAllText(Application.dataPath + "/Resources/info.info", "1.3: news");
            Assert.True(StartInformation().gameObject.activeSelf);
        });
    }

    /// <summary>
    /// Loads Main with a PrilatoPanel added, runs two frames for the panels' start-up checks, and
    /// returns the changelog panel under InterfaceManager.
    /// </summary>
    private static ChangeLogPanel StartInformation()
    {
        Engine.LoadScene("Main", () =>
        {
            Program.BuildScene();
            new GameObject("Prilato").AddComponent<PrilatoPanel>();
        });
        Engine.RunFrames(2);
        return InterfaceManager.singleton.transform.Find("ChangeLogPanel").GetComponent<ChangeLogPanel>();
    }

    /// <summary>
    /// Starts the scene with the settings panel open: its dropdowns are InterfaceManager's, wired as
    /// in the scene to SetLanguage and ShowNotInstalledModules; the locations field is modulesPathContainer.
    /// </summary>
    private static SettingsPanelScript StartScene()
    {
        Engine.LoadScene("Main", () =>
        {
            Program.BuildScene();
            InterfaceManager im = UnityEngine.Object.FindObjectOfType<InterfaceManager>();
            Transform t = im.panel_GPsettings.transform;
            SettingsPanelScript panel = im.panel_GPsettings.AddComponent<SettingsPanelScript>();
            panel.language = im.languageDropdown;
            // The dropdown is passed as the listener's argument so SetLanguage receives it, as in
            // the scene.
            panel.language.onValueChanged.AddPersistentListener(im, "SetLanguage", panel.language);
            panel.dateformat = im.dateFormatDropdown;
            panel.locations = im.modulesPathContainer = Child<TMP_InputField>(t, "Locations");
            panel.ShowNotInstalledModule = Child<Dropdown>(t, "ShowNotInstalled");
            panel.ShowNotInstalledModule.AddOptions(new List<string> { "Show", "Hide" });
            panel.ShowNotInstalledModule.onValueChanged.AddPersistentListener(im, "ShowNotInstalledModules");
            // Marks reads the Image colour of these three fields, so each needs an Image.
            foreach (Selectable s in new Selectable[] { panel.language, panel.dateformat, panel.locations })
                s.gameObject.AddComponent<Image>();
            panel.popup_saveModifications = Child<RectTransform>(t, "PopUp_Save").gameObject;
            panel.popUp = Child<RectTransform>(t, "PopUp_ChangeGPData").gameObject;
            panel.popUpWaiting = Child<RectTransform>(t, "PopUp_Waiting").gameObject;
            // Popups start hidden so later activeSelf checks show only what the panel opened.
            foreach (GameObject popup in new[] { panel.popup_saveModifications, panel.popUp, panel.popUpWaiting })
                popup.SetActive(false);
        });
        Engine.RunFrames(2);
        // Looked up again after the frames, since the scene was rebuilt.
        return UnityEngine.Object.FindObjectOfType<SettingsPanelScript>();
    }

    /// <summary>
    /// Gives one flag per field, language, date format, locations, true where the field shows the
    /// colorUnsaved colour.
    /// </summary>
    private static bool[] Marks(SettingsPanelScript panel)
    {
        return new Selectable[] { panel.language, panel.dateformat, panel.locations }.Select(s => s.GetComponent<Image>().color == panel.colorUnsaved).ToArray();
    }

    /// <summary>
    /// Creates a new child object under parent with a T component added and returns that component.
    /// </summary>
    private static T Child<T>(Transform parent, string name) where T : Component
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent);
        return go.AddComponent<T>();
    }

    /// <summary>
    /// Runs body in a new working directory whose ./GPData.path names its GPData folder.
    /// </summary>
    private static void InData(Action<string> body)
    {
        // A fresh GUID folder keeps each test's files apart from every other run.
        string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        string data = (dir + "/GPData").Replace('\\', '/');
        Directory.CreateDirectory(data);
        string cwd = Environment.CurrentDirectory;
        // Console.In and the current language are saved here because the tests replace them.
        TextReader input = Console.In;
        string language = LocalizationManager.CurrentLanguage;
        Directory.SetCurrentDirectory(dir);
        try
        {
            File.WriteAllText("GPData.path", data);
            Engine.Reset();
            // Clearing the log file makes the first message of the test start a new Log_ file.
            LogManager.logFile = null;
            body(data);
        }
        finally
        {
            Engine.Reset();
            LogManager.logFile = null;
            // These statics are changed by the information and encryption tests and are reset for
            // the next test.
            Application.dataPath = null;
            CommunicationManager.encryptedFiles = true;
            Console.SetIn(input);
            LocalizationManager.CurrentLanguage = language;
            // The old directory is restored first because the folder being deleted is the current
            // one.
            Directory.SetCurrentDirectory(cwd);
            Directory.Delete(dir, true);
        }
    }
}
