// Stand-in for the serial devices that 003_DevicesDetector and 002_COMPortTool talk to: the left
// and right KFORCE force plates, the MotionVR and MotionVR+ motion platform serial lines, and the
// ForceSeatPM motion system program. Each device is a pseudo-terminal whose device end this
// program answers the way the programs' code shows the real device answers. It is started by
// stubs/devices/run, which presents the ports to the command and cleans up after it.
//
//   Devices serve --dir DIR [--log FILE] SPEC...   make the devices, write DIR/manifest, answer
//   Devices exec -- COMMAND...                     run COMMAND with modem-line ioctls accepted
//
// SPEC is KIND[:ARG][@PORT]...
//   plateL, plateR   force plate; ARG is the firmware: a major version N (reply field "N.0.0")
//                    or the 5-character version field itself (default 3)
//   motionvr         MotionVR serial line (default port COM8)
//   motionvrplus     MotionVR+ serial line (default port COM9)
//   forceseat        a running process named ForceSeatPM (no port)
// PORT is /dev/NAME for a port that SerialPort.GetPortNames lists (plates default to
// /dev/ttyUSB0, /dev/ttyUSB1, ...), or a bare NAME such as COM8 for a link in the working
// directory, which is what SerialPort("COM8") opens on Linux.
using System.Text;

namespace Devices;

internal static class Program
{
    private static int Main(string[] args)
    {
        try
        {
            return args.FirstOrDefault() switch
            {
                "serve" => Serve(args[1..]),
                "exec" => ModemLinesExec.Run(args.Length > 1 && args[1] == "--" ? args[2..] : args[1..]),
                _ => Usage(),
            };
        }
        catch (ArgumentException e)
        {
            Console.Error.WriteLine("devices: " + e.Message);
            return 2;
        }
    }

    private static int Usage()
    {
        Console.Error.WriteLine("usage: Devices serve --dir DIR [--log FILE] SPEC... | Devices exec -- COMMAND...");
        return 2;
    }

    private static int Serve(string[] args)
    {
        string? dir = null, logPath = null;
        List<string> specs = new();
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--dir" && i + 1 < args.Length) dir = args[++i];
            else if (args[i] == "--log" && i + 1 < args.Length) logPath = args[++i];
            else specs.Add(args[i]);
        }
        if (dir == null) return Usage();

        Log log = new(logPath);
        List<DeviceSpec> devices = DeviceSpec.ParseAll(specs);
        StringBuilder manifest = new();
        List<Thread> threads = new();

        foreach (DeviceSpec device in devices)
        {
            if (device.Kind == "forceseat")
            {
                manifest.Append("process ForceSeatPM\n");
                log.Write("forceseat: process ForceSeatPM");
                continue;
            }

            Pty pty = new();
            string where = string.Join(" ", device.Ports);
            foreach (string port in device.Ports)
            {
                manifest.Append(port.StartsWith("/dev/")
                    ? $"listed {port["/dev/".Length..]} {pty.SlavePath}\n"
                    : $"cwd {port} {pty.SlavePath}\n");
            }

            IDevice behaviour = device.Kind switch
            {
                "plateL" => new ForcePlate(ForcePlate.LeftName, device.Arg ?? "3", pty, log, $"plateL {where}"),
                "plateR" => new ForcePlate(ForcePlate.RightName, device.Arg ?? "3", pty, log, $"plateR {where}"),
                _ => new MotionLine(pty, log, $"{device.Kind} {where}"),
            };
            log.Write($"{device.Kind} {where}: ready on {pty.SlavePath}");
            Thread thread = new(() => Pump(pty, behaviour, log, device.Kind)) { IsBackground = true, Name = device.Kind };
            threads.Add(thread);
        }

        File.WriteAllText(Path.Combine(dir, "manifest"), manifest.ToString());
        threads.ForEach(t => t.Start());
        File.WriteAllText(Path.Combine(dir, "ready"), "");

        // The devices answer until the run script's namespace ends and takes this process with it.
        Thread.Sleep(Timeout.Infinite);
        return 0;
    }

    private static void Pump(Pty pty, IDevice device, Log log, string name)
    {
        byte[] buffer = new byte[4096];
        try
        {
            while (true)
            {
                int n = pty.Read(buffer);
                if (n == 0) { Thread.Sleep(10); continue; }
                device.Receive(buffer.AsSpan(0, n));
            }
        }
        catch (Exception e)
        {
            log.Write($"{name}: stopped: {e.Message}");
        }
    }
}

internal sealed record DeviceSpec(string Kind, string? Arg, List<string> Ports)
{
    private static readonly string[] Kinds = { "plateL", "plateR", "motionvr", "motionvrplus", "forceseat" };

    public static List<DeviceSpec> ParseAll(IEnumerable<string> specs)
    {
        List<DeviceSpec> result = new();
        foreach (string spec in specs)
        {
            string[] parts = spec.Split('@');
            string[] head = parts[0].Split(':', 2);
            string kind = head[0];
            if (!Kinds.Contains(kind)) throw new ArgumentException($"unknown device '{kind}' in '{spec}' (known: {string.Join(", ", Kinds)})");
            if (head.Length > 1 && !kind.StartsWith("plate")) throw new ArgumentException($"'{kind}' takes no ':' argument");
            List<string> ports = parts.Skip(1).ToList();
            if (kind == "forceseat" && ports.Count > 0) throw new ArgumentException("forceseat has no port");
            foreach (string port in ports)
            {
                string name = port.StartsWith("/dev/") ? port["/dev/".Length..] : port;
                if (name.Length == 0 || name.Contains('/') || name == "." || name == "..")
                    throw new ArgumentException($"bad port '{port}': /dev/NAME or a bare NAME");
            }
            result.Add(new DeviceSpec(kind, head.Length > 1 ? head[1] : null, ports));
        }

        // Default ports: plates take the first free /dev/ttyUSBn, the motion lines COM8 and COM9.
        List<string> taken = result.SelectMany(d => d.Ports).ToList();
        foreach (DeviceSpec device in result.Where(d => d.Ports.Count == 0 && d.Kind != "forceseat"))
        {
            string port = device.Kind switch
            {
                "motionvr" => "COM8",
                "motionvrplus" => "COM9",
                _ => Enumerable.Range(0, 100).Select(i => "/dev/ttyUSB" + i).First(p => !taken.Contains(p)),
            };
            device.Ports.Add(port);
            taken.Add(port);
        }

        string? twice = taken.GroupBy(p => p).FirstOrDefault(g => g.Count() > 1)?.Key;
        if (twice != null) throw new ArgumentException($"port '{twice}' given to two devices");
        return result;
    }
}

internal interface IDevice
{
    void Receive(ReadOnlySpan<byte> data);
}

/// <summary>One line per event, to the --log file (or nowhere).</summary>
internal sealed class Log
{
    private readonly StreamWriter? _writer;

    public Log(string? path)
    {
        if (path != null) _writer = new StreamWriter(path, append: true) { AutoFlush = true };
    }

    public void Write(string line)
    {
        if (_writer == null) return;
        lock (_writer) _writer.WriteLine(line);
    }

    public static string Hex(ReadOnlySpan<byte> bytes) => string.Join(" ", bytes.ToArray().Select(b => b.ToString("X2")));
}
