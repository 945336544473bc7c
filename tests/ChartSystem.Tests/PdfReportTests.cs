/*
 * Drives the results screen end to end to check the PDF report of the chart it shows. The test
 * builds the screen, a histogram graph system and a separate screenshot canvas inside a loaded
 * scene, then fills the GP manager with a module, practitioner, patient and two sessions. It
 * selects them by clicking list rows and presses the export button, feeding the save dialog's
 * answer through standard input. It then reads the resulting PDF with PdfPig for its words, page
 * size and image count. Each case runs in its own temporary folder, which is the working directory
 * for the test and is deleted in Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ChartAndGraph;
using ChartSystem;
using Interface;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UglyToad.PdfPig;
using Xunit;

/// <summary>
/// The PDF report of the results screen's shown chart (PDFCreator beside GraphSystemManager), driven as a user does.
/// </summary>
public class PdfReportTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for every case, so each theory row gets its own uniquely named
    /// folder; the original working directory is kept so Dispose can return to it.
    /// </summary>
    readonly string _dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")), _cwd = Environment.CurrentDirectory;
    /// <summary>
    /// Original Application paths, captured before the constructor redirects dataPath; Dispose puts
    /// dataPath back.
    /// </summary>
    readonly string _dataPath = Application.dataPath, _assets = Application.streamingAssetsPath;
    GameObject _screen;
    GraphSystemManager _gsm;
    PDFCreator _pdf;
    Button _export;

    public PdfReportTests()
    {
        // The data folder must exist before its path is recorded in GPData.path, which is written
        // with a relative name below.
        Directory.CreateDirectory(_dir + "/GPData");
        // Set before the relative write on the next line, so GPData.path lands inside the
        // temporary folder rather than the runner's folder.
        Directory.SetCurrentDirectory(_dir);
        File.WriteAllText("GPData.path", _dir + "/GPData");
        // As in a player, the working directory is the folder of the program's Data folder; the shipped assets stay.
        Application.dataPath = _dir + "/Data";
        Application.streamingAssetsPath = _assets;
        // Reset here and again in Dispose brackets each case, so engine state such as the list of
        // opened URLs starts empty for the assertions.
        Engine.Reset();
    }

    public void Dispose()
    {
        Engine.Reset();
        Application.dataPath = _dataPath;
        // The working directory is moved back first, so the folder removed next is no longer the
        // current one.
        Directory.SetCurrentDirectory(_cwd);
        // Recursive delete removes the data folder, the logo and any PDF written by the case.
        Directory.Delete(_dir, true);
    }

    /// <summary>
    /// Shares the helper from ResultsChartTests: it makes a GameObject with the given components
    /// plus a RectTransform, parented under parent; a null parent leaves it at the scene root.
    /// </summary>
    static Transform Child(Transform parent, string name, params Type[] components) => ResultsChartTests.Child(parent, name, components);

    GameObject Row(string name, string handler, params string[] children)
    {
        // A list row template is a Toggle; children whose names start with "Text" get a Text
        // component, and the others get an Image.
        Transform t = Child(_screen.transform, name, typeof(Toggle));
        foreach (string c in children)
            Child(t, c, c.StartsWith("Text") ? typeof(Text) : typeof(Image));
        // The handler is attached as a persistent listener on the manager with the row's own
        // toggle as its argument; the legend row passes null and gets none.
        if (handler != null)
            t.GetComponent<Toggle>().onValueChanged.AddPersistentListener(_gsm, handler, t.GetComponent<Toggle>());
        return t.gameObject;
    }

    /// <summary>
    /// The scene root, the results screen with a histogram for the module, the report button, and the screenshot
    /// canvas and camera that the report copies the chart into.
    /// </summary>
    void Build(AModule module)
    {
        // Everything is created inside the LoadScene callback so it belongs to the "Results"
        // scene, and the scene root from Program.BuildScene exists first.
        Engine.LoadScene("Results", () =>
        {
            Program.BuildScene();
            _screen = new GameObject("ResultsScreen", typeof(RectTransform));
            // The screen stays inactive until the test has filled in the practitioner, patient and
            // sessions and calls SetActive(true).
            _screen.SetActive(false);
            _gsm = _screen.AddComponent<GraphSystemManager>();
            Transform graph = Child(_screen.transform, "Graph", typeof(AspectRatioFitter));
            Transform view = Child(graph, "Histogram", typeof(StandardGraph_Histogram), typeof(AspectRatioFitter));
            StandardGraph_Histogram hist = view.GetComponent<StandardGraph_Histogram>();
            hist.aspectRatioFitter = view.GetComponent<AspectRatioFitter>();
            hist.Chart = Child(view, "Chart", typeof(CanvasBarChart)).GetComponent<CanvasBarChart>();
            hist.content = Child(view, "Labels");
            hist.template = Child(view, "Label", typeof(Text)).gameObject;
            _gsm.graphs = new StandardGraph_Base[] { hist };
            _gsm.graphErrorPanels = new GameObject[0];
            // The line, fill and point arrays are one shared single-element array.
            _gsm.lineMaterials = _gsm.fillMaterials = _gsm.pointMaterials = new[] { new Material((Shader)null) };
            _gsm.template_modulesList = Row("ModuleRow", "OnTriggerModuleSelection", "Image", "Text");
            _gsm.template_sessionsList = Row("SessionRow", "OnTriggerSessionSelection", "Text", "Text_Date");
            _gsm.template_parametersList = Row("ParameterRow", "OnTriggerParametersSelection", "Text");
            _gsm.legendTemplate = Row("LegendRow", null, "Text", "Image");
            _gsm.content_modulesList = Child(_screen.transform, "Modules");
            _gsm.content_sessionsList = Child(_screen.transform, "Sessions");
            _gsm.content_parametersList = Child(_screen.transform, "Parameters");
            _gsm.legendContainer = Child(_screen.transform, "Legend");
            _gsm.content_graph = graph.gameObject;
            _gsm.dropdownGraphChoice = Child(_screen.transform, "GraphType", typeof(Dropdown)).GetComponent<Dropdown>();
            _gsm.buttonOptions = Child(_screen.transform, "Options", typeof(Button)).GetComponent<Button>();
            _gsm.buttonInitial = Child(_screen.transform, "Initial", typeof(Image)).GetComponent<Image>();
            _gsm.buttonFinals = Child(_screen.transform, "Finals", typeof(Image)).GetComponent<Image>();
            _gsm.moduleGraphContainer = Child(_screen.transform, "ModuleGraphs");
            GraphSystemBase system = Child(_gsm.moduleGraphContainer, module.Name, typeof(GraphSystem_Default)).GetComponent<GraphSystemBase>();
            system.graph = new StandardGraph_Base[] { hist };
            // Only the histogram is allowed, so the chart captured into the report is the
            // histogram built above.
            system.autorizedGraphTypes = new GraphSystemBase.AutorizedGraphTypes { histogram = true };

            _pdf = _screen.AddComponent<PDFCreator>();
            // The report reads the on-screen graph and legend containers, and GraphContainer and
            // LengendContainer on the screenshot canvas are where it copies them.
            _pdf.currentGraphContainer = graph;
            _pdf.currentLengendContainer = _gsm.legendContainer;
            _pdf.note = "Follow-up in two weeks";
            _pdf.OnExportEnd = new UnityEvent();
            // The screenshot canvas is a root object apart from the results screen and renders in
            // camera space through the camera created below.
            Transform canvas = Child(null, "ScreenshotCanvas", typeof(Canvas));
            canvas.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceCamera;
            _pdf.ScreenshotCanvas = canvas.GetComponent<Canvas>();
            _pdf.GraphContainer = Child(canvas, "GraphContainer");
            _pdf.LengendContainer = Child(canvas, "LegendContainer");
            _pdf.ScreenshotCamera = Child(canvas, "Camera", typeof(Camera)).GetComponent<Camera>();
            _pdf.ScreenshotCamera.backgroundColor = Color.white;
            // The screenshot camera starts disabled, with a white background.
            _pdf.ScreenshotCamera.enabled = false;
            _export = Child(_screen.transform, "ExportPDF", typeof(Button)).GetComponent<Button>();
            // Wired as a persistent listener so the test starts the export by clicking the button,
            // as a user does, rather than calling StartSaveReporting itself.
            _export.onClick.AddPersistentListener(_pdf, "StartSaveReporting");
        });
    }

    void Click(Transform list, string name)
    {
        // If rows share a name, Last picks the one added most recently; the two frames let the
        // selection handlers update the lists and chart before the next step.
        Engine.Click(list.Cast<Transform>().Last(t => t.name == name).gameObject);
        Engine.RunFrames(2);
    }

    /// <summary>
    /// The same key for French and English means the parameter matches whichever language name is
    /// looked up; director marks it for the session line of the report.
    /// </summary>
    static AParameter P(string key, object content, bool director = false) =>
        new AParameter(new Dictionary<string, string> { { "French", key }, { "English", key } }, content, isDirector: director);

    /// <summary>
    /// Two sessions charted with two parameters, then the report asked for; the dialog gets the answer (empty =
    /// cancel, or a file in a missing folder, which cannot be written). The practitioner's logo is set in the
    /// settings or not, and the file opened or not.
    /// </summary>
    [Theory]
    [InlineData("out/report.pdf", true, true)]
    [InlineData("report.pdf", false, false)]
    [InlineData("", true, true)]
    [InlineData("missing/report.pdf", false, true)]
    public void ReportOfTheShownChartIsWrittenAsPdf(string answer, bool logo, bool open)
    {
        AModule module = new AModule { Name = "Balance", LogoPath = "" };
        Build(module);
        // One frame runs the scene root before the GP manager is fetched and filled.
        Engine.RunFrame();
        GPManager gp = InterfaceManager.GetGPManager();
        gp.ModuleManager.Modules.Add(module);
        ASpeciality ent = new ASpeciality("Otolaryngology");
        APathologie vertigo = new APathologie("Vertigo");
        gp.specialities.Add(ent);
        gp.pathologies.Add(vertigo);
        // The specialty and pathology are referenced by Id, and the report is expected to print
        // their names.
        gp.CurrentPractionner = new Practionner(new UserInformations { FirstName = "Anne", LastName = "Roy", City = "Lyon", ZipCode = 69001 }, specialty: ent.Id);
        gp.CurrentPatient = new Patient(new UserInformations { FirstName = "Paul", LastName = "Durand" }, new DateTime(1980, 3, 15), pathology: vertigo.Id, gender: Gender.WOMAN);
        // The 40x20 PNG is written and its path stored in the settings in the same statement, only
        // for the logo cases.
        if (logo)
            File.WriteAllBytes(gp.GlobalSettings.logoPath = _dir + "/logo.png", new Texture2D(40, 20).EncodeToPNG());
        gp.GlobalSettings.automaticFileOpening = open;
        Session[] sessions = { new Session { Comment = "Felt dizzy" }, new Session() };
        for (int i = 0; i < 2; i++)
        {
            sessions[i].SelectedModuleID = module.Id;
            // Each session begins at 9:00 on day 2+i and ends an hour later; the report lists the
            // end time, 10:00.
            sessions[i].EndDate = (sessions[i].BeginDate = new DateTime(2024, 1, 2 + i, 9, 0, 0)).Value.AddHours(1);
            // Speed (3, then 4) and Score (12, then 13) are charted; Mode (Slow, then Fast) is a
            // director parameter that is never clicked but shows in parentheses after each
            // session's date.
            foreach (AParameter p in new[] { P("Speed", "" + (3 + i)), P("Score", "" + (12 + i)), P("Mode", i == 0 ? "Slow" : "Fast", true) })
                sessions[i].OutputValues.SessionParametersManager.ParameterManager.Parameters.Add(p.Name["French"], p);
            gp.CurrentPatient.SessionsID.Add(sessions[i].Id);
        }
        gp.SessionManager.Sessions.AddRange(sessions);
        _screen.SetActive(true);
        Engine.RunFrame();
        // The module is picked first, then both sessions, then two parameters.
        Click(_gsm.content_modulesList, module.Id);
        foreach (Session s in sessions)
            Click(_gsm.content_sessionsList, s.Id);
        Click(_gsm.content_parametersList, "Speed");
        Click(_gsm.content_parametersList, "Score");
        bool ended = false;
        _pdf.OnExportEnd.AddListener(() => ended = true);
        // An empty answer stays empty and cancels the dialog; any other answer becomes an absolute
        // path under the test folder.
        string path = answer == "" ? "" : _dir + "/" + answer;
        // Only "out" is created, so the "missing" answer points into a folder that does not exist
        // and cannot be written.
        Directory.CreateDirectory(_dir + "/out");
        TextReader stdin = Console.In;
        // The dialog reads its answer as one line of standard input; the finally block restores
        // the original reader even if the click throws.
        Console.SetIn(new StringReader(path + "\n"));
        try
        {
            Engine.Click(_export.gameObject);
            // The loop stops as soon as OnExportEnd fires, with 300 frames as the upper bound; a
            // cancelled dialog never fires it, so all 300 frames run.
            for (int i = 0; i < 300 && !ended; i++)
                Engine.RunFrame();
        }
        finally
        {
            Console.SetIn(stdin);
        }

        bool written = answer != "" && !answer.StartsWith("missing/");
        // No tmp_ file may remain in the test folder after any of the four outcomes.
        Assert.Empty(Directory.GetFiles(_dir, "tmp_*"));
        // OnExportEnd fires for any non-empty answer, including the unwritable one, and not on
        // cancel.
        Assert.Equal(answer != "", ended);
        // Exactly the written path is opened when automatic opening is on; a failed or cancelled
        // export opens nothing.
        Assert.Equal(written && open ? new[] { path } : new string[0], Engine.OpenedURLs);
        if (!written)
        {
            Assert.Empty(Directory.GetFiles(_dir, "*.pdf", SearchOption.AllDirectories));
            return;
        }
        using (PdfDocument document = PdfDocument.Open(path))
        {
            UglyToad.PdfPig.Content.Page page = document.GetPage(1);
            // Words are joined with spaces so that phrases spanning several words can be matched
            // with Contains; names print last name first, and the birth date prints
            // day/month/year.
            string text = string.Join(" ", page.GetWords().Select(w => w.Text));
            foreach (string expected in new[] { "Roy Anne", "Otolaryngology", "69001 Lyon", "Durand Paul", "15/03/1980", "WOMAN", "Vertigo",
                "Notes", "Follow-up in two weeks",
                "Sessions : Balance", "- 02/01/2024 10:00 (Slow) :", "Felt dizzy", "- 03/01/2024 10:00 (Fast)", "Parameters :", "- Speed", "- Score" })
                Assert.Contains(expected, text);
            // The page measures 2339 by 1654, so it is landscape.
            Assert.Equal((2339, 1654), ((int)page.Width, (int)page.Height));
            // The practitioner's logo when there is one, the vendor logo, and the chart capture at the page foot.
            Assert.Equal(logo ? 3 : 2, page.GetImages().Count());
            // The logo keeps its proportions: 40x20 is drawn 400x200.
            Assert.Equal(logo, page.GetImages().Any(i => i.WidthInSamples == 400 && i.HeightInSamples == 200));
        }
    }
}
