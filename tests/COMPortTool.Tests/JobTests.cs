/*
 * These tests run the program end to end. Each one builds a Tool, optionally edits its fresh
 * machine file, runs the program with arguments and console input, and can start device stubs as
 * named by a Devices spec string. They then check the printed text or JSON, the registry values
 * and entities written back to the machine file, and the device stub's log. The admin flag decides
 * whether registry writes succeed. The terminal flag and the input string drive the interactive
 * prompts.
 */
using System.Text.Json.Nodes;

namespace COMPortTool.Tests;

/// <summary>One test per job, each running the real program on a machine file of its own.</summary>
public class JobTests
{
    /// <summary>
    /// The MotionVR line's device id in FTDIBUS form. Its ids 0403/6001 are what the catalogue maps
    /// to MotionVR. Tests use it to find that entity and its registry keys.
    /// </summary>
    private const string MotionVR = @"FTDIBUS\VID_0403+PID_6001+MVR0215A\0000";
    /// <summary>
    /// Its ids 1915/521A are the catalogue's version-3 force plate.
    /// </summary>
    private const string PlateL = @"USB\VID_1915&PID_521A\KFL000417";
    /// <summary>
    /// Values under this key are named "COMn:" and hold the port's "baud,parity,data bits,stop
    /// bits" string.
    /// </summary>
    private const string Ports = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Ports";

