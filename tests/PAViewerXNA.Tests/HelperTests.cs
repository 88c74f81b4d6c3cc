/*
 * Checks the vertex helpers against the built models 101 and 101t: binary and text vertex dumps,
 * the files of vertices that differ between two shapes, the per-part report and the batching
 * vertex buffer.
 */
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using XFile;
using Xunit;

namespace PAViewerXNA.Tests
{
    public class HelperTests
    {
        [Fact]
        public void Vertex_files_and_the_part_report_follow_the_built_models()
        {
            using (Viewer v = new Viewer())
            {
                Model m101 = v.FreshContent.Load<Model>("101");
                Model m101t = v.FreshContent.Load<Model>("101t");
                vbIO io = new vbIO();
                io.Init(27, 2);
                // Each write replaces a longer file that stands at its path.
                foreach (string f in new[] { "VB0.vtx", "VB4.vtd", "VB4.txt" })
                    File.WriteAllText(f, new string('x', 1000));
                io.write_VB(m101, "VB0.vtx");
                // Each of the 27 vertices is written as three 4-byte floats: 27 × 12 = 324 bytes.
                Assert.Equal(27 * 12, new FileInfo("VB0.vtx").Length);
                io.read_VB("VB0.vtx", 27, 1);
                io.read_VB2(m101, 0);
                // Init(27, 2) leaves room for two sets of 27; the file read and the model read
                // fill the two halves, which must match.
                Assert.Equal(io.vbs[..27], io.vbs[27..]);

                // 101t moves the apex, which stands in the four side triangles.
                io.write_VBD(m101, m101t, "VB4.vtd");
                io.write_VBDT(m101, m101t, "VB4.txt");
                // Only the four vertices that differ between the shapes are kept, 4 × 12 = 48
                // bytes, and the text lists their indices.
                Assert.Equal(4 * 12, new FileInfo("VB4.vtd").Length);
                Assert.Equal("vertex:1\nvertex:4\nvertex:7\nvertex:10\n", File.ReadAllText("VB4.txt"));

                // Each line gives start/count/total: 18 + 3 + 3 + 3 = 27 vertices over four parts
                // in one mesh.
                Assert.Equal(1, io.save_VBbyTXT(m101, "parts.txt"));
                Assert.Equal(new[] { "V:part0  = 0/18/27", "V:part1  = 18/3/27", "V:part2  = 21/3/27",
                    "V:part3  = 24/3/27", "meshcount = 1", "partcount = 4" }, File.ReadAllLines("parts.txt"));
            }
        }

        [Fact]
        public void Vertex_batches_follow_one_another_and_restart_when_full()
        {
            using (Viewer v = new Viewer())
            {
                WritableVertexBuffer<VertexPositionColor> wb =
                    new WritableVertexBuffer<VertexPositionColor>(v.Game.GraphicsDevice, 10);
                VertexPositionColor[] batch = new VertexPositionColor[4];
                Assert.Equal(0, wb.WriteData(batch));
                Assert.Equal(4, wb.SetData(batch, 0, 4));
                // With room for 10, batches of 4 land at 0 and 4; a further 3 would end at 11, so
                // it restarts at 0, and the next 3 follow at 3.
                Assert.Equal(0, wb.SetData(batch, 0, 3));
                Assert.Equal(3, wb.SetData(batch, 1, 3));
            }
        }
    }
}
