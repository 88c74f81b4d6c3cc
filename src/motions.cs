/*
 * Records integer sequences in fixed-capacity arrays. motions stores values written one at a time,
 * replays them in a loop, and moves them to and from one-value-per-line text files, while
 * vertexdif only collects and indexes integers. Init must run before any other call, since it
 * allocates the arrays.
 */
using System;
using System.IO;

namespace XFile
{
    public class motions
    {
        public int count;
        public int curpos;
        public int[] mv;
        string fn;

        public void Init(int maxcount)
        {
            mv = new int[maxcount];
            count = 0;
            curpos = 0;
        }


        public void write(int val)
        {
            mv[count] = val;
            count++;
        }

        public int read()
        {
            // The step happens before the read, so with count 3 and curpos 0 the calls return
            // mv[1], mv[2], mv[0], mv[1]; with count 0, curpos stays 0 and mv[0] is returned.
            curpos++;
            if (curpos >= count)
            {
                curpos = 0;
            }

            return mv[curpos];
        }

        public void save() {
            fn = "motion.csv";
            StreamWriter sw = new StreamWriter(fn);

            for (int i = 0; i < count; i++) {
                sw.Write("{0}\n", mv[i]);
            }

            sw.Dispose();
        }

        public void load(string fn)
        {
            int pos = 0;
            using StreamReader sr = new StreamReader(fn);
            while (!sr.EndOfStream)
            {

                // Each line must hold one integer; more lines than Init allocated throw, and
                // curpos is left as it was.
                mv[pos] = int.Parse(sr.ReadLine());
                pos++;
            }

            count = pos;
        }

        /// <summary>
        /// Same as load but reads dir{n}/motion.csv. save writes motion.csv in the working
        /// directory.
        /// </summary>
        public void load2(int dir)
        {
            int pos = 0;

            fn = String.Format("dir{0}/motion.csv", dir);
            using StreamReader sr = new StreamReader(fn);
            while (!sr.EndOfStream)
            {

                mv[pos] = int.Parse(sr.ReadLine());
                pos++;
            }

            count = pos;
        }
    }

    public class vertexdif
    {
        public int[] buf;

        public int count;

        public void Init(int maxcount)
        {
            count = 0;
            buf = new int[maxcount];
        }

        public void add(int vtxpos)
        {
            buf[count] = vtxpos;
            count++;
        }

        public int read(int pos)
        {
            return buf[pos];

        }
    }

}
