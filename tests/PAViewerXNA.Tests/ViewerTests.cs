/*
 * Drives the whole viewer through Viewer and checks what key presses lead to: window size and
 * blended shape at start, saving a moved camera with Ctrl+F12, motion playback, recording in
 * serial mode, shape stepping and lighting mode.
 */
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using XFile;
using Xunit;

namespace PAViewerXNA.Tests
{
    public class ViewerTests
    {
        [Fact]
        public void Start_opens_the_configured_size_and_blends_the_key_shapes()
        {
            using (Viewer v = new Viewer())
            {
                v.Frame();
                Assert.Equal(1024, v.Game.GraphicsDevice.PresentationParameters.BackBufferWidth);
                Assert.Equal(768, v.Game.GraphicsDevice.PresentationParameters.BackBufferHeight);

                // At rest: shape 0 (101) with the t and h vertices tilted 0.3 toward 101t and 101h.
                Vector3[] drawn = Viewer.Positions(v.Game.Content.Load<Model>("101"));
                Vector3[] body = Viewer.Positions(v.FreshContent.Load<Model>("101"));
                Vector3[] t = Viewer.Positions(v.FreshContent.Load<Model>("101t"));
                Vector3[] h = Viewer.Positions(v.FreshContent.Load<Model>("101h"));
                Assert.Equal(27, drawn.Length);
                for (int i = 0; i < drawn.Length; i++)
                {
                    Vector3 want = body[i];
                    // A vertex at (0,0,0) moved to (1,0,0) in 101t ends at (0.3,0,0); one also
                    // moved in 101h is blended again from that result.
                    if (t[i] != body[i]) want = want * 0.7f + t[i] * 0.3f;
                    if (h[i] != body[i]) want = want * 0.7f + h[i] * 0.3f;
                    Assert.True(Vector3.Distance(want, drawn[i]) < 1e-4f, "vertex " + i);
                }
            }
        }

        [Fact]
        public void Ctrl_F12_saves_the_moved_camera_into_the_set_switched_to()
        {
            using (Viewer v = new Viewer())
            {
                // The two F2 frames pick set 2, the folder saved and reread below; the Up and X+Q
                // frames change the camera and light values checked there.
                v.Frame(Keys.F2);
                v.Frame(Keys.F2);
                v.Frame(Keys.Up);
                v.Frame(Keys.X, Keys.Q);
                v.Frame(Keys.LeftControl, Keys.F12);
                Settings saved = new Settings();
                saved.load(2);
                Assert.Equal(5.5f, saved.cmX, 4);
                Assert.Equal(1.1f, saved.cmY, 4);
                LightSettings lights = new LightSettings();
                lights.load(2);
                // Only diffuse[1].X has moved, 0.005 above 0.9647059; diffuse[0].X stays 1.
                Assert.Equal(0.9647059f + 0.005f, lights.diffuse[1].X, 4);
                Assert.Equal(1f, lights.diffuse[0].X);
            }
        }

        [Fact]
        public void Holding_M_plays_the_set_motion_into_the_speed()
        {
            using (Viewer v = new Viewer())
            {
                v.Frame(Keys.M);
                // the second value of dir1/motion.csv, 73, scaled and averaged over five frames
                Assert.Equal((0.73f + 0.5f) / 5, v.Field<float>("vbr"), 4);
            }
        }

        [Fact]
        public void R_in_serial_mode_records_the_third_reading_until_released()
        {
            using (Viewer v = new Viewer())
            {
                v.Frame(Keys.A);
                v.Frame(Keys.R);
                v.Frame(Keys.R);
                v.Frame();
                // A selects serial mode; each of the two frames with R held adds one line, and
                // with no board attached the reading is 0.
                Assert.Equal(new[] { "0", "0" }, File.ReadAllLines("motion.csv"));
            }
        }

        [Fact]
        public void F11_below_zero_wraps_into_the_last_shape()
        {
            using (Viewer v = new Viewer())
            {
                v.Frame(Keys.F1);
                v.Frame(Keys.F11);
                // Stepping below shape 0 wraps vbr to near the top of its range, between 3.8 and
                // 3.95.
                Assert.InRange(v.Field<float>("vbr"), 3.8f, 3.95f);
            }
        }

        [Fact]
        public void B_and_A_switch_the_effects_per_pixel_lighting()
        {
            using (Viewer v = new Viewer())
            {
                // The effect is taken before the key frames, so the checks below see B and A
                // change this same instance.
                BasicEffect effect = (BasicEffect)v.Game.Content.Load<Model>("101").Meshes[0].Effects[0];
                v.Frame(Keys.B);
                Assert.False(effect.PreferPerPixelLighting);
                v.Frame(Keys.A);
                Assert.True(effect.PreferPerPixelLighting);
            }
        }
    }
}
