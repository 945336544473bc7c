// Stand-in for the serial devices: the few libc calls it needs (pseudo-terminals, seccomp, exec).
using System.Runtime.InteropServices;

namespace Devices;

internal static unsafe class Native
{
    private const string Libc = "libc";

    public const int O_RDWR = 0x2;
    public const int O_NOCTTY = 0x100;
    public const int O_CLOEXEC = 0x80000;
    public const int TCSANOW = 0;
    public const int EINTR = 4;

    [DllImport(Libc, SetLastError = true)] public static extern int posix_openpt(int flags);
    [DllImport(Libc, SetLastError = true)] public static extern int grantpt(int fd);
    [DllImport(Libc, SetLastError = true)] public static extern int unlockpt(int fd);
    [DllImport(Libc, SetLastError = true)] public static extern int ptsname_r(int fd, byte* buf, nuint buflen);
    [DllImport(Libc, SetLastError = true)] public static extern int open([MarshalAs(UnmanagedType.LPUTF8Str)] string path, int flags);
    [DllImport(Libc, SetLastError = true)] public static extern int tcgetattr(int fd, byte* termios);
    [DllImport(Libc, SetLastError = true)] public static extern void cfmakeraw(byte* termios);
    [DllImport(Libc, SetLastError = true)] public static extern int tcsetattr(int fd, int action, byte* termios);
    [DllImport(Libc, SetLastError = true)] public static extern nint read(int fd, byte* buf, nuint count);
    [DllImport(Libc, SetLastError = true)] public static extern nint write(int fd, byte* buf, nuint count);
    [DllImport(Libc, SetLastError = true)] public static extern int prctl(int option, nuint arg2, nuint arg3, nuint arg4, nuint arg5);
    [DllImport(Libc, SetLastError = true)] public static extern int execvp(byte* file, byte** argv);
    [DllImport(Libc, SetLastError = true)] public static extern int sigprocmask(int how, byte* set, byte* oldset);
    [DllImport(Libc, SetLastError = true)] public static extern nint signal(int signum, nint handler);

    public static string Error() => Marshal.GetLastPInvokeErrorMessage();

    /// <summary>Writes all of <paramref name="data"/> to the descriptor, retrying short writes.</summary>
    public static void WriteAll(int fd, ReadOnlySpan<byte> data)
    {
        fixed (byte* p = data)
        {
            int done = 0;
            while (done < data.Length)
            {
                nint n = write(fd, p + done, (nuint)(data.Length - done));
                if (n < 0)
                {
                    if (Marshal.GetLastPInvokeError() == EINTR) continue;
                    throw new IOException("write: " + Error());
                }
                done += (int)n;
            }
        }
    }
}

/// <summary>
/// One pseudo-terminal: the device end (master) that the stand-in reads and writes, and the
/// program end (slave path such as /dev/pts/4) that a program opens as its serial port.
/// </summary>
internal sealed unsafe class Pty
{
    public int Master { get; }
    public string SlavePath { get; }
    // The stand-in keeps one descriptor of the program end open for its whole life, so the
    // device end never reads EIO between two openings of the port by a program.
    private readonly int _slaveHold;

    public Pty()
    {
        Master = Native.posix_openpt(Native.O_RDWR | Native.O_NOCTTY | Native.O_CLOEXEC);
        if (Master < 0) throw new IOException("posix_openpt: " + Native.Error());
        if (Native.grantpt(Master) != 0 || Native.unlockpt(Master) != 0) throw new IOException("grantpt/unlockpt: " + Native.Error());

        byte* name = stackalloc byte[256];
        if (Native.ptsname_r(Master, name, 256) != 0) throw new IOException("ptsname_r: " + Native.Error());
        SlavePath = Marshal.PtrToStringUTF8((nint)name)!;

        _slaveHold = Native.open(SlavePath, Native.O_RDWR | Native.O_NOCTTY | Native.O_CLOEXEC);
        if (_slaveHold < 0) throw new IOException("open " + SlavePath + ": " + Native.Error());

        // Raw mode: no echo, no line editing, no newline translation, every byte passes as is.
        byte* termios = stackalloc byte[256];
        if (Native.tcgetattr(_slaveHold, termios) != 0) throw new IOException("tcgetattr: " + Native.Error());
        Native.cfmakeraw(termios);
        if (Native.tcsetattr(_slaveHold, Native.TCSANOW, termios) != 0) throw new IOException("tcsetattr: " + Native.Error());
    }

    /// <summary>Blocks until the program writes, and returns the number of bytes read.</summary>
    public int Read(byte[] buffer)
    {
        fixed (byte* p = buffer)
        {
            while (true)
            {
                nint n = Native.read(Master, p, (nuint)buffer.Length);
                if (n >= 0) return (int)n;
                if (Marshal.GetLastPInvokeError() == Native.EINTR) continue;
                throw new IOException("read " + SlavePath + ": " + Native.Error());
            }
        }
    }

    public void Write(ReadOnlySpan<byte> data) => Native.WriteAll(Master, data);
}
