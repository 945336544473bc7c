/*
 * Scans the machine for known serial devices, checks and optionally repairs their COM
 * configuration and drivers, and prints a JSON summary. Main parses flags, queries WMI for Plug
 * and Play entities and scans every COM port in parallel into the shared s_scanResult. It then
 * runs AutoConfiguration, GetDrivers and RenameSerialDevice, which may change port names, install
 * drivers and set flags on the shared s_output. Results are then copied into s_output, version 3
 * KFORCE plates are configured, and the summary is printed. When a driver install asks for a
 * restart, Main reruns itself once with "-restarted", carrying "-rebootRequired" forward because
 * s_output is rebuilt on each run.
 */
using System.Diagnostics;
using System.Security.Principal;
using System.IO.Ports;
using System.Management;
using System.Text.Json;
using COMPortTool;
internal class Program
{
	/// <summary>
	/// Gates every WriteLine, BlankSpace and Pause call; Main clears it for -jsonOutput or -silent,
	/// so prompts and logs stay off standard output.
	/// </summary>
	public static bool verbose = true;
	public static bool arg_jsonOutput = false;
	public static bool arg_autoConfiguration = false;
	public static bool arg_renameSerialDevice = false;
	public static bool arg_regenerateSolviraDevices = false;
	/// <summary>
	/// True only in the rerun Main starts for itself; it prevents a second rerun and lets the
	/// withheld JSON print.
	/// </summary>
	public static bool restarted = false;

	public static bool isAdmin = false;

	/// <summary>
	/// Filled concurrently by the ScanPort tasks, then read and modified by the configuration
	/// steps, so its results' port names can change before output.
	/// </summary>
	private static ScanResult s_scanResult;
	private static JSONOutput s_output;

