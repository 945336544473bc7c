/*
 * Drives the results screen through row clicks and dropdown changes to check what each graph
 * system lists, charts and exports. Build creates, inside a loaded scene, the manager with seven
 * chart views, list templates, CSV export parts and one graph system of the given type for the
 * module; custom parameter groups are given as "French|English|associated..." strings. Open fills
 * the practitioner, patient and sessions and picks the module, and Pick clicks sessions and then
 * parameters. Assertions read chart data through Dump and Groups, list labels through Texts, and
 * also written CSV files and the engine's opened URLs. Each case works in a fresh temporary folder
 * that serves as the working directory and data folder, and Dispose deletes it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using ChartAndGraph;
using ChartSystem;
using Interface;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The results screen (GraphSystemManager) beside the scene root, with one module graph, driven as a user does.
/// </summary>
public class ResultsChartTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance per case, so each case gets its own uniquely named folder; _cwd
    /// lets Dispose move back before deleting it.
    /// </summary>
    readonly string _dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")), _cwd = Environment.CurrentDirectory;
    GameObject _screen;
    GraphSystemManager _gsm;
    GraphSystemBase _system;
    /// <summary>
    /// One module serves the whole case: Build names the graph system's object after its Name, Open
    /// registers it, and its Id names its row in the module list.
    /// </summary>
    AModule _module = new AModule { Name = "Balance", LogoPath = "" };
    StandardGraph_Histogram _hist;
    /// <summary>
    /// These views are created only inside Build, so the slot3 delegates take the test instance and
    /// read them after they exist.
    /// </summary>
    StandardGraph_Base _lines, _radar, _vvs, _image, _los, _sot;
    Sprite _noImage, _brokenImage;

    public ResultsChartTests()
    {
        // The Images subfolder is where the image test writes shot.png for a result to load.
        Directory.CreateDirectory(_dir + "/GPData/Images");
        Directory.SetCurrentDirectory(_dir);
        File.WriteAllText("GPData.path", _dir + "/GPData");
        Engine.Reset();
    }

    public void Dispose()
    {
        Engine.Reset();
        // The working directory is moved back first, so the folder deleted next is not the current
        // one.
        Directory.SetCurrentDirectory(_cwd);
        Directory.Delete(_dir, true);
    }

    /// <summary>
    /// Internal static so PdfReportTests builds its screen the same way; RectTransform is added to
    /// every object, and a null parent leaves the object at the scene root.
    /// </summary>
    internal static Transform Child(Transform parent, string name, params Type[] components)
    {
        Transform t = new GameObject(name, components.Append(typeof(RectTransform)).ToArray()).transform;
        t.SetParent(parent);
        return t;
    }

    /// <summary>
    /// Every view, whatever its kind, gets an AspectRatioFitter and a "Chart" child with a
    /// CanvasBarChart and a HorizontalAxis; Lines takes its axis from that child.
    /// </summary>
    T View<T>(string name) where T : StandardGraph_Base
    {
        Transform t = Child(_screen.transform, name, typeof(T), typeof(AspectRatioFitter));
        T view = t.GetComponent<T>();
        view.aspectRatioFitter = t.GetComponent<AspectRatioFitter>();
        view.Chart = Child(t, "Chart", typeof(CanvasBarChart), typeof(HorizontalAxis)).GetComponent<CanvasBarChart>();
        return view;
    }

    /// <summary>
    /// Rows are Toggles, children whose names start with "Text" get Text and the others Image; the
    /// handler is attached persistently on the manager with the row's toggle as argument.
    /// </summary>
    Toggle Row(string name, string handler, params string[] children)
    {
        Transform t = Child(_screen.transform, name, typeof(Toggle));
        foreach (string c in children)
            Child(t, c, c.StartsWith("Text") ? typeof(Text) : typeof(Image));
        Toggle toggle = t.GetComponent<Toggle>();
        if (handler != null)
            toggle.onValueChanged.AddPersistentListener(_gsm, handler, toggle);
        return toggle;
    }

    /// <summary>
    /// Only the red channel varies, so the three materials are told apart by colour, as the needle
    /// test does per session.
    /// </summary>
    static Material Colour(float r) => new Material((Shader)null) { color = new Color(r, 0, 0) };

    /// <summary>
    /// The scene root and the results screen (closed), with the module graph of the given system in slots
    /// histogram, lines, radar and slot3 (VVS needles, or an image view).
    /// </summary>
    GraphSystemBase Build(Type system, Func<ResultsChartTests, StandardGraph_Base> slot3 = null, bool custom = false, params string[] groups)
    {
        Engine.LoadScene("Results", () =>
        {
            Program.BuildScene();
            _screen = new GameObject("ResultsScreen", typeof(RectTransform));
            _screen.SetActive(false);
            _gsm = _screen.AddComponent<GraphSystemManager>();
            // The CSVType options are ";" at index 0 and "," at index 1; the CSV test picks the
            // delimiter by setting the dropdown's value.
            _screen.AddComponent<CSVCreator>();
            ExportationManager export = _screen.AddComponent<ExportationManager>();
            export.CSVType = Child(_screen.transform, "CSVType", typeof(Dropdown)).GetComponent<Dropdown>();
            export.CSVType.AddOptions(new List<string> { ";", "," });
            // Two distinct 1x1 sprites, so the image test can tell the broken and the absent
            // placeholder apart with Assert.Same.
            _noImage = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
            _brokenImage = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);

            _hist = View<StandardGraph_Histogram>("Histogram");
            _hist.content = Child(_hist.transform, "Labels");
            _hist.template = Child(_hist.transform, "Label", typeof(Text)).gameObject;
            StandardGraph_Lines lines = View<StandardGraph_Lines>("Lines");
            lines.content = Child(lines.transform, "Labels");
            // Lines reuses the histogram's label template.
            lines.template = _hist.template;
            lines.horizontal = lines.Chart.GetComponent<HorizontalAxis>();
            _lines = lines;
            _radar = View<StandardGraph_Radar>("Radar");
            StandardGraph_VVS vvs = View<StandardGraph_VVS>("VVS");
            vvs.content = Child(vvs.transform, "Needles");
            vvs.template_line = Child(vvs.transform, "Needle", typeof(Image)).gameObject;
            Child(vvs.template_line.transform, "Text", typeof(Text));
            _vvs = vvs;
            StandardGraph_Image image = View<StandardGraph_Image>("Image");
            image.image = Child(image.transform, "Picture", typeof(Image)).GetComponent<Image>();
            image.noImage = _noImage;
            image.brokenImage = _brokenImage;
            _image = image;
            StandardGraph_LOS los = View<StandardGraph_LOS>("LOS");
            los.image = Child(los.transform, "Picture", typeof(Image)).GetComponent<Image>();
            los.bilan = Child(los.transform, "Bilan").gameObject;
            los.bilanImages = Enumerable.Range(0, 4).Select(i => Child(los.bilan.transform, "B" + i, typeof(Image)).GetComponent<Image>()).ToArray();
            los.noImage = _noImage;
            los.brokenImage = _brokenImage;
            _los = los;
            StandardGraph_SOT sot = View<StandardGraph_SOT>("SOT");
            sot.images = Enumerable.Range(0, 6).Select(i => Child(sot.transform, "I" + i, typeof(Image)).GetComponent<Image>()).ToArray();
            sot.imageSingle = Child(sot.transform, "Single", typeof(Image)).GetComponent<Image>();
            sot.imageContainer123 = Child(sot.transform, "123").gameObject;
            sot.imageContainer456 = Child(sot.transform, "456").gameObject;
            sot.imageContainerSingle = Child(sot.transform, "S").gameObject;
            sot.imageContainerDouble = Child(sot.transform, "D").gameObject;
            sot.OndelScales = sot.PolarBackground = sot.PolarLegend = new GameObject[0];
            sot.TimeScales = new GraphTimeScale[0];
            sot.noImage = _noImage;
            sot.brokenImage = _brokenImage;
            _sot = sot;

            // The manager holds all seven views; the graph system built below is given only four
            // of them.
            _gsm.graphs = new[] { _hist, _lines, _radar, _vvs, _image, _los, _sot };
            _gsm.graphErrorPanels = new[] { Child(_screen.transform, "LinesError").gameObject, Child(_screen.transform, "RadarError").gameObject };
            _gsm.lineMaterials = _gsm.fillMaterials = _gsm.pointMaterials = new[] { Colour(0.2f), Colour(0.4f), Colour(0.6f) };
            _gsm.template_modulesList = Row("ModuleRow", "OnTriggerModuleSelection", "Image", "Text").gameObject;
            _gsm.template_sessionsList = Row("SessionRow", "OnTriggerSessionSelection", "Text", "Text_Date").gameObject;
            _gsm.template_parametersList = Row("ParameterRow", "OnTriggerParametersSelection", "Text").gameObject;
            _gsm.legendTemplate = Row("LegendRow", null, "Text", "Image").gameObject;
            _gsm.content_modulesList = Child(_screen.transform, "Modules");
            _gsm.content_sessionsList = Child(_screen.transform, "Sessions");
            _gsm.content_parametersList = Child(_screen.transform, "Parameters");
            _gsm.legendContainer = Child(_screen.transform, "Legend");
            _gsm.content_graph = Child(_screen.transform, "Graph").gameObject;
            _gsm.dropdownGraphChoice = Child(_screen.transform, "GraphType", typeof(Dropdown)).GetComponent<Dropdown>();
            // Setting dropdownGraphChoice.value in a test raises OnDropdownGraphTypeChange through
            // this listener, as a user's choice would.
            _gsm.dropdownGraphChoice.onValueChanged.AddPersistentListener(_gsm, "OnDropdownGraphTypeChange", _gsm.dropdownGraphChoice);
            _gsm.buttonOptions = Child(_screen.transform, "Options", typeof(Button)).GetComponent<Button>();
            _gsm.buttonInitial = Child(_screen.transform, "Initial", typeof(Image)).GetComponent<Image>();
            _gsm.buttonFinals = Child(_screen.transform, "Finals", typeof(Image)).GetComponent<Image>();
            _gsm.moduleGraphContainer = Child(_screen.transform, "ModuleGraphs");
            // The system component is added by type on a child named after the module.
            _system = (GraphSystemBase)Child(_gsm.moduleGraphContainer, _module.Name, system).gameObject.GetComponent(system);
        });
        // Set after the callback, since the views exist only then. The slots are histogram, lines,
        // radar, and the VVS view or the slot3 view. With slot3, only the histogram and image
        // types are allowed; without it, histogram, lines and radar are.
        _system.graph = new[] { _hist, _lines, _radar, slot3 == null ? _vvs : slot3(this) };
        _system.autorizedGraphTypes = new GraphSystemBase.AutorizedGraphTypes { histogram = true, lines = slot3 == null, radar = slot3 == null, image = slot3 != null };
        _system.useCustomParameters = custom;
        foreach (string g in groups)
        {
            // For example, "Écart|Deviation|Ecart" gives the group Écart, English Deviation,
            // associated [Ecart]; a string with two parts gets no associated parameters. Groups
            // are added even when custom is false.
            string[] p = g.Split('|');
            _system.customParameters.Add(new GraphSystemBase.ParametersGroup { parameterName = p[0], localization = new GraphSystemBase.ParametersGroup.ParameterLocalization { French = p[0], English = p[1] }, associatedParameters = p.Skip(2).ToList() });
        }
        return _system;
    }

    /// <summary>
    /// The same key is used for French and English; visible and suffix pass through to the
    /// parameter.
    /// </summary>
    static AParameter P(string key, object content, string suffix = "", bool visible = true) =>
        new AParameter(new Dictionary<string, string> { { "French", key }, { "English", key } }, content, visible, suffix: suffix);

    /// <summary>A session of the module ending on the given day of January 2024 at 10:00.</summary>
    Session S(int day, params AParameter[] outputs)
    {
        // Begins at 9:00 and ends at 10:00 on the given day; the lists and chart labels show the
        // end time.
        Session s = new Session { SelectedModuleID = _module.Id, BeginDate = new DateTime(2024, 1, day, 9, 0, 0), EndDate = new DateTime(2024, 1, day, 10, 0, 0) };
        foreach (AParameter p in outputs)
            s.OutputValues.SessionParametersManager.ParameterManager.Parameters.Add(p.Name["French"], p);
        return s;
    }

    /// <summary>
    /// The current practitioner and patient with these sessions; the screen opens and the module is chosen.
    /// </summary>
    void Open(params Session[] sessions)
    {
        Engine.RunFrame();
        GPManager gp = InterfaceManager.GetGPManager();
        // The data is added only on the first open, so a reopen, as in the preset test, does not
        // register the module or sessions twice.
        if (gp.CurrentPatient == null)
        {
            gp.ModuleManager.Modules.Add(_module);
            gp.CurrentPractionner = new Practionner(new UserInformations { FirstName = "Anne", LastName = "Roy" });
            gp.CurrentPatient = new Patient();
            gp.CurrentPatient.UserInformations.FirstName = "Paul";
            gp.CurrentPatient.UserInformations.LastName = "Durand";
            gp.CurrentPatient.SessionsID.AddRange(sessions.Select(s => s.Id));
            gp.SessionManager.Sessions.AddRange(sessions);
        }
        // Activated with its data in place, given one frame, and the module row, named by the
        // module's Id, is clicked.
        _screen.SetActive(true);
        Engine.RunFrame();
        Click(_gsm.content_modulesList, _module.Id);
    }

    static Toggle Click(Transform list, string name)
    {
        // Last picks the most recently added row of that name; every click toggles the row, so
        // clicking a row that is already on turns it off.
        Transform row = list.Cast<Transform>().Last(t => t.name == name);
        Engine.Click(row.gameObject);
        Engine.RunFrames(2);
        return row.GetComponent<Toggle>();
    }

    /// <summary>
    /// Sessions are clicked before parameters, and each click toggles its row.
    /// </summary>
    void Pick(IEnumerable<Session> sessions, params string[] parameters)
    {
        foreach (Session s in sessions)
            Click(_gsm.content_sessionsList, s.Id);
        foreach (string p in parameters)
            Click(_gsm.content_parametersList, p);
    }

    /// <summary>
    /// Rows that are not active are skipped; child picks the label, "Text" or "Text_Date".
    /// </summary>
    static string[] Texts(Transform list, string child = "Text") =>
        list.Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.Find(child).GetComponent<Text>().text).ToArray();

    /// <summary>Each chart category with its values by group, or its points.</summary>
    static string Dump(AnyChart chart) => string.Join(" ", chart.DataSource.Categories.Select(c => c.Name + ":" + string.Join(",",
        c.Points.Count > 0 ? c.Points.Select(p => p.X + "=" + p.Y.ToString(CultureInfo.InvariantCulture)) : c.Values.Select(v => v.Key + "=" + v.Value.ToString(CultureInfo.InvariantCulture)))));

    /// <summary>
    /// The chart's group names, such as the radar axes or the histogram's per-group bars.
    /// </summary>
    static string[] Groups(StandardGraph_Base view) => view.Chart.DataSource.Groups.ToArray();

    /// <summary>
    /// Speed "3.5" and "4,5" both chart as decimals (3.5, 4.5); "12%" charts 12 and "Time:90"
    /// charts 90. Hidden is not visible and is never listed. Note, text held by the first session
    /// only, is not listed either.
    /// </summary>
    Session[] Balance() => new[]
    {
        S(2, P("Speed", "3.5", "m/s"), P("Score", "12%"), P("Time", "Time:90"), P("Hidden", "1", visible: false), P("Note", "abc")),
        S(3, P("Speed", "4,5", "m/s"), P("Score", "15%"), P("Time", "Time:60"), P("Hidden", "2", visible: false))
    };

    [Fact]
    public void ResultsScreenListsThePatientsModulesAndChartsTheSelection()
    {
        Build(typeof(GraphSystem_Default));
        AModule other = new AModule { Name = "Aardvark", LogoPath = "" };
        Session[] sessions = Balance();
        // One session belongs to the other module and one has no end date.
        Session elsewhere = S(4, P("Speed", "1")), interrupted = S(5, P("Speed", "2"));
        elsewhere.SelectedModuleID = other.Id;
        interrupted.EndDate = null;
        Engine.RunFrame();
        InterfaceManager.GetGPManager().ModuleManager.Modules.Add(other);
        Open(sessions.Append(elsewhere).Append(interrupted).ToArray());

        // Both modules are listed even though only Balance has a graph system; sessions are listed
        // newest first.
        Assert.Equal(new[] { "Aardvark", "Balance" }, Texts(_gsm.content_modulesList));
        // The interrupted session (no end date) is not listed.
        Assert.Equal(new[] { "03/01/2024 10:00", "02/01/2024 10:00" }, Texts(_gsm.content_sessionsList, "Text_Date"));
        Pick(sessions, "Speed", "Score");

        // Only the visible numeric parameters are offered, in alphabetical order.
        Assert.Equal(new[] { "Score", "Speed", "Time" }, Texts(_gsm.content_parametersList));
        Assert.True(_hist.gameObject.activeSelf);
        // The histogram has one category per clicked parameter, in click order, with a value per
        // session keyed by its end date.
        Assert.Equal("Speed:02/01/2024 10:00=3.5,03/01/2024 10:00=4.5 Score:02/01/2024 10:00=12,03/01/2024 10:00=15", Dump(_hist.Chart));
        // A parameter's suffix is shown in parentheses in the legend.
        Assert.Equal(new[] { "Speed (m/s)", "Score" }, Texts(_gsm.legendContainer));

        // A module with no graph of its own (and no default graph) still lists its sessions.
        Click(_gsm.content_modulesList, other.Id);
        Assert.Equal(new[] { "04/01/2024 10:00" }, Texts(_gsm.content_sessionsList, "Text_Date"));
        // Leaving it for another module lists that module's sessions.
        Click(_gsm.content_modulesList, _module.Id);
        Assert.Equal(new[] { "03/01/2024 10:00", "02/01/2024 10:00" }, Texts(_gsm.content_sessionsList, "Text_Date"));
    }

    /// <summary>Lines, radar and the zero-centred histogram draw the selection of two sessions, and its legend.</summary>
    [Theory]
    [InlineData(1, false, "Speed:1=4.5,0=3.5 Score:1=15,0=12 Time:1=60,0=90 [0,0]", "Speed (m/s)|Score|Time")]
    [InlineData(2, false, "02/01/2024 10:00:Speed=3.5,Score=12,Time=90 03/01/2024 10:00:Speed=4.5,Score=15,Time=60 [0,110]", "02/01/2024 10:00|03/01/2024 10:00")]
    [InlineData(0, true, "Speed:02/01/2024 10:00=3.5,03/01/2024 10:00=4.5 Score:02/01/2024 10:00=12,03/01/2024 10:00=15 Time:02/01/2024 10:00=90,03/01/2024 10:00=60 [-92,92]", "Speed (m/s)|Score|Time")]
    public void EachViewDrawsTheSelection(int type, bool centred, string expected, string legend)
    {
        Build(typeof(GraphSystem_Default));
        if (centred)
            _system.graph[0] = View<StandardGraph_HorizontalHistogram>("Centred");
        Session[] sessions = Balance();
        Open(sessions);
        // The dropdown value is set before the sessions are picked; here it is the index into the
        // system's graph array that is then checked.
        _gsm.dropdownGraphChoice.value = type;
        Pick(sessions, "Speed", "Score", "Time");

        ChartData data = _system.graph[type].Chart.DataSource;
        Assert.True(_system.graph[type].gameObject.activeSelf);
        Assert.Equal(expected, Dump(_system.graph[type].Chart) + " [" + data.MinValue + "," + data.MaxValue + "]");
        Assert.Equal(legend, string.Join("|", Texts(_gsm.legendContainer)));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void PresetSavedByThePractitionerElseTheModuleDefaultIsAppliedOnTheFirstSession(bool save)
    {
        Build(typeof(GraphSystem_Default));
        // The module's default preset is a histogram of Time.
        _module.DefaultPreset = new Preset(_module.Id, AModule.GraphType.HISTOGRAM, false, true, new List<string> { "Time" });
        Session[] sessions = Balance();
        Open(sessions);
        if (save)
        {
            // The practitioner's choice is Time, Speed and Score on the lines chart; the stored
            // preset keeps Speed and Score but not Time.
            Pick(sessions, "Time", "Speed", "Score");
            _gsm.dropdownGraphChoice.value = 1;
            _gsm.SaveAsPreset();
            Practionner practionner = InterfaceManager.GetGPManager().CurrentPractionner;
            // The practitioner file is named from the practitioner's first and last names and Id.
            string file = _dir + "/GPData/Practionners/Anne.Roy;" + practionner.Id + ".json";
            Practionner stored = (Practionner)CommunicationManager.ImportClass(file, typeof(Practionner), true);
            Assert.Equal(new[] { "Speed", "Score" }, stored.UserPresets[_module.Id].ActivatedPropertyStates);
            Assert.True(stored.UserPresets[_module.Id].DisplayOutputValues);
            // Closing and reopening; Open skips data setup the second time, so only the module is
            // clicked again.
            _screen.SetActive(false);
            Open(sessions);
        }
        // Without a saved preset only the first session is picked, which is when the module
        // default is expected to apply.
        Pick(save ? sessions : sessions.Take(1));

        // The saved preset restores the lines chart with Speed and Score; otherwise the default
        // preset gives the histogram with Time.
        Assert.Equal(save ? 1 : 0, _gsm.dropdownGraphChoice.value);
        Assert.Equal(save ? new[] { "Speed", "Score" } : new[] { "Time" }, (save ? _lines : _hist).Chart.DataSource.Categories.Select(c => c.Name));
    }

    [Theory]
    [InlineData(0, "out.csv", ";")]
    [InlineData(1, "out.csv", ",")]
    [InlineData(0, "", null)]
    public void ShownChartIsExportedAsCsvWithTheChosenDelimiter(int csvType, string answer, string d)
    {
        Build(typeof(GraphSystem_Default));
        Session[] sessions = Balance();
        Open(sessions);
        Pick(sessions, "Speed", "Score");
        _screen.GetComponent<ExportationManager>().CSVType.value = csvType;
        TextReader stdin = Console.In;
        TextWriter stdout = Console.Out;
        StringWriter log = new StringWriter();
        // A bare newline cancels the save dialog; otherwise the answer is out.csv in the test
        // folder.
        Console.SetIn(new StringReader(answer == "" ? "\n" : _dir + "/" + answer + "\n"));
        // Console output is captured so the test can check that no exception text was logged
        // during export.
        Console.SetOut(log);
        try
        {
            _gsm.ExportCSV();
            Engine.RunFrames(2);
        }
        finally
        {
            Console.SetIn(stdin);
            Console.SetOut(stdout);
        }

        Assert.DoesNotContain("Exception", log.ToString());
        if (d == null)
        {
            Assert.Empty(Directory.GetFiles(_dir, "*.csv", SearchOption.AllDirectories));
            Assert.Empty(Engine.OpenedURLs);
            return;
        }
        // The first row is an empty cell and then the session dates; each later row is a parameter
        // name followed by its value per session. Decimals keep their dot under either delimiter.
        Assert.Equal(string.Join(d, "", "02/01/2024 10:00", "03/01/2024 10:00") + "\n" + string.Join(d, "Speed", "3.5", "4.5") + "\n" + string.Join(d, "Score", "12", "15") + "\n", File.ReadAllText(_dir + "/out.csv"));
        Assert.Contains(_dir + "/out.csv", Engine.OpenedURLs);
    }

    /// <summary>
    /// A CSV that cannot be written where the dialog says is saved as a crash copy beside the Data folder; a later
    /// export that writes that path opens it once.
    /// </summary>
    [Fact]
    public void UnwritableCsvIsSavedAsACrashCopy()
    {
        Build(typeof(GraphSystem_Default));
        Session[] sessions = Balance();
        Open(sessions);
        Pick(sessions, "Speed", "Score");
        // dataPath is pointed into the test folder so the crash copy, written beside the Data
        // folder, lands in the test folder.
        Application.dataPath = _dir + "/Data";
        TextReader stdin = Console.In;
        try
        {
            // The first run targets a folder that does not exist and falls back to the crash copy.
            // The folder is then created, so the second run writes the file.
            for (int run = 0; run < 2; run++)
            {
                Console.SetIn(new StringReader(_dir + "/missing/out.csv\n"));
                _gsm.ExportCSV();
                Engine.RunFrames(2);
                Directory.CreateDirectory(_dir + "/missing");
            }
        }
        finally
        {
            Console.SetIn(stdin);
            Application.dataPath = null;
        }

        // Exactly one crash copy exists, named with the patient's last and first names, and it
        // holds the chart data.
        Assert.Contains("Speed", File.ReadAllText(Directory.GetFiles(_dir, "crash_Report_Durand_Paul_*.csv").Single()));
        // Only the second, successful run opens a file, and it opens it once.
        Assert.Equal(new[] { _dir + "/missing/out.csv" }, Engine.OpenedURLs);
    }

    /// <summary>
    /// The image of the chosen result, from the data folder's Images; a missing file shows brokenImage, an
    /// absent result noImage.
    /// </summary>
    [Theory]
    [InlineData(typeof(GraphSystem_SimpleImage), "Posture", "posture", true)]
    [InlineData(typeof(GraphSystem_SimpleImage), "Posture", "posture", false)]
    [InlineData(typeof(GraphSystem_SimpleImage), "Posture", "other", null)]
    [InlineData(typeof(GraphSystem_LOS), "Statokinesigram", "statokinesigramme", true)]
    [InlineData(typeof(GraphSystem_LOS), "Statokinesigram", "statokinesigramme", false)]
    [InlineData(typeof(GraphSystem_LOS), "Statokinesigram", "ellipses_mxe", null)]
    [InlineData(typeof(GraphSystem_SOT), "Résultats", "Image_SOT", true)]
    [InlineData(typeof(GraphSystem_SOT), "Résultats", "Image_SOT", false)]
    [InlineData(typeof(GraphSystem_SOT), "Résultats", "Image_Essais", null)]
    public void StoredResultImageLoadsFromTheImagesFolderElseAPlaceholder(Type system, string pick, string stored, bool? file)
    {
        // Chooses the view each system shows its image in: LOS, SOT or the simple image view.
        Func<ResultsChartTests, StandardGraph_Base> view = system == typeof(GraphSystem_LOS) ? t => t._los : system == typeof(GraphSystem_SOT) ? (Func<ResultsChartTests, StandardGraph_Base>)(t => t._sot) : t => t._image;
        // "Posture" groups the stored "posture" result; "Résultats" has no associated parameters.
        Build(system, view, true, "Posture|Posture|posture", "Résultats|Results");
        _system.BaseGraph = AModule.GraphType.IMAGE;
        // The 16x12 PNG exists only when file is true; when false the result names a file that is
        // missing.
        if (file == true)
            File.WriteAllBytes(_dir + "/GPData/Images/shot.png", new Texture2D(16, 12).EncodeToPNG());
        // The result parameter is named by the row's stored key and holds "shot.png". In the null
        // rows that key is not the one the system reads, so no result is found.
        Session session = S(2, P(stored, "shot.png"), P("Other", "1"));
        Open(session);
        Pick(new[] { session });
        // Some systems already turn the row on once the session is picked, and clicking again
        // would turn it off, so the row is clicked only while it is still off.
        if (!_gsm.content_parametersList.Cast<Transform>().Last(t => t.name == pick).GetComponent<Toggle>().isOn)
            Click(_gsm.content_parametersList, pick);
        // Six frames give the image time to load and be assigned.
        Engine.RunFrames(6);

        Assert.True(_gsm.content_parametersList.Cast<Transform>().Last(t => t.name == pick).GetComponent<Toggle>().isOn);
        Sprite sprite = (view(this) as StandardGraph_Image)?.image.sprite ?? (view(this) as StandardGraph_LOS)?.image.sprite ?? ((StandardGraph_SOT)view(this)).imageSingle.sprite;
        Assert.True(view(this).gameObject.activeSelf);
        // A loaded file shows its own 16-pixel-wide texture; a missing file shows brokenImage; an
        // absent result shows noImage.
        if (file == true)
            Assert.Equal(16, sprite.texture.width);
        else
            Assert.Same(file == false ? _brokenImage : _noImage, sprite);
    }

    [Fact]
    public void AmplitudeChartsOneSessionsAmplitudesAndPainAsTwoRadarSeries()
    {
        // Six French movement names; the pain groups use the same names with "(douleur)" added.
        string left = "Elévation latérale gauche|Elévation antérieure gauche|Extension gauche|Abduction gauche|Rotation externe gauche|Rotation interne gauche";
        Build(typeof(GraphSystem_Amplitude), null, true, "Amplitudes gauche|Left amplitudes|" + left, "Douleurs gauche|Left pain|" + left.Replace("gauche", "gauche (douleur)"), "Amplitudes droite|Right amplitudes|x", "Douleurs droite|Right pain|y");
        _system.BaseGraph = AModule.GraphType.RADAR;
        _system.parameterType = GraphSystemBase.ParameterType.FINALS;
        // Movement k has amplitude k*10 and pain k, so the first axis reads 10 and 1 and the sixth
        // reads 60 and 6.
        Session s = S(2, Enumerable.Range(1, 6).SelectMany(k => new[] { P("Mouvement " + k + " gauche", "" + k * 10), P("Mouvement " + k + " gauche douleur", "" + k) }).ToArray());
        Open(s);
        Pick(new[] { s }, "Amplitudes gauche", "Douleurs gauche");

        List<ChartCategory> series = _radar.Chart.DataSource.Categories;
        // The two series are named by the groups' English names, and the six groups are the
        // radar's axes.
        Assert.Equal(new[] { "Left amplitudes", "Left pain" }, series.Select(c => c.Name));
        Assert.Equal(6, Groups(_radar).Length);
        Assert.Equal(new double[] { 10, 1, 60, 6 }, new[] { series[0].Values["Lateral elevation left"], series[1].Values["Lateral elevation left"], series[0].Values["Rotation interne left"], series[1].Values["Rotation interne left"] });
    }

    [Fact]
    public void CervicalSpineChartsOneSessionsAmplitudesAgainstPainThresholds()
    {
        string axes = "Flexion|Extension|Rotation Droite|Rotation Gauche|Inclinaison Droite|Inclinaison Gauche";
        // The amplitude group lists the six axes; the threshold group lists the same axes with "
        // (Douleur)" appended.
        Build(typeof(GraphSystem_AmplitudeRachisCervical), null, true, "Amplitudes|Amplitudes|" + axes, "Seuil de douleurs|Pain threshold|" + string.Join("|", axes.Split('|').Select(a => a + " (Douleur)")));
        // Axis i has amplitude (i+1)*10 and threshold i+1.
        Session s = S(2, axes.Split('|').SelectMany((a, i) => new[] { P(a, "" + (i + 1) * 10), P(a + " (Douleur)", "" + (i + 1)) }).ToArray());
        Open(s);
        Pick(new[] { s }, "Amplitudes", "Seuil de douleurs");

        // The two groups become the histogram's bar groups, and the six axes are its categories
        // with English labels.
        Assert.Equal(new[] { "Amplitudes", "Pain threshold" }, Groups(_hist));
        Assert.Equal("Flexion:Amplitudes=10,Pain threshold=1 Extension:Amplitudes=20,Pain threshold=2 Right Rotation:Amplitudes=30,Pain threshold=3 "
            + "Left Rotation:Amplitudes=40,Pain threshold=4 Right Inclinaison:Amplitudes=50,Pain threshold=5 Left Inclinaison:Amplitudes=60,Pain threshold=6", Dump(_hist.Chart));
    }

    [Theory]
    [InlineData("Bilan Dynamique", "Équilibre", "Balance,Gait", "Sway:02/01/2024 10:00=2.5 Steps:02/01/2024 10:00=12")]
    [InlineData("Bilan Statique", "Sway", "Steps,Sway", "Sway:02/01/2024 10:00=2.5")]
    public void AvdChartsItsGroupsOnlyForADynamicAssessment(string mode, string pick, string offered, string expected)
    {
        // Équilibre groups Sway and Steps; Marche groups Steps.
        Build(typeof(GraphSystem_AVD), null, true, "Équilibre|Balance|Sway|Steps", "Marche|Gait|Steps");
        // Mode decides what is offered. A dynamic assessment lists the groups by English name, and
        // picking Équilibre charts both of its parameters. A static one lists the raw parameters,
        // Mode excluded.
        Session s = S(2, P("Mode", mode), P("Sway", "2.5"), P("Steps", "12"));
        Open(s);
        Pick(new[] { s }, pick);

        Assert.Equal(offered, string.Join(",", Texts(_gsm.content_parametersList)));
        Assert.Equal(expected, Dump(_hist.Chart));
    }

    [Theory]
    [InlineData(typeof(GraphSystem_FluxOptique), "Vitesse de défilement", " (Backward)", " (Forward)")]
    [InlineData(typeof(GraphSystem_Optocinetique), "Vitesse Rotatoire", " (Left)", " (Right)")]
    public void SpeedDirectionGoesToTheSessionLabel(Type system, string key, string negative, string positive)
    {
        Build(system);
        // Negative -3 charts as 3 with the negative direction in the session label; 2 charts as 2
        // with the positive one.
        Session[] s = { S(2, P(key, "-3"), P("Other", "1")), S(3, P(key, "2"), P("Other", "1")) };
        Open(s);
        Pick(s, key);

        Assert.Equal(key + ":02/01/2024 10:00" + negative + "=3,03/01/2024 10:00" + positive + "=2", Dump(_hist.Chart));
    }

    [Fact]
    public void HemiNegOffersItsGroupsOnlyForTheAnglesChartAndDrawsNeedles()
    {
        // Custom parameters are off, yet the groups are defined and get used once the dropdown
        // switches.
        Build(typeof(GraphSystem_HemiNeg), null, false, "Écart|Deviation|Ecart", "Temps|Duration|Duree");
        _system.autorizedGraphTypes = new GraphSystemBase.AutorizedGraphTypes { histogram = true, vvsChart = true };
        Session[] s = { S(2, P("Ecart", "5", "°"), P("Duree", "30")), S(3, P("Ecart", "-10"), P("Duree", "40")) };
        Open(s);
        Pick(s);
        // With the first chart choice, the raw parameters are offered.
        Assert.Equal(new[] { "Duree", "Ecart" }, Texts(_gsm.content_parametersList));
        _gsm.dropdownGraphChoice.value = 1;
        Engine.RunFrame();
        // After the dropdown moves to its second choice, the groups are offered by English name,
        // while their rows keep the French group name used by the next click.
        Assert.Equal(new[] { "Deviation", "Duration" }, Texts(_gsm.content_parametersList));
        Click(_gsm.content_parametersList, "Écart");

        Transform[] needles = ((StandardGraph_VVS)_vvs).content.Cast<Transform>().ToArray();
        // There is one needle per session, labelled with its value, coloured in session order from
        // lineMaterials, with the session dates as the legend.
        Assert.Equal(new[] { "5", "-10" }, needles.Select(n => n.GetChild(0).GetComponent<Text>().text));
        Assert.Equal(new[] { _gsm.lineMaterials[0].color, _gsm.lineMaterials[1].color }, needles.Select(n => n.GetComponent<Image>().color));
        Assert.Equal(new[] { "02/01/2024 10:00", "03/01/2024 10:00" }, Texts(_gsm.legendContainer));
    }

    [Fact]
    public void LosExpandsAMeasureIntoItsEightDirections()
    {
        Build(typeof(GraphSystem_LOS), t => t._los, true);
        string[] directions = { "Avant", "Avant Droite", "Droite", "Arrière Droite", "Arrière", "Arrière Gauche", "Gauche", "Avant Gauche" };
        // Reaction time in the eight directions has values 1 to 8, in the order listed.
        Session s = S(2, directions.Select((d, i) => P("Temps de réaction - " + d, "" + (i + 1))).ToArray());
        Open(s);
        Pick(new[] { s }, "Reaction time");

        // Picking "Reaction time" charts each direction as its own category, keeping the French
        // parameter names.
        Assert.Equal(directions.Select(d => "Temps de réaction - " + d), _hist.Chart.DataSource.Categories.Select(c => c.Name));
        Assert.Equal(Enumerable.Range(1, 8).Select(i => (double)i), _hist.Chart.DataSource.Categories.Select(c => c.Values.Values.Single()));
        Assert.Equal(0.5f, _hist.content.GetChild(0).GetComponent<RectTransform>().anchorMin.x);
    }

    [Theory]
    [InlineData(typeof(GraphSystem_VVS))]
    [InlineData(typeof(GraphSystem_Repo))]
    public void OneVvsSessionChartsMeasuresAgainstHeadAngles(Type system)
    {
        // Each group names only the first measure, yet the chart below shows measures 1 and 2 for
        // both groups.
        Build(system, null, true, "Mesures|Measures|Mesure 1", "Mesures des angles de tête|Head angles|Mesure de tête 1");
        Session s = S(2, P("Mesure 1", "2"), P("Mesure 2", "-3"), P("Mesure de tête 1", "1"), P("Mesure de tête 2", "4"));
        Open(s);
        Pick(new[] { s }, "Mesures", "Mesures des angles de tête");

        Assert.Equal("Measures:Measures 1=2,Measures 2=-3 Head angles:Measures 1=1,Measures 2=4", Dump(_hist.Chart));
    }

    [Theory]
    [InlineData(typeof(GraphSystem_RotationVRBilan))]
    [InlineData(typeof(GraphSystem_RotationVR_Reeducation))]
    public void RotationContentGivesOneSignedGroupPerRotation(Type system)
    {
        Build(system, null, true, "Vitesse moyenne|Average speed", "Sens de rotation|Rotation direction", "Nombre de tours|Rotation number");
        // After the "Rotation|0" line, each row is a rotation. Its fourth field (2.5, 3) is the
        // average speed. The counterclockwise row charts negated, -3, and its direction charts -1
        // against 1.
        Session s = S(2, P("content", "Rotation|0\n3|Horaire|10|2.5|1|2|0.5\n2|Anti-horaire|8|3|1|2|0.4"));
        Open(s);
        Pick(new[] { s }, "Vitesse moyenne", "Sens de rotation");

        Assert.Equal("Average speed:Rotation 1 (Clockwise)=2.5,Rotation 2 (Counterclockwise)=-3 Rotation direction:Rotation 1 (Clockwise)=1,Rotation 2 (Counterclockwise)=-1", Dump(_hist.Chart));
    }

    [Fact]
    public void EriChartsTheNystagmusCountsOfEachSession()
    {
        Build(typeof(GraphSystem_RotationVRERI), null, true, "Nystagmus per rotation horaire|Nystagmus per rotation clockwise", "Nystagmus post rotation anti-horaire|Nystagmus post rotation counterclockwise");
        // Per-rotation clockwise is the first field (3, 5); post-rotation counterclockwise is the
        // fourth (2, 1).
        Session[] s = { S(2, P("content", "3|1|4|2")), S(3, P("content", "5|0|6|1")) };
        Open(s);
        Pick(s, "Nystagmus per rotation horaire", "Nystagmus post rotation anti-horaire");

        Assert.Equal("Nystagmus per rotation clockwise:02/01/2024 10:00=3,03/01/2024 10:00=5 Nystagmus post rotation counterclockwise:02/01/2024 10:00=2,03/01/2024 10:00=1", Dump(_hist.Chart));
    }
}
