/*
 * Collects scan output and serializes it with System.Text.Json using the property names as
 * written. Devices are grouped by name, and each group keeps parallel version and port lists where
 * index i of one belongs with index i of the other.
 */
using System.Collections.Generic;
using System.Text.Json;

namespace COMPortTool
{
    [System.Serializable]
    public class JSONOutput
    {
        [System.Serializable]
        public class Output
        {
            public List<string> versions { get; set; }
            public List<string> ports { get; set; }
            public Output()
            {
                versions = new();
                ports = new();
            }

            public void Add(string version, string portName)
            {
                versions.Add(version);
                ports.Add(portName);
            }
        }

        public Dictionary<string, Output> devicePorts { get; set; }
        public bool restartRequired { get; set; }
        public bool rebootRequired { get; set; }
        public bool errorDetected { get; set; }
        public DeviceSearchQuickInterpreter.DeviceOutput deviceOutput { get; set; }

        public JSONOutput()
        {
            devicePorts = new();
            restartRequired = false;
            rebootRequired = false;
        }

        /// <summary>
        /// The group is created on the first use of a name, so later calls with that name append to
        /// the same lists.
        /// </summary>
        public void AddDevice(string name, string version, string portName)
        {
            if (!devicePorts.ContainsKey(name))
                devicePorts.Add(name, new());

            devicePorts[name].Add(version, portName);
        }

        public override string ToString()
        {
            return JsonSerializer.Serialize(this);
        }
    }
}
