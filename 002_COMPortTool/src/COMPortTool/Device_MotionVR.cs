/*
 * Runs a MotionVR motion test over a serial port that is already open. GetSerialPort builds an
 * unopened port with the settings that ScanResult checks the registry against: 19200 baud, two
 * stop bits and RTS on. RunTest sends a timed series of 14-byte frames: an initialization frame,
 * then frames of all zeros, frames with 80 00 in every field, one sine period of changing values,
 * 80 00 again and zeros at the end. Each frame starts as 10 payload hex strings and gets a
 * CRC-16/XMODEM plus the bytes 55 00 appended before it is parsed to bytes and written.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Threading.Tasks;

namespace COMPortTool
{
    internal class Device_MotionVR
    {
        internal static SerialPort GetSerialPort(string portName)
        {
            SerialPort serialPort = COMPortManagement.GetDefaultSerialPort(portName);
            serialPort.BaudRate = 19200;
            serialPort.StopBits = StopBits.Two;
            serialPort.RtsEnable = true;
            return serialPort;
        }

        internal static async Task RunTest(SerialPort serialPort)
        {
            // INITIALIZE
            SendHexArray(serialPort, GetCompleteControlHexString(new() { "AA", "01", "04", "FF", "FF", "00", "00", "00", "00", "00" }));
            Program.WriteLine(" - MotionVR initialized.");

            // REFRESH
            const double HZ = 90; // Refresh : 90Hz
            // 1000/90 = 11.11 is floored to 11 ms, so frames go out slightly faster than 90 per
            // second.
            int deltaTimeMs = (int)Math.Floor(1000.0 / HZ);

            await Task.Delay(deltaTimeMs);

            // REINITIALIZE
            int duration = 0;
            // duration advances in whole 11 ms steps, so this 100 ms phase sends 10 frames (0 to
            // 99) and each 500 ms phase sends 46 (0 to 495).
            while (duration < 100)
            {
                SendHexArray(serialPort, GetCompleteControlHexString(new() { "AA", "02", "00", "00", "00", "00", "00", "00", "00", "00" }));
                await Task.Delay(deltaTimeMs);
                duration += deltaTimeMs;
            }

            // IN / OUT
            Program.WriteLine(" - MotionVR moving top...");
            duration = 0;
            while (duration < 500)
            {
                SendHexArray(serialPort, GetCompleteControlHexString(new() { "AA", "02", "80", "00", "80", "00", "80", "00", "80", "00" }));
                await Task.Delay(deltaTimeMs);
                duration += deltaTimeMs;
            }

            // UP / DOWN
            Program.WriteLine(" - MotionVR waving...");
            duration = 0;
            // Covers one sine period, 2π seconds of summed steps, which is 572 frames.
            while (duration < 2 * Math.PI * 1000)
            {
                double sine = Math.Sin(duration / 1000.0);
                // Offsets of ±0x4000 around 0x8000 keep values between 0x4000 and 0xC000, inside
                // the clamp. At 1573 ms sine is just under 1, so up truncates to BFFF and down to
                // 4000.
                double up = Math.Clamp((0x8000) + (0x4000) * sine, 0x0000, 0xFFFF);
                double down = Math.Clamp((0x8000) - (0x4000) * sine, 0x0000, 0xFFFF);

                // X4 pads to four hex digits, so Substring(0,2) and Substring(2,2) are always the
                // high and low byte.
                string hexUp = ((int)up).ToString("X4");
                string hexDown = ((int)down).ToString("X4");

                SendHexArray(serialPort, GetCompleteControlHexString(new() { "AA", "02", hexUp.Substring(0, 2), hexUp.Substring(2, 2), hexDown.Substring(0, 2), hexUp.Substring(2, 2), hexDown.Substring(0, 2), hexUp.Substring(2, 2), hexUp.Substring(0, 2), hexUp.Substring(2, 2) }));
                await Task.Delay(deltaTimeMs);
                duration += deltaTimeMs;
            }

            // IN / OUT
            Program.WriteLine(" - MotionVR moving top...");
            duration = 0;
            while (duration < 500)
            {
                SendHexArray(serialPort, GetCompleteControlHexString(new() { "AA", "02", "80", "00", "80", "00", "80", "00", "80", "00" }));
                await Task.Delay(deltaTimeMs);
                duration += deltaTimeMs;
            }

            // IN / OUT
            Program.WriteLine(" - MotionVR moving bottom...");
            duration = 0;
            while (duration < 500)
            {
                SendHexArray(serialPort, GetCompleteControlHexString(new() { "AA", "02", "00", "00", "00", "00", "00", "00", "00", "00" }));
                await Task.Delay(deltaTimeMs);
                duration += deltaTimeMs;
            }

            Program.WriteLine(" - MotionVR test has ended.");
        }

        private static void SendHexArray(SerialPort serialPort, string[] hexCommandArray)
        {
            byte[] bytes = GetBytesFromHex(hexCommandArray);
            serialPort.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Parses each entry with base 16 into one byte, e.g. "AA" to 0xAA; a non-hex entry throws
        /// FormatException.
        /// </summary>
        private static byte[] GetBytesFromHex(string[] Hex)
        {
            byte[] Output = new byte[Hex.Length];

            for (int i = 0; i < Hex.Length; i++)
                Output[i] = Convert.ToByte(Hex[i], 16);

            return Output;
        }

        /// <summary>
        /// Appends to the caller's list rather than a copy, which is why each call in RunTest
        /// passes a fresh list literal; the CRC goes high byte first.
        /// </summary>
        private static string[] GetCompleteControlHexString(List<string> controlHexString)
        {
            string crc = Get_CRC_16_CCITT_XMODEM(string.Join(" ", controlHexString));
            controlHexString.Add(crc.Substring(0, 2));
            controlHexString.Add(crc.Substring(2, 2));
            controlHexString.Add("55");
            controlHexString.Add("00");

            return controlHexString.ToArray();
        }

        /// <summary>
        /// CRC-16/XMODEM with polynomial 0x1021, start value 0, most significant bit first and no
        /// final XOR. Spaces are removed and pairs of digits parsed, so the input needs an even
        /// number of hex digits. For the single byte 01 the table entry is 0x1021, so the result is
        /// "1021".
        /// </summary>
        private static string Get_CRC_16_CCITT_XMODEM(string hexaString)
        {
            hexaString = hexaString.Replace(" ", "");
            var hexArray = Enumerable.Range(0, hexaString.Length)
                                        .Where(x => x % 2 == 0)
                                        .Select(x => Convert.ToByte(hexaString.Substring(x, 2), 16))
                                        .ToArray();

            ushort polynomial = 0x1021;
            ushort[] table = new ushort[256];
            // The table is rebuilt on every call; entry i is byte i pushed through eight
            // shift-and-polynomial steps.
            for (int i = 0; i < table.Length; i++)
            {
                ushort temp = 0;
                ushort a = (ushort)(i << 8);
                for (int j = 0; j < 8; j++)
                {
                    if (((temp ^ a) & 0x8000) != 0)
                    {
                        temp = (ushort)((temp << 1) ^ polynomial);
                    }
                    else
                    {
                        temp <<= 1;
                    }

                    a <<= 1;
                }
                table[i] = temp;
            }

            ushort crc = 0;
            for (int i = 0; i < hexArray.Length; i++)
            {
                // The top 8 bits of the CRC XOR the next byte to pick a table entry, which is
                // XORed into the CRC shifted left by 8.
                crc = (ushort)((crc << 8) ^ table[((crc >> 8) ^ (0xff & hexArray[i]))]);
            }

            return crc.ToString("X4");

        }


    }
}