	public static async Task Main(string[] args)
	{
		// -help prints usage and returns before any scan or system change.
		if(args.Contains("-help"))
		{
			Console.WriteLine("This application must be started with admin rights !");
			Console.WriteLine("-jsonOutput: Only display the information as a json file in the standard output.");
			Console.WriteLine("-autoConfiguration: Configure all COM ports and/or properties (Admin only).");
			Console.WriteLine("-renameSerialDevice: Rename all device to be more explicit (Require -autoConfiguration) (Admin only).");
			Console.WriteLine("-silent: Don't write in the console (except if -jsonOutput is present).");
			Console.WriteLine("-regenerateSolviraDevices: Erase the previous device list.");
			return;
		}

		s_scanResult = new ScanResult();
		s_output     = new JSONOutput();

		s_scanResult.motionSystemDetected = SearchForRunningSoftware("ForceSeatPM");
		
		arg_jsonOutput                    = args.Contains("-jsonOutput");
		arg_autoConfiguration             = args.Contains("-autoConfiguration");
		arg_renameSerialDevice            = args.Contains("-renameSerialDevice");
		verbose                           = !arg_jsonOutput && !args.Contains("-silent");
		arg_regenerateSolviraDevices    = args.Contains("-regenerateSolviraDevices");
		// Restores a reboot request from the previous run, since the rerun starts with a fresh
		// JSONOutput.
		s_output.rebootRequired           = args.Contains("-rebootRequired");
		restarted                         = args.Contains("-restarted");

		// Loads the device table that the SolviraDevices.Get and GetByName calls below read from.
		SolviraDevices.LoadSolviraDevices();
		
		isAdmin = new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
		WriteLine("Started with admin rights: " + isAdmin); 
		List<Task> tasks;

		// Looks at all Plug and Play entities, not only COM ports, so a MotionVR+ whose serial
		// port did not show up in the port scan can still be noticed.
		bool MotionVRPlusDetected = false;
		using ManagementObjectSearcher searcher = new ManagementObjectSearcher($"SELECT * FROM Win32_PnPEntity");
		foreach (ManagementBaseObject queryObj in searcher.Get())
		{
			string name      = (string)queryObj["Name"];
			string deviceID  = (string)queryObj["DeviceID"];

			if(deviceID.Contains("VID_") && deviceID.Contains("PID_"))
			{
				// IDs shaped like "USB\VID_0403&PID_6001\..." yield vid "0403" and pid "6001": the
				// four characters after each marker.
				int vid_start = deviceID.IndexOf("VID_") + 4;
				int pid_start = deviceID.IndexOf("PID_") + 4;

				string vid  = deviceID.Substring(vid_start, 4);
				string pid  = deviceID.Substring(pid_start, 4);

				var solviraDevice = SolviraDevices.Get(vid, pid, true);
				if(solviraDevice?.name == "MotionVR+")
				{
					MotionVRPlusDetected = true;
				}
			}
		}

		s_scanResult.availablePortNames = COMPortManagement.GetAvailablePorts();
		tasks = new List<Task>();

		WriteLine("Scaning all available COM ports... (" + string.Join(", ", s_scanResult.availablePortNames) + ")");
		foreach (string portName in s_scanResult.availablePortNames)
		{
			// One task per port; each loop iteration captures its own portName, and WaitAll blocks
			// until every scan finishes before results are read.
			tasks.Add(Task.Run(() => ScanPort(portName)));
		}
		Task.WaitAll(tasks.ToArray());

		BlankSpace();

		// A MotionVR+ seen among the Plug and Play entities but absent from the port scan prompts
		// a driver install; non-admins only get errorDetected set.
		if(MotionVRPlusDetected)
		{
			if(!s_scanResult.results.Any(x => x.solviraDeviceName == "MotionVR+"))
			{
				WriteLine("Warning : MotionVR+ device exists but is not detected");
				if (isAdmin)
				{
					// With -autoConfiguration this installs without asking; otherwise the user is
					// prompted, unless the run is silent (autoNo).
					if(Ask("Would you like to install the MotionVR+ driver ?", arg_autoConfiguration, !verbose))
					{
						InstallDriver(SolviraDevices.GetByName("MotionVR+"), true);
					}
				}
				else
				{
					s_output.errorDetected = true;
				}
			}
		}

		// Runs before results are copied into s_output, so port indexes reassigned here appear in
		// the JSON; its prompt may also turn on arg_autoConfiguration for the later driver and
		// rename steps.
		AutoConfiguration();
		GetDrivers();

		if (isAdmin)
		{
			RenameSerialDevice();
		}

		foreach(var result in s_scanResult.results)
		{
			s_output.AddDevice(result.solviraDeviceName, result.version ?? "", result.portName);
		}

		if (s_output.devicePorts.ContainsKey("KFORCEPlate"))
		{
			// Reads ports and versions by the same index, treating them as parallel lists filled
			// by AddDevice.
			for (int i = 0; i < s_output.devicePorts["KFORCEPlate"].ports.Count; i++)
			{
				if (s_output.devicePorts["KFORCEPlate"].versions[i] == "3")
				{
					await KFORCE_Configuration.ConfigureKPlate(s_output.devicePorts["KFORCEPlate"].ports[i]);
				}
			}
		}

		s_output.deviceOutput = new DeviceSearchQuickInterpreter(s_scanResult).ToOutput();
		// A second interpreter is built just for this log line, which only verbose runs print.
		WriteLine("deviceOutput : " + JsonSerializer.Serialize(new DeviceSearchQuickInterpreter(s_scanResult).ToOutput()));

		if (verbose)
		{
			Console.Write("JSON output: ");
		}
		if(arg_jsonOutput || verbose)
		{
			// While a restart is pending the JSON is withheld here, so only the rerun prints the
			// final result; the rerun prints it even if it is left with a restart pending.
			if(!s_output.restartRequired || restarted)
			{
				Console.WriteLine(s_output.ToString());
			}
		}
		
		BlankSpace();

		// Restarts only once: the rerun gets "-restarted" and so takes the else branch; this outer
		// call then ends without pausing, as the inner call already handled that.
		if (isAdmin && s_output.restartRequired && !restarted)
		{
			WriteLine("Application restarted");
			List<string> list = new List<string>(args);
			list.Add("-restarted");

			if (s_output.rebootRequired)
			{
				list.Add("-rebootRequired");
				await Main(list.ToArray());
			}
			else
			{
				await Main(list.ToArray());
			}
		}
		else
		{
			// The reboot is only offered interactively; "/r /t 60" restarts Windows after a
			// 60-second delay.
			if (isAdmin && s_output.rebootRequired && verbose && Ask("A reboot is required! Would you like to restart your computer now ?"))
			{
				Process.Start("ShutDown", new List<string>() { "/r", "/t", "60" });
			}
			else
			{
				WriteLine("Process done. Press any key to quit...");
				Pause();
			}
		}

	}

