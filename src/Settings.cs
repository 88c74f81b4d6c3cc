/*
 * Persists per-directory settings in two formats. Settings writes them as a text file with one
 * value per line. LightSettings writes three lights' colors and directions as a binary file. In
 * each class, load and save must agree on field order, paths are built relative to the working
 * directory from the number passed in, and fn only records the last path used.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;

namespace XFile
{
    public class Settings
    {
        public int BR;
        public int BG;
        public int BB;

        public float cmX;
        public float cmY;
        public float rot;
        public float lx;
        public float ly;
        public float lz;

        string fn;

        /// <summary>
        /// Reads dir{n}/config.txt, so dir 2 gives dir2/config.txt. The lines must follow save's
        /// order: the ints BR, BG, BB, then the floats cmX, cmY, rot, lx, ly, lz.
        /// </summary>
        public void load(int dir)
        {
            fn = String.Format("dir{0}/config.txt", dir);

            using StreamReader sr = new StreamReader(fn);
            // A missing line makes ReadLine return null and int.Parse throw, leaving any fields
            // parsed before it already overwritten.
            BR = int.Parse(sr.ReadLine());
            BG = int.Parse(sr.ReadLine());
            BB = int.Parse(sr.ReadLine());

            // Floats are formatted by save and parsed here with the current culture, so a file
            // written under one decimal separator may not parse under another.
            cmX = float.Parse(sr.ReadLine());
            cmY = float.Parse(sr.ReadLine());
            rot = float.Parse(sr.ReadLine());
            lx = float.Parse(sr.ReadLine());
            ly = float.Parse(sr.ReadLine());
            lz = float.Parse(sr.ReadLine());
        }

        public void save(int dir)
        {
            fn = String.Format("dir{0}/config.txt", dir);
            // StreamWriter replaces any existing config.txt, and the text reaches disk only when
            // Dispose flushes it at the end.
            StreamWriter sw = new StreamWriter(fn);

            sw.Write("{0}\n", BR);
            sw.Write("{0}\n", BG);
            sw.Write("{0}\n", BB);

            sw.Write("{0}\n", cmX);
            sw.Write("{0}\n", cmY);
            sw.Write("{0}\n", rot);
            sw.Write("{0}\n", lx);
            sw.Write("{0}\n", ly);
            sw.Write("{0}\n", lz);
            sw.Dispose();
        }
    }

    public class LightSettings
    {
        string fn;

        /// <summary>
        /// Three slots each: light.dat holds 18 little-endian floats (72 bytes), with all diffuse
        /// XYZ triples first and then all direction triples.
        /// </summary>
        public Vector3[] diffuse = new Vector3[] { new Vector3(), new Vector3(), new Vector3() };
        public Vector3[] direction = new Vector3[] { new Vector3(), new Vector3(), new Vector3() };

        public void load(int dir)
        {
            fn = String.Format("dir{0}/light.dat", dir);
            using BinaryReader br = new BinaryReader(File.OpenRead(fn));
            for (int d = 0; d < 3; d++)
            {
                // Array elements are variables, so setting a component updates the stored Vector3
                // in place; a file shorter than 72 bytes throws EndOfStreamException partway.
                diffuse[d].X = br.ReadSingle();
                diffuse[d].Y = br.ReadSingle();
                diffuse[d].Z = br.ReadSingle();
            }
            for (int d = 0; d < 3; d++)
            {
                direction[d].X = br.ReadSingle();
                direction[d].Y = br.ReadSingle();
                direction[d].Z = br.ReadSingle();
            }
        }

        public void save(int dir)
        {
            fn = String.Format("dir{0}/light.dat", dir);
            BinaryWriter bw = new BinaryWriter(File.Create(fn));

            foreach (Vector3 v in diffuse)
            {
                bw.Write(v.X);
                bw.Write(v.Y);
                bw.Write(v.Z);
            }

            foreach (Vector3 v in direction)
            {
                bw.Write(v.X);
                bw.Write(v.Y);
                bw.Write(v.Z);
            }
            bw.Dispose();
        }
    }


}
