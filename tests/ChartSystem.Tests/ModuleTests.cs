/*
 * Drives the module launcher over a real folder of installed modules and checks what launched
 * programs receive. The constructor writes a Settings.json naming the temp Modules folder as the
 * install location, with not-installed modules shown and the French language. Install copies the
 * executable and an info file for each package. Load builds the launcher's panels, or the older
 * launcher's, inside the "Main" scene. SaveProtocol and Import write and read protocol files
 * through CommunicationManager. Each launch leaves a JSON line with args, cwd and input in
 * started.log in the module's folder; Started waits for and parses it, and Parameter picks out the
 * Vitesse value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Interface;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Browsing and launching modules, their protocols, the older launcher. Modules are the stand-in
/// stubs/module/module.exe installed under a location of the test's own (a folder with '_' in its name,
/// as a user's may be); the scene is the launcher's panels built as the scene would hold them.
/// </summary>
public class ModuleTests : IDisposable
{
    /// <summary>
    /// Module Ids as the module list carries them; protocol file names begin with them.
    /// </summary>
    const string HemiNeg = "faae1fff76a943dfb2d828a2b997a361", Vvs = "cf41ba6a9d884f178aac5324a297e86d";
    /// <summary>
    /// A dot-separated pathology code, one level per tree step, used in protocol file names.
    /// </summary>
    const string HemiCode = "Rééducation.Neurologie.Cognitif.Héminégligence";
    readonly string _dir = Path.Combine(Path.GetTempPath(), "jean_" + Guid.NewGuid().ToString("N")), _cwd = Environment.CurrentDirectory;
    /// <summary>
    /// All data and every installed module live under the temp folder, and Dispose deletes it.
    /// </summary>
    string Data => _dir + "/GPData";
    string Modules => _dir + "/Modules";
    Arborescence _tree;
    ModuleHashCodeSelection _grid;
    NewLauncherPathologiesV3 _launcher;
    NewLauncherTemplate _protocols;
    NewSaveAsTemplate _saveAs;
    EditTemplateData _edit;
    LauncherPanel _old;
    TemplateLauncher _oldTemplates;
    /// <summary>
    /// Looked up on every use, so it always follows the scene Load built last.
    /// </summary>
    static GPManager GP => InterfaceManager.GetGPManager();

    public ModuleTests()
    {
        Directory.CreateDirectory(Data);
        // Written before any scene loads, so the GPManager picks these settings up at start.
        CommunicationManager.ExportClass(Data + "/Settings.json", new GPManagerSettings { ModulesLocationPaths = { Modules }, showNotInstalledModules = true, language = "French" }, true);
        Directory.SetCurrentDirectory(_dir);
        // The scene finds its data folder through GPData.path in the current directory.
        File.WriteAllText("GPData.path", Data);
        LogManager.logFile = null;
        Engine.Reset();
    }

    public void Dispose()
    {
        Engine.Reset();
        // Cleared because OlderLauncherListsFiltersAndLaunchesWithATemplate points them at its own
        // folder.
        Application.dataPath = Application.streamingAssetsPath = null;
        Directory.SetCurrentDirectory(_cwd);
        Directory.Delete(_dir, true);
    }

    // ---- jobs ----

    [Fact]
    public void BrowseModulesThroughTheTreeTheGridAndTheNameSearch()
    {
        Install("HemiNeg", "VVS");
        // A protocol stored one level above HemiCode, which the tile for HemiCode still offers.
        SaveProtocol(Data + "/UserTemplates/" + HemiNeg + "_0_Rééducation.Neurologie.Cognitif.json", "Lent", 2);
        Load();
        // Not-installed modules get tiles too, because showNotInstalledModules is on.
        Assert.Equal(new[] { "HemiNeg", "VVS", "AVD", "CibleVR", "RotationVR", "SOT" }, Tiles());
        // VVS without codes of its own: its family and usage place it
        GP.ModuleManager.Modules.Find(x => x.Id == Vvs).PathologyHashCodeList.Clear();

        // Previous on the grid returns to the root, where the chosen code is empty.
        Pick(_grid.container, "Bilan");
        Engine.Click(_grid.button_previous.gameObject);
        Engine.RunFrame();
        Assert.Equal("", _tree.GetPathologieHashCode());
        Pick(_grid.container, "Rééducation");
        Assert.Equal("Rééducation", _tree.GetPathologieHashCode());
        foreach (string level in new[] { "Neurologie", "Cognitif", "Héminégligence" })
            Pick(_tree.content, level);
        Assert.Equal(HemiCode, _tree.GetPathologieHashCode());
        // Only modules carrying the picked code remain.
        Assert.Equal(new[] { "HemiNeg" }, Tiles());
        // the protocol of the level above
        Assert.True(Tile("HemiNeg").buttonProtocoles.activeSelf);

        _tree.GoHomeAndSearch();
        Engine.RunFrame();
        Pick(_tree.content, "Bilan");
        Pick(_tree.content, "Equilibre");
        // VVS is found under Bilan/Equilibre even with its codes cleared.
        Assert.Equal(new[] { "VVS", "SOT" }, Tiles());
        // SOT is not installed, so its tile has no launch panel.
        Assert.False(Tile("SOT").panelLaunch.activeSelf);

        // With not-installed modules hidden, "s" finds VVS but no longer SOT.
        GP.GlobalSettings.showNotInstalledModules = false;
        _tree.PressSearchingByNameButton();
        foreach (string[] search in new[] { new[] { "hémi", "HemiNeg" }, new[] { "s", "VVS" } })
        {
            // Each search's expected tiles are the array after its first element.
            Engine.Type(_tree.SearchInputField.gameObject, search[0]);
            _tree.SearchingByNameChanged();
            Engine.RunFrame();
            Assert.Equal(search.Skip(1), Tiles());
        }
    }

    [Fact]
    public void LaunchAModuleHandsItThePatientAndItsOwnSettings()
    {
        Install("HemiNeg");
        Load();
        Patient patient = new Patient();
        patient.UserInformations.FirstName = "Paul";
        patient.UserInformations.LastName = "Durand";
        GP.CurrentPatient = patient;

        // No protocol is chosen, so the module's Settings carry no parameters.
        Tile("HemiNeg").Launch_Module();

        JObject start = Started("HemiNeg").Single();
        Assert.Empty(start["args"]);
        // The program runs in its own folder with no arguments; everything it needs arrives as the
        // input object.
        Assert.Equal(Path.GetFullPath(Modules + "/HemiNeg"), start["cwd"].ToString());
        Assert.Equal("HemiNeg;HemiNeg", start["input"]["SelectedModule"].ToString());
        // The patient file is named from first name, last name and the patient Id under
        // GPData/Patients.
        Assert.Equal(Path.GetFullPath(Data + "/Patients/Paul.Durand;" + patient.Id + ".json"), start["input"]["SelectedPatient"].ToString());
        Assert.Empty(start["input"]["Settings"]["SessionParametersManager"]["ParameterManager"]["Parameters"]);
        // The launcher panel closes once the module is started.
        Assert.False(_launcher.gameObject.activeSelf);
    }

    [Fact]
    public void LaunchWithAProtocolHandsItsSettings()
    {
        Install("HemiNeg");
        Directory.CreateDirectory(Data + "/Templates_FR");
        // Index 1 in Templates_FR: protocols stored for the French language under the full code.
        SaveProtocol(Data + "/Templates_FR/" + HemiNeg + "_1_" + HemiCode + ".json", "Lent", 2);
        Load();

        Tile("HemiNeg").OpenTemplatePanel();
        // Child 0 of the list is the default toggle, so the first protocol is child 1.
        Assert.Equal("Lent", Protocol(1).GetComponentInChildren<Text>().text);
        Engine.Click(Protocol(1));
        // The parameter row's right-hand text shows the protocol's Vitesse value.
        Assert.Equal("2", _protocols.content_parameters.GetChild(0).Find("Right/Text").GetComponent<Text>().text);
        _protocols.StartModule();

        Assert.Equal(2, (int)Parameter(Started("HemiNeg").Single()));
    }

    [Theory]
    [InlineData("input", 2)]
    [InlineData("output", 3)]
    [InlineData("default", 0)]
    public void RelaunchTheSessionsModuleWithItsValues(string choice, int value)
    {
        Install("HemiNeg");
        Load();
        InterfaceManager im = InterfaceManager.singleton;
        // The relaunch reads which of these three toggles is on to choose the values to send.
        im.toggle_input = Add<Toggle>(im.transform, "In").gameObject;
        im.toggle_output = Add<Toggle>(im.transform, "Out").gameObject;
        im.toggle_default = Add<Toggle>(im.transform, "Default").gameObject;
        (choice == "input" ? im.toggle_input : choice == "output" ? im.toggle_output : im.toggle_default).GetComponent<Toggle>().isOn = true;
        // Input 2 and output 3 tell the two sources apart. The default choice sends no Vitesse,
        // which Parameter reads as 0.
        GP.CurrentSession = NewSession(2, 3);

        im.LaunchParameteredSession();

        Assert.Equal(value, (int)Parameter(Started("HemiNeg").Single()));
    }

    [Fact]
    public void SaveRenameAndRemoveAProtocol()
    {
        Install("HemiNeg");
        Load();
        GP.CurrentSession = NewSession(2, 3);

        _saveAs.Open();
        Engine.Type(_saveAs.inputFieldName.gameObject, "Lent");
        // Child 0 of content_tree is its Header, so child 1 is the first pathology code offered.
        Engine.Click(_saveAs.content_tree.GetChild(1).gameObject);
        _saveAs.Validate();
        // No protocol exists yet, so the new one takes index 0.
        string file = Data + "/UserTemplates/" + HemiNeg + "_0_" + HemiCode + ".json";
        CommunicationSettings saved = Import(file);
        Assert.Equal(new[] { "Lent", "HemiNeg;HemiNeg" }, new[] { saved.templateNameFR, saved.SelectedModule });
        // The output value 3 is saved. JSON integers come back as Int64, hence 3L.
        Assert.Equal(3L, saved.Settings.SessionParametersManager.ParameterManager.Parameters["Vitesse"].Content);

        _tree.GoHomeAndSearch();
        Engine.RunFrames(2);
        Tile("HemiNeg").OpenTemplatePanel();
        Engine.Click(Protocol(1));
        Assert.True(_protocols.editProtocol.gameObject.activeSelf);
        _protocols.Edit();
        Assert.Equal("Lent", _edit.name.text);
        Engine.Type(_edit.name.gameObject, "Rapide");
        Engine.Type(_edit.content.gameObject, "Pour finir");
        // The edit rewrites the same file rather than creating another.
        _edit.Validate();
        Assert.Equal(new[] { "Rapide", "Pour finir" }, new[] { Import(file).templateNameFR, Import(file).comment });

        _protocols.RemoveSelectedTempate();
        Assert.False(File.Exists(file));
        // Only the default toggle remains in the list.
        Assert.Equal(1, _protocols.content_list.childCount);
    }

    [Fact]
    public void ANewProtocolTakesAnUnusedIndexAndTheValuesOfTheSessionItIsOpenedFor()
    {
        Install("HemiNeg");
        SaveProtocol(Data + "/UserTemplates/" + HemiNeg + "_1_" + HemiCode + ".json", "Rapide", 5);
        Load();
        GP.CurrentSession = NewSession(6, 7);

        // The session passed to Open supplies the values, so 3 is saved and not the current
        // session's 7.
        _saveAs.Open(NewSession(2, 3));
        Engine.Click(_saveAs.content_tree.GetChild(1).gameObject);
        _saveAs.Validate();
        Assert.Equal("Rapide", Import(Data + "/UserTemplates/" + HemiNeg + "_1_" + HemiCode + ".json").templateNameFR);
        // With index 1 taken, the new protocol lands at index 2, not 0.
        Assert.Equal(3L, Import(Data + "/UserTemplates/" + HemiNeg + "_2_" + HemiCode + ".json").Settings.SessionParametersManager.ParameterManager.Parameters["Vitesse"].Content);
    }

    [Fact]
    public void OlderLauncherListsFiltersAndLaunchesWithATemplate()
    {
        Install("HemiNeg", "VVS");
        // A template in the older naming under Templates, with French and English names in the
        // file name.
        SaveProtocol(Data + "/Templates/Input;HemiNeg;Lent;Slow.json", "", 2);
        // a player's Data folder of our own, holding a preview named after the module; the shipped assets stay
        Application.streamingAssetsPath = Application.streamingAssetsPath;
        Application.dataPath = _dir + "/Data";
        Directory.CreateDirectory(_dir + "/Data/Resources");
        // The preview is found by module Id under the data folder's Resources.
        File.WriteAllBytes(_dir + "/Data/Resources/" + HemiNeg + ".png", new Texture2D(4, 4).EncodeToPNG());
        Load(older: true);
        _old.balance.isOn = true;
        _old.Refresh();
        Engine.RunFrame();
        // Tile object names are module names; sorting makes the check ignore tile order.
        Assert.Equal(new[] { "SOT;SOT", "VVS;VVS" }, _old.content.transform.Cast<Transform>().Select(x => x.name).OrderBy(x => x));
        _old.balance.isOn = false;
        _old.neuro.isOn = _old.rehabilitation.isOn = true;
        _old.Refresh();
        Engine.RunFrame();
        Assert.Equal(new[] { "CibleVR;Button_Amplitude", "HemiNeg;HemiNeg" }, _old.content.transform.Cast<Transform>().Select(x => x.name).OrderBy(x => x));

        LaunchModule tile = _old.content.transform.Cast<Transform>().Select(x => x.GetComponent<LaunchModule>()).Single(x => x.module_ID == HemiNeg);
        // The preset panel is active because a template for the module exists.
        Assert.Equal(new object[] { HemiNeg, true, true }, new object[] { tile.module_ID, tile.isInstalled, tile.activePanelPreset });
        Assert.NotNull(tile.image_preview.sprite);
        tile.Launch_Module();
        // A plain launch sends no Vitesse, read as 0.
        Assert.Equal(0, Parameter(Started("HemiNeg").Single()));

        tile.OpenTemplatePanel();
        Engine.RunFrame();
        Transform button = _oldTemplates.content_Button.transform.GetChild(0);
        Assert.Equal("Lent", button.GetChild(0).GetComponent<Text>().text);
        Engine.Click(button.gameObject);
        _oldTemplates.Launch();
        // The second launch appends a second line, so Started waits for two.
        Assert.Equal(2, (int)Parameter(Started("HemiNeg", 2).Last()));
    }

    // ---- rules ----

    [Theory]
    [InlineData("HemiNeg", true, true, true)]
    [InlineData("HemiNeg [PhysioVR]", true, true, true)]
    [InlineData("HemiNeg", true, false, false)]
    [InlineData("HemiNeg [Other]", true, true, false)]
    public void AModuleIsInstalledWithBothItsExeAndItsInfoFile(string folder, bool exe, bool info, bool installed)
    {
        // The folder name may carry a suffix; only " [PhysioVR]" still counts as installed.
        Directory.CreateDirectory(Modules + "/" + folder + "/HemiNeg_DATA/Resources");
        if (exe) File.Copy(StandIn(), Modules + "/" + folder + "/HemiNeg.exe");
        if (info) File.WriteAllText(Modules + "/" + folder + "/HemiNeg_DATA/Resources/info.info", "1.0");
        Load();

        Assert.Equal(installed, GP.ModuleManager.Modules.Find(x => x.Id == HemiNeg).IsInstalled());
        Tile("HemiNeg").Launch_Module();
        // When nothing should start, Started waits a fixed second and must find no log.
        Assert.Equal(installed ? 1 : 0, Started(folder, installed ? 1 : 0).Count);
    }

    [Fact]
    public void OldTemplatesAreConvertedToTheModulesNamingWhenItsTileStarts()
    {
        Install("HemiNeg");
        SaveProtocol(Data + "/Templates/Input;HemiNeg;" + HemiCode + ";Ancien;Old.json", "", 4);
        Load();

        // Loading renames old "Input;…" templates. Afterwards the Id, the code and a trailing "_"
        // name the file, and the French and English names come from the old file name.
        Assert.Empty(Directory.GetFiles(Data + "/Templates", "Input;*"));
        CommunicationSettings converted = Import(Data + "/Templates/" + HemiNeg + "_" + HemiCode + "_.json");
        Assert.Equal(new[] { "Ancien", "Old" }, new[] { converted.templateNameFR, converted.templateNameEN });
        // The template's settings survive the conversion.
        Assert.Equal(4L, converted.Settings.SessionParametersManager.ParameterManager.Parameters["Vitesse"].Content);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void AfterARemovalTheRemainingProtocolsLaunchTheirOwnFile(bool outsideTheLauncher)
    {
        Install("HemiNeg");
        SaveProtocol(Data + "/UserTemplates/" + HemiNeg + "_0_" + HemiCode + ".json", "Lent", 2);
        SaveProtocol(Data + "/UserTemplates/" + HemiNeg + "_1_" + HemiCode + ".json", "Rapide", 5);
        Load();
        if (outsideTheLauncher)
            File.Delete(Data + "/UserTemplates/" + HemiNeg + "_0_" + HemiCode + ".json");
        Tile("HemiNeg").OpenTemplatePanel();
        Engine.Click(Protocol(1));
        if (!outsideTheLauncher)
            _protocols.RemoveSelectedTempate();

        // Whichever way Lent went, child 1 is now Rapide, and starting must send its 5.
        Engine.Click(Protocol(1));
        Assert.Equal("Rapide", Protocol(1).GetComponentInChildren<Text>().text);
        _protocols.StartModule();
        Assert.Equal(5, (int)Parameter(Started("HemiNeg").Single()));
    }

    [Fact]
    public void TheOtherPathologySelectorsOfferTheLevelsBelowTheChoice()
    {
        Transform prefabs = new GameObject("Prefabs").transform;
        // The prefab holder is inactive, so templates under it never show or run.
        prefabs.gameObject.SetActive(false);
        NewLauncherPathologiesV2 lists = new GameObject("Lists").AddComponent<NewLauncherPathologiesV2>();
        lists.template_element = Add<Toggle>(prefabs, "Element").gameObject;
        Add<Text>(prefabs, "Element/Text");
        Transform[] levels = new[] { "Categories", "Pathologies", "Works", "BodyRegions" }.Select(n => Add<ToggleGroup>(lists.transform, n).transform).ToArray();
        lists.content_categories = levels[0]; lists.content_pathologies = levels[1]; lists.content_works = levels[2]; lists.content_bodyRegions = levels[3];
        lists.OpenRehabilitations();
        Pick(levels[0], "Neurologie");
        Pick(levels[1], "Cognitif");
        Pick(levels[2], "Héminégligence");
        // Another category empties the lower lists, and picking Neurologie again lists its two
        // works.
        Pick(levels[0], "Mal des transports");
        Assert.Equal(0, levels[2].childCount);
        Pick(levels[0], "Neurologie");
        Assert.Equal(2, levels[2].childCount);
        lists.OpenAssessments();
        Engine.RunFrame();
        // Assessments list four categories and nothing below until one is picked.
        Assert.Equal(new[] { 4, 0, 0, 0 }, levels.Select(x => x.childCount));

        ArborescenceSelector selector = new GameObject("Selector").AddComponent<ArborescenceSelector>();
        selector.module = new AModule { PathologyHashCodeList = { "Rééducation.Neurologie.Moteur.Hémiplégie.Membre supérieur" } };
        selector.dropdowns = new[] { Add<Dropdown>(selector.transform, "0"), Add<Dropdown>(selector.transform, "1"), Add<Dropdown>(selector.transform, "2") };
        Engine.RunFrame();
        // Three dropdowns show the first three levels of a five-level code.
        Assert.Equal(new[] { "Rééducation", "Neurologie", "Moteur" }, selector.dropdowns.Select(x => x.options[x.value].text));
    }

    // ---- the scene and the stand-in module ----

    static string StandIn([CallerFilePath] string here = "") => Path.GetFullPath(Path.GetDirectoryName(here) + "/../../stubs/module/module.exe");

    void Install(params string[] packages)
    {
        foreach (string p in packages)
        {
            Directory.CreateDirectory(Modules + "/" + p + "/" + p + "_DATA/Resources");
            File.Copy(StandIn(), Modules + "/" + p + "/" + p + ".exe");
            File.WriteAllText(Modules + "/" + p + "/" + p + "_DATA/Resources/info.info", "1.0");
        }
    }

    /// <summary>
    /// The lines the stand-in module recorded, once count of them are there.
    /// </summary>
    List<JObject> Started(string folder, int count = 1)
    {
        string log = Modules + "/" + folder + "/started.log";
        // Polls every 100 ms for up to 10 s. With count 0 it waits only 10 polls (1 s), then
        // returns whatever was written.
        for (int i = 0; i < 100 && (count > 0 ? !File.Exists(log) || File.ReadAllLines(log).Length < count : i < 10); i++)
            Thread.Sleep(100);
        return File.Exists(log) ? File.ReadAllLines(log).Select(JObject.Parse).ToList() : new List<JObject>();
    }

    static JToken Parameter(JObject start)
    {
        JToken p = start["input"]["Settings"]["SessionParametersManager"]["ParameterManager"]["Parameters"]["Vitesse"];
        // A missing Vitesse counts as 0, so launches without parameters compare as 0.
        return p == null ? (JToken)0 : p["Content"];
    }

    static SettingsManager Settings(int speed)
    {
        SettingsManager s = new SettingsManager();
        // One Vitesse parameter holding an int, shared by sessions and protocols.
        s.SessionParametersManager.AddParameter("Vitesse", new AParameter(new Dictionary<string, string> { { "French", "Vitesse" }, { "English", "Speed" } }, speed));
        return s;
    }

    static Session NewSession(int input, int output) => new Session { SelectedModuleID = HemiNeg, InputValues = Settings(input), OutputValues = Settings(output) };

    static void SaveProtocol(string path, string name, int speed)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        // Saved for the module "HemiNeg;HemiNeg", with the same French and English name.
        CommunicationManager.ExportClass(path, new CommunicationSettings("HemiNeg;HemiNeg", "", Settings(speed)) { templateNameFR = name, templateNameEN = name });
    }

    static CommunicationSettings Import(string path) => (CommunicationSettings)CommunicationManager.ImportClass(path, typeof(CommunicationSettings));

    string[] Tiles() => _launcher.contentModule.Cast<Transform>().Select(x => x.GetComponent<ModuleElement>()).Select(x => InterfaceManager.GetModuleName(x.module)).ToArray();

    /// <summary>
    /// Matches the part of the module name before ";".
    /// </summary>
    ModuleElement Tile(string name) => _launcher.contentModule.Cast<Transform>().Select(x => x.GetComponent<ModuleElement>()).Single(x => x.module.Name.StartsWith(name + ";"));

    GameObject Protocol(int i) => _protocols.content_list.GetChild(i).gameObject;

    static void Pick(Transform content, string text)
    {
        // Clicks the first child whose "Text" child shows the text, then runs two frames for the
        // lists to refresh.
        Engine.Click(content.Cast<Transform>().First(t => t.Find("Text").GetComponent<Text>().text == text).gameObject);
        Engine.RunFrames(2);
    }

    static T Add<T>(Transform parent, string path) where T : Component
    {
        // Missing path segments are created and existing ones reused, so calling twice with one
        // path returns the same component.
        foreach (string name in path.Split('/'))
        {
            Transform t = parent.Find(name);
            if (t == null)
            {
                t = new GameObject(name).transform;
                t.SetParent(parent);
            }
            parent = t;
        }
        return parent.GetComponent<T>() ?? parent.gameObject.AddComponent<T>();
    }

    void Load(bool older = false)
    {
        Engine.LoadScene("Main", () =>
        {
            Program.BuildScene();
            Transform ui = new GameObject("Launcher").transform, prefabs = new GameObject("Prefabs").transform;
            prefabs.gameObject.SetActive(false);
            if (older)
                BuildOlderLauncher(ui, prefabs);
            else
                BuildLauncher(ui, prefabs);
        });
        // Set after the scene is built; the older launcher leaves _protocols null, hence "?.".
        InterfaceManager.singleton.templatePanel = _protocols?.gameObject;
        Engine.RunFrames(2);
    }

    void BuildLauncher(Transform ui, Transform prefabs)
    {
        Transform t = (_tree = Add<Arborescence>(ui, "Tree")).transform;
        foreach (string level in new[] { "sessionType", "category", "pathology", "work", "bodyRegion" })
        {
            Dropdown dropdown = Add<Dropdown>(t, "Dropdown_" + level);
            dropdown.options.Add(new Dropdown.OptionData("All"));
            // Arborescence's fields are found by name, one per level, so these names must match
            // its field names exactly.
            typeof(Arborescence).GetField("dropdown_" + level).SetValue(_tree, dropdown);
            typeof(Arborescence).GetField("button_" + level).SetValue(_tree, Add<Button>(t, "Button_" + level));
            typeof(Arborescence).GetField("buttonLabel_" + level).SetValue(_tree, Add<Text>(t, "Button_" + level + "/Text"));
        }
        // The Selection object, parent of Viewport, is the panel that gets shown.
        _tree.selectionPanel = Add<RectTransform>(t, "Selection/Viewport").parent.gameObject;
        _tree.selectionPanel_buttonPrevious = Add<Button>(t, "Selection/Previous").gameObject;
        _tree.content = Add<RectTransform>(t, "Selection/Viewport/Content");
        _tree.template = Add<Button>(prefabs, "Node").gameObject;
        Add<Text>(prefabs, "Node/Text");
        Add<Image>(prefabs, "Node/ImageContainer/Image");
        _tree.SearchInputField = Add<InputField>(t, "Search");

        _grid = Add<ModuleHashCodeSelection>(ui, "Grid");
        _grid.arborescence = _tree;
        _grid.moduleHashCodeSelection_Panel = Add<RectTransform>(ui, "Grid/Panel");
        _grid.container = Add<Transform>(ui, "Grid/Panel/Container");
        // Grid and tree build their nodes from the same template.
        _grid.template = _tree.template;
        (_grid.button_previous = Add<Button>(ui, "Grid/Panel/Previous")).onClick.AddPersistentListener(_grid, "Previous");

        _launcher = Add<NewLauncherPathologiesV3>(ui, "Modules");
        _launcher.arborescence = _tree;
        _launcher.contentModule = Add<Transform>(ui, "Modules/Content");
        _launcher.showPopUp = new UnityEvent();
        ModuleElement tile = Add<ModuleElement>(prefabs, "Tile");
        tile.backgroundImage = tile.gameObject.AddComponent<Image>();
        tile.previewImage = Add<Image>(tile.transform, "Preview");
        tile.iconImage = Add<Image>(tile.transform, "Icon");
        tile.moduleName = Add<Text>(tile.transform, "Name");
        tile.buttonProtocoles = Add<Button>(tile.transform, "Protocols").gameObject;
        tile.panelLaunch = Add<Button>(tile.transform, "Launch").gameObject;
        tile.panelNotInstalled = Add<Text>(tile.transform, "NotInstalled").gameObject;
        _launcher.templateModule = tile.gameObject;

        Transform p = (_protocols = Add<NewLauncherTemplate>(ui, "Protocols")).transform;
        _protocols.defaultToggle = Add<Toggle>(p, "List/Default");
        // The list is Default's parent, so the default toggle is always its child 0.
        _protocols.content_list = _protocols.defaultToggle.transform.parent;
        _protocols.template_list = Add<Toggle>(prefabs, "Protocol").gameObject;
        Add<Text>(prefabs, "Protocol/Text");
        _protocols.content_parameters = Add<Transform>(p, "Parameters");
        foreach (string side in new[] { "Left", "Right" })
        {
            Add<Image>(prefabs, "Row/" + side);
            Add<Text>(prefabs, "Row/" + side + "/Text");
        }
        // Each parameter row has Left and Right halves, and the value is read from Right/Text.
        _protocols.template_parameters = prefabs.Find("Row").gameObject;
        _protocols.template_comment = Add<Text>(prefabs, "Comment/Text").transform.parent.gameObject;
        _protocols.removeProtocol = Add<Button>(p, "Remove");
        _protocols.editProtocol = Add<Button>(p, "Edit");
        _protocols.arborescence1 = _protocols.arborescence2 = _tree;
        _edit = _protocols.editTemplateData = Add<EditTemplateData>(ui, "EditProtocol");
        _edit.name = Add<InputField>(_edit.transform, "Name");
        _edit.content = Add<InputField>(_edit.transform, "Comment");
        // Both panels start closed and are opened by the tests through their own calls.
        _protocols.gameObject.SetActive(false);
        _edit.gameObject.SetActive(false);

        Transform s = (_saveAs = Add<NewSaveAsTemplate>(ui, "SaveAs")).transform;
        // The params list and the codes list each hold a Header as child 0.
        _saveAs.content_params = Add<Transform>(s, "Params/Header").parent;
        foreach (string column in new[] { "Name", "Input", "Output" })
            Add<Text>(prefabs, "Param/" + column + "/Text");
        _saveAs.template_params = prefabs.Find("Param").gameObject;
        _saveAs.content_tree = Add<Transform>(s, "Codes/Header").parent;
        _saveAs.template_tree = Add<Toggle>(prefabs, "Code").gameObject;
        Add<Text>(prefabs, "Code/Label");
        _saveAs.inputFieldName = Add<InputField>(s, "Name");
        _saveAs.useInputParameters = Add<Toggle>(s, "UseInputs");
        _saveAs.panelArborecenceContainer = Add<RectTransform>(s, "CodesContainer");
        _saveAs.gameObject.SetActive(false);
    }

    void BuildOlderLauncher(Transform ui, Transform prefabs)
    {
        _old = Add<LauncherPanel>(ui, "Launcher");
        foreach (string filter in new[] { "assessment", "rehabilitation", "neuro", "balance", "functional", "motionSickness" })
            typeof(LauncherPanel).GetField(filter).SetValue(_old, Add<Toggle>(ui, "Filters/" + filter));
        _old.content = Add<Transform>(ui, "Launcher/Content").gameObject;
        LaunchModule tile = Add<LaunchModule>(prefabs, "Tile");
        tile.gameObject.AddComponent<Image>();
        Add<Text>(tile.transform, "Title");
        Add<Text>(tile.transform, "Description");
        Add<Button>(tile.transform, "LaunchArea/Launch");
        Add<Button>(tile.transform, "LaunchArea/Presets");
        tile.image_preview = Add<Image>(tile.transform, "Preview");
        _old.prefab_module = tile.gameObject;

        // Set on the prefab, so every tile cloned from it opens this same templates panel.
        _oldTemplates = tile.templatePanel = Add<TemplateLauncher>(ui, "Templates");
        _oldTemplates.content_Button = Add<Transform>(ui, "Templates/Buttons").gameObject;
        _oldTemplates.content = Add<Transform>(ui, "Templates/Parameters").gameObject;
        _oldTemplates.prefab_Button = Add<Toggle>(prefabs, "TemplateButton").gameObject;
        Add<Text>(prefabs, "TemplateButton/Text");
        _oldTemplates.prefab_element = Add<Image>(prefabs, "Element").gameObject;
        Add<Text>(prefabs, "Element/Title");
        Add<Text>(prefabs, "Element/Value");
        _oldTemplates.gameObject.SetActive(false);
    }
}
