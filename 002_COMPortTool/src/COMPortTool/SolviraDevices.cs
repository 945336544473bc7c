/*
 * Keeps a shared catalogue of known USB serial devices, keyed by vendor and product ID strings,
 * with the COM ports each should or should not use and its matching driver entries.
 * LoadSolviraDevices fills the static s_solviraDevices from a JSON file. If that file is absent,
 * unreadable, out of date or empty, it rebuilds the built-in list and writes it back. The lookups
 * then search a copy of that shared array and return the first match or null. The nested classes
 * are the serialized shape of the file.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace COMPortTool
{
    public class SolviraDevices
    {
        /// <summary>
        /// Load the Serialize file and desearialize here, if no file, recreate it.
        /// </summary>
        internal static void LoadSolviraDevices()
        {
            /*
             * Version 0.2 : ADD MANY DEVICES !
             */
            string versionControl = "0.2";
            // Relative path, so the file is resolved against the process working directory.
            string filepath = "./solviraDevices.cfg";
            // When regeneration is requested, loading is skipped entirely and s_solviraDevices
            // keeps its current value. The rebuild below then runs only if that list is still
            // empty.
            if (!Program.arg_regenerateSolviraDevices)
            {
                try
                {
                    if (File.Exists(filepath))
                    {
                        string json = File.ReadAllText(filepath);
                        s_solviraDevices = JsonConvert.DeserializeObject<SolviraDevicesList>(json);

                        // A null result, such as a file holding only the JSON literal null, or a
                        // version mismatch resets to an empty list. The empty array then triggers
                        // the rebuild below.
                        if (s_solviraDevices == null || versionControl != s_solviraDevices.versionControl)
                        {
                            s_solviraDevices = new();
                        }
                    }
                    else
                    {
                        Program.WriteLine("Can't load file " + filepath + ": File doesn't exists.");
                    }
                }
                catch (Exception e)
                {
                    // Read or parse failures are only logged. The current list is kept, and the
                    // emptiness check below decides whether to rebuild.
                    Program.WriteLine("Can't load file " + filepath + ": " + e.Message);
                }
            }

            // A valid, current, non-empty file skips this branch and is never rewritten.
            if (s_solviraDevices == null || s_solviraDevices.array.Length == 0)
            {
                Program.WriteLine("Manual fill device list.");
                s_solviraDevices = new();
                s_solviraDevices.versionControl = versionControl;
                // The possiblePorts argument is stored in the requiredPorts property, so the saved
                // file lists these ports under that key.
                s_solviraDevices.array = new SolviraDevices.SolviraDevicesList.SolviraDevice[]
                {
                    new("KFORCEPlate", "3", "1915", "521A",
                        possiblePorts: [],
                        invalidPorts: [ "COM8", "COM9" ],
                        driverInfos: [] ),
                    new("KFORCEPlate", "2", "04D8", "EE2A",
                        possiblePorts: [],
                        invalidPorts: [ "COM8", "COM9" ],
                        driverInfos: [] ),
                    new("MotionVR", "", "0403", "6001",
                        possiblePorts: [ "COM8" ],
                        invalidPorts: [],
                        driverInfos: [ new DriverInfo("FTDI", "USB Serial Port", "FTSER2K")],
                        driverPath: "./drivers/CDM20802_Setup.exe"),
                    new("MotionVR+", "", "10C4", "EA60",
                        possiblePorts: [ "COM9" ],
                        invalidPorts: [],
                        driverInfos: [ new DriverInfo("Silicon Laboratories", "Silicon Labs CP210x USB to UART Bridge", "silabser"),
                        new DriverInfo("Silicon Labs", "Silicon Labs CP210x USB to UART Bridge", "silabser") ],
                        driverPath: "./drivers/silabser.inf"),
                };

                /*
                 * Serialize to file
                 */
                try
                {
                    // A failed write is only logged; the rebuilt list still serves this run.
                    File.WriteAllText(filepath, JsonConvert.SerializeObject(s_solviraDevices, Formatting.Indented));
                }
                catch (Exception e)
                {
                    Program.WriteLine("Can't write file " + filepath + ": " + e.Message);
                }
            }

            // The null-conditional chain prints "null" instead of throwing when the list or its
            // array is missing.
            Program.WriteLine("Solvira device loaded (" + (s_solviraDevices?.array?.Length.ToString() ?? "null") + ")");
            foreach (var device in s_solviraDevices?.array ?? Array.Empty<SolviraDevices.SolviraDevicesList.SolviraDevice>())
            {
                Program.WriteLine(" - " + device.ToString());
            }
            Program.BlankSpace();
        }

        /// <summary>
        /// Starts as an empty list, so when regeneration is requested on the first load, the
        /// rebuild always runs.
        /// </summary>
        internal static SolviraDevicesList s_solviraDevices = new();

        internal static List<SolviraDevicesList.SolviraDevice> GetSolviraDevices()
        {
            // Each call builds a new List, so callers can reorder or remove items without touching
            // the shared array, though the device objects themselves are shared.
            return s_solviraDevices.array.ToList();
        }

        internal static SolviraDevicesList.SolviraDevice Get(string vid)
        {
            // Matching is exact, case-sensitive string equality, so "04d8" would not match "04D8".
            return GetSolviraDevices().Find(x => x.vid == vid);
        }

        internal static SolviraDevicesList.SolviraDevice Get(string vid, string pid, bool skipPidIfNotFound)
        {
            // Example: vid "0403" with pid "FFFF" finds no exact pair. With skipPidIfNotFound true
            // it falls back to the vid-only search and returns the MotionVR entry; otherwise it
            // returns null.
            var dev = GetSolviraDevices().Find(x => x.vid == vid && x.pid == pid);
            if (dev == null && skipPidIfNotFound)
            {
                return Get(vid);
            }
            return dev;
        }

        internal static SolviraDevicesList.SolviraDevice GetByName(string name)
        {
            // Both KFORCEPlate entries share a name, so this returns the one listed first, version
            // "3".
            return GetSolviraDevices().Find(x => x.name == name);
        }

        [Serializable]
        public class DriverInfo
        {
            public string manufacturer { get; set; }
            public string description { get; set; }

            /// <summary>
            /// Service is more accurate than searching the driver by name, which may be different between versions.
            /// </summary>
            public string service { get; set; }

            /// <summary>
            /// Leaves every field empty rather than null and gives the JSON deserializer an object
            /// to fill; keys missing from the file keep these defaults.
            /// </summary>
            public DriverInfo()
            {
                manufacturer = "";
                description = "";
                service = "";
            }
            public DriverInfo(string manufacturer, string description, string service)
            {
                this.manufacturer = manufacturer;
                this.description = description;
                this.service = service;
            }

            public override string ToString()
            {
                return "manufacturer: " + manufacturer + ", description: " + description + ", service: " + service;
            }
        }

        [Serializable]
        public class SolviraDevicesList
        {
            public string versionControl { get; set; }
            public SolviraDevice[] array { get; set; }

            /// <summary>
            /// A file without an array key yields an empty array, which LoadSolviraDevices treats
            /// as a reason to rebuild.
            /// </summary>
            public SolviraDevicesList()
            {
                versionControl = "";
                array = Array.Empty<SolviraDevice>();
            }

            [Serializable]
            public class SolviraDevice
            {
                public string name { get; set; }
                public string version { get; set; }
                public string vid { get; set; }
                public string pid { get; set; }
                public string[] requiredPorts { get; set; }
                public string[] invalidPorts { get; set; }
                public DriverInfo[] driverInfos { get; set; }
                
                /// <summary>
                /// Path to exe or inf file to easily install driver when needed.
                /// </summary>
                public string? driverPath { get; set; }

                public SolviraDevice()
                {
                    name = "";
                    version = "";
                    vid = "";
                    pid = "";
                    requiredPorts = Array.Empty<string>();
                    invalidPorts = Array.Empty<string>();
                    driverInfos = Array.Empty<DriverInfo>();
                    // driverPath alone defaults to null, matching its nullable type.
                    driverPath = null;
                }
                /// <summary>
                /// Chains to the parameterless constructor first, so the port and driver arrays are
                /// empty rather than null.
                /// </summary>
                public SolviraDevice(string name, string version, string vid) : this()
                {
                    this.name = name;
                    this.version = version;
                    this.vid = vid;
                    this.pid = "";
                }
                public SolviraDevice(string name, string version, string vid, string pid, string[] possiblePorts, string[] invalidPorts, DriverInfo[] driverInfos, string? driverPath = null) : this(name, version, vid)
                {
                    this.pid = pid;
                    this.requiredPorts = possiblePorts;
                    this.invalidPorts = invalidPorts;
                    this.driverInfos = driverInfos;
                    this.driverPath = driverPath;
                }

                public override string ToString()
                {
                    // Prints only identity fields; ports and drivers stay out of the load log.
                    return name + " - VID: " + vid + ", PID: " + pid;
                }
            }
        }
    }
}