	/// <summary>
	/// ExtractAllDataFromPort may return several entries for a port. Only entries whose vid and pid
	/// map to a known device are added to s_scanResult, but every entry is logged with the port's
	/// single error message.
	/// </summary>
	private static void ScanPort(string portName)
	{
		var array = COMPortManagement.ExtractAllDataFromPort(portName, out string error_msg);

		foreach (var data in array)
		{
			var solviraDevice = SolviraDevices.Get(data.vid, data.pid, true);

			if (solviraDevice != null)
			{
				s_scanResult.Add(portName, data.deviceID, data.vid, data.pid, solviraDevice.name, data.props, solviraDevice.version);
			}

			WriteLine(" - Port scanned: " + portName);
			WriteLine("     - Port: " + portName + ", DeviceID: " + data.deviceID + ", VID: " + data.vid + ", PID: " + data.pid);
			WriteLine("     - Solvira device: " + (solviraDevice?.name ?? "unknown") + " version : " + (solviraDevice?.version ?? "unknown"));
			WriteLine("     - Error : " + error_msg);

			BlankSpace();
		}
	}

	/// <summary>
	/// Non-admins only get the issues listed and errorDetected set. For admins without
	/// -autoConfiguration in a verbose run, the issues are listed and the answer to one prompt
	/// overwrites arg_autoConfiguration for the rest of the run; silent runs without the flag
	/// change nothing. Every successful change sets rebootRequired.
	/// </summary>
	private static void AutoConfiguration()
	{
		bool configIssue_PortIndex = s_scanResult.ConfigurationIssue_PortIndex();
		bool motionVRConfigIssue = s_scanResult.ConfigurationIssue_MotionVR(out bool latencyTimer, out bool baudRate, out bool stopBits, out bool rts);

		if (configIssue_PortIndex || motionVRConfigIssue)
		{
            if (isAdmin)
			{
				if (!arg_autoConfiguration && verbose)
				{
					if(latencyTimer)
					{
						WriteLine("Latency issue detected");
					}
					if(baudRate)
					{
                        WriteLine("BaudRate issue detected");
					}
					if (stopBits)
					{
                        WriteLine("StopBits issue detected");
                    }
					if (rts)
					{
						WriteLine("RTS issue detected");
					}


                    arg_autoConfiguration = Ask("Configuration issue detected!\nWould you like to configure to COM ports ?");
				}

				if (configIssue_PortIndex && arg_autoConfiguration)
				{
					WriteLine("Auto configure COM port indexes");
					foreach(var newAssignation in s_scanResult.GetPortIndexNewAssignations())
					{
						// Each pair is a device ID and its new port name; the friendly name swaps
						// the old port text for the new one, e.g. "(COM7)" becomes "(COM3)", and
						// the result is updated so later steps and the output use the new name.
						var result = s_scanResult.results.Find(x => x.deviceID == newAssignation.Item1);
						if(result != null)
						{
							if(COMPortManagement.SetCOMPort(newAssignation.Item1, newAssignation.Item2))
							{
								COMPortManagement.SetFriendlyName(newAssignation.Item1, COMPortManagement.GetFriendlyName(newAssignation.Item1).Replace(result.portName, newAssignation.Item2));
                                result.portName = newAssignation.Item2;
								WriteLine(" - COM port index of " + newAssignation.Item1 + " set to " + newAssignation.Item2 + ".");

								WriteLine("Configuration changed! A reboot is required.");
								s_output.rebootRequired = true;
							}
						}
					}
				}

				if(s_output.rebootRequired)
				{
					// Runs whenever a reboot is pending, including one carried over by
					// -rebootRequired, before the MotionVR settings are applied.
					COMPortManagement.RefreshDeviceList();
				}

				if (motionVRConfigIssue && arg_autoConfiguration)
				{
					// Only the first MotionVR result is configured; latency and RTS are set by
					// device ID, baud rate and stop bits by port name.
					string dataPortName  = s_scanResult.results.Find(x => x.solviraDeviceName == "MotionVR")?.portName;
					string dataDeviceID  = s_scanResult.results.Find(x => x.solviraDeviceName == "MotionVR")?.deviceID;

					if(dataPortName != null && dataDeviceID != null)
					{
						WriteLine("Auto configure COM port data (" + dataPortName + ")");
						if(latencyTimer && COMPortManagement.SetLatencyTimer(dataDeviceID, 1))
						{
							WriteLine(" - MotionVR COM port LatencyTimer set to 1.");

							WriteLine("Configuration changed! A reboot is required.");
							s_output.rebootRequired = true;
						}

						if (baudRate && COMPortManagement.SetBaudRate(dataPortName, 19200))
						{
							WriteLine(" - MotionVR COM port BaudRate set to 19200.");

							WriteLine("Configuration changed! A reboot is required.");
							s_output.rebootRequired = true;
						}

						if (stopBits && COMPortManagement.SetStopBits(dataPortName, 2))
						{
							WriteLine(" - MotionVR COM port StopBits set to 2.");

							WriteLine("Configuration changed! A reboot is required.");
							s_output.rebootRequired = true;
						}

						if (rts && COMPortManagement.SetRTSEnabled(dataDeviceID, true))
						{
							WriteLine(" - MotionVR COM port RTS set to true.");

							WriteLine("Configuration changed! A reboot is required.");
							s_output.rebootRequired = true;
						}
					}
				}
			}
			else
			{
				if (configIssue_PortIndex)
				{
					WriteLine("Configuration issue detected (port indexes)");
				}
				if (motionVRConfigIssue)
				{
					WriteLine("Configuration issue detected (MotionVR configuration)");
				}
				s_output.errorDetected = true;
			}
		}
		else
		{
			WriteLine("No configuration issue detected.");
		}
		
		BlankSpace();
	}
	
