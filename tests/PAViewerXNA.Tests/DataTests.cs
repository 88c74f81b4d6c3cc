/*
 * Checks that stored data survives a round trip: camera and light sets per numbered folder, the
 * base config, recorded motions and the running speed average. Each test that touches files first
 * moves into a fresh copy of the shipped data through Data.EnterCopy.
 */
using System.IO;
using Microsoft.Xna.Framework;
using XFile;
using Xunit;

namespace PAViewerXNA.Tests
{
    public class DataTests
    {
        [Fact]
        public void A_set_saved_for_its_folder_loads_back_the_same_values()
        {
            Data.EnterCopy();
            Settings s = new Settings { BR = 1, BG = 2, BB = 3, cmX = 4.5f, cmY = -1.25f, rot = 3.5f, lx = 0.5f, ly = 0.25f, lz = -2 };
            s.save(3);
            Settings back = new Settings();
            back.load(3);
            Assert.Equal(new float[] { 1, 2, 3, 4.5f, -1.25f, 3.5f, 0.5f, 0.25f, -2 },
                new float[] { back.BR, back.BG, back.BB, back.cmX, back.cmY, back.rot, back.lx, back.ly, back.lz });

            LightSettings l = new LightSettings();
            for (int i = 0; i < 3; i++)
            {
                l.diffuse[i] = new Vector3(i, 0.5f, 0.25f);
                l.direction[i] = new Vector3(-1, i, 2);
            }
            // The longer file already at this path shows that save replaces it: 72 bytes is two
            // arrays of three Vector3 values, each three 4-byte floats (2 × 3 × 3 × 4).
            File.WriteAllBytes("dir3/light.dat", new byte[100]);
            l.save(3);
            Assert.Equal(72, new FileInfo("dir3/light.dat").Length);
            LightSettings lb = new LightSettings();
            lb.load(3);
            Assert.Equal(l.diffuse, lb.diffuse);
            Assert.Equal(l.direction, lb.direction);
        }

        [Fact]
        public void Base_settings_read_port_width_and_height_in_that_order()
        {
            Data.EnterCopy();
            File.WriteAllText("config.txt", "7\n800\n600\n");
            Settings2 b = new Settings2();
            b.load();
            Assert.Equal(new[] { 7, 800, 600 }, new[] { b.portnumber, b.screenW, b.screenH });
        }

        [Fact]
        public void A_recording_saved_then_loaded_plays_back_in_a_loop()
        {
            Data.EnterCopy();
            motions rec = new motions();
            rec.Init(10);
            rec.write(5);
            rec.write(-3);
            rec.write(40);
            rec.save();

            motions play = new motions();
            play.Init(10);
            play.load("motion.csv");
            Assert.Equal(3, play.count);
            // Playback starts at the second stored value and wraps: reads give -3 and 40, then 5
            // again after the last value.
            Assert.Equal(new[] { -3, 40, 5, -3 }, new[] { play.read(), play.read(), play.read(), play.read() });

            File.Copy("motion.csv", "dir2/motion.csv");
            motions set = new motions();
            set.Init(10);
            // load2 takes the folder number, and mv keeps the values in file order.
            set.load2(2);
            Assert.Equal(new[] { 5, -3, 40 }, set.mv[..set.count]);
        }

        [Fact]
        public void Speed_average_takes_the_newest_values_and_drops_the_oldest()
        {
            avgbuf a = new avgbuf();
            a.Init(3);
            a.add(1, 3);
            a.add(2, 3);
            // After Init(3), 1 + 2 + 6 over 3 gives 3; then the newest two, 6 and 4, give 5; then
            // 6, 4 and 2 give 4, so 1 and 2 have dropped out.
            Assert.Equal(3, a.add(6, 3));
            Assert.Equal(5, a.add(4, 2));
            Assert.Equal(4, a.add(2, 3));
        }
    }
}