    /// <summary>The example machine with the MotionVR line's settings already right.</summary>
    private static void SettingsRight(JsonObject machine)
    {
        // Writes the same PortName, LatencyTimer, ConfigData and Ports values that the admin
        // auto-configuration run is asserted to write. A machine starting from here therefore has
        // no MotionVR settings to change.
        JsonObject hklm = machine["HKEY_LOCAL_MACHINE"]!.AsObject();
        hklm[@"SYSTEM\CurrentControlSet\Enum\" + MotionVR + @"\Device Parameters"] = new JsonObject { ["PortName"] = "COM8", ["LatencyTimer"] = 1, ["ConfigData"] = new JsonArray(25, 0, 0, 0) };
        hklm[Ports]!["COM8:"] = "19200,n,8,2";
    }

    [Fact]
    public void Help_ListsTheOptionsAndDoesNothingElse()
    {
        using Tool tool = new();
        string output = tool.Run("-help").Out;

        Assert.StartsWith("This application must be started with admin rights !\n", output);
        Assert.Contains("-renameSerialDevice: Rename all device", output);
        // No solviraDevices.cfg is written, so -help returns before the catalogue is saved.
        Assert.False(File.Exists(Path.Combine(tool.Dir, "solviraDevices.cfg")));
    }

    [Fact]
    public void Scan_ReportsTheDevicesAsJsonOnly()
    {
        using Tool tool = new();
        // With these specs the device stub puts the two plates on /dev/ttyUSB0 and /dev/ttyUSB1 by
        // default and MotionVR on COM8.
        string output = tool.Run("-jsonOutput", devices: "plateL plateR motionvr").Out;

        JsonNode json = JsonNode.Parse(output)!;
        // Sorted, so the result does not depend on the order the plate ports were found in.
        Assert.Equal(["/dev/ttyUSB0", "/dev/ttyUSB1"], json["devicePorts"]!["KFORCEPlate"]!["ports"]!.AsArray().Select(x => (string)x!).Order());
        Assert.Equal("COM8", (string)json["devicePorts"]!["MotionVR"]!["ports"]![0]!);
        // Version-3 plates plus MotionVR gives motionvr_plates and motionvr, as in the interpreter
        // rule tests.
        Assert.Equal("""{"device":{"forcePlate":"motionvr_plates","dynamicPlatform":"motionvr"}}""", json["deviceOutput"]!.ToJsonString());
        Assert.False((bool)json["errorDetected"]! || (bool)json["rebootRequired"]! || (bool)json["restartRequired"]!);
        Assert.Contains("\"versionControl\": \"0.2\"", File.ReadAllText(Path.Combine(tool.Dir, "solviraDevices.cfg")));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void AutoConfiguration_MovesWrongPortsAndSetsMotionVR_AsAdminOnly(bool admin)
    {
        // Ids 04D8/EE2A are the catalogue's version-2 plate. It is shown on COM9, a port the run
        // must move it off.
        const string plate = @"USB\VID_04D8&PID_EE2A\KF2000031";
        using Tool tool = new(machine =>
        {
            machine["pnpEntities"]!.AsArray().Add(new JsonObject { ["Name"] = "USB Serial Device (COM9)", ["Caption"] = "USB Serial Device (COM9)", ["DeviceID"] = plate });
            machine["HKEY_LOCAL_MACHINE"]![@"SYSTEM\CurrentControlSet\Enum\" + plate] = new JsonObject { ["FriendlyName"] = "USB Serial Device (COM9)" };
        });
        // Snapshot taken so the non-admin case can prove the run wrote nothing.
        string before = File.ReadAllText(Path.Combine(tool.Dir, "machine.json"));
        (string output, string errors) = tool.Run("-autoConfiguration -jsonOutput", admin: admin);

        JsonNode json = JsonNode.Parse(output)!;
        // Without admin rights the registry write is refused, so the run reports an error instead
        // of requiring a reboot.
        Assert.Equal((admin, !admin), ((bool)json["rebootRequired"]!, (bool)json["errorDetected"]!));
        // Only the admin run reaches the SendMessage broadcast, which appears on the error stream.
        Assert.Equal(admin, errors.Contains("user32 SendMessage: hWnd 0xffff, message 0x219, wParam 0x8000, device type 3"));
        if (!admin)
        {
            Assert.Equal(before, File.ReadAllText(Path.Combine(tool.Dir, "machine.json")));
            return;
        }
        // The plate lands on COM3, and its FriendlyName suffix is changed to match.
        Assert.Equal("COM3", (string)tool.Registry(plate + @"\Device Parameters", "PortName")!);
        Assert.Equal("USB Serial Device (COM3)", (string)tool.Registry(plate, "FriendlyName")!);
        Assert.Equal(1, (int)tool.Registry(MotionVR + @"\Device Parameters", "LatencyTimer")!);
        Assert.Equal(25, (int)tool.Registry(MotionVR + @"\Device Parameters", "ConfigData")![0]!);
        Assert.Equal("19200,n,8,2", (string)tool.Machine["HKEY_LOCAL_MACHINE"]![Ports]!["COM8:"]!);
    }

    [Fact]
    public void AutoConfiguration_PortLeftAtItsDefaults_IsAnIssue()
    {
        using Tool tool = new(machine => { SettingsRight(machine); machine["HKEY_LOCAL_MACHINE"]![Ports]!["COM8:"] = ""; });
        Assert.True((bool)JsonNode.Parse(tool.Run("-jsonOutput", admin: false).Out)!["errorDetected"]!);
    }

    [Theory]
    [InlineData("-autoConfiguration -renameSerialDevice -jsonOutput", "", false)]
    [InlineData("", "y\nx", true)]
    public void Rename_TagsTheFriendlyNameOnce(string args, string input, bool terminal)
    {
        using Tool tool = new(SettingsRight);
        // Running twice checks that the "[MotionVR] " tag is not added again. The interactive row
        // answers y and then x to the prompts.
        tool.Run(args, input, terminal: terminal);
        tool.Run(args, input, terminal: terminal);

        Assert.Equal("[MotionVR] USB Serial Port (COM8)", (string)tool.Registry(MotionVR, "FriendlyName")!);
    }

    [Fact]
    public void Drivers_WrongOneIsInstalledAndTheRunRepeated_MotionVRPlusOffered()
    {
        using Tool tool = new(machine =>
        {
            SettingsRight(machine);
            // Already tagged, so the rename step has nothing to do and the driver prompts come
            // first.
            machine["HKEY_LOCAL_MACHINE"]![@"SYSTEM\CurrentControlSet\Enum\" + MotionVR]!["FriendlyName"] = "[MotionVR] USB Serial Port (COM8)";
            JsonObject entity = Tool.Entity(machine, MotionVR);
            (entity["Manufacturer"], entity["Description"], entity["Service"]) = ("Microsoft", "USB Serial Device", "usbser");
            // A CP2102 bridge (10C4/EA60) with no Caption. The run reports it as a MotionVR+ that
            // exists but is not detected.
            machine["pnpEntities"]!.AsArray().Add(new JsonObject { ["Name"] = "CP2102 USB to UART Bridge Controller", ["DeviceID"] = @"USB\VID_10C4&PID_EA60\0001" });
        });
        // The answers go, in order, to the MotionVR+ driver offer (y), the MotionVR driver install
        // (y), and two later prompts (n, x).
        string output = tool.Run("", "y\ny\nn\nx", terminal: true).Out;

        Assert.Contains("Warning : MotionVR+ device exists but is not detected\r\nWould you like to install the MotionVR+ driver ? (Y/N): y\r\nTrying to install a driver for MotionVR+\r\nError : no driver exists for MotionVR+", output);
        Assert.Contains("CDM20802_Setup.exe: USB Serial Port (FTSER2K) installed for " + MotionVR, output);
        Assert.Contains("Driver installation done (0)\r\n", output);
        // After the install the program restarts itself, and the second pass finds the driver
        // right.
        Assert.Contains("No driver issue detected", output[output.IndexOf("Application restarted")..]);
        // Exactly one "JSON output:" block appears across both passes.
        Assert.Single(output.Split("JSON output: {").Skip(1));
        Assert.Equal("FTSER2K", (string)Tool.Entity(tool.Machine, MotionVR)["Service"]!);
    }

    [Theory]
    [InlineData("-jsonOutput", "false")]
    [InlineData("-autoConfiguration -jsonOutput", "true")]
    [InlineData("-autoConfiguration -silent", "")]
    public void Drivers_QuietRunsAskNothing_AndTheRerunPrintsTheJsonThoughItInstallsAgain(string args, string restartRequired)
    {
        using Tool tool = new(machine =>
        {
            JsonObject entity = Tool.Entity(machine, MotionVR);
            (entity["DeviceID"], entity["Manufacturer"], entity["Description"], entity["Service"]) = (@"FTDIBUS\VID_0403+PID_6015+MVR0215A\0000", "Microsoft", "USB Serial Device", "usbser");
            machine["pnpEntities"]!.AsArray().Add(new JsonObject { ["Name"] = "CP2102 USB to UART Bridge Controller", ["DeviceID"] = @"USB\VID_10C4&PID_EA60\0001" });
        });
        string output = tool.Run(args).Out;

        // A plain -jsonOutput run leaves restartRequired false, auto-configuration sets it true,
        // and -silent prints nothing at all.
        Assert.Equal(restartRequired, output == "" ? "" : JsonNode.Parse(output)!["restartRequired"]!.ToJsonString());
    }

    [Theory]
    [InlineData(PlateL, "3", true)]
    [InlineData(@"USB\VID_04D8&PID_EE2A\KFL000417", "2", false)]
    public void ForcePlate_Version3IsConfiguredOverItsPort(string deviceID, string version, bool configured)
    {
        using Tool tool = new(machine => Tool.Entity(machine, PlateL)["DeviceID"] = deviceID);
        // The plate stub answers firmware 3 in both rows. Even so, the EE2A id is reported as
        // version 2, and only the version-3 row sends the two configuration frames that the stub
        // logs as acknowledged.
        JsonNode json = JsonNode.Parse(tool.Run("-jsonOutput", devices: "plateL").Out)!;

        Assert.Equal(version, (string)json["devicePorts"]!["KFORCEPlate"]!["versions"]![0]!);
        Assert.Equal(configured, tool.DeviceLog.Contains("configuration CA 00 62 01 A9 (auto wake-up) -> acknowledged"));
        Assert.Equal(configured, tool.DeviceLog.Contains("configuration CA 00 65 00 AF (battery checks) -> acknowledged"));
    }

    [Fact]
    public void Reboot_AskedAtTheEnd_SchedulesShutDown()
    {
        using Tool tool = new();
        // The first prompt is answered n and the reboot prompt y.
        string output = tool.Run("-autoConfiguration", "n\ny\n").Out;

        Assert.EndsWith("A reboot is required! Would you like to restart your computer now ? (Y/N): ", output);
        // The shutdown entry may be written after the output ends, so the test waits up to 100 ×
        // 50 ms = 5 s.
        for (int i = 0; i < 100 && tool.Machine["shutdown"] == null; i++)
            Thread.Sleep(50);
        Assert.Equal("""{"kind":"restart","seconds":60}""", tool.Machine["shutdown"]?.ToJsonString());
    }
}