	/// <summary>
	/// Checks only devices whose table entry lists drivers. The installed driver counts as correct
	/// when its manufacturer, description or service equals the same field of any listed driver, so
	/// one matching field is enough.
	/// </summary>
	private static void GetDrivers()
	{
		bool driverIssue = false;

		foreach (var result in s_scanResult.results)
		{
			SolviraDevices.SolviraDevicesList.SolviraDevice? solviraDevice = SolviraDevices.Get(result.vid, result.pid, true);
			SolviraDevices.DriverInfo[]? drivers = solviraDevice?.driverInfos;

			if (drivers != null && drivers.Length > 0)
			{
				SolviraDevices.DriverInfo driver = new SolviraDevices.DriverInfo()
				{
					manufacturer = (string)result.props["Manufacturer"].Value,
					description = (string)result.props["Description"].Value,
					service = (string)result.props["Service"].Value
				};

				bool is_driver_correct = drivers.Length == 0;

				foreach (var d in drivers)
				{
					if (d.manufacturer == driver.manufacturer || d.description == driver.description || d.service == driver.service)
					{
						is_driver_correct = true;
						break;
					}
				}

				driverIssue |= !is_driver_correct;
				if (!is_driver_correct)
				{
					WriteLine("Invalid driver detected for " + result.solviraDeviceName + " (" + driver.ToString() + ")");
					if (isAdmin)
					{
						InstallDriver(solviraDevice);
					}
					else
					{
						s_output.errorDetected = true;
					}
				}
			}
		}

		if (!driverIssue)
		{
            WriteLine("No driver issue detected");
        }

		BlankSpace();
    }

