namespace DevicesDetector.Tests;

/// <summary>-help prints the options and searches nothing.</summary>
public class HelpTests
{
    [Fact]
    public void Help_PrintsTheOptions_AndProbesNoDevice()
    {
        DetectorRun run = Detector.Run("plateL plateR motionvr", "-help");

        Assert.True(run.ExitCode == 0, run.ToString());
        Assert.Equal("-d\tDebug mode\n-v\tVerbose\n", run.Stdout);
        // No search: no JSON, and the plates were never asked anything.
        Assert.DoesNotContain("GET_NAME", run.DeviceLog);
        Assert.DoesNotContain("STOP_DATAFLOW", run.DeviceLog);
    }
}
