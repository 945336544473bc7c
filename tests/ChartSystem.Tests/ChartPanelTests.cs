/*
 * Builds the session screen's chart panel in code and drives it the way a user would, then reads
 * back what it draws. Open loads the "Main" scene, and BuildPanel wires LoadParams, PanelGraph and
 * GraphManager to shared templates and to one LegendManager. Open then adds one toggle row per
 * session. Each test clicks session rows and parameter toggles through Engine and runs two frames
 * so the panel can react. It then checks the listed toggles, LoadParams' value matrix, the texts
 * in the chart and the active legend items. The constructor moves the working directory into a
 * fresh temp folder with its own GPData.path and sets the invariant culture; Dispose puts both
 * back and deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using I2.Loc;
using Interface;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Xunit;

/// <summary>
/// The old chart panel of the session screen: session toggles, LoadParams' parameter toggles,
/// PanelGraph's type dropdown, GraphManager and its pie, radar and VVS charts with their legend.
/// </summary>
public class ChartPanelTests : IDisposable
{
    /// <summary>
    /// A new folder name per instance; xUnit builds one instance per test, so no two tests share
    /// data on disk.
    /// </summary>
    private readonly string _dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
    /// <summary>
    /// Kept so Dispose can restore the working directory and the thread culture, which the
    /// constructor changes for the whole run.
    /// </summary>
    private readonly string _cwd = Environment.CurrentDirectory;
    private readonly CultureInfo _culture = Thread.CurrentThread.CurrentCulture;
    private LoadParams _lp;
    private GraphManager _gm;
    private Dropdown _types;
    private Graph_Radar _radar;
    private Graph_Pie _pie;
    private Graph_VVS _vvs;
    private Transform _legend, _sessions, _parameters;
    private Button _save, _load, _reset;
    private GPManager _gp;
    private AModule _module;

    public ChartPanelTests()
    {
        Directory.CreateDirectory(_dir);
        // The panel finds its data through GPData.path in the current directory, so the
        // practitioner file that PresetsAreSavedLoadedAndReset reads back lands under _dir.
        Directory.SetCurrentDirectory(_dir);
        File.WriteAllText("GPData.path", _dir + "/GPData\n");
        // Invariant culture fixes how drawn numbers are formatted, for example "12.50".
        // DecimalPointsReadUnderACommaCulture overrides it for its own run.
        Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        // Reset both here and in Dispose, so each test starts and ends without engine state from
        // another test.
        Engine.Reset();
    }

    public void Dispose()
    {
        Engine.Reset();
        LocalizationManager.CurrentLanguage = "French";
        Thread.CurrentThread.CurrentCulture = _culture;
        Directory.SetCurrentDirectory(_cwd);
        // Deleted recursively only after the working directory has moved back out of it.
        Directory.Delete(_dir, true);
    }

    /// <summary>
    /// Ticking two sessions lists the parameters they share (outputs, then inputs not in the
    /// outputs; hidden and unreadable ones left out), and ticking parameters draws one radar
    /// spoke per parameter and one polygon per session, with the sessions' dates as legend.
    /// </summary>
    [Fact]
    public void TickingSessionsAndParametersDrawsTheChosenGraphWithItsLegend()
    {
        // The hidden "!Caché" entry and the unreadable "Texte=abc" must stay out of the list.
        // "Time:30" must still read as 30. "Niveau" comes from the inputs.
        Open("Posturo", new[] { AModule.GraphType.RADAR, AModule.GraphType.PIE },
            S(2, "Vitesse/Speed=12.5;Durée/Duration=Time:30;!Caché=1;Texte=abc", "Niveau/Level=3"),
            S(3, "Vitesse/Speed=14;Durée/Duration=Time:40;!Caché=1;Texte=abc", "Niveau/Level=4"));
        // The first click ticks the first session given to Open, because rows are added in that
        // order.
        Engine.Click(_sessions.GetChild(0).gameObject);
        Engine.Click(_sessions.GetChild(1).gameObject);
        Engine.RunFrames(2);

        // Toggles are named by French name and labelled by English name, since Open sets the
        // language to English.
        Assert.Equal(new[] { "Durée", "Niveau", "Vitesse" }, _parameters.Cast<Transform>().Select(t => t.name));
        Assert.Equal(new[] { "Duration", "Level", "Speed" }, _parameters.Cast<Transform>().Select(t => t.GetChild(0).GetComponent<TextMeshProUGUI>().text));
        Tick("Vitesse");
        Tick("Durée");
        Engine.RunFrames(2);

        // One row per session, newest first, and one column per parameter in tick order. Day 3
        // gives {14, 40}, day 2 gives {12.5, 30}.
        Assert.Equal(new float[,] { { 14, 40 }, { 12.5f, 30 } }, _lp.GetValues());
        Assert.True(_radar.gameObject.activeSelf);
        // Point texts come group by group in drawing order, then the spoke labels. Whole values
        // print bare ("14") and 12.5 prints with two decimals ("12.50").
        Assert.Equal(new[] { "14", "40", "12.50", "30", "Speed", "Duration" }, Texts(_radar.content));
        // The legend lists the sessions newest first, the same order as the value rows.
        Assert.Equal(new[] { "03/01/2024 10:00", "02/01/2024 10:00" }, Legend());
    }

    /// <summary>
    /// The type dropdown switches the shown graph, which draws the data at hand; a preset
    /// of another type forces the graph and the dropdown.
    /// </summary>
    [Fact]
    public void TheTypeDropdownAndAPresetsTypeChangeTheGraph()
    {
        Open("Posturo", new[] { AModule.GraphType.RADAR, AModule.GraphType.PIE },
            S(2, "Vitesse/Speed=10;Durée/Duration=30"), S(3, "Vitesse/Speed=30;Durée/Duration=40"));
        Engine.Click(_sessions.GetChild(0).gameObject);
        Engine.Click(_sessions.GetChild(1).gameObject);
        Engine.RunFrames(2);
        Tick("Vitesse");

        // Index 1 is the module's second graph type, PIE, because the dropdown follows the
        // graphTypes list passed to Open.
        _types.value = 1;
        Engine.RunFrames(2);
        Assert.False(_radar.gameObject.activeSelf);
        Assert.True(_pie.gameObject.activeSelf);
        // The pie splits Vitesse between the sessions, newest first: 30 of 40 is 75 and 10 of 40
        // is 25.
        Assert.Equal(new[] { 75, 25 }, All(_pie.content.transform).Select(t => t.GetComponent<UICircle>()).Where(c => c != null).Select(c => c.FillPercent));
        Assert.Equal(new[] { "03/01/2024 10:00", "02/01/2024 10:00" }, Legend());

        // The flag pair false, true is the one TheListedParametersAreThoseTheTickedSessionsShare
        // passes for outputs. Loading this preset forces RADAR back and ticks only Durée.
        _gp.CurrentPractionner.UserPresets[_module.Id] = new Preset(_module.Id, AModule.GraphType.RADAR, false, true, new List<string> { "Durée" });
        Engine.Click(_load.gameObject);
        Engine.RunFrames(2);
        Assert.Equal(AModule.GraphType.RADAR, _gm.type);
        // The dropdown follows the preset's type back to index 0.
        Assert.Equal(0, _types.value);
        Assert.True(_radar.gameObject.activeSelf);
        Assert.Equal(new[] { "40", "30", "Duration" }, Texts(_radar.content));
    }

    /// <summary>
    /// The selection saved as the practitioner's preset for the module is written to the
    /// practitioner's file; after Reset it comes back on loading, and without one the module's
    /// default preset applies.
    /// </summary>
    [Fact]
    public void PresetsAreSavedLoadedAndReset()
    {
        Open("Posturo", new[] { AModule.GraphType.RADAR, AModule.GraphType.PIE },
            S(2, "Vitesse/Speed=10;Durée/Duration=30"));
        // With no user preset, ticking a session applies this default, so the radar shows Vitesse
        // without any parameter being clicked.
        _module.DefaultPreset = new Preset(_module.Id, AModule.GraphType.RADAR, false, true, new List<string> { "Vitesse" });
        Engine.Click(_sessions.GetChild(0).gameObject);
        Engine.RunFrames(2);
        Assert.Equal(new[] { "10", "Speed" }, Texts(_radar.content));

        _types.value = 1;
        Engine.RunFrames(2);
        Tick("Durée");
        // The saved preset carries the type now shown (PIE) and the ticks in order: Vitesse from
        // the default, then Durée.
        Engine.Click(_save.gameObject);
        Practionner p = _gp.CurrentPractionner;
        // The practitioner file is named from first name, last name and the practitioner's Id,
        // under GPData/Practionners.
        Practionner saved = (Practionner)CommunicationManager.ImportClass(_dir + "/GPData/Practionners/Anne.Martin;" + p.Id + ".json", typeof(Practionner), true);
        Preset preset = saved.UserPresets[_module.Id];
        Assert.Equal(AModule.GraphType.PIE, preset.GraphType);
        Assert.Equal(new[] { "Vitesse", "Durée" }, preset.ActivatedPropertyStates);

        Engine.Click(_reset.gameObject);
        Engine.RunFrames(2);
        // After Reset one session is still ticked and no parameter is, so the matrix has one row
        // and no columns.
        Assert.Empty(_lp.getActiveParameters());
        Assert.Equal(new float[1, 0], _lp.GetValues());

        // Unticking and reticking the row applies the practitioner's saved preset rather than the
        // module's default.
        Engine.Click(_sessions.GetChild(0).gameObject);
        Engine.Click(_sessions.GetChild(0).gameObject);
        Engine.RunFrames(2);
        Assert.Equal(new[] { "Vitesse", "Durée" }, _lp.getActiveParameters());
        Assert.Equal(AModule.GraphType.PIE, _gm.type);
        Assert.Equal(new[] { "02/01/2024 10:00" }, Legend());
    }

    /// <summary>
    /// Twelve assessment entries, one loss (1 to 6) and one visual acuity (7 to 12) per direction,
    /// so each series can be checked by value.
    /// </summary>
    private const string AVD = "Perte Haut=1;Perte Inclinaison Droite=2;Perte Droite=3;Perte Bas=4;Perte Gauche=5;Perte Inclinaison Gauche=6;"
        + "AV Haut=7;AV Inclinaison Droite=8;AV Droite=9;AV Bas=10;AV Gauche=11;AV Inclinaison Gauche=12";
    /// <summary>
    /// Six amplitudes (30 to 35) and six pain thresholds (20 to 25) over the same six movements.
    /// </summary>
    private const string Amplitudes = "Flexion=30;Rotation Droite=31;Inclinaison Droite=32;Extension=33;Inclinaison Gauche=34;Rotation Gauche=35;"
        + "Flexion (Douleur)=20;Rotation Droite (Douleur)=21;Inclinaison Droite (Douleur)=22;Extension (Douleur)=23;Inclinaison Gauche (Douleur)=24;Rotation Gauche (Douleur)=25";

    /// <summary>
    /// The module families' paths of CreateGraph, one ticked session each: the parameter
    /// toggles listed, the values charted ([series, category]), the legend and, on a radar, the
    /// spoke labels; on a VVS dial, the value's label at its hand.
    /// </summary>
    [Theory]
    [InlineData("VVS Statique", AModule.GraphType.RADAR, "Mesure 1=2;Mesure 2=-3;Mesure de tête 1=5;Mesure de tête 2=6;Moyenne/Average=1", "Angle du décor/Scene angle=10",
        "Moyenne|Mesures angle de tête|Mesures|Angle du décor", "Mesures|Mesures angle de tête", "Measure 1 |Measure 2 ", "Head Angle Measure|Measure", "5,6;2,-3")]
    [InlineData("VVS Statique", AModule.GraphType.VVSCHART, "Mesure 1=2;Moyenne/Average=1", "Angle du décor/Scene angle=10",
        "Moyenne|Angle du décor", "Moyenne", "", "Average - 02/01/2024 10:00", "1")]
    [InlineData("AVD", AModule.GraphType.RADAR, AVD, "Type=Bilan Dynamique", "Pertes|Acuité visuelle", "Pertes|Acuité visuelle",
        "Up VA/Loss|Right Tilt VA/Loss|Right VA/Loss|Down VA/Loss|Left VA/Loss|Left Tilt VA/Loss", "Acuité visuelle|Pertes", "7,8,9,10,11,12;1,2,3,4,5,6")]
    [InlineData("CibleVR;Button_Amplitude", AModule.GraphType.RADAR, Amplitudes, "", "Amplitudes|Seuil de douleurs", "Seuil de douleurs|Amplitudes",
        "Flexion Amplitudes/Pains|Right Rotation Amplitudes/Pains|Right Inclinaison Amplitudes/Pains|Extension Amplitudes/Pains|Left Inclinaison Amplitudes/Pains|Left Rotation Amplitudes/Pains",
        "Seuil de douleurs|Amplitudes", "20,21,22,23,24,25;30,31,32,33,34,35")]
    [InlineData("RotationVR", AModule.GraphType.RADAR, "content=0|1\\n3|Horaire|5|2|1|2|4\\n2|AntiHoraire|6|3|1|2|5", "",
        "Vitesse moyenne|Vitesse de phase lente|Accélération maximum|Fréquence nystagmus|Sens de rotation|Nombre de tours|Temps de vection", "Vitesse moyenne|Sens de rotation",
        "Average speed ([ABS] m/s)|Rotation direction ([ABS])", "Rotation 1|Rotation 0", "-3,-1;2,1")]
    [InlineData("RotationVR ERI", AModule.GraphType.RADAR, "content=1|2|3|4", "",
        "Nystagmus per rotation horaire|Nystagmus per rotation anti-horaire|Nystagmus post rotation horaire|Nystagmus post rotation anti-horaire",
        "Nystagmus per rotation horaire|Nystagmus post rotation anti-horaire", "Nystagmus per rotation clockwise |Nystagmus post rotation counterclockwise ", "02/01/2024 10:00", "1,4")]
    public void EachModuleFamilyChartsItsOwnSeries(string module, AModule.GraphType type, string outputs, string inputs, string listed, string ticks, string spokes, string legend, string values)
    {
        // The columns give the expected list joined by "|" and the parameters to tick. Then come
        // the spokes and the legend, and the values with groups split by ";" and points by ",". In
        // the RotationVR rows "\\n" is a literal backslash-n inside one content string, not a
        // newline.
        Open(module, new[] { type }, S(2, outputs, inputs));
        Engine.Click(_sessions.GetChild(0).gameObject);
        Engine.RunFrames(2);
        Assert.Equal(listed, string.Join("|", _parameters.Cast<Transform>().Select(t => t.name)));
        foreach (string tick in ticks.Split('|'))
            Tick(tick);
        Engine.RunFrames(2);

        Assert.Equal(legend, string.Join("|", Legend()));
        if (type == AModule.GraphType.RADAR)
        {
            Transform[] drawn = _radar.content.transform.Cast<Transform>().ToArray();
            // A group is a content child that has children. Each of its children is a point whose
            // first child holds the value text.
            Assert.Equal(values, string.Join(";", drawn.Where(t => t.childCount > 0).Select(t => string.Join(",", t.Cast<Transform>().Select(x => x.GetChild(0).GetComponent<Text>().text)))));
            // Spoke labels are content children that carry a Text of their own.
            Assert.Equal(spokes, string.Join("|", drawn.Select(t => t.GetComponent<Text>()).Where(t => t != null).Select(t => t.text)));
        }
        else
        {
            // The VVS dial checks the matrix flattened row by row.
            Assert.Equal(values, string.Join(",", _lp.GetValues().Cast<float>()));
            // The value's label sits on its hand, at the angle the hand is turned to.
            Transform[] drawn = _vvs.content.transform.Cast<Transform>().ToArray();
            // The last child with a Text is the label, and the last with an Image is the hand.
            RectTransform label = (RectTransform)drawn.Last(t => t.GetComponent<Text>() != null);
            double hand = drawn.Last(t => t.GetComponent<Image>() != null).localEulerAngles.z * Mathf.Deg2Rad;
            // The label's anchor centre is taken relative to the dial centre at (0.5, 0.5).
            Vector2 at = (label.anchorMin + label.anchorMax) / 2 - Vector2.one * 0.5f;
            // Both angles go through Atan2 so equal directions match whatever their turn. A hand
            // at 90° wants the label straight above the centre, and Atan2(1, 0) is also π/2.
            Assert.Equal(Math.Atan2(Math.Sin(hand), Math.Cos(hand)), Math.Atan2(at.y, at.x), 3);
        }
    }

    /// <summary>
    /// Two assessment sessions listing their parameters in other orders, Losses ticked before
    /// visual acuity: each series reads its own family in its own session.
    /// </summary>
    [Fact]
    public void EachSeriesReadsItsOwnFamilyAndSessionByName()
    {
        // The second session lists the same entries in reverse order, with every value negated by
        // turning "=" into "=-".
        Open("AVD", new[] { AModule.GraphType.RADAR }, S(2, AVD, "Type=Bilan Dynamique"), S(3, string.Join(";", Enumerable.Reverse(AVD.Split(';'))).Replace("=", "=-")));
        Engine.Click(_sessions.GetChild(0).gameObject);
        Engine.Click(_sessions.GetChild(1).gameObject);
        Engine.RunFrames(2);
        Tick("Pertes");
        Tick("Acuité visuelle");
        Engine.RunFrames(2);

        // Sessions newest first and, within each, visual acuity before losses even though Pertes
        // was ticked first. The negated values still fall on their own direction, so each value is
        // read by name and not by position.
        Assert.Equal("-7,-8,-9,-10,-11,-12;-1,-2,-3,-4,-5,-6;7,8,9,10,11,12;1,2,3,4,5,6", Points());
        // With several series per session, each legend item joins the session date and the
        // family's English name.
        Assert.Equal(new[] { "03/01/2024 10:00 - Visual acuity", "03/01/2024 10:00 - Losses", "02/01/2024 10:00 - Visual acuity", "02/01/2024 10:00 - Losses" }, Legend());
    }

    /// <summary>
    /// One session's values written with a decimal point chart the same on a machine whose
    /// culture writes a decimal comma.
    /// </summary>
    [Theory]
    [InlineData("AVD", AVD, "Type=Bilan Dynamique", "Pertes|Acuité visuelle", "7.5,8.5,9.5,10.5,11.5,12.5;1.5,2.5,3.5,4.5,5.5,6.5")]
    [InlineData("CibleVR;Button_Amplitude", Amplitudes, "", "Amplitudes|Seuil de douleurs", "30.5,31.5,32.5,33.5,34.5,35.5;20.5,21.5,22.5,23.5,24.5,25.5")]
    [InlineData("RotationVR", "content=0|1\\n3|Horaire|5|2|1|2|4\\n2|AntiHoraire|6|3|1|2|5", "", "Accélération maximum", "-5.5;4")]
    [InlineData("RotationVR ERI", "content=1|2|3|4", "", "Nystagmus post rotation anti-horaire", "4.5")]
    public void DecimalPointsReadUnderACommaCulture(string module, string outputs, string inputs, string ticks, string values)
    {
        Thread.CurrentThread.CurrentCulture = new CultureInfo("fr-FR");
        // Appends ".5" to every value: "Perte Haut=1" becomes "Perte Haut=1.5". A RotationVR
        // content is one entry, so only its last field gains ".5".
        Open(module, new[] { AModule.GraphType.RADAR }, S(2, outputs.Replace(";", ".5;") + ".5", inputs));
        Engine.Click(_sessions.GetChild(0).gameObject);
        Engine.RunFrames(2);
        foreach (string tick in ticks.Split('|'))
            Tick(tick);
        Engine.RunFrames(2);

        // Points parses the drawn texts in fr-FR, so a value drawn as "7,5" reads back as 7.5.
        Assert.Equal(values, Points());
    }

    /// <summary>
    /// With autoScaleCategories each group's outline and points take the group's own scale.
    /// </summary>
    [Fact]
    public void AnAutoScaledRadarScalesEachGroupToItsOwnMaximum()
    {
        Open("Posturo", new[] { AModule.GraphType.RADAR }, S(2, "Vitesse/Speed=12.5;Durée/Duration=30"), S(3, "Vitesse/Speed=14;Durée/Duration=40"));
        // Set before any session is ticked, so the first drawing already uses per-group scales.
        _radar.autoScaleCategories = true;
        Engine.Click(_sessions.GetChild(0).gameObject);
        Engine.Click(_sessions.GetChild(1).gameObject);
        Engine.RunFrames(2);
        Tick("Vitesse");
        Tick("Durée");
        Engine.RunFrames(2);

        // Child 1 of each group is the Durée point, the second parameter ticked.
        RectTransform[] durations = _radar.content.transform.Cast<Transform>().Where(t => t.childCount > 0).Select(t => t.GetChild(1).GetComponent<RectTransform>()).ToArray();
        // The scale is the group's maximum plus one. Duration 40 in a group whose maximum is 40
        // centres at 0.5 − 0.5·40/41 ≈ 0.0122, below the centre on the downward spoke.
        Assert.Equal(new[] { Math.Round(0.5 - 0.5 * 40 / 41, 4), Math.Round(0.5 - 0.5 * 30 / 31, 4) }, durations.Select(r => Math.Round((r.anchorMin.y + r.anchorMax.y) / 2, 4)));
    }

    /// <summary>
    /// The parameters listed for two ticked sessions: those of the first that the second has too,
    /// visible and readable in the first; with OUT the outputs plus the inputs not among them, else the inputs;
    /// VVS modules keep hidden ones but only their averages and "Angle du décor" inputs.
    /// </summary>
    [Theory]
    [InlineData("Posturo", true, "A=1;B=2;!H=3;T=x", "I=4;A=9", "A=5;C=1;I=2;!H=3;T=1", "I=1", "A|I")]
    [InlineData("Posturo", false, "A=1;B=2", "I=4;A=9;J=1", "A=5", "I=1;J=x", "I|J")]
    [InlineData("VVS Dynamique", true, "!Moyenne=1;Mesure 1=2", "Angle du décor=3;Vitesse=4", "Moyenne=2;Mesure 1=2", "Angle du décor=5;Vitesse=4", "Angle du décor|Moyenne")]
    public void TheListedParametersAreThoseTheTickedSessionsShare(string module, bool outputs, string out1, string in1, string out2, string in2, string listed)
    {
        Open(module, new[] { AModule.GraphType.RADAR }, S(2, out1, in1), S(3, out2, in2));
        // The one ticked name "-" matches no parameter, so only the listing is exercised. The
        // flags select inputs or outputs.
        _module.DefaultPreset = new Preset(_module.Id, AModule.GraphType.RADAR, !outputs, outputs, new List<string> { "-" });
        Engine.Click(_sessions.GetChild(0).gameObject);
        Engine.Click(_sessions.GetChild(1).gameObject);
        Engine.RunFrames(2);
        // Row 1: A is shared, B is not in the second session, H is hidden, T reads "x" in the
        // first, and input A is already listed, leaving I. Row 2: A is missing from the second
        // session's inputs, and J stays although it reads "x" in the second. Row 3 keeps the
        // hidden average and "Angle du décor".
        Assert.Equal(listed, string.Join("|", _parameters.Cast<Transform>().Select(t => t.name)));
    }

    /// <summary>
    /// Unticking the last session leaves the radar and VVS graphs and the legend empty.
    /// </summary>
    [Theory]
    [InlineData(AModule.GraphType.RADAR)]
    [InlineData(AModule.GraphType.VVSCHART)]
    public void NothingTickedClearsTheGraph(AModule.GraphType type)
    {
        Open("Posturo", new[] { type }, S(2, "Vitesse/Speed=10"));
        GameObject row = _sessions.GetChild(0).gameObject;
        Engine.Click(row);
        Engine.RunFrames(2);
        Tick("Vitesse");
        Engine.RunFrames(2);
        Assert.NotEmpty(Legend());

        Engine.Click(row);
        Engine.RunFrames(2);
        Assert.Empty(Legend());
        // The graph is found by its GraphType value, which BuildPanel's array maps to slots 2, 3
        // and 4.
        Assert.Empty(_gm.graphs[(int)type].transform.Find("Content").Cast<Transform>());
    }

    // ---- the scene ----

    private void Open(string moduleName, AModule.GraphType[] types, params Session[] sessions)
    {
        // English, so labels and legend texts compare with the English names given in S.
        LocalizationManager.CurrentLanguage = "English";
        Engine.LoadScene("Main", () => { Program.BuildScene(); BuildPanel(); });
        _gp = InterfaceManager.singleton.sceneScript.GPManager;
        // A fixed date format index keeps the legend strings stable.
        _gp.GlobalSettings.dateFormatIndex = 0;
        _gp.CurrentPractionner = new Practionner();
        _gp.CurrentPractionner.UserInformations.FirstName = "Anne";
        _gp.CurrentPractionner.UserInformations.LastName = "Martin";
        // The graphTypes list becomes the dropdown's options, in the same order.
        _module = new AModule(moduleName, graphTypes: types.ToList());
        _gp.ModuleManager.Modules.Add(_module);
        _gp.SessionManager.Sessions.AddRange(sessions);
        foreach (Session s in sessions)
        {
            s.SelectedModuleID = _module.Id;
            // Each row is named after the session Id and carries it in SessionDebug, which the
            // panel reads when the row is clicked.
            GameObject row = new GameObject(s.Id, typeof(RectTransform), typeof(Toggle), typeof(SessionDebug));
            row.transform.SetParent(_sessions);
            row.GetComponent<SessionDebug>().session = s;
        }
        // Two frames let the scene's start-up code see the added module, sessions and rows.
        Engine.RunFrames(2);
    }

    private void BuildPanel()
    {
        InterfaceManager im = UnityEngine.Object.FindObjectOfType<InterfaceManager>();
        GameObject panel = im.choiceGraphPanel;
        panel.SetActive(true);
        Transform root = panel.transform;
        _sessions = (im.graph_sessionContent = Go("Sessions", root)).transform;
        im.graph_modulesContent = Go("Modules", root);
        _parameters = (im.graph_parametersContent = Go("Parameters", root)).transform;
        _legend = Go("Legend", root).transform;
        LegendManager legend = _legend.gameObject.AddComponent<LegendManager>();
        // Legend reads each item's "Text" child, so the template needs a Text child named "Text"
        // beside its Image.
        legend.template = Go("Item", _legend);
        Go("Image", legend.template.transform, typeof(Image));
        Go("Text", legend.template.transform, typeof(Text));

        _types = Go("Types", root, typeof(Dropdown)).GetComponent<Dropdown>();
        _gm = Go("Graphs", root, typeof(GraphManager)).GetComponent<GraphManager>();
        _gm.dropdown_types = _types;
        Transform templates = Go("Templates", root).transform;
        GameObject line = Go("Line", templates, typeof(Image));
        GameObject circle = Go("Circle", templates, typeof(UICircle), typeof(AspectRatioFitter));
        GameObject text = Go("Text", templates, typeof(Text), typeof(Outline));
        // The shared text template sits in the top middle band. The VVS test reads its label's
        // position from these anchors.
        text.GetComponent<RectTransform>().anchorMin = new Vector2(0.4f, 0.9f);
        text.GetComponent<RectTransform>().anchorMax = new Vector2(0.6f, 1f);
        GameObject radar = Go("Radar", templates, typeof(radarChartMaster.RadarChart));
        GameObject point = Go("Point", templates, typeof(Image));
        Go("Value", point.transform, typeof(Text));

        _radar = Go("Radar", _gm.transform, typeof(Graph_Radar)).GetComponent<Graph_Radar>();
        _radar.content = Go("Content", _radar.transform);
        // Base and group outlines share one RadarChart template.
        _radar.prefab_base = _radar.prefab_group = radar;
        _radar.prefab_text = text;
        _radar.prefab_point = point;
        _pie = Go("Pie", _gm.transform, typeof(Graph_Pie)).GetComponent<Graph_Pie>();
        _pie.content = Go("Content", _pie.transform);
        _vvs = Go("VVS", _gm.transform, typeof(Graph_VVS)).GetComponent<Graph_VVS>();
        _vvs.content = Go("Content", _vvs.transform);
        _pie.prefab_lineHorizontal = _vvs.prefab_lineHorizontal = line;
        _pie.prefab_circle = _vvs.prefab_circle = circle;
        _pie.prefab_text = _pie.prefab_text_label = _vvs.prefab_text = _vvs.prefab_text_label = text;
        _radar.legendManager = _pie.legendManager = _vvs.legendManager = legend;
        // Slots 0 and 1 stay null; only RADAR, PIE and VVSCHART are drawn here.
        _gm.graphs = new Graph[] { null, null, _radar, _pie, _vvs };

        PanelGraph pg = Go("PanelGraph", root, typeof(PanelGraph)).GetComponent<PanelGraph>();
        pg.image = Go("Arrow", pg.transform).GetComponent<RectTransform>();
        pg.dropdown_types = _types;
        pg.graphManager = _gm;
        pg.chartPanelScript = panel.GetComponent<ChartPanelScript>();

        _lp = Go("LoadParams", root, typeof(LoadParams)).GetComponent<LoadParams>();
        _lp.prefab_parameter = Go("Parameter", templates, typeof(Toggle));
        Go("Label", _lp.prefab_parameter.transform, typeof(TextMeshProUGUI));
        _lp.graphManager = _gm;
        _lp.graphDropdown = _types;
        _lp._IN = Go("IN", root, typeof(Toggle)).GetComponent<Toggle>();
        _lp._OUT = Go("OUT", root, typeof(Toggle)).GetComponent<Toggle>();
        // Flipping IN or OUT rebuilds the parameter list through LoadScrollView, with the argument
        // true.
        _lp._IN.onValueChanged.AddPersistentListener(_lp, "LoadScrollView", true);
        _lp._OUT.onValueChanged.AddPersistentListener(_lp, "LoadScrollView", true);
        _save = Go("Save", root, typeof(Button)).GetComponent<Button>();
        _save.onClick.AddPersistentListener(_lp, "SaveCustomPreset");
        _load = Go("Load", root, typeof(Button)).GetComponent<Button>();
        _load.onClick.AddPersistentListener(_lp, "LoadCustomPreset");
        _reset = Go("Reset", root, typeof(Button)).GetComponent<Button>();
        _reset.onClick.AddPersistentListener(_lp, "Reset");
    }

    private static GameObject Go(string name, Transform parent, params Type[] components)
    {
        // A RectTransform is added to every object, so each one is a UI element.
        GameObject go = new GameObject(name, components.Concat(new[] { typeof(RectTransform) }).ToArray());
        go.transform.SetParent(parent);
        return go;
    }

    /// <summary>
    /// A session ending on the given day of January 2024, its parameters given as
    /// "French/English=content;..." (a leading ! hides one).
    /// </summary>
    private static Session S(int day, string outputs, string inputs = "")
    {
        Session s = new Session { EndDate = new DateTime(2024, 1, day, 10, 0, 0) };
        // Outputs and inputs are filled separately, so the IN/OUT choice decides which list is
        // read.
        Fill(s.OutputValues, outputs);
        Fill(s.InputValues, inputs);
        return s;
    }

    private static void Fill(SettingsManager settings, string spec)
    {
        // Empty entries are dropped, so an empty spec adds nothing and a trailing ";" is harmless.
        foreach (string entry in spec.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
        {
            // Splits at the first "=" only, so any later "=" stays in the content.
            string[] kv = entry.Split(new[] { '=' }, 2);
            // Without a "/", the French and English names are both the same single name.
            string[] names = kv[0].TrimStart('!').Split('/');
            Dictionary<string, string> name = new Dictionary<string, string> { { "French", names[0] }, { "English", names.Last() } };
            // Keyed by French name, so a repeated name overwrites the earlier entry. The content
            // stays a string for the panel to parse, and a leading "!" makes the parameter hidden.
            settings.SessionParametersManager.ParameterManager.Parameters[names[0]] = new AParameter(name, kv[1], !kv[0].StartsWith("!"));
        }
    }

    private void Tick(string parameter)
    {
        // Finds the toggle by object name, which is the French name.
        Engine.Click(_parameters.Find(parameter).gameObject);
    }

    private static IEnumerable<Transform> All(Transform t)
    {
        // Depth-first, each node before its children, which gives the drawing order that Texts and
        // the pie check rely on.
        return t.Cast<Transform>().SelectMany(c => new[] { c }.Concat(All(c)));
    }

    /// <summary>
    /// The texts drawn in a chart, in drawing order: a radar's point values, then its spoke labels.
    /// </summary>
    private static string[] Texts(GameObject content)
    {
        return All(content.transform).Select(t => t.GetComponent<Text>()).Where(t => t != null).Select(t => t.text).ToArray();
    }

    /// <summary>
    /// The values of the radar's points, read in the current culture: one row per group.
    /// </summary>
    private string Points()
    {
        // Reads in the current culture and writes invariant, so the expected strings are the same
        // under any culture.
        return string.Join(";", _radar.content.transform.Cast<Transform>().Where(t => t.childCount > 0).Select(t => string.Join(",", t.Cast<Transform>().Select(x => float.Parse(x.GetChild(0).GetComponent<Text>().text).ToString(CultureInfo.InvariantCulture)))));
    }

    private string[] Legend()
    {
        // Only active items count, since items can stay in the legend switched off.
        return _legend.Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.Find("Text").GetComponent<Text>().text).ToArray();
    }
}
