/*
 * Holds a port scan's outcome, one Result per detected device plus the port names present on the
 * system, and answers configuration questions about it. Port-index checks look each device up in
 * SolviraDevices by VID and PID and compare its port with that entry's invalid and required ports.
 * The MotionVR checks read the registry through COMPortManagement and compare with the settings
 * Device_MotionVR uses. GetPortIndexNewAssignations turns port-index problems and shared ports
 * into device-ID and port pairs, taking free names from GetValidCOMPort so that a name picked once
 * is not picked again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace COMPortTool
{
    public class ScanResult
    {
        public class Result
        {
            public string portName;
            public string deviceID;
            public string vid;
            public string pid;
            public string solviraDeviceName;
            public PropertyDataCollection props;
            public string version;

            /// <summary>
            /// version is left null here while the other strings start empty.
            /// </summary>
            public Result()
            {
                portName = "";
                deviceID = "";

                vid = "";
                pid = "";

                solviraDeviceName = "";
                props = null;
            }

            public Result(string portName, string deviceID, string vid, string pid, string solviraDeviceName, PropertyDataCollection props, string version)
            {
                this.portName = portName;
                this.deviceID = deviceID;

                this.vid = vid;
                this.pid = pid;

                this.solviraDeviceName = solviraDeviceName;
                this.props = props;

                this.version = version;
            }
        }

        public List<Result> results;
        public string[] availablePortNames;

        public bool motionSystemDetected;

        /// <summary>
        /// availablePortNames starts empty, so until it is filled every name from COM3 to COM98
        /// counts as free.
        /// </summary>
        public ScanResult()
        {
            results = new();
            availablePortNames = new string[0];
        }

        public void Add(string portName, string deviceID, string vid, string pid, string solviraDeviceName, PropertyDataCollection props, string version)
        {
            // ScanPort adds from several threads at once.
            lock (results)
            {
                results.Add(new Result(portName, deviceID, vid, pid, solviraDeviceName, props, version));
            }
        }

        /// <summary>
        /// True at the first device whose port is listed as invalid or, when its entry lists
        /// required ports, is not one of them; an empty requiredPorts accepts any port not marked
        /// invalid.
        /// </summary>
        public bool ConfigurationIssue_PortIndex()
        {
            foreach (var result in results)
            {
                SolviraDevices.SolviraDevicesList.SolviraDevice device = SolviraDevices.Get(result.vid, result.pid, true);

                if (device.invalidPorts.Contains(result.portName) ||
                    (device.requiredPorts.Length != 0 && !device.requiredPorts.Contains(result.portName)))
                {
                    return true;
                }
            }

            return false;
        }

        public bool ConfigurationIssue_MotionVRLatency()
        {
            Result result = results.Find(delegate (Result x) { return x.solviraDeviceName == "MotionVR"; });
            // Only the first MotionVR result is checked, and only a stored latency above 1 counts,
            // since a missing value reads as -1.
            return result != null && COMPortManagement.GetLatencyTimer(result.deviceID) > 1;
        }

        public bool ConfigurationIssue_MotionVR(out bool latencyIssue, out bool baudRateIssue, out bool stopBitsIssue, out bool rtsEnabledIssue)
        {
            Result result = results.Find(delegate (Result x) { return x.solviraDeviceName == "MotionVR"; });
            latencyIssue = false;
            baudRateIssue = false;
            stopBitsIssue = false;
            rtsEnabledIssue = false;

            if (result != null)
            {
                latencyIssue = COMPortManagement.GetLatencyTimer(result.deviceID) > 1;

                // Expected values mirror Device_MotionVR.GetSerialPort; with no MotionVR result
                // every flag stays false.
                baudRateIssue = !(COMPortManagement.GetBaudRate(result.portName) == 19200);
                stopBitsIssue = !(COMPortManagement.GetStopBits(result.portName) == 2);
                rtsEnabledIssue = !COMPortManagement.GetRTSEnabled(result.deviceID);
            }

            return latencyIssue || baudRateIssue || stopBitsIssue || rtsEnabledIssue;
        }

        public bool IsAssignedToUnknownDevice(string portName)
        {
            // True for a port the system lists that no scanned device claimed.
            return availablePortNames.Contains(portName) && !results.Any(x => x.portName == portName);
        }

        public List<Tuple<string /* deviceID */, string /* requiredPort */>> GetPortIndexNewAssignations()
        {
            List<Tuple<string, string>> output = new();
            // Names handed out during this call, passed to GetValidCOMPort so later picks skip
            // them.
            List<string> pendingCOMPorts = new();

            foreach (var result in results)
            {
                SolviraDevices.SolviraDevicesList.SolviraDevice device = SolviraDevices.Get(result.vid, result.pid, true);

                if (device.invalidPorts.Contains(result.portName) ||
                    (device.requiredPorts.Length != 0 && !device.requiredPorts.Contains(result.portName)))
                {
                    // A device with required ports always targets the first of them; otherwise it
                    // takes the next free name, and it gets none when GetValidCOMPort returns
                    // null.
                    if (device.requiredPorts.Length != 0)
                    {
                        pendingCOMPorts.Add(device.requiredPorts[0]);
                        output.Add(new Tuple<string, string>(result.deviceID, device.requiredPorts[0]));
                    }
                    else
                    {
                        string COMPort = GetValidCOMPort(pendingCOMPorts.ToArray());
                        if (COMPort != null)
                        {
                            pendingCOMPorts.Add(COMPort);
                            output.Add(new Tuple<string, string>(result.deviceID, COMPort));
                        }
                    }
                }
            }

            foreach (var device in results)
            {
                // A device sharing its port with another gets a fresh name. E.g. with two results
                // on COM3, availablePortNames COM3 and COM4 and nothing assigned earlier, the
                // first gets COM5 and the second COM6.
                if (results.FindAll(x => x.portName == device.portName).Count > 1) // Multiple devices on port
                {
                    Tuple<string, string> p = output.Find(x => x.Item1 == device.deviceID);
                    string COMPort = GetValidCOMPort(pendingCOMPorts.ToArray());
                    if (COMPort != null)
                    {
                        pendingCOMPorts.Add(COMPort);
                        if (p == null)
                        {
                            output.Add(new Tuple<string, string>(device.deviceID, COMPort));
                        }
                        else
                        {
                            p = new Tuple<string, string>(device.deviceID, COMPort);
                        }
                    }
                }
            }


            return output;
        }

        public string GetValidCOMPort(params string[] excluded)
        {
            // Tries COM3 to COM98 in order and returns the first name neither excluded nor
            // present, e.g. COM3 and COM4 present with COM5 excluded gives COM6; null when all are
            // taken.
            for (int i = 3; i < 99; i++)
            {
                string tryPort = "COM" + i.ToString();
                if (!excluded.Contains(tryPort) && !availablePortNames.Contains(tryPort))
                {
                    return tryPort;
                }
            }
            return null;
        }
    }
}
