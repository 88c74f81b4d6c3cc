/*
 * Locates a serial device through WMI, then reads comma-separated integer lines from it into a
 * fixed array. finddevice must run before Init, because Init opens the port name that finddevice
 * stores when a port's caption matches. Once the port is open at 9600 baud, 8 data bits, no parity
 * and one stop bit, Init sends "u", and the DataReceived handler parses each line that arrives.
 */
using System;
using System.Management; 
using System.IO.Ports;
using System.IO;

namespace XFile
{
    public class mySerial
    {
        public SerialPort serialPort;
        public string serialbuf;
        public int[] ardval = new int[10];

        private string devID;
        private string caption;
        private string pname;

        public void Init(int portnum)
        {
            serialPort = new SerialPort();
            serialPort.DataReceived += new SerialDataReceivedEventHandler(serialPort_DataReceived);
            serialPort.BaudRate = 9600;
            serialPort.PortName = pname;
            serialPort.DataBits = 8;
            serialPort.Parity = Parity.None;
            serialPort.ReadBufferSize = 100;
            serialPort.StopBits = StopBits.One;
            serialPort.RtsEnable = true;
            serialPort.DtrEnable = true;

            try
            {
                // Open or write failures are only printed to the console, so the port can be left
                // closed without the caller knowing.
                serialPort.Open();
                serialPort.WriteLine("u");
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }


        private void serialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                SerialPort sp = (SerialPort)sender;
                // SerialPort raises DataReceived on a secondary thread, so serialbuf and ardval
                // change while other code may be reading them.
                serialbuf = sp.ReadLine();

                int i = 0;
                foreach(string s in serialbuf.Split(','))
                {
                    // For "12,34,5", slots 0 to 2 become 12, 34 and 5, and later slots keep older
                    // values; a non-numeric field or more than ten fields lands in the catch with
                    // earlier slots already set.
                    ardval[i] = Convert.ToInt32(s);
                    i++;
                }
            }
            catch
            {
                Console.WriteLine("データ受信エラー");
            }
        }

        public bool finddevice()
        {
            string fn = "dev.txt";
            bool found = false;

            StreamWriter sw = new StreamWriter(fn);

            ManagementClass mc = new ManagementClass("Win32_SerialPort");
            ManagementObjectCollection moc = mc.GetInstances();
            foreach (ManagementObject mo in moc)
            {
                //シリアルポート名取得
                devID = (string)mo.GetPropertyValue("DeviceID");
                caption = (string)mo.GetPropertyValue("Caption");
                // Every port seen is logged to dev.txt, which is replaced on each call.
                sw.Write("{0}:{1}\n", "DeviceID", devID);
                sw.Write("{0}:{1}\n", "Caption", caption);

                // If several ports match, the last one enumerated sets pname.
                if (caption.IndexOf("Vinci") >= 0)
                {
                    sw.Write("found device!:{0}\n", devID);
                    pname = devID;
                    found = true;
                }
                else
                {
                    sw.Write("device not found...\n");
                }
            }
            sw.Dispose();

            return found;
        }


    }
}
