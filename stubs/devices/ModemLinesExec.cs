// Stand-in for the serial devices: runs the command so that the modem-line requests a USB serial
// adapter accepts (DTR, RTS) also succeed on the stand-in's pseudo-terminals.
using System.Runtime.InteropServices;

namespace Devices;

/// <summary>
/// A pseudo-terminal refuses the modem-line ioctls (TIOCMGET, TIOCMSET, TIOCMBIS, TIOCMBIC) with
/// ENOTTY, and .NET's SerialPort.Open throws on that as soon as DtrEnable or RtsEnable is set,
/// while every USB serial adapter the devices use accepts them. <see cref="Run"/> installs a
/// seccomp filter on this thread that makes exactly these four ioctls return 0 without effect,
/// then replaces the process with the command (execvp), which keeps the filter. Every other
/// system call, and every other ioctl, reaches the kernel unchanged.
/// </summary>
internal static unsafe class ModemLinesExec
{
    private const int PR_SET_NO_NEW_PRIVS = 38;
    private const int PR_SET_SECCOMP = 22;
    private const int SECCOMP_MODE_FILTER = 2;
    private const uint SECCOMP_RET_ALLOW = 0x7fff0000;
    private const uint SECCOMP_RET_ERRNO = 0x00050000; // with errno 0: the call returns 0
    private const ushort LD_W_ABS = 0x20, JEQ_K = 0x15, RET_K = 0x06;
    private const uint TIOCMGET = 0x5415, TIOCMBIS = 0x5416, TIOCMBIC = 0x5417, TIOCMSET = 0x5418;

    [StructLayout(LayoutKind.Sequential)]
    private struct SockFilter
    {
        public ushort Code;
        public byte Jt, Jf;
        public uint K;
        public SockFilter(ushort code, byte jt, byte jf, uint k) { Code = code; Jt = jt; Jf = jf; K = k; }
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct SockFprog
    {
        public ushort Len;
        public SockFilter* Filter;
    }

    public static int Run(string[] command)
    {
        if (command.Length == 0)
        {
            Console.Error.WriteLine("devices exec: no command");
            return 2;
        }

        (uint auditArch, uint ioctlNr) = RuntimeInformation.ProcessArchitecture switch
        {
            Architecture.X64 => (0xC000003Eu, 16u),
            Architecture.Arm64 => (0xC00000B7u, 29u),
            var a => throw new PlatformNotSupportedException("devices exec: no seccomp filter for " + a),
        };

        // seccomp_data: nr at offset 0, arch at 4, args[1] (the ioctl request, low half) at 24.
        SockFilter* filter = stackalloc SockFilter[]
        {
            new(LD_W_ABS, 0, 0, 4),
            new(JEQ_K, 0, 7, auditArch),        // another ABI: allow
            new(LD_W_ABS, 0, 0, 0),
            new(JEQ_K, 0, 5, ioctlNr),          // not ioctl: allow
            new(LD_W_ABS, 0, 0, 24),
            new(JEQ_K, 4, 0, TIOCMGET),
            new(JEQ_K, 3, 0, TIOCMBIS),
            new(JEQ_K, 2, 0, TIOCMBIC),
            new(JEQ_K, 1, 0, TIOCMSET),
            new(RET_K, 0, 0, SECCOMP_RET_ALLOW),
            new(RET_K, 0, 0, SECCOMP_RET_ERRNO | 0),
        };
        SockFprog prog = new() { Len = 11, Filter = filter };

        if (Native.prctl(PR_SET_SECCOMP, SECCOMP_MODE_FILTER, (nuint)(&prog), 0, 0) != 0)
        {
            // Without CAP_SYS_ADMIN the kernel asks for no_new_privs first.
            if (Native.prctl(PR_SET_NO_NEW_PRIVS, 1, 0, 0, 0) != 0 ||
                Native.prctl(PR_SET_SECCOMP, SECCOMP_MODE_FILTER, (nuint)(&prog), 0, 0) != 0)
            {
                Console.Error.WriteLine("devices exec: seccomp: " + Native.Error());
                return 126;
            }
        }

        // The runtime ignores SIGPIPE and an exec keeps ignored signals and the signal mask:
        // give the command the defaults a shell would.
        Native.signal(13 /* SIGPIPE */, 0 /* SIG_DFL */);
        byte* emptySet = stackalloc byte[128];
        new Span<byte>(emptySet, 128).Clear();
        Native.sigprocmask(2 /* SIG_SETMASK */, emptySet, null);

        byte** argv = stackalloc byte*[command.Length + 1];
        for (int i = 0; i < command.Length; i++)
        {
            argv[i] = (byte*)Marshal.StringToCoTaskMemUTF8(command[i]);
        }
        argv[command.Length] = null;

        Console.Out.Flush();
        Native.execvp(argv[0], argv);
        Console.Error.WriteLine("devices exec: " + command[0] + ": " + Native.Error());
        return 127;
    }
}
