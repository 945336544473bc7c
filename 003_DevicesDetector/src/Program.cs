/*
 * Detects which force plate and dynamic motion platform are attached and prints the result as one
 * JSON line on the console. Main reads the flags, then StartResearchThreads starts four background
 * searches. The KForce search runs a name handshake on each serial port, two searches only try to
 * open one fixed COM port each, and one looks for a running process. Each search writes into a
 * State field of the shared Program instance, which the main thread polls every 500 ms for up to 5
 * seconds. GetDevices then maps the five states to a device pair through IsState patterns.
 */
using System;
using System.Threading;
using System.Diagnostics;
using System.IO.Ports;
using System.Collections.Generic;
using System.Linq;

namespace DevicesDetector
{
    class Program
    {
        /// <summary>
        /// Serial settings for one port, turned into a configured but unopened SerialPort by
        /// GetSerialPort.
        /// </summary>
        public class SerialPortData
        {
            public int BaudRate;
            public int DataBits;
            public Parity Parity;
            public StopBits StopBits;
            public bool RtsEnable;
            public Handshake Handshake;
            public bool DtrEnable;
            /// <summary>
            /// -1 means no port; GetSerialPort returns null for it.
            /// </summary>
            public int PortIndex = -1;

            /// <summary>
            /// Defaults are 9600 baud, 8 data bits, no parity, one stop bit, with RTS, DTR and
            /// handshake off; the MotionVR+ probe uses exactly these.
            /// </summary>
            public SerialPortData(int portIndex, int baudRate = 9600, int dataBits = 8, Parity parity = Parity.None, StopBits stopBits = StopBits.One, bool rtsEnable = false, Handshake handshake = Handshake.None, bool dtrEnable = false)
            {
                this.PortIndex = portIndex;
                this.BaudRate = baudRate;
                this.DataBits = dataBits;
                this.Parity = parity;
                this.StopBits = stopBits;
                this.RtsEnable = rtsEnable;
                this.Handshake = handshake;
                this.DtrEnable = dtrEnable;
            }

            public SerialPort GetSerialPort()
            {
                if (this.PortIndex == -1)
                {
                    return null;
                }

                // Ports below 10 are named COMn and higher ones use the Windows device path form,
                // so index 12 gives \\.\COM12 while index 8 gives COM8.
                return new SerialPort((this.PortIndex < 10 ? "COM" : @"\\.\COM") + this.PortIndex)
                {
                    BaudRate = this.BaudRate,
                    DataBits = this.DataBits,
                    Parity = this.Parity,
                    StopBits = this.StopBits,
                    RtsEnable = this.RtsEnable,
                    Handshake = this.Handshake,
                    DtrEnable = this.DtrEnable
                };
            }
        }

        /// <summary>
        /// Searching is the zero value, so every State field below starts as Searching before any
        /// search writes it; Any is used only as a wildcard in IsState.
        /// </summary>
        public enum State { Searching, NotFound, Found, Any }
        /// <summary>
        /// NONE is -1, so the other members number from 0; the member names are lowercased in the
        /// JSON output.
        /// </summary>
        public enum ForcePlateDevice { NONE = -1, KFORCE_PLATES, MOTIONVR_PLATES, AMTI_PLATE, KFORCE_PLATES_V3 }
        public enum DynamicPlatformDevice { NONE = -1, MOTIONVR, MOTIONVRPLUS, MOTIONSYSTEM }

        /// <summary>
        /// Set to Found by probe callbacks on KForce probe threads and to NotFound by
        /// SearchForKForces, while the main thread reads both.
        /// </summary>
        private State _leftKForcePlateState, _rightKForcePlateState;
        /// <summary>
        /// Starts at 0, is set to -1 when the KForce search begins, and is replaced by the highest
        /// reported major version only when both plates are found.
        /// </summary>
        private int _KForcePlate_majorVersion;

        private State _motionVRPlatformState;

        private State _motionVRPlusActuatorState;

        private State _motionSystemPlatformState;

        /// <summary>
        /// Ports whose names end in COM1, COM2, COM8 or COM9 are skipped by the KForce search; 8
        /// and 9 are also the MotionVR and MotionVR+ port indexes below.
        /// </summary>
        private int[] _blackListForKForcePlates = new int[] { 1, 2, 8, 9 };
        private int _motionVRPortIndex = 8;
        private Thread _kForcePlatesResearchThread, _motionVRResearchThread, _motionVRPlusResearchThread, _motionSystemResearchThread;
        private int _motionVRPlusPortIndex = 9;

