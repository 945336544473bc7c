/*
 * Sends a fixed configuration sequence to a device on a named port. The port is opened at 19200
 * baud, 8 data bits, no parity, one stop bit with DTR on, both buffers are cleared, and a single
 * acknowledge byte is sent. Three commands follow through WaitForResponse, which polls until a
 * validation delegate accepts the text received so far, and the replies are logged. Errors are
 * logged and not rethrown, and the using declaration closes the port when the method ends.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Ports;
using System.Threading.Tasks;

namespace COMPortTool
{
    internal static class KFORCE_Configuration
    {
        /// <summary>
        /// Returns true once the text received so far is enough to stop waiting.
        /// </summary>
        public delegate bool Validation(string message);

        public static async Task ConfigureKPlate(string portName)
        {
            try
            {
                using SerialPort serialPort = new(portName)
                {
                    // Port parameters
                    BaudRate = 19200,
                    DataBits = 8,
                    Parity = Parity.None,
                    StopBits = System.IO.Ports.StopBits.One,
                    DtrEnable = true, // YES

                    // Timeout
                    ReadTimeout = 200,
                    WriteTimeout = 200
                };

                // On err disconnect
                serialPort.ErrorReceived += (sender, err) =>
                {
                    Program.WriteLine("Error : " + err);
                };
                // The handler is attached before Open so errors raised during the session are
                // logged.
                serialPort.Open();

                await Task.Delay(100);

                // Set interface for Electron
                serialPort.DiscardInBuffer();
                serialPort.DiscardOutBuffer();
                await Task.Delay(100);

                // Send ACK - nothing expected in ?
                await SendData(serialPort, new byte[] { 0x10 }, 100);

                // Ask for device name => expect nothing in ?
                string response = await WaitForResponse(serialPort, new byte[] { 0x08 }, (string received) => received.Length > 0, 100);
                Program.WriteLine("Device name : " + response);

                // Wake-up 100 Hz (Used for USB power off)
                response = await WaitForResponse(serialPort, new byte[] { 0xCA, 0x00, 0x62, 0x01, 0xA9 }, (string received) => received.Length > 0, 100);
                Program.WriteLine("Enable auto wake-up : " + AsciiToHexString(response));

                // Set error => nothing expected in ?
                response = await WaitForResponse(serialPort, new byte[] { 0xCA, 0x00, 0x65, 0x00, 0xAF }, (string received) => received.Length > 0, 100);
                Program.WriteLine("Disabling intenral battery checks : " + AsciiToHexString(response));

                // Return to windows interface
                serialPort.DiscardInBuffer();
                serialPort.DiscardOutBuffer();
                await Task.Delay(100);
            }
            catch (Exception e)
            {
                Program.WriteLine(e.ToString());
            }
        }

        /// <summary>
        /// Writes the command, then spins on BytesToRead without awaiting, appending ReadExisting
        /// text until validation passes. Waiting past 5 seconds throws TimeoutException and a
        /// closed port throws too; these and any write failure are logged and give an empty string.
        /// On success it pauses waitForMs before returning.
        /// </summary>
        private static async Task<string> WaitForResponse(SerialPort serialPort, byte[] command, Validation validation, int waitForMs = 100)
        {
            try
            {
                Stopwatch stopwatch = new();
                stopwatch.Start();

                string response = "";

                // Wait for response
                serialPort.Write(command, 0, command.Length);
                while (!validation.Invoke(response))
                {
                    if (serialPort == null || !serialPort.IsOpen)
                        throw new Exception("Closed serial port");

                    if (serialPort.BytesToRead > 0)
                        response += serialPort.ReadExisting();

                    if (stopwatch.Elapsed.TotalSeconds > 5.0)
                        throw new TimeoutException();
                }

                // Wait response
                if (waitForMs > 0)
                    await Task.Delay(waitForMs);

                return response;
            }
            catch (Exception e)
            {
                Program.WriteLine(e.ToString());
            }

            return "";
        }

        /// <summary>
        /// Writes and pauses without reading anything; failures are only logged.
        /// </summary>
        private static async Task SendData(SerialPort serialPort, byte[] command, int waitForMs = 100)
        {
            try
            {
                serialPort.Write(command, 0, command.Length);
                // Wait response
                if (waitForMs > 0)
                    await Task.Delay(waitForMs);
            }
            catch (Exception e)
            {
                Program.WriteLine(e.ToString());
            }
        }

        /// <summary>
        /// Renders each character code as two uppercase hex digits joined by spaces, e.g. 'A'
        /// followed by char 1 gives "41 01".
        /// </summary>
        private static string AsciiToHexString(string ascii)
        {
            List<string> list = new();

            foreach (char c in ascii)
            {
                list.Add(String.Format("{0:X2}", Convert.ToInt32(c)));
            }

            return string.Join(" ", list);
        }

        /// <summary>
        /// XOR of all bytes; needs at least one. E.g. CA^00^62^01 = A9 and CA^00^65^00 = AF, the
        /// last bytes of the two five-byte commands above.
        /// </summary>
        private static byte XOR(params byte[] array)
        {
            byte output = array[0];
            for (int i = 1; i < array.Length; i++)
            {
                output ^= array[i];
            }
            return output;
        }
    }
}