	/// <summary>
	/// Gives up with a message when the device, its driverPath or the file is missing. With force
	/// or -autoConfiguration it installs without asking, and silent runs decline otherwise. An .exe
	/// is launched directly, while an .inf goes through a generated batch file calling pnputil.
	/// Exit code 0 sets restartRequired, which makes Main rerun itself; exceptions are only logged.
	/// </summary>
	private static void InstallDriver(SolviraDevices.SolviraDevicesList.SolviraDevice? solviraDevice, bool force = false)
	{
		WriteLine("Trying to install a driver for " + (solviraDevice?.name ?? "null"));
		if(solviraDevice?.driverPath == null)
		{
			WriteLine("Error : no driver path created for " + (solviraDevice?.name ?? "null"));	
		}
		else
		{
            var driverFile = new FileInfo(solviraDevice.driverPath);
            if (!driverFile.Exists)
            {
                WriteLine("Error : no driver exists for " + (solviraDevice?.name ?? "null"));
            }
            else
            {
                if (Ask("Would you like to install the driver (" + driverFile.Name + ") ?", arg_autoConfiguration || force, !verbose))
                {
                    WriteLine("Installing driver...");
                    try
                    {
                        Process? process = null;

                        // If exe file
                        if (driverFile.Extension.Contains("exe"))
                        {
							process = Process.Start(driverFile.FullName);
                        }
                        // If inf file
                        else if (driverFile.Extension.Contains("inf"))
                        {
							// We must use :
							// 		pnputil.exe -i -a ./file.inf
							// or
							//		pnputil.exe -add-driver -install ./file.inf

							// Create the batch file
							var batchFile = new FileInfo("./drivers/pnputil.bat");
							// Silent runs add "@echo off" so the batch file does not echo its
							// command.
							string text = verbose ? "pnputil -i -a \"" + driverFile.FullName + "\"" : "@echo off\npnputil -i -a \"" + driverFile.FullName + "\"";
							File.WriteAllText(batchFile.FullName, text);
							WriteLine(text);

							process = new Process();
							process.StartInfo.FileName = batchFile.FullName;
							process.StartInfo.CreateNoWindow = true;
							process.StartInfo.UseShellExecute = false;
							process.StartInfo.RedirectStandardOutput = true;
							process.StartInfo.RedirectStandardError = true;
							process.Start();
                        }
						else
						{
							WriteLine("Invalid driver file: " + driverFile.FullName);
						}


						if(process != null)
						{
							// Polls every 100 ms until the installer exits, so ExitCode is only
							// read afterwards.
							while (!process.HasExited)
							{
								Thread.Sleep(100);
							}

							int exit_code = process.ExitCode;
							if (exit_code == 0)
							{
								WriteLine("Driver installation done ("+ exit_code + ")");
                                s_output.restartRequired = true;
							}
							else
							{
								WriteLine("Can't install the driver. Error code " + exit_code);
							}
						}
                    }
                    catch (Exception ex)
                    {
                        WriteLine("Can't install the driver: " + ex.Message);
                    }
                }
            }
        }
    }

