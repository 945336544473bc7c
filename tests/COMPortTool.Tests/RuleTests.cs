/*
 * These tests call the program's own classes directly: scan results, the device catalogue, COM
 * port helpers, the output interpreter, and the private Ask method through reflection. The static
 * constructor runs once before any test. It silences verbose output and loads the catalogue with
 * regeneration asked, so the built-in catalogue is used whatever file lies in the working
 * directory. Scan builds a ScanResult from short "PORT:VID:PID" strings so each port rule can be
 * checked on hand-made cases. The last test runs the whole program instead, to see when a
 * catalogue file on disk is kept.
 */
using System.Reflection;
using System.Text.Json.Nodes;

namespace COMPortTool.Tests;

/// <summary>The rules the jobs rest on, called in the program's own classes with the default catalogue.</summary>
public class RuleTests
{
    static RuleTests()
    {
        Program.verbose = false;
        Program.arg_regenerateSolviraDevices = true;
        SolviraDevices.LoadSolviraDevices();
    }

    /// <summary>"PORT:VID:PID ..." as scanned; the device ids are d0, d1, ...</summary>
    private static ScanResult Scan(string devices, params string[] available)
    {
        // Every id given must be in the catalogue: a lookup miss gives null, and device.name then
        // throws.
        ScanResult scan = new() { availablePortNames = available };
        string[] list = devices.Split(' ');
        for (int i = 0; i < list.Length; i++)
        {
            string[] d = list[i].Split(':');
            // skipPid true, so ids known to the catalogue only by their VID still get a name and
            // version.
            var device = SolviraDevices.Get(d[1], d[2], true);
            scan.Add(d[0], "d" + i, d[1], d[2], device.name, null!, device.version);
        }
        return scan;
    }

    [Theory]
    [InlineData("COM3:1915:521A", false)]
    [InlineData("COM8:1915:521A", true)]
    [InlineData("COM8:0403:6001", false)]
    [InlineData("COM5:0403:6001", true)]
    [InlineData("COM5:0403:6015", true)]
    [InlineData("COM9:10C4:EA60 COM4:04D8:EE2A", false)]
    public void PortIndexIssue_WhenOnAnInvalidPortOrOffTheRequiredOne(string devices, bool issue)
    {
        // A 1915:521A plate is fine on COM3 but an issue on COM8. MotionVR is fine on COM8 but an
        // issue on COM5, whether its PID is 6001 or 6015.
        Assert.Equal(issue, Scan(devices).ConfigurationIssue_PortIndex());
    }

    [Theory]
    [InlineData("COM8:1915:521A", "d0>COM4", "COM3", "COM8", "COM9")]
    [InlineData("COM5:0403:6001", "d0>COM8", "COM5", "COM8", "COM9")]
    [InlineData("COM4:1915:521A COM4:04D8:EE2A", "d0>COM3 d1>COM5", "COM4", "COM8", "COM9")]
    [InlineData("COM3:1915:521A COM8:0403:6001", "")]
    public void NewAssignations_RequiredPortElseLowestFree_AndSharedPortsSplit(string devices, string expected, params string[] available)
    {
        // In row 1, the plate leaves COM8 for COM4 because COM3 is listed. In row 2, MotionVR goes
        // to its required COM8. In row 3, two devices sharing COM4 get COM3 and then COM5. Row 4
        // has nothing to move.
        Assert.Equal(expected, string.Join(" ", Scan(devices, available).GetPortIndexNewAssignations().Select(x => x.Item1 + ">" + x.Item2)));
    }

    [Theory]
    [InlineData("", "", "COM3")]
    [InlineData("COM3 COM5", "COM4", "COM6")]
    [InlineData("*", "", null)]
    public void ValidCOMPort_LowestNeitherPresentNorExcluded(string available, string excluded, string? expected)
    {
        // "*" fills COM3 through COM98, Range(3, 96). Getting null there shows the search stays
        // within COM3..COM98.
        string[] ports = available == "*" ? Enumerable.Range(3, 96).Select(i => "COM" + i).ToArray() : available.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        Assert.Equal(expected, new ScanResult { availablePortNames = ports }.GetValidCOMPort(excluded.Split(' ', StringSplitOptions.RemoveEmptyEntries)));
    }

    [Theory]
    [InlineData(@"USB\VID_1915&PID_521A\KFL000417", true, "1915", "521A")]
    [InlineData(@"FTDIBUS\VID_0403+PID_6001+MVR0215A\0000", true, "0403", "6001")]
    [InlineData(@"ACPI\PNP0501\0", false, "", "")]
    [InlineData("ROOT", false, "", "")]
    public void Extract_PID_VID_FromUsbAndFtdiIds(string deviceID, bool ok, string vid, string pid)
    {
        // Both the "&" separator of USB ids and the "+" of FTDIBUS ids are handled. Any other id
        // gives false and empty strings.
        Assert.Equal((ok, vid, pid), (COMPortManagement.Extract_PID_VID(deviceID, out string v, out string p), v, p));
    }

