/*
 * Drives GameMain one frame at a time with chosen keys held, reads its private fields and loads
 * untouched model copies, after Data has moved the process into a fresh copy of the shipped data.
 * The current directory and keyboard state belong to the whole process, so the assembly runs tests
 * one at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using XFile;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PAViewerXNA.Tests
{
    /// <summary>
    /// Runs GameMain frame by frame in a copy of the shipped data, with the keys a test holds.
    /// </summary>
    public sealed class Viewer : IDisposable
    {
        public readonly GameMain Game;
        public readonly ContentManager FreshContent;

        public Viewer()
        {
            Data.EnterCopy();
            Game = new GameMain();
            // one Update a frame: a fixed time step catches up with several after a slow frame
            Game.IsFixedTimeStep = false;
            // The first frame initialises the game and loads its content, so tests see the models
            // already set up.
            Game.RunOneFrame();
            // A second content manager keeps its own cache, so models from it stay as built, apart
            // from the game's copies.
            FreshContent = new ContentManager(Game.Services, "Content");
        }

        public void Frame(params Keys[] keys)
        {
            // The framework's non-public static Keyboard.SetKeys fixes the state that
            // Keyboard.GetState reports, and the keys stay held until it is called again.
            typeof(Keyboard).GetMethod("SetKeys", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { new List<Keys>(keys) });
            Game.RunOneFrame();
        }

        public T Field<T>(string name)
        {
            // GetField gives null for an unknown name, so a wrong name fails here with
            // NullReferenceException.
            return (T)typeof(GameMain).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Game);
        }

        public static Vector3[] Positions(Model model)
        {
            VertexBuffer vb = model.Meshes[0].MeshParts[0].VertexBuffer;
            VertexPositionNormalTexture[] v = new VertexPositionNormalTexture[vb.VertexCount];
            vb.GetData(v);
            return Array.ConvertAll(v, x => x.Position);
        }

        public void Dispose()
        {
            // A frame with no keys releases every key, so held keys do not carry into the next
            // Viewer.
            Frame();
            FreshContent.Dispose();
            Game.Dispose();
        }
    }

    static class Data
    {
        /// <summary>Copies the shipped data into a new temporary folder and works there.</summary>
        public static void EnterCopy()
        {
            string dir = Directory.CreateTempSubdirectory("paviewer").FullName;
            string from = AppContext.BaseDirectory;
            File.Copy(Path.Combine(from, "config.txt"), Path.Combine(dir, "config.txt"));
            // Only config.txt and the files directly inside each dir* folder are copied.
            foreach (string d in Directory.GetDirectories(from, "dir*"))
            {
                string to = Directory.CreateDirectory(Path.Combine(dir, Path.GetFileName(d))).FullName;
                foreach (string f in Directory.GetFiles(d))
                    File.Copy(f, Path.Combine(to, Path.GetFileName(f)));
            }
            // Relative paths such as dir3/light.dat now resolve inside the copy.
            Directory.SetCurrentDirectory(dir);
        }
    }
}
