/*
 * Starts bash on the repository's devices run script with a log path and device specs, then after
 * "--" gives it the dotnet host, the built DevicesDetector.dll and the detector arguments. The
 * exit code, both output streams and the device log are gathered into a DetectorRun. Its JsonLine
 * and Devices pick out and parse the devices JSON. The repository root is found by walking up to
 * Program.sln, and the build configuration is read from the test assembly's own bin path.
 */
using System.Diagnostics;
using System.Text.Json;

namespace DevicesDetector.Tests;

/// <summary>What one run of the real DevicesDetector printed, and what the devices saw.</summary>
public sealed record DetectorRun(int ExitCode, string Stdout, string Stderr, string DeviceLog)
{
    /// <summary>
    /// Takes the last trimmed line that starts with {"devices"; trace lines before or after it are
    /// ignored. Returns "" when there is none.
    /// </summary>
    public string JsonLine => Stdout.Split('\n').Select(l => l.Trim()).LastOrDefault(l => l.StartsWith("{\"devices\"")) ?? "";

    public (string ForcePlate, string DynamicPlatform) Devices
    {
        get
        {
            // Fails with the full run dump rather than a bare JSON parse error when no devices
            // line was printed.
            Assert.True(JsonLine.Length > 0, "no devices JSON in the output:\n" + this);
            JsonElement devices = JsonDocument.Parse(JsonLine).RootElement.GetProperty("devices");
            return (devices.GetProperty("forcePlate").GetString()!, devices.GetProperty("dynamicPlatform").GetString()!);
        }
    }

    public override string ToString() => $"exit {ExitCode}\n--- stdout\n{Stdout}--- stderr\n{Stderr}--- device log\n{DeviceLog}";
}

/// <summary>
/// Runs the built DevicesDetector (what the README start command runs) under stubs/devices/run,
/// in a fresh working directory, with the given devices present.
/// </summary>
public static class Detector
{
    public static readonly string RepoRoot = FindRepoRoot();

    /// <summary>The configuration this test assembly was built in (bin/&lt;Configuration&gt;/net10.0).</summary>
    private static readonly string Configuration = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd('/')).Parent!.Name;

    /// <summary>
    /// Uses the same configuration as the test assembly, so Debug tests run the Debug build of the
    /// detector.
    /// </summary>
    public static string DetectorDll => Path.Combine(RepoRoot, "003_DevicesDetector", "bin", Configuration, "net10.0", "DevicesDetector.dll");

    /// <param name="devices">stubs/devices/run device specs, space separated ("" for none)</param>
    /// <param name="args">the detector's arguments</param>
    public static DetectorRun Run(string devices, params string[] args)
    {
        Assert.True(Environment.UserName == "root", "these tests run the detector in its own mount namespace (unshare -m): run them as root");
        Assert.True(File.Exists(DetectorDll), "DevicesDetector is not built: " + DetectorDll);

        // A fresh scratch directory per run holds the device log and an empty working directory,
        // so any file the detector leaves behind can be detected.
        DirectoryInfo scratch = Directory.CreateTempSubdirectory("devicesdetector-tests.");
        string workDir = Directory.CreateDirectory(Path.Combine(scratch.FullName, "cwd")).FullName;
        string log = Path.Combine(scratch.FullName, "devices.log");
        try
        {
            ProcessStartInfo start = new("bash")
            {
                WorkingDirectory = workDir,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                RedirectStandardInput = true,
            };
            // The order matters: the script, then --log and its path, then each device spec, then
            // "--" and the command the script runs.
            start.ArgumentList.Add(Path.Combine(RepoRoot, "stubs", "devices", "run"));
            start.ArgumentList.Add("--log");
            start.ArgumentList.Add(log);
            foreach (string device in devices.Split(' ', StringSplitOptions.RemoveEmptyEntries)) start.ArgumentList.Add(device);
            start.ArgumentList.Add("--");
            start.ArgumentList.Add(DotnetHost());
            start.ArgumentList.Add(DetectorDll);
            foreach (string arg in args) start.ArgumentList.Add(arg);

            using Process process = Process.Start(start)!;
            // Standard input is closed right away, so the detector sees end of input instead of
            // waiting on it.
            process.StandardInput.Close();
            // Both streams are drained at the same time before the wait, so a full pipe cannot
            // block the child.
            Task<string> stdout = process.StandardOutput.ReadToEndAsync();
            Task<string> stderr = process.StandardError.ReadToEndAsync();
            // After 60 s the whole process tree is killed, both bash and the detector.
            if (!process.WaitForExit(TimeSpan.FromSeconds(60)))
            {
                process.Kill(entireProcessTree: true);
                Assert.Fail("the detector run did not end within 60 s");
            }
            // The untimed wait also lets redirected output finish before the exit code and results
            // are read.
            process.WaitForExit();

            // The log is read only if it exists, giving "" when nothing was written.
            DetectorRun run = new(process.ExitCode, stdout.Result, stderr.Result, File.Exists(log) ? File.ReadAllText(log) : "");
            Assert.True(Directory.GetFileSystemEntries(workDir).Length == 0, "the stand-in left files in the working directory");
            return run;
        }
        finally
        {
            // The scratch directory is removed even when an assertion above fails.
            scratch.Delete(recursive: true);
        }
    }

    private static string DotnetHost()
    {
        string? path = Environment.ProcessPath;
        // If the tests run under a dotnet host, that same executable is used; otherwise "dotnet"
        // is taken from PATH.
        return path != null && Path.GetFileNameWithoutExtension(path) == "dotnet" ? path : "dotnet";
    }

    private static string FindRepoRoot()
    {
        // Walks up from the test's base directory; the first folder holding Program.sln wins, and
        // reaching the filesystem root throws.
        for (DirectoryInfo? dir = new(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
        {
            if (File.Exists(Path.Combine(dir.FullName, "Program.sln"))) return dir.FullName;
        }
        throw new InvalidOperationException("Program.sln not found above " + AppContext.BaseDirectory);
    }
}
