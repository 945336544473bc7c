// Stand-in for the Windows registry (Microsoft.Win32.Registry) off Windows: HKEY_LOCAL_MACHINE
// values are read from the machine file and written back to it (see WindowsMachine.cs).
// In the file a string is REG_SZ, a number REG_DWORD and an array of bytes REG_BINARY.
#nullable disable
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Microsoft.Win32
{
    public enum RegistryValueKind
    {
        String = 1,
        Binary = 3,
        DWord = 4,
    }

    public static class Registry
    {
        private const string Root = "HKEY_LOCAL_MACHINE";

        /// <summary>
        /// null when the key is missing, defaultValue when only the value is.
        /// </summary>
        public static object GetValue(string keyName, string valueName, object defaultValue)
        {
            JsonObject hive = WindowsMachine.Load()[Root]?.AsObject();
            string key = hive == null ? null : WindowsMachine.FindName(hive, SubKey(keyName));
            if (key == null)
                return null;

            string name = WindowsMachine.FindName(hive[key].AsObject(), valueName);
            if (name == null)
                return defaultValue;

            JsonNode value = hive[key][name];
            if (value is JsonArray bytes)
                return bytes.Select(x => x.GetValue<byte>()).ToArray();
            return value.GetValueKind() == JsonValueKind.Number ? value.GetValue<int>() : value.GetValue<string>();
        }

        /// <summary>
        /// Writing under HKEY_LOCAL_MACHINE needs administrator rights; a missing key is created.
        /// </summary>
        public static void SetValue(string keyName, string valueName, object value, RegistryValueKind valueKind)
        {
            if (!Environment.IsPrivilegedProcess)
                throw new UnauthorizedAccessException("Access to the registry key '" + keyName + "' is denied.");

            string subKey = SubKey(keyName);
            WindowsMachine.Update(machine =>
            {
                JsonObject hive = machine[Root]?.AsObject() ?? (JsonObject)(machine[Root] = new JsonObject());
                string key = WindowsMachine.FindName(hive, subKey) ?? subKey;
                JsonObject values = hive[key]?.AsObject() ?? (JsonObject)(hive[key] = new JsonObject());
                values.Remove(WindowsMachine.FindName(values, valueName) ?? valueName);
                values[valueName] = valueKind switch
                {
                    RegistryValueKind.DWord => Convert.ToInt32(value),
                    RegistryValueKind.Binary => new JsonArray(((byte[])value).Select(x => (JsonNode)x).ToArray()),
                    _ => value.ToString(),
                };
            });
        }

        private static string SubKey(string keyName)
        {
            if (!keyName.StartsWith(Root + @"\", StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("The machine file holds only " + Root + ": " + keyName);
            return keyName.Substring(Root.Length + 1);
        }
    }
}
