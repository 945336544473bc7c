// Stand-in for the Windows machine that COMPortTool runs on: the machine file holding its PnP
// entities and HKEY_LOCAL_MACHINE registry values, which the WMI and registry stand-ins read and write.
#nullable disable
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

internal static class WindowsMachine
{
    private static readonly object s_lock = new();

    /// <summary>
    /// COMPORTTOOL_MACHINE names the machine file, else it is machine.json in the working directory.
    /// </summary>
    internal static string Path => Environment.GetEnvironmentVariable("COMPORTTOOL_MACHINE") is { Length: > 0 } path ? path : "machine.json";

    /// <summary>
    /// The file is read on every call, so changes made by other programs (installers) are seen.
    /// </summary>
    internal static JsonObject Load()
    {
        lock (s_lock)
        {
            return JsonNode.Parse(File.ReadAllText(Path)).AsObject();
        }
    }

    internal static void Update(Action<JsonObject> change)
    {
        lock (s_lock)
        {
            JsonObject machine = Load();
            change(machine);
            File.WriteAllText(Path, machine.ToJsonString(new JsonSerializerOptions { WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }));
        }
    }

    /// <summary>
    /// Windows names (registry keys and values) match whatever their case.
    /// </summary>
    internal static string FindName(JsonObject obj, string name)
    {
        return obj.Select(x => x.Key).FirstOrDefault(x => string.Equals(x, name, StringComparison.OrdinalIgnoreCase));
    }
}
