/*
 * Saves and loads three integers (port number, then screen width and height), one per line in
 * config.txt in the working directory. load expects save's order and throws on a missing or
 * non-numeric line.
 */
using System.IO;

namespace XFile
{
    public class Settings2
    {
        public int portnumber;
        public int screenW;
        public int screenH;

        string fn;

        public void load()
        {
            fn = "config.txt";

            using StreamReader sr = new StreamReader(fn);

            portnumber = int.Parse(sr.ReadLine());
            screenW = int.Parse(sr.ReadLine());
            screenH = int.Parse(sr.ReadLine());
        }

        public void save()
        {
            fn = "config.txt";
            StreamWriter sw = new StreamWriter(fn);

            sw.Write("{0}\n", portnumber);
            sw.Write("{0}\n", screenW);
            sw.Write("{0}\n", screenH);

            sw.Dispose();
        }
    }
}