        /// <summary>
        /// Static so the nested KForceResearchThread can read it; both -d and -v set it.
        /// </summary>
        private static bool _debugMode = false;

        /// <summary>
        /// Arguments are checked in order and unknown ones are ignored; -help prints the flag list
        /// and exits before any search, even after -d.
        /// </summary>
        static void Main(string[] args)
        {
            foreach (var arg in args)
            {
                if (arg == "-d")
                {
                    _debugMode = true;
                }

                if (arg == "-v")
                {
                    _debugMode = true;
                }

                if (arg == "-help")
                {
                    Help();
                    return;
                }
            }

            // StartResearchThreads blocks the main thread until the search ends and the JSON line
            // is printed.
            Program program = new Program();
            program.StartResearchThreads();
        }

        private static void Help()
        {
            Console.WriteLine("-d\tDebug mode");
            Console.WriteLine("-v\tVerbose");
        }

        /// <summary>
        /// Every probe started in any pass of SearchForKForces stays here, so a port already probed
        /// is never probed again during the run.
        /// </summary>
        private List<KForceResearchThread?> _kForceThreadsStarted = new List<KForceResearchThread?>();
        /// <summary>
        /// Probes one serial port on its own thread. It stops any data flow, asks for the device
        /// name and reads until a plate name matches. On a match it reads the firmware version and
        /// reports it through the left or right callback.
        /// </summary>
        public class KForceResearchThread
        {
            public enum MatchCode { Invalid = -1, Searching, LeftPlatformFound, RightPlatformFound }


            /// <summary>
            /// One-byte commands. START_DATAFLOW and KEEP_AWAKEN share 0x11, and only
            /// STOP_DATAFLOW, GET_NAME and GET_FIRMWAREVERSION are sent here.
            /// </summary>
            public enum StaticVRByteCode
            {
                GET_NAME = 0x08,
                GET_FIRMWAREVERSION = 0x09,
                STOP_DATAFLOW = 0x10,
                START_DATAFLOW = 0x11,
                KEEP_AWAKEN = 0x11,
                SET_HIGH_FREQUENCY = 0x46,
                START_SOLVIRA_PROTOCOL = 0x56,
            }

            /// <summary>
            /// Names a plate sends back after GET_NAME; NameMatch looks for them in the received
            /// text.
            /// </summary>
            public const string KFORCEPlateL = "KFORCEPlateL";
            public const string KFORCEPlateR = "KFORCEPlateR";

            private string _portName;
            private Thread? _thread;
            private string? _receivedName, _receivedVersion;
            private SerialPort? _serialPort;
            /// <summary>
            /// Both callbacks get the parsed major firmware version, or -1 when it could not be
            /// read.
            /// </summary>
            private Action<int> _callbackLeftPlatformFound;

            private Action<int> _callbackRightPlatformFound;

            public KForceResearchThread(string portName, Action<int> callbackLeftPlatformFound, Action<int> callbackRightPlatformFound)
            {
                this._portName = portName;
                this._receivedName = "";
                this._receivedVersion = "";
                this._callbackLeftPlatformFound = callbackLeftPlatformFound;
                this._callbackRightPlatformFound = callbackRightPlatformFound;
            }

            /// <summary>
            /// The read loops in Thread check _thread on every pass and throw once it is null or no
            /// longer alive.
            /// </summary>
            public void Start()
            {
                this._thread = new Thread(Thread);
                this._thread.Start();
            }

