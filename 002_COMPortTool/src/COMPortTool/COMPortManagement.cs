/*
 * Finds serial ports and reads or writes their settings in two places. WMI Win32_PnPEntity queries
 * map a COM name to a PnP device ID and its VID and PID. The registry holds per-device values
 * under the device's Enum key and per-port line settings under the Windows NT Ports key. The
 * device ID found by a port lookup is what the registry getters and setters take, and they report
 * failure as null, -1, a default or false instead of throwing. RefreshDeviceList broadcasts a
 * device-arrival message so that running windows can pick up renamed ports.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;

namespace COMPortTool
{
    internal class COMPortManagement
    {
        [DllImport("user32.dll")]
        private static extern int SendMessage(IntPtr hWnd, int wMsg, IntPtr wParam, IntPtr lParam);

        private static readonly IntPtr HWND_BROADCAST = new(0xffff);
        private const int WM_DEVICECHANGE = 0x219;
        private const int DBT_DEVICEARRIVAL = 0x8000;

        /// <summary>
        /// Returns an unopened port with only its name and 2-second read and write timeouts set;
        /// device classes add their line settings on top, as Device_MotionVR.GetSerialPort does.
        /// </summary>
        internal static SerialPort GetDefaultSerialPort(string portName)
        {
            return new SerialPort(portName)
            {
                ReadTimeout = 2000,
                WriteTimeout = 2000
            };
        }

        internal static string[] GetAvailablePorts()
        {
            // Names are de-duplicated, then sorted by the number after "COM", so COM10 follows
            // COM9 instead of COM1 as a plain string sort would place it.
            List<string> ports = SerialPort.GetPortNames().Distinct().ToList();
            ports.Sort(delegate (string x, string y)
            {
                return ExtractNumber(x).CompareTo(ExtractNumber(y));
            });

            // The log lists only what the system reported, because COM8 and COM9 are appended
            // after it.
            Program.WriteLine("Auto found ports : " + String.Join(", ", ports));

            ports.Add("COM8");
            ports.Add("COM9");

            // The second Distinct drops COM8 or COM9 when the system already listed them; the
            // appended names stay at the end rather than in numeric order.
            return ports.Distinct().ToArray();
        }

        /// <summary>
        /// Parses everything after the first three characters, e.g. "COM12" gives 12; any name that
        /// fails, including one shorter than three characters, gives 100 so it sorts after ordinary
        /// ports.
        /// </summary>
        internal static int ExtractNumber(string portName)
        {
            try
            {
                return int.Parse(portName.Substring(3));
            }
            catch (Exception)
            {
                return 100;
            }
        }

        private static string EscapeWql(string value)
        {
            // Backslashes are doubled before quotes are escaped, so the backslash added in front
            // of a quote is not doubled again; a null name stays null.
            return value?.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        /// <summary>
        /// Returns every matching entity rather than the first. An entity whose DeviceID yields no
        /// VID/PID is skipped and adds one line to err; an exception replaces err with a single
        /// message, but entities gathered before it are still returned.
        /// </summary>
        internal static DataArray[] ExtractAllDataFromPort(string portName, out string err)
        {
            err = "";
            List<DataArray> temp = new();

            try
            {
                string safePortName = EscapeWql(portName);
                using ManagementObjectSearcher searcher = new($"SELECT * FROM Win32_PnPEntity WHERE Caption like '%{safePortName})%' OR Name like '%{safePortName})%'");
                foreach (var device in searcher.Get())
                {
                    string deviceID = (string)device.GetPropertyValue("DeviceID");

                    if (Extract_PID_VID(deviceID, out string vid, out string pid))
                        temp.Add(new DataArray() { vid = vid, pid = pid, deviceID = deviceID, props = device.Properties });
                    else
                        err += $"Can't extract VID and PID from {deviceID}\n";
                }
            }
            catch (Exception ex)
            {
                err = $"An error occurred on port {portName}: {ex.Message}";
            }

            return temp.ToArray();
        }

        /// <summary>
        /// Only the first matching entity is used. As in ExtractAllDataFromPort, the closing
        /// parenthesis stops COM1 from also matching COM10.
        /// </summary>
        internal static bool ExtractDataFromPort(string portName, out string vid, out string pid, out string deviceID, out PropertyDataCollection props, out string err)
        {
            props = null;
            err = "";

            try
            {
                string safePortName = EscapeWql(portName);
                using ManagementObjectSearcher searcher = new($"SELECT * FROM Win32_PnPEntity WHERE Caption like '%{safePortName})%' OR Name like '%{safePortName})%'");

                // Preset so this message remains when the query yields nothing and the loop body
                // never runs.
                err = "No device found!";
                foreach (var device in searcher.Get())
                {
                    deviceID = (string)device.GetPropertyValue("DeviceID");
                    props = device.Properties;

                    // err keeps this text even when extraction succeeds, so only the return value
                    // tells success from failure.
                    err = $"Can't extract VID and PID from {deviceID}";
                    return Extract_PID_VID(deviceID, out vid, out pid);
                }
            }
            catch (Exception ex)
            {
                err = $"An error occurred on port {portName}: {ex.Message}";
            }

            deviceID = "";
            vid = "";
            pid = "";
            return false;
        }

        /// <summary>
        /// Takes the second backslash-separated segment, turns '+' into '&amp;', and reads the text
        /// after '_' in its first two pieces. E.g. "USB\VID_0403&amp;PID_6001\A1" gives vid 0403
        /// and pid 6001, as does "X\VID_0403+PID_6001+A1\0000". A null ID, too few segments or a
        /// missing underscore lands in the catch and returns false with empty strings.
        /// </summary>
        internal static bool Extract_PID_VID(string deviceID, out string vid, out string pid)
        {
            try
            {
                string[] strData = deviceID.Split('\\')[1].Replace("+", "&").Split('&');
                vid = strData[0].Split('_')[1];
                pid = strData[1].Split('_')[1];

                return true;
            }
            catch (Exception)
            {
                vid = "";
                pid = "";
                return false;
            }
        }

        internal static int GetLatencyTimer(string deviceID)
        {
            // -1 means the value or its key is absent; ScanResult only flags values above 1, so -1
            // is not reported as an issue.
            object value = GetRegistryValue(deviceID, @"\Device Parameters", "LatencyTimer");

            if (value == null)
                return -1;

            return (int)value;
        }

        internal static int GetBaudRate(string portName)
        {
            // The Ports value is a comma-separated string whose first field is the baud rate, e.g.
            // "19200,n,8,2" gives 19200; a missing or unparsable value falls back to 9600.
            string key = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion\Ports";
            string name = portName + ":";

            object value = Registry.GetValue(key, name, null);
            if (value != null && int.TryParse(value.ToString().Split(',')[0], out int baudRate))
            {
                return baudRate;
            }

            return 9600;
        }

        internal static int GetStopBits(string portName)
        {
            string key = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion\Ports";
            string name = portName + ":";

            object value = Registry.GetValue(key, name, null);
            // Field 3 holds the stop bits. A value with fewer than four fields, such as the empty
            // one of a port left at its defaults, gives the default.
            if (value != null && int.TryParse(value.ToString().Split(',').ElementAtOrDefault(3), out int stopBits))
            {
                return stopBits; // 1 for STOP BIT 1 | 2 for STOP BIT 2
            }

            return 1;
        }

        internal static bool GetRTSEnabled(string deviceID)
        {
            object rtsEnableObj = GetRegistryValue(deviceID, @"\Device Parameters", "ConfigData");

            if (rtsEnableObj == null)
            {
                Program.WriteLine("ConfigData: null");
                return false;
            }

            // RTS counts as enabled only when ConfigData is binary and its first byte is 0x19, the
            // byte SetRTSEnabled writes; any other value type gives false.
            return rtsEnableObj is byte[] arrayBytes && arrayBytes[0] == 0x19;
        }

        /// <summary>
        /// Reads from the device's Enum key itself, with no subkey; a missing value yields an empty
        /// string rather than null, and GetDriver does the same for DeviceDesc.
        /// </summary>
        internal static string GetFriendlyName(string deviceID)
        {
            return GetRegistryValue(deviceID, null, "FriendlyName")?.ToString() ?? "";
        }

        internal static string GetDriver(string deviceID)
        {
            return GetRegistryValue(deviceID, null, "DeviceDesc")?.ToString() ?? "";
        }

        /// <summary>
        /// The subkey is appended verbatim, so it must start with a backslash as the callers'
        /// values do. Registry.GetValue returns null for a missing key and the supplied null for a
        /// missing name, so null covers both of those as well as a caught exception.
        /// </summary>
        internal static object GetRegistryValue(string deviceID, string subkey, string name)
        {
            try
            {
                string key = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Enum\" + deviceID;
                if (subkey != null)
                    key += subkey;
                return Registry.GetValue(key, name, null);
            }
            catch (Exception e)
            {
                Program.WriteLine(" - Can't access " + name + ": " + e);
            }

            return null;
        }

        internal static bool SetLatencyTimer(string deviceID, int latencyTimer)
        {
            return SetRegistryValue(deviceID, @"\Device Parameters", "LatencyTimer", latencyTimer, RegistryValueKind.DWord);
        }

        internal static bool SetBaudRate(string portName, int value)
        {
            string key = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion\Ports";
            string name = portName + ":";

            try
            {
                // Reads the current string so only field 0 changes, e.g. "9600,n,8,1" with 19200
                // becomes "19200,n,8,1"; a port with no Ports value throws on ToString and the
                // method returns false.
                string[] data = Registry.GetValue(key, name, null).ToString().Split(',');
                data[0] = value.ToString();
                string valueToSave = string.Join(',', data);

                Registry.SetValue(key, name, valueToSave, RegistryValueKind.String);
                return true;
            }
            catch (Exception e)
            {
                Program.WriteLine(" - Can't set " + key + " : " + name + ": " + e);
            }

            return false;
        }

        internal static bool SetStopBits(string portName, int value)
        {
            string key = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion\Ports";
            string name = portName + ":";

            try
            {
                string[] data = Registry.GetValue(key, name, null).ToString().Split(',');
                // Needs at least four fields, e.g. "19200,n,8,1" with 2 becomes "19200,n,8,2"; a
                // shorter string throws IndexOutOfRangeException and the method returns false.
                data[3] = value.ToString();
                string valueToSave = string.Join(',', data);

                Registry.SetValue(key, name, valueToSave, RegistryValueKind.String);
                return true;
            }
            catch (Exception e)
            {
                Program.WriteLine(" - Can't set " + key + " : " + name + ": " + e);
            }

            return false;
        }

        /// <summary>
        /// Only byte 0 of ConfigData is replaced, and the rest of the blob is written back
        /// unchanged. The value argument is ignored, so this only ever enables RTS. A failed write
        /// returns false.
        /// </summary>
        internal static bool SetRTSEnabled(string deviceID, bool value)
        {
            object rtsEnableObj = GetRegistryValue(deviceID, @"\Device Parameters", "ConfigData");
            if (rtsEnableObj == null)
            {
                Program.WriteLine("Can't write RTS !");
                return false;
            }

            if (rtsEnableObj is byte[] arrayBytes)
            {
                arrayBytes[0] = 0x19;
                return SetRegistryValue(deviceID, @"\Device Parameters", "ConfigData", arrayBytes, RegistryValueKind.Binary);
            }

            return false;
        }

        internal static bool SetCOMPort(string deviceID, string portName)
        {
            return SetRegistryValue(deviceID, @"\Device Parameters", "PortName", portName, RegistryValueKind.String);
        }

        internal static bool SetFriendlyName(string deviceID, string name)
        {
            return SetRegistryValue(deviceID, null, "FriendlyName", name, RegistryValueKind.String);
        }

        /// <summary>
        /// Registry.SetValue creates any missing key in the path, so an unknown device ID produces
        /// a new key instead of an error; exceptions such as lacking write access to HKLM are
        /// logged and give false.
        /// </summary>
        internal static bool SetRegistryValue(string deviceID, string subkey, string name, object value, RegistryValueKind valueKind)
        {
            try
            {
                string key = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Enum\" + deviceID;
                if (subkey != null)
                    key += subkey;
                Registry.SetValue(key, name, value, valueKind);
                return true;
            }
            catch (Exception e)
            {
                Program.WriteLine(" - Can't set " + name + ": " + e);
            }

            return false;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct DEV_BROADCAST_PORT
        {
            internal int dbcp_size;
            internal int dbcp_devicetype;
            internal int dbcp_reserved;
            [MarshalAs(UnmanagedType.ByValArray, ArraySubType = UnmanagedType.U1, SizeConst = 255)]
            internal byte[] dbcp_name;
        }
        /// <summary>
        /// Only the device type field is set, and size and name stay zero. SendMessage returns only
        /// after the broadcast is handled, so the unmanaged buffer can be freed right after it.
        /// </summary>
        internal static void RefreshDeviceList()
        {
            DEV_BROADCAST_PORT port = default;
            port.dbcp_devicetype = 3;

            IntPtr data = Marshal.AllocHGlobal(Marshal.SizeOf(port));
            Marshal.StructureToPtr(port, data, true);

            SendMessage(HWND_BROADCAST, WM_DEVICECHANGE, (IntPtr)DBT_DEVICEARRIVAL, data);
            Marshal.FreeHGlobal(data);
        }

        /// <summary>
        /// One WMI match: its VID, PID, device ID and full property collection.
        /// </summary>
        public class DataArray
        {
            public string vid;
            public string pid;
            public string deviceID;
            public PropertyDataCollection props;
        }
    }
}
