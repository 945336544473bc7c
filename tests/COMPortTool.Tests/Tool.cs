using System.Diagnostics;
using System.Text.Json.Nodes;

namespace COMPortTool.Tests;

/// <summary>
/// A working directory laid as the README's start lays it: the example machine file (changed by the
/// test) and drivers/ with the installer stand-in. The built COMPortTool runs there with
/// stubs/windows on PATH, under stubs/devices/run when devices are given, as nobody (a user
/// namespace) when not admin, and under a terminal (script) when the run ends on Console.ReadKey.
/// </summary>
public sealed class Tool : IDisposable
{
    public static readonly string Repo = FindRepo();
    private static readonly string Configuration = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd('/')).Parent!.Name;
    private static readonly string Dll = Path.Combine(Repo, "002_COMPortTool", "bin", Configuration, "net10.0", "COMPortTool.dll");

    public readonly string Dir = Directory.CreateTempSubdirectory("comporttool-tests.").FullName;

    public Tool(Action<JsonObject>? change = null)
    {
        JsonObject machine = JsonNode.Parse(File.ReadAllText(Path.Combine(Repo, "stubs/windows/machine.json")))!.AsObject();
        change?.Invoke(machine);
        File.WriteAllText(Path.Combine(Dir, "machine.json"), machine.ToJsonString());
        Directory.CreateDirectory(Path.Combine(Dir, "drivers"));
        File.Copy(Path.Combine(Repo, "stubs/windows/CDM20802_Setup.exe"), Path.Combine(Dir, "drivers/CDM20802_Setup.exe"));
    }

    public JsonObject Machine => JsonNode.Parse(File.ReadAllText(Path.Combine(Dir, "machine.json")))!.AsObject();

    public JsonNode? Registry(string key, string name) => Machine["HKEY_LOCAL_MACHINE"]![@"SYSTEM\CurrentControlSet\Enum\" + key]?[name];

    public string DeviceLog => File.Exists(Path.Combine(Dir, "devices.log")) ? File.ReadAllText(Path.Combine(Dir, "devices.log")) : "";

    /// <summary>The PnP entity of the machine file whose DeviceID starts with id.</summary>
    public static JsonObject Entity(JsonObject machine, string id) => machine["pnpEntities"]!.AsArray().Select(x => x!.AsObject()).First(x => ((string)x["DeviceID"]!).StartsWith(id));

    public (string Out, string Err) Run(string args, string input = "", string? devices = null, bool terminal = false, bool admin = true)
    {
        string command = $"dotnet {Dll} {args}";
        if (!admin)
            command = "unshare --user " + command;
        if (devices != null)
            command = $"{Repo}/stubs/devices/run --log {Dir}/devices.log {devices} -- {command}";
        ProcessStartInfo start = new(terminal ? "script" : "bash") { WorkingDirectory = Dir, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (string arg in terminal ? new[] { "-qec", command, "/dev/null" } : new[] { "-c", command })
            start.ArgumentList.Add(arg);
        start.Environment["PATH"] = Path.Combine(Repo, "stubs/windows") + ":" + Environment.GetEnvironmentVariable("PATH");

        using Process process = Process.Start(start)!;
        process.StandardInput.Write(input);
        process.StandardInput.Close();
        Task<string> stdout = process.StandardOutput.ReadToEndAsync(), stderr = process.StandardError.ReadToEndAsync();
        if (!process.WaitForExit(TimeSpan.FromSeconds(60)))
            process.Kill(true);
        process.WaitForExit();
        Assert.True(process.ExitCode == 0, $"exit {process.ExitCode}\n{stdout.Result}\n{stderr.Result}");
        return (stdout.Result, stderr.Result);
    }

    public void Dispose()
    {
        Directory.Delete(Dir, true);
    }

    private static string FindRepo()
    {
        DirectoryInfo dir = new(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "Program.sln")))
            dir = dir.Parent!;
        return dir.FullName;
    }
}