            /// <summary>
            /// A failure while opening or reading the name ends the probe with no callback. A
            /// failure while reading the firmware still reports the plate, with version -1.
            /// </summary>
            private void Thread()
            {
                Stopwatch sw = new Stopwatch();

                if (_debugMode)
                {
                    Console.WriteLine("[KFORCE] Open KForce thread on port " + this._portName);
                }

                int majorVersion = -1;
                MatchCode matchCode = MatchCode.Searching;
                try
                {
                    // 9600 baud 8N1 with 2 s timeouts and DTR on.
                    this._serialPort = new SerialPort(this._portName);
                    this._serialPort.BaudRate = 9600;
                    this._serialPort.Parity = Parity.None;
                    this._serialPort.DataBits = 8;
                    this._serialPort.StopBits = StopBits.One;
                    this._serialPort.ReadTimeout = 2000;
                    this._serialPort.WriteTimeout = 2000;
                    this._serialPort.DtrEnable = true;
                    this._serialPort.Open();
                    if (_debugMode) { Console.WriteLine("[KFORCE] SerialPort opened on port " + this._portName); }

                    // Buffers are cleared, data flow is stopped, and after 10 ms any leftover
                    // bytes are read and dropped. This keeps bytes the plate may still be
                    // streaming out of the reply to GET_NAME.
                    this._serialPort.DiscardInBuffer();
                    this._serialPort.DiscardOutBuffer();
                    KForceResearchThread.SendMessageToPort(_serialPort, StaticVRByteCode.STOP_DATAFLOW);
                    System.Threading.Thread.Sleep(10);
                    if (_serialPort != null)
                    {
                        this._serialPort.ReadExisting();
                    }
                    
                    if (_debugMode) { Console.WriteLine("[KFORCE] SerialPort " + this._portName + " cleared"); }

                    KForceResearchThread.SendMessageToPort(_serialPort, StaticVRByteCode.GET_NAME);
                    // Reset so NameMatch sees only the reply to this GET_NAME.
                    this._receivedName = "";
                    sw.Start();

                    // Loops while NameMatch returns Searching. It ends on
                    // Invalid, LeftPlatformFound or RightPlatformFound, or by an exception after 5
                    // seconds. Bytes are read one at a time, so the match is checked again after
                    // every character.
                    while ((matchCode = this.NameMatch()) == MatchCode.Searching)
                    {
                        // When no byte is waiting, the loop goes straight to the closed-port,
                        // thread and 5-second checks and then calls NameMatch again.
                        if (_serialPort != null && _serialPort.IsOpen)
                        {
                            if (_serialPort.BytesToRead > 0)
                            {
                                // Each byte becomes one character, so NameMatch can rule on the
                                // text after every byte.
                                this._receivedName += ((char)_serialPort.ReadByte()).ToString();
                            }
                        }
                        else
                        {
                            throw new Exception("Closed serial port");
                        }

                        if (this._thread == null || !this._thread.IsAlive)
                        {
                            throw new Exception("Thread closed");
                        }

                        if (sw.Elapsed.TotalSeconds > 5)
                        {
                            throw new TimeoutException();
                        }
                    }
                    sw.Stop();

                    if (_debugMode) { Console.WriteLine("[KFORCE] SerialPort " + this._portName + " name: " + this._receivedName); }
                }
                catch (Exception e)
                {
                    // The port is closed and the probe ends without a callback, so the plate state
                    // it would have set stays untouched.
                    if (_debugMode) { Console.WriteLine("[KFORCE] Exception catched on port " + this._portName + ": " + e.Message); }

                    if (_serialPort != null && _serialPort.IsOpen)
                    {
                        this._serialPort.Close();
                    }

                    this._thread = null;
                    return;
                }

                // The firmware exchange runs only after a plate name matched.
                if (matchCode == MatchCode.LeftPlatformFound || matchCode == MatchCode.RightPlatformFound)
                {
                    try
                    {
                        if (_debugMode) { Console.WriteLine("[KFORCE] SerialPort " + this._portName + " asked for firmware version."); }
                        KForceResearchThread.SendMessageToPort(_serialPort, StaticVRByteCode.GET_FIRMWAREVERSION);
                        this._receivedVersion = "";
                        sw.Restart();

                        // Exactly 16 characters are read; anything after them is left unread.
                        while (this._receivedVersion.Length < 16)
                        {
                            if (_serialPort != null && _serialPort.IsOpen)
                            {
                                if (_serialPort.BytesToRead > 0)
                                {
                                    this._receivedVersion += ((char)_serialPort.ReadByte()).ToString();
                                }
                            }
                            else
                            {
                                throw new Exception("Closed serial port");
                            }

                            if (this._thread == null || !this._thread.IsAlive)
                            {
                                throw new Exception("Thread closed");
                            }

                            if (sw.Elapsed.TotalSeconds > 5)
                            {
                                throw new TimeoutException();
                            }
                        }

                        if (_debugMode) { Console.WriteLine("[KFORCE] SerialPort " + this._portName + " firmware: " + this._receivedVersion); }

                        sw.Stop();

                        // Characters 11 to 15 of the 16-character reply are split on dots and the
                        // first part is the major version. If they were "3.1.2", split gives 3, 1
                        // and 2 and majorVersion becomes 3. Split returns at least one element,
                        // and a non-numeric part gives -1.
                        var split = this._receivedVersion.Substring(11, 5).Split('.').ToList();
                        if (split.Count > 0)
                        {
                            if (!int.TryParse(split[0], out majorVersion))
                            {
                                majorVersion = -1;
                            }

                            if (_debugMode) { Console.WriteLine("[KFORCE] SerialPort " + this._portName + " firmware major version: " + majorVersion.ToString()); }
                        }

                        // Wrapped on its own so a failing Close is only logged and the parsed
                        // version is kept.
                        try
                        {
                            if (_serialPort != null && _serialPort.IsOpen)
                            {
                                this._serialPort.Close();
                            }
                            if (_debugMode) { Console.WriteLine("[KFORCE] SerialPort " + this._portName + " closed."); }
                        }
                        catch (Exception e)
                        {
                            if (_debugMode) { Console.WriteLine("[KFORCE] [ERROR] >> SerialPort " + e); }
                        }
                    }
                    catch (Exception e)
                    {
                        if (_debugMode) { Console.WriteLine("[KFORCE] Exception catched on port " + this._portName + ": " + e.Message); }

                        if (_serialPort != null && _serialPort.IsOpen)
                        {
                            this._serialPort.Close();
                        }

                        // The platform is still reported below, but with an unknown version.
                        majorVersion = -1;
                    }
                }

                // Cleared before the callback in every case that reaches here.
                this._thread = null;
                switch (matchCode)
                {
                    case MatchCode.LeftPlatformFound:
                        if (_debugMode) { Console.WriteLine("[KFORCE] Left platform found on port " + this._portName); }
                        this._callbackLeftPlatformFound.Invoke(majorVersion);
                        break;
                    case MatchCode.RightPlatformFound:
                        if (_debugMode) { Console.WriteLine("[KFORCE] Right platform found on port " + this._portName); }
                        this._callbackRightPlatformFound.Invoke(majorVersion);
                        break;
                    // Invalid reaches this branch; no callback runs, so this port neither sets nor
                    // clears a plate state.
                    default:
                        // ERROR
                        if (_debugMode) { Console.WriteLine("[KFORCE] Invalid platform name on port " + this._portName + " (" + _receivedName + ")"); }
                        break;
                }
            }

