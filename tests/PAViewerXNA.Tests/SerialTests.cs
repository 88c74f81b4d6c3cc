/*
 * Runs a script that imitates the serial board, waits until mySerial finds it under
 * /dev/serial/by-id, then checks that one comma-separated line sent by the script is parsed into
 * ardval.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using XFile;
using Xunit;

namespace PAViewerXNA.Tests
{
    public class SerialTests
    {
        /// <summary>Needs root (the board's stand-in links under /dev) and stubs/ptyioctl.so preloaded.</summary>
        [Fact]
        public void A_line_from_the_Vinci_board_lands_in_ardval()
        {
            Data.EnterCopy();
            File.WriteAllText("lines.txt", "10,20,50\n");
            string root = AppContext.BaseDirectory;
            // Walks up from the build output until a folder holds the board script.
            while (!File.Exists(Path.Combine(root, "stubs/vinci-board.sh")))
                root = Path.GetDirectoryName(root);
            Process board = Process.Start("bash", new[] { Path.Combine(root, "stubs/vinci-board.sh"), "lines.txt" });
            try
            {
                mySerial serial = new mySerial();
                // The script needs time to create its device, so finding is retried up to 50 times
                // 100 ms apart.
                for (int i = 0; i < 50 && !serial.finddevice(); i++)
                    Thread.Sleep(100);
                Assert.Contains("found device!:/dev/serial/by-id/", File.ReadAllText("dev.txt"));
                serial.Init(0);
                // Waiting for the last value, 50, gives the whole line time to be parsed.
                for (int i = 0; i < 50 && serial.ardval[2] != 50; i++)
                    Thread.Sleep(100);
                Assert.Equal(new[] { 10, 20, 50 }, serial.ardval[..3]);
                serial.serialPort.Close();
            }
            finally
            {
                Process.Start("kill", board.Id.ToString()).WaitForExit();
                board.WaitForExit();
            }
        }
    }
}
