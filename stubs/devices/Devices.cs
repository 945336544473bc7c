// Stand-in for the serial devices: what each device answers on its serial line.
namespace Devices;

/// <summary>
/// A KFORCE force plate, as 003's KForceResearchThread and 002's KFORCE_Configuration talk to it:
/// one-byte commands, plus 5-byte configuration frames CA 00 CMD VALUE XOR.
/// </summary>
internal sealed class ForcePlate : IDevice
{
    public const string LeftName = "KFORCEPlateL", RightName = "KFORCEPlateR";

    private const byte GET_NAME = 0x08, GET_FIRMWAREVERSION = 0x09, STOP_DATAFLOW = 0x10, START_DATAFLOW = 0x11;
    private const byte SET_HIGH_FREQUENCY = 0x46, START_SOLVIRA_PROTOCOL = 0x56, CONFIGURATION = 0xCA;

    /// <summary>A streamed sample; its bytes spell no part of a plate name.</summary>
    private static readonly byte[] Sample = { 0xA5, 0x00, 0x00, 0x01, 0x00, 0x02, 0x00, 0x03 };

    private readonly string _name;
    private readonly byte[] _firmware;
    private readonly Pty _pty;
    private readonly Log _log;
    private readonly string _who;
    private readonly List<byte> _frame = new();
    private readonly Timer _stream;

    public ForcePlate(string name, string firmware, Pty pty, Log log, string who)
    {
        _name = name;
        _firmware = FirmwareReply(firmware);
        _pty = pty;
        _log = log;
        _who = who;
        _stream = new Timer(_ => Send(Sample, null));
    }

    /// <summary>
    /// The GET_FIRMWAREVERSION reply: 16 characters, of which 11 to 15 hold the version. A plain
    /// number N gives "N.0.0"; any other text of up to 5 characters is the field itself.
    /// </summary>
    public static byte[] FirmwareReply(string firmware)
    {
        string field = int.TryParse(firmware, out int major) && major >= 0 ? $"{major}.0.0"[..5] : firmware;
        if (field.Length > 5) throw new ArgumentException($"firmware '{firmware}': a major version or at most 5 characters");
        return System.Text.Encoding.ASCII.GetBytes("KFORCE FW: " + field.PadRight(5));
    }

    public void Receive(ReadOnlySpan<byte> data)
    {
        foreach (byte b in data)
        {
            if (_frame.Count > 0)
            {
                _frame.Add(b);
                if (_frame.Count == 5) Configure(_frame.ToArray());
                continue;
            }

            switch (b)
            {
                case GET_NAME:
                    Send(System.Text.Encoding.ASCII.GetBytes(_name), $"GET_NAME -> {_name}");
                    break;
                case GET_FIRMWAREVERSION:
                    Send(_firmware, $"GET_FIRMWAREVERSION -> {System.Text.Encoding.ASCII.GetString(_firmware)}");
                    break;
                case STOP_DATAFLOW:
                    _stream.Change(Timeout.Infinite, Timeout.Infinite);
                    _log.Write($"{_who}: STOP_DATAFLOW");
                    break;
                case START_DATAFLOW:
                    _stream.Change(0, 10);
                    _log.Write($"{_who}: START_DATAFLOW");
                    break;
                case SET_HIGH_FREQUENCY:
                    _log.Write($"{_who}: SET_HIGH_FREQUENCY");
                    break;
                case START_SOLVIRA_PROTOCOL:
                    _log.Write($"{_who}: START_SOLVIRA_PROTOCOL");
                    break;
                case CONFIGURATION:
                    _frame.Add(b);
                    break;
                default:
                    _log.Write($"{_who}: unknown byte {b:X2}");
                    break;
            }
        }
    }

    /// <summary>
    /// A configuration frame with a correct XOR is acknowledged by echoing it back, which is the
    /// "something came back" that KFORCE_Configuration waits for after CA 00 62 01 A9 (auto
    /// wake-up) and CA 00 65 00 AF (battery checks off). A wrong XOR gets no answer.
    /// </summary>
    private void Configure(byte[] frame)
    {
        _frame.Clear();
        byte xor = (byte)(frame[0] ^ frame[1] ^ frame[2] ^ frame[3]);
        if (xor != frame[4])
        {
            _log.Write($"{_who}: configuration {Log.Hex(frame)} bad checksum, no answer");
            return;
        }
        string what = frame[2] switch { 0x62 => " (auto wake-up)", 0x65 => " (battery checks)", _ => "" };
        Send(frame, $"configuration {Log.Hex(frame)}{what} -> acknowledged");
    }

    private void Send(byte[] reply, string? logLine)
    {
        lock (_pty) _pty.Write(reply);
        if (logLine != null) _log.Write($"{_who}: {logLine}");
    }
}

/// <summary>
/// A MotionVR or MotionVR+ serial line: it opens and takes whatever is written. Frames of 002's
/// Device_MotionVR (AA + 9 payload bytes, CRC-16 XMODEM high byte first, 55 00) are checked and
/// logged one per line; other bytes are logged as they come.
/// </summary>
internal sealed class MotionLine : IDevice
{
    private const int FrameLength = 14;
    private readonly List<byte> _pending = new();
    private readonly Log _log;
    private readonly string _who;

    public MotionLine(Pty pty, Log log, string who)
    {
        _log = log;
        _who = who;
    }

    public void Receive(ReadOnlySpan<byte> data)
    {
        _pending.AddRange(data.ToArray());
        while (_pending.Count > 0)
        {
            int start = _pending.IndexOf(0xAA);
            if (start != 0)
            {
                int stray = start < 0 ? _pending.Count : start;
                _log.Write($"{_who}: bytes {Log.Hex(_pending.GetRange(0, stray).ToArray())}");
                _pending.RemoveRange(0, stray);
                continue;
            }
            if (_pending.Count < FrameLength) break;

            byte[] frame = _pending.GetRange(0, FrameLength).ToArray();
            ushort crc = Crc16Xmodem(frame.AsSpan(0, 10));
            bool ok = frame[10] == crc >> 8 && frame[11] == (crc & 0xFF) && frame[12] == 0x55 && frame[13] == 0x00;
            _log.Write($"{_who}: frame {Log.Hex(frame)} {(ok ? "ok" : "bad crc or trailer")}");
            _pending.RemoveRange(0, ok ? FrameLength : 1);
        }
    }

    public static ushort Crc16Xmodem(ReadOnlySpan<byte> data)
    {
        ushort crc = 0;
        foreach (byte b in data)
        {
            crc ^= (ushort)(b << 8);
            for (int i = 0; i < 8; i++) crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
        }
        return crc;
    }
}