            /// <summary>
            /// Sends a single command byte, and sends nothing when the port is null or closed.
            /// </summary>
            static void SendMessageToPort(SerialPort? serialPort, StaticVRByteCode message)
            {
                var bytes = new byte[] { (byte)message };
                if (serialPort != null && serialPort.IsOpen)
                {
                    serialPort.Write(bytes, 0, 1);
                }
            }

            /// <summary>
            /// Over 50 characters is Invalid. Otherwise, text holding a full plate name gives Left
            /// or Right, checking left first. Text that is itself part of either name keeps
            /// searching, and anything else is Invalid. So "KFORCEPl" keeps searching,
            /// "KFORCEPlateR" gives Right, and "xKFORCE" is Invalid at once because one stray
            /// leading byte fits neither name. Null text is Invalid.
            /// </summary>
            public MatchCode NameMatch()
            {
                if (this._receivedName != null)
                {
                    if (this._receivedName.Length > 50)
                    {
                        return MatchCode.Invalid;
                    }
                    else if (this._receivedName.Contains(KForceResearchThread.KFORCEPlateL))
                    {
                        return MatchCode.LeftPlatformFound;
                    }
                    else if (this._receivedName.Contains(KForceResearchThread.KFORCEPlateR))
                    {
                        return MatchCode.RightPlatformFound;
                    }
                    else if (KFORCEPlateL.Contains(this._receivedName) || KFORCEPlateR.Contains(this._receivedName))
                    {
                        return MatchCode.Searching;
                    }
                }

                return MatchCode.Invalid;
            }

            public string GetPortName()
            {
                return this._portName;
            }

            /// <summary>
            /// Aborts the probe thread if one is set, then drops the reference.
            /// </summary>
            public void StopThread()
            {
                if (this._thread != null)
                {
                    this._thread.Abort();
                }
                this._thread = null;
            }
        }