    [Theory]
    [InlineData("COM2", 2)]
    [InlineData("COM12", 12)]
    [InlineData("/dev/ttyUSB0", 100)]
    [InlineData("COM", 100)]
    public void PortOrder_ByNumber_UnnumberedLast(string portName, int number)
    {
        // Only a COM number counts. Other names, even ones ending in a digit, give 100 and so sort
        // last.
        Assert.Equal(number, COMPortManagement.ExtractNumber(portName));
    }

    [Fact]
    public void AvailablePorts_AlwaysEndWithCOM8AndCOM9()
    {
        Assert.Equal(["COM8", "COM9"], COMPortManagement.GetAvailablePorts().TakeLast(2));
    }

    [Theory]
    [InlineData("0403", "6001", true, "MotionVR/")]
    [InlineData("0403", "6015", true, "MotionVR/")]
    [InlineData("0403", "6015", false, null)]
    [InlineData("FFFF", "0001", true, null)]
    [InlineData("04D8", "EE2A", true, "KFORCEPlate/2")]
    public void CatalogueLookups_FallBackOnTheVidAlone(string vid, string pid, bool skipPid, string? found)
    {
        var device = SolviraDevices.Get(vid, pid, skipPid);
        // 0403/6015 is found only when the PID may be skipped. An unknown VID gives null.
        // MotionVR's version is empty.
        Assert.Equal(found, device == null ? null : device.name + "/" + device.version);
    }

    [Fact]
    public void CatalogueLookupByName_MatchesTheCase()
    {
        Assert.Equal("3", SolviraDevices.GetByName("KFORCEPlate").version);
        // Names match only in their exact case.
        Assert.Null(SolviraDevices.GetByName("motionvr"));
    }

    [Theory]
    [InlineData(true, "KFORCEPlate:3 MotionVR+:", "motionvr_plates", "motionsystem")]
    [InlineData(false, "MotionVR: MotionVR+:", "motionvr_plates", "motionvrplus")]
    [InlineData(false, "KFORCEPlate:3 MotionVR:", "motionvr_plates", "motionvr")]
    [InlineData(false, "KFORCEPlate:2 KFORCEPlate:3", "kforce_plates_v3", "none")]
    [InlineData(false, "KFORCEPlate:2", "kforce_plates", "none")]
    [InlineData(false, "", "none", "none")]
    public void Interpreter_MotionSystemThenPlusThenMotionVR_ThenPlates(bool motionSystem, string devices, string forcePlate, string dynamicPlatform)
    {
        ScanResult scan = new() { motionSystemDetected = motionSystem };
        foreach (string[] d in devices.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(x => x.Split(':')))
            scan.Add("COM3", "", "", "", d[0], null!, d[1]);

        // A detected motion system wins over everything, then MotionVR+ over MotionVR. Any
        // MotionVR model gives motionvr_plates even with no plate. Plates alone give
        // kforce_plates_v3 when a version 3 is present, else kforce_plates.
        var device = new DeviceSearchQuickInterpreter(scan).ToOutput().device;
        Assert.Equal((forcePlate, dynamicPlatform), (device.forcePlate, device.dynamicPlatform));
    }

    [Theory]
    [InlineData("n\n", true, true, true)]
    [InlineData("y\n", false, true, false)]
    [InlineData("yes\n", false, false, true)]
    [InlineData("no\n", false, false, false)]
    [InlineData("", false, false, false)]
    public void Ask_AutoYesThenAutoNoThenAnswerStartingWithY(string input, bool autoYes, bool autoNo, bool yes)
    {
        Console.SetIn(new StringReader(input));
        MethodInfo ask = typeof(Program).GetMethod("Ask", BindingFlags.NonPublic | BindingFlags.Static)!;
        // autoYes wins over autoNo and the input. Otherwise, an answer starting with y is yes, and
        // end of input counts as no.
        Assert.Equal(yes, ask.Invoke(null, ["Question", autoYes, autoNo]));
    }

    [Theory]
    [InlineData("0.2", "", "Platform")]
    [InlineData("0.1", "", "MotionVR")]
    [InlineData("0.2", " -regenerateSolviraDevices", "MotionVR")]
    public void Catalogue_KeptUnlessItsVersionDiffersOrRegenerationIsAsked(string version, string arg, string name)
    {
        using Tool tool = new();
        string catalogue = Path.Combine(tool.Dir, "solviraDevices.cfg");
        // A one-entry catalogue whose Platform entry takes MotionVR's 0403/6001 ids. It is kept
        // only when its versionControl is the program's 0.2 and no regeneration is asked;
        // otherwise the file is rewritten with the built-in catalogue, which includes MotionVR+.
        File.WriteAllText(catalogue, $$"""{"versionControl":"{{version}}","array":[{"name":"Platform","version":"","vid":"0403","pid":"6001","requiredPorts":["COM8"],"invalidPorts":[],"driverInfos":[]}]}""");
        JsonNode json = JsonNode.Parse(tool.Run("-jsonOutput" + arg).Out)!;

        Assert.NotNull(json["devicePorts"]![name]);
        Assert.Equal(name == "MotionVR", File.ReadAllText(catalogue).Contains("\"MotionVR+\""));
    }
}