	/// <summary>
	/// Called only for admins. Without -renameSerialDevice, verbose runs ask once, and only if some
	/// device's friendly name lacks a leading '['. Renaming happens when -autoConfiguration and
	/// -renameSerialDevice are both set or the user agreed.
	/// </summary>
	private static void RenameSerialDevice()
	{
		bool renameSerialDevice = false;
		if (!arg_renameSerialDevice && verbose)
		{
			bool missing = false;
			foreach(var result in s_scanResult.results)
			{
				missing |= !COMPortManagement.GetFriendlyName(result.deviceID).StartsWith('[');
			}

			renameSerialDevice = missing && Ask("Would you like to rename solvira device COM ports ?");
		}

		if((arg_autoConfiguration && arg_renameSerialDevice) || renameSerialDevice)
		{
			foreach (ScanResult.Result result in s_scanResult.results)
			{
				string name        = COMPortManagement.GetFriendlyName(result.deviceID);
				// A MotionVR device gets "[MotionVR] " prepended, e.g. "[MotionVR] USB Serial Port
				// (COM3)"; a name already starting with that exact tag is left alone.
				string solviraID = "[" + result.solviraDeviceName + "] ";

				if(!name.StartsWith(solviraID))
				{
					if (COMPortManagement.SetFriendlyName(result.deviceID, solviraID + name))
					{
						WriteLine("Device " + result.solviraDeviceName + " renamed to " + solviraID + name + " on port " + result.portName);
					}
				}
				else
				{
					WriteLine("Device " + result.solviraDeviceName + " already renamed to " + name + " on port " + result.portName);
				}
			}
		}

		BlankSpace();
	}


	public static void WriteLine(string message)
	{
		if(verbose)
		{
			Console.WriteLine(message);
		}
	}

	public static void BlankSpace()
	{
		if (verbose)
		{
			Console.WriteLine("");
		}
	}

	private static void Pause()
	{
		if (verbose)
		{
			Console.ReadKey(true);
		}
	}

	/// <summary>
	/// autoYes wins over autoNo. Any reply starting with y or Y is yes, and an empty line or end of
	/// input is no.
	/// </summary>
	private static bool Ask(string message, bool autoYes = false, bool autoNo = false)
	{
		if(autoYes)
		{
			return true;
		}

		if(autoNo)
		{
			return false;
		}
		
		Console.Write(message + " (Y/N): ");
		string? reponse = Console.ReadLine();
		return reponse != null && reponse.Length > 0 && reponse.ToUpper()[0] == 'Y';
	}

	/// <summary>
	/// MotionVR ports get device-specific settings and a test run after opening; other ports are
	/// only opened and closed. Returns false when opening fails or when discarding the buffers or
	/// closing throws.
	/// </summary>
	private static async Task<bool> ConnectAndTestPort(string portName, string deviceName)
	{
		WriteLine(" - Trying to get serial port...");
		SerialPort serialPort;

		if(deviceName == "MotionVR")
		{
			serialPort = Device_MotionVR.GetSerialPort(portName);
		}
		else
		{
			serialPort = COMPortManagement.GetDefaultSerialPort(portName);
		}

		WriteLine(" - Trying to open serial port...");
		try
		{
			serialPort.Open();
			WriteLine(" - Serial port " + portName + " opened");
		}
		catch (Exception ex)
		{
			WriteLine(" - Can't open serial port " + portName + ": " + ex.Message);
			return false;
		}

		if(deviceName == "MotionVR")
		{
			await Device_MotionVR.RunTest(serialPort);
		}
		

        try
		{
			serialPort.DiscardInBuffer();
			serialPort.DiscardOutBuffer();

			serialPort.Close();
		}
		catch (Exception ex)
		{
			WriteLine(" - Can't open serial port " + portName + ": " + ex.Message);
			return false;
		}

        return true;
	}

	/// <summary>
	/// True when at least one process has this name; any failure in the lookup counts as not
	/// running.
	/// </summary>
	private static bool SearchForRunningSoftware(string processName)
	{
		try
		{
			var processes = Process.GetProcessesByName(processName);

			if (processes.Length > 0)
			{
				return true;
			}
		}
		catch (Exception)
		{
		}

		return false;
	}
}