        /// <summary>
        /// Launches the four searches, waits for an outcome, logs the states in debug mode and
        /// always prints the JSON line.
        /// </summary>
        void StartResearchThreads()
        {
            if (_debugMode)
            {
                Console.WriteLine("Start research");
            }

            // The lambdas pass the Program fields by ref, so each search writes straight into the
            // fields that the poll loop and GetDevices read.
            this._kForcePlatesResearchThread = new Thread(() => SearchForKForces(this._blackListForKForcePlates, ref this._leftKForcePlateState, ref this._rightKForcePlateState, ref this._KForcePlate_majorVersion));

            // The MotionVR port uses 19200 baud, 8 data bits, no parity, two stop bits, and RTS
            // and DTR on.
            this._motionVRResearchThread = new Thread(() => SearchForDeviceOnPort(new SerialPortData(this._motionVRPortIndex, 19200, 8, Parity.None, StopBits.Two, true, Handshake.None, true), ref this._motionVRPlatformState, "[MotionVR] "));
            this._motionVRPlusResearchThread = new Thread(() => SearchForDeviceOnPort(new SerialPortData(this._motionVRPlusPortIndex), ref this._motionVRPlusActuatorState, "[MotionVR+] "));
            // The motion system counts as present only if a process with this name is running.
            this._motionSystemResearchThread = new Thread(() => SearchForRunningSoftware("ForceSeatPM", ref this._motionSystemPlatformState, "[MotioSystem] "));

            this._kForcePlatesResearchThread.Start();
            this._motionVRResearchThread.Start();
            this._motionVRPlusResearchThread.Start();
            this._motionSystemResearchThread.Start();

            Stopwatch sw = new Stopwatch();
            sw.Start();

            // Polls every 500 ms and stops after 5 seconds, when no state is still Searching, or
            // as soon as an AllDeviceDetected pattern matches.
            while (sw.Elapsed.TotalSeconds < 5 && !AllThreadEnded() && !AllDeviceDetected())
            {
                Thread.Sleep(500);
            }
            if (_debugMode)
            {
                Console.WriteLine("End of research");
            }

            if (_debugMode)
            {
                Console.WriteLine("  LeftKForcePlateState = " + _leftKForcePlateState);
            }

            if (_debugMode)
            {
                Console.WriteLine("  RightKForcePlateState = " + _rightKForcePlateState);
            }

            // The version is printed only when positive, so the -1 and 0 values are left out.
            if (_debugMode && this._KForcePlate_majorVersion > 0)
            {
                Console.WriteLine("  KForcePlateVersion = " + this._KForcePlate_majorVersion);
            }

            if (_debugMode)
            {
                Console.WriteLine("  MotionVRPlatformState = " + _motionVRPlatformState);
            }

            if (_debugMode)
            {
                Console.WriteLine("  MotionVRPlusActuatorState = " + _motionVRPlusActuatorState);
            }

            if (_debugMode)
            {
                Console.WriteLine("  MotionSystemPlatformState = " + _motionSystemPlatformState);
            }

            (ForcePlateDevice forcePlateDevice, DynamicPlatformDevice dynamicPlatformDevice) = GetDevices();


            // Printed whether or not debug mode is on, for example {"devices": {"forcePlate":
            // "kforce_plates_v3","dynamicPlatform": "none"}}.
            Console.WriteLine("{\"devices\": {\"forcePlate\": \"" + forcePlateDevice.ToString().ToLowerInvariant() + "\",\"dynamicPlatform\": \"" + dynamicPlatformDevice.ToString().ToLowerInvariant() + "\"}}");
        }

