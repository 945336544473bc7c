/*
 * Each case runs the real detector with the given devices and checks the type pair read from its
 * devices JSON. With no flag, stdout must be exactly that JSON line; with -d or -v, the debug
 * trace brackets it.
 */
namespace DevicesDetector.Tests;

/// <summary>Detection prints the devices JSON; -d and -v add the debug trace.</summary>
public class DetectionTests
{
    [Theory]
    [InlineData("plateL:3 plateR:3", "", "kforce_plates_v3", "none")]
    [InlineData("plateL:2 plateR:2", "-d", "kforce_plates", "none")]
    [InlineData("motionvr", "-v", "motionvr_plates", "motionvr")]
    [InlineData("motionvrplus", "", "motionvr_plates", "motionvrplus")]
    [InlineData("forceseat", "", "motionvr_plates", "motionsystem")]
    [InlineData("", "-d", "none", "none")]
    public void Detection_PrintsTheDevicesJson(string devices, string flag, string forcePlate, string dynamicPlatform)
    {
        // With an empty flag no argument is passed at all, rather than an empty string argument.
        DetectorRun run = flag == "" ? Detector.Run(devices) : Detector.Run(devices, flag);

        // Passing run.ToString() as the message prints the whole run output if the exit code is
        // not zero.
        Assert.True(run.ExitCode == 0, run.ToString());
        Assert.Equal((forcePlate, dynamicPlatform), run.Devices);
        if (flag == "")
        {
            Assert.Equal(run.JsonLine + "\n", run.Stdout);
        }
        else
        {
            Assert.StartsWith("Start research\n", run.Stdout);
            Assert.Contains("End of research\n", run.Stdout);
            Assert.Contains("  MotionSystemPlatformState = ", run.Stdout);
        }
    }
}
