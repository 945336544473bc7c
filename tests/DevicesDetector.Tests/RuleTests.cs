using System.Reflection;

namespace DevicesDetector.Tests;

/// <summary>The rules the detection rests on, each case a different path through them.</summary>
public class RuleTests
{
    /// <summary>GetDevices: which device wins when several are present.</summary>
    [Theory]
    [InlineData("forceseat motionvrplus", "motionvrplus")]   // MotionVR+ outranks the motion system
    [InlineData("forceseat motionvr", "motionvr")]           // the motion system counts only with both motion ports absent
    [InlineData("motionvr motionvrplus", "motionvrplus")]    // MotionVR+ outranks MotionVR
    [InlineData("forceseat plateL plateR", "motionsystem")]  // any motion device hides the KFORCE plates
    [InlineData("plateL plateL", "none")]                    // plates count only as a left and a right one
    public void GetDevices_Priority(string devices, string dynamicPlatform)
    {
        DetectorRun run = Detector.Run(devices);

        Assert.True(run.ExitCode == 0, run.ToString());
        string forcePlate = dynamicPlatform == "none" ? "none" : "motionvr_plates";
        Assert.Equal((forcePlate, dynamicPlatform), run.Devices);
    }

    /// <summary>KForceResearchThread.NameMatch on the characters read so far from a port.</summary>
    [Theory]
    [InlineData("KFORCEPla", "Searching")]                                              // the start of a name: read on
    [InlineData("KFORCEPlateL", "LeftPlatformFound")]
    [InlineData("\u0001\u0002KFORCEPlateR", "RightPlatformFound")]                     // the name anywhere in the text
    [InlineData("KFORCEPlateX", "Invalid")]                                            // no name and no start of one
    [InlineData("0123456789012345678901234567890123456789KFORCEPlateL", "Invalid")]   // past 50 characters
    public void NameMatch(string received, string matchCode)
    {
        Type probe = Type.GetType("DevicesDetector.Program+KForceResearchThread, DevicesDetector", throwOnError: true)!;
        object thread = Activator.CreateInstance(probe, "/dev/ttyUSB0", (Action<int>)(_ => { }), (Action<int>)(_ => { }))!;
        probe.GetField("_receivedName", BindingFlags.Instance | BindingFlags.NonPublic)!.SetValue(thread, received);

        object result = probe.GetMethod("NameMatch")!.Invoke(thread, null)!;

        Assert.Equal(matchCode, result.ToString());
    }

    /// <summary>
    /// The firmware reply's characters 11 to 15 hold the version, whose part before the first
    /// dot is the major version; the higher of the two plates' majors is kept.
    /// </summary>
    [Theory]
    [InlineData("2.0.0", "3.1.0", 2, 3, "kforce_plates_v3")]  // the higher major of the two plates
    [InlineData("13.00", "13.00", 13, 13, "kforce_plates")]   // only exactly 3 selects the V3 type
    [InlineData("v3.00", "v3.00", -1, -1, "kforce_plates")]   // a major that is not a number is -1
    public void FirmwareVersion_Parsing(string left, string right, int leftMajor, int rightMajor, string forcePlate)
    {
        DetectorRun run = Detector.Run($"plateL:{left} plateR:{right}", "-d");

        Assert.True(run.ExitCode == 0, run.ToString());
        Assert.Contains($"[KFORCE] SerialPort /dev/ttyUSB0 firmware major version: {leftMajor}\n", run.Stdout);
        Assert.Contains($"[KFORCE] SerialPort /dev/ttyUSB1 firmware major version: {rightMajor}\n", run.Stdout);
        Assert.Equal((forcePlate, "none"), run.Devices);
    }

    /// <summary>
    /// Ports whose names end with COM1, COM2, COM8 or COM9 are left out of the plate scan, and
    /// the scan needs two ports left.
    /// </summary>
    [Theory]
    [InlineData("/dev/COM1", "/dev/COM8", false, "none")]              // listed ports are not probed
    [InlineData("/dev/COM9", "/dev/COM3", false, "none")]              // one port left: the scan gives up
    [InlineData("/dev/COM3", "/dev/COM10", true, "kforce_plates_v3")]  // COM10 only starts like COM1
    public void PortBlacklist(string leftPort, string rightPort, bool probed, string forcePlate)
    {
        DetectorRun run = Detector.Run($"plateL@{leftPort} plateR@{rightPort}");

        Assert.True(run.ExitCode == 0, run.ToString());
        Assert.Equal((forcePlate, "none"), run.Devices);
        Assert.Equal(probed, run.DeviceLog.Contains($"plateL {leftPort}: GET_NAME"));
        Assert.Equal(probed, run.DeviceLog.Contains($"plateR {rightPort}: GET_NAME"));
    }
}