        /// <summary>
        /// Patterns are tried in order and the first match wins; IsState takes MotionSystem,
        /// MotionVR, MotionVR+, left plate and right plate. MotionVR+ Found wins over MotionVR
        /// Found. MotionSystem needs both MotionVR ports NotFound, and KForce needs all three
        /// platforms NotFound with both plates Found. Any other mix, including states still
        /// Searching when the 5 seconds run out, gives NONE for both.
        /// </summary>
        private (ForcePlateDevice, DynamicPlatformDevice) GetDevices()
        {
            if (IsState(State.Found, State.NotFound, State.NotFound, State.Any, State.Any)) // On MotionSystem
            {
                return (ForcePlateDevice.MOTIONVR_PLATES, DynamicPlatformDevice.MOTIONSYSTEM);

            }
            else if (IsState(State.Any, State.Any, State.Found, State.Any, State.Any)) // On MotionVR+
            {
                return (ForcePlateDevice.MOTIONVR_PLATES, DynamicPlatformDevice.MOTIONVRPLUS);
            }
            else if (IsState(State.Any, State.Found, State.NotFound, State.Any, State.Any)) // On MotionVR
            {
                return (ForcePlateDevice.MOTIONVR_PLATES, DynamicPlatformDevice.MOTIONVR);

            }
            else if (IsState(State.NotFound, State.NotFound, State.NotFound, State.Found, State.Found)) // On KForce
            {
                // Major version 3 selects the V3 plates; any other value, including -1, gives
                // KFORCE_PLATES.
                if (this._KForcePlate_majorVersion == 3)
                {
                    return (ForcePlateDevice.KFORCE_PLATES_V3, DynamicPlatformDevice.NONE);
                }
                return (ForcePlateDevice.KFORCE_PLATES, DynamicPlatformDevice.NONE);
            }
            else
            {
                return (ForcePlateDevice.NONE, DynamicPlatformDevice.NONE);
            }
        }

        /// <summary>
        /// Runs passes for up to 3 seconds while either plate is still Searching. Each pass lists
        /// the ports, drops those on the blacklist and stops if fewer than two remain, because each
        /// plate needs its own port. It then starts a probe on each port not probed yet and returns
        /// early once both plates are Found.
        /// </summary>
        private void SearchForKForces(int[] blackListedPortIndexes, ref State leftDeviceState, ref State rightDeviceState, ref int majorFirmwareVersion)
        {
            bool oneDetected = false;
            int localMajorFirmwareVersion = -1;
            // This ref points at _KForcePlate_majorVersion, so the shared version reads -1 for the
            // whole search.
            majorFirmwareVersion = -1;
            if (_debugMode) { Console.WriteLine("[KFORCE] Start searching for KForces"); }
            leftDeviceState = State.Searching;
            rightDeviceState = State.Searching;

            Stopwatch sw = new Stopwatch();
            sw.Start();
            while (sw.Elapsed.TotalSeconds < 3 && (this._leftKForcePlateState == State.Searching || this._rightKForcePlateState == State.Searching))
            {
                var selectedPorts = SerialPort.GetPortNames().ToList();
                for (int i = selectedPorts.Count - 1; i >= 0; i--)
                {
                    // Matches on the name ending, so COM8 is removed while COM18 is kept, since it
                    // does not end in COM8.
                    if (blackListedPortIndexes.Any(blackListedPortIndex => selectedPorts[i]?.EndsWith("COM" + blackListedPortIndex) == true))
                    {
                        selectedPorts.RemoveAt(i);
                    }
                }

                // The loop is left here before any probe starts, so both plates end as NotFound.
                if (selectedPorts.Count < 2)
                {
                    break;
                }

                foreach (var port in selectedPorts)
                {
                    // Each port gets at most one probe thread across all passes of the loop,
                    // because started probes are kept in _kForceThreadsStarted.
                    if (this._kForceThreadsStarted.Find(x => x != null && x.GetPortName() == port) == null)
                    {
                        var kforceSearched = new KForceResearchThread(port,
                        (foundMajorFirmwareVersion) =>
                        {
                            this._leftKForcePlateState = State.Found;
                            // Keeps the highest version seen from either plate: left 2 and right 3
                            // give 3, and a -1 from a failed firmware read is replaced by the
                            // other plate's value.
                            localMajorFirmwareVersion = Math.Max(localMajorFirmwareVersion, foundMajorFirmwareVersion); // Return the higher version
                        },
                        (foundMajorFirmwareVersion) =>
                        {
                            this._rightKForcePlateState = State.Found;
                            localMajorFirmwareVersion = Math.Max(localMajorFirmwareVersion, foundMajorFirmwareVersion); // Return the higher version
                        });

                        this._kForceThreadsStarted.Add(kforceSearched);

                        kforceSearched.Start();
                        // Probe starts are spaced 100 ms apart.
                        System.Threading.Thread.Sleep(100);
                    }
                }

                if (this._leftKForcePlateState == State.Found && this._rightKForcePlateState == State.Found)
                {
                    if (_debugMode) { Console.WriteLine("[KFORCE] StaticVR found"); }
                    oneDetected = true;
                    majorFirmwareVersion = localMajorFirmwareVersion;
                    return;
                }
            }
            if (_debugMode) { Console.WriteLine("[KFORCE] Time out"); }

            // Reaching this point means both plates were not found in time, so both become
            // NotFound, even a side a probe already reported. Probe threads keep running, and a
            // later callback can still set a side to Found.
            if (!oneDetected)
            {
                leftDeviceState = State.NotFound;
                rightDeviceState = State.NotFound;
            }
        }

