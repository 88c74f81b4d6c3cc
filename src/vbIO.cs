/*
 * Moves vertex positions between models, binary files and an in-memory table that holds one block
 * of vc positions per frame, stored back to back so that frame p's vertex i sits at p * vc + i.
 * The model methods look only at the vertex buffer of the first part of the first mesh and read it
 * as VertexPositionNormalTexture. Binary files are bare little-endian X, Y, Z floats, 12 bytes per
 * vertex, with no header or count.
 */
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace XFile
{
    public class vbIO
    {
        public int vc;
        public Vector3[] vbs;

        public void Init(int vc, int maxcount)
        {
            this.vc = vc;
            // Init(500, 10) allocates 5000 slots, and frame 3 then covers indices 1500 to 1999.
            vbs = new Vector3[vc * maxcount];
        }

        /// <summary>
        /// The vc argument, not the field, sets both how many vertices are read and the frame
        /// stride, so it must equal Init's vc to keep frames apart; a file shorter than vc * 12
        /// bytes throws EndOfStreamException.
        /// </summary>
        public void read_VB(string fn, int vc, int position)
        {
            using BinaryReader br = new BinaryReader(File.OpenRead(fn));

            for (int i = 0; i < vc; i++)
            {
                vbs[position * vc + i].X = br.ReadSingle();
                vbs[position * vc + i].Y = br.ReadSingle();
                vbs[position * vc + i].Z = br.ReadSingle();
            }
        }

        public void read_VB2(Model model, int position)
        {
            // Overwrites the field vc with the whole buffer's vertex count, which becomes the
            // stride here and for later calls.
            this.vc = model.Meshes[0].MeshParts[0].VertexBuffer.VertexCount;
            VertexPositionNormalTexture[] vbt = new VertexPositionNormalTexture[vc];
            model.Meshes[0].MeshParts[0].VertexBuffer.GetData<VertexPositionNormalTexture>(vbt);

            for (int i = 0; i < vc; i++) { vbs[position * vc + i] = vbt[i].Position; }
        }



        public void write_VB(Model model, string fn)
        {
            int vc;
            using BinaryWriter bw = new BinaryWriter(File.Create(fn));

            vc = model.Meshes[0].MeshParts[0].VertexBuffer.VertexCount;
            VertexPositionNormalTexture[] VB = new VertexPositionNormalTexture[vc];
            model.Meshes[0].MeshParts[0].VertexBuffer.GetData<VertexPositionNormalTexture>(VB);

            // Output matches the layout read_VB reads, with the vertex count taken from the buffer
            // rather than stored in the file.
            for (int i = 0; i < vc; i++)
            {
                bw.Write(VB[i].Position.X);
                bw.Write(VB[i].Position.Y);
                bw.Write(VB[i].Position.Z);
            }
        }

        public void write_VBD(Model model0, Model model1, string fn)
        {
            int vc;
            using BinaryWriter bw = new BinaryWriter(File.Create(fn));

            vc = model0.Meshes[0].MeshParts[0].VertexBuffer.VertexCount;
            VertexPositionNormalTexture[] VB0 = new VertexPositionNormalTexture[vc];
            model0.Meshes[0].MeshParts[0].VertexBuffer.GetData<VertexPositionNormalTexture>(VB0);
            VertexPositionNormalTexture[] VB1 = new VertexPositionNormalTexture[vc];
            model1.Meshes[0].MeshParts[0].VertexBuffer.GetData<VertexPositionNormalTexture>(VB1);

            for (int i = 0; i < vc; i++)
            {
                // Vector3 equality compares exact components, and only changed positions are
                // written, without their indices; write_VBDT on the same models gives the matching
                // vertex numbers in the same order.
                if (VB0[i].Position != VB1[i].Position)
                {
                    bw.Write(VB1[i].Position.X);
                    bw.Write(VB1[i].Position.Y);
                    bw.Write(VB1[i].Position.Z);

                }
            }
        }

        public void write_VBDT(Model model0, Model model1, string fn)
        {
            int vc;
            using StreamWriter bw = new StreamWriter(File.Create(fn));

            vc = model0.Meshes[0].MeshParts[0].VertexBuffer.VertexCount;
            VertexPositionNormalTexture[] VB0 = new VertexPositionNormalTexture[vc];
            model0.Meshes[0].MeshParts[0].VertexBuffer.GetData<VertexPositionNormalTexture>(VB0);
            VertexPositionNormalTexture[] VB1 = new VertexPositionNormalTexture[vc];
            model1.Meshes[0].MeshParts[0].VertexBuffer.GetData<VertexPositionNormalTexture>(VB1);

            for (int i = 0; i < vc; i++)
            {
                if (VB0[i].Position != VB1[i].Position)
                {
                    bw.Write("vertex:{0}\n", i);

                }
            }
        }

        public int save_VBbyTXT(Model model, string fn)
        {
            using StreamWriter sw = new StreamWriter(fn);

            int mc = 0;
            int pt = 0;
            VertexPositionNormalTexture[] VB;

            foreach (ModelMesh mesh in model.Meshes)
            {
                mc++;
                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    VB = new VertexPositionNormalTexture[part.VertexBuffer.VertexCount];
                    part.VertexBuffer.GetData<VertexPositionNormalTexture>(VB);

                    // Each line shows a part's vertex offset, its NumVertices and the full
                    // buffer's vertex count, numbering parts across all meshes.
                    sw.Write("V:part{0}  = {1}/{2}/{3}\n", pt, part.VertexOffset,
                        part.NumVertices, part.VertexBuffer.VertexCount);

                    pt++;
                }
            }
            sw.Write("meshcount = {0}\n", mc);
            sw.Write("partcount = {0}\n", pt);


            // A model with two meshes of one part each writes part0 and part1 lines, then the
            // totals, and returns 2.
            return mc;
        }
    }
}