        /// <summary>
        /// True once no device state is still Searching.
        /// </summary>
        private bool AllThreadEnded()
        {
            return this._leftKForcePlateState != State.Searching && this._rightKForcePlateState != State.Searching && this._motionVRPlatformState != State.Searching && this._motionVRPlusActuatorState != State.Searching && this._motionSystemPlatformState != State.Searching;
        }

        /// <summary>
        /// Uses the same four patterns as GetDevices plus all-NotFound, so the poll loop can stop
        /// as soon as the outcome is fixed.
        /// </summary>
        private bool AllDeviceDetected()
        {
            return IsState(State.Found, State.NotFound, State.NotFound, State.Any, State.Any) ||
                IsState(State.Any, State.Any, State.Found, State.Any, State.Any) ||
                IsState(State.Any, State.Found, State.NotFound, State.Any, State.Any) ||
                IsState(State.NotFound, State.NotFound, State.NotFound, State.Found, State.Found) ||
                IsState(State.NotFound, State.NotFound, State.NotFound, State.NotFound, State.NotFound);
        }

        /// <summary>
        /// Parameters follow the MotionSystem, MotionVR, MotionVR+, left, right order, not the
        /// field declaration order; Any in a parameter matches every value of that field.
        /// </summary>
        private bool IsState(State motionSystemPlatformState, State motionVRPlatformState, State motionVRPlusActuatorState, State leftKForcePlateState, State rightKForcePlateState)
        {
            return (this._motionSystemPlatformState == motionSystemPlatformState || motionSystemPlatformState == State.Any) && (this._motionVRPlatformState == motionVRPlatformState || motionVRPlatformState == State.Any) && (this._motionVRPlusActuatorState == motionVRPlusActuatorState || motionVRPlusActuatorState == State.Any) && (this._leftKForcePlateState == leftKForcePlateState || leftKForcePlateState == State.Any) && (this._rightKForcePlateState == rightKForcePlateState || rightKForcePlateState == State.Any);
        }

        /// <summary>
        /// Found only means the port could be opened and closed; no data is exchanged. Any
        /// exception, such as a missing or busy port, gives NotFound.
        /// </summary>
        void SearchForDeviceOnPort(SerialPortData serialPortData, ref State deviceState, string debugHeader = "")
        {
            if (_debugMode) { Console.WriteLine(debugHeader + "Start searching for device on port " + serialPortData.PortIndex); }
            deviceState = State.Searching;

            try
            {
                var serialPort = serialPortData.GetSerialPort();

                serialPort.ReadTimeout = 2000;
                serialPort.WriteTimeout = 2000;
                serialPort.Open();

                if (serialPort != null && serialPort.IsOpen)
                {
                    serialPort.Close();


                    deviceState = State.Found;

                    if (_debugMode) { Console.WriteLine(debugHeader + "Device found on port " + serialPortData.PortIndex); }

                    return;
                }

            }
            catch (Exception)
            {
            }

            if (_debugMode) { Console.WriteLine(debugHeader + "No device on port " + serialPortData.PortIndex); }

            deviceState = State.NotFound;
        }

        /// <summary>
        /// Found if at least one process has this exact name; if the lookup throws, the result is
        /// NotFound.
        /// </summary>
        void SearchForRunningSoftware(string processName, ref State deviceState, string debugHeader = "")
        {
            if (_debugMode) { Console.WriteLine(debugHeader + "Start searching for process names " + processName); }
            deviceState = State.Searching;

            try
            {

                if (Process.GetProcessesByName(processName).Length != 0)
                {
                    deviceState = State.Found;

                    if (_debugMode) { Console.WriteLine(debugHeader + "Process " + processName + " found"); }

                    return;
                }
            }
            catch (Exception)
            {
            }

            if (_debugMode) { Console.WriteLine(debugHeader + "Process " + processName + " not found"); }

            deviceState = State.NotFound;
        }
    }
}
