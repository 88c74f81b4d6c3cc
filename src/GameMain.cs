/*
 * Runs an XNA viewer that deforms one model each frame by blending vertex positions from twelve
 * loaded shape models, and lights it with three directional lights the user can adjust. Load2
 * reads the shapes into vba and lists which vertices differ in two extra shape banks. It also
 * restores the camera and light values saved under a directory number. Update turns keyboard,
 * mouse, motion data or serial readings into a blend position vbr and a mix weight tiltState, then
 * writes the blended positions into vbData3. Draw uploads vbData3 into the drawn model and
 * projects three-vertex mesh parts to screen points that act as a mouse hotspot. It then draws
 * either a debug readout or sprites around that hotspot.
 */
namespace XFile
{
    using System;
    using System.IO.Ports;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Audio;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    using Microsoft.Xna.Framework.Media;
    using System.Management;// need to add "Reference" "System.Management".

    // for serial

    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class GameMain : Game
    {
        /// <summary>
        /// グラフィックデバイスの情報の設定、管理する。
        /// </summary>

        GraphicsDeviceManager graphics;

        /// <summary>
        /// SpriteBatchクラス（スプライトを表示するために必要）のインスタンス
        /// </summary>
        SpriteBatch spriteBatch;

        /// <summary>
        /// フォント表示用のインスタンス
        /// </summary>
        SpriteFont font;

        /// <summary>
        /// Slots 0–3, 4–7 and 8–11 hold three banks of four shapes each and are read into vba by
        /// slot number. Slot 19 is the model that is drawn and whose vertex buffer is rewritten
        /// every frame.
        /// </summary>
        Model[] models = new Model[20];
        /// <summary>
        /// Only slot 0 is used: a marker drawn at the look-at point in debug mode.
        /// </summary>
        Model[] sysmodels = new Model[2];
        /// <summary>
        /// Filled from models[19] on every Load2.
        /// </summary>
        Matrix[] absoluteBoneTransforms;
        /// <summary>
        /// Translation applied to the drawn model after its Y rotation. Nothing in this class
        /// changes it from zero.
        /// </summary>
        Vector3 modelpos = Vector3.Zero;
        /// <summary>
        /// Reused each Draw to place the debug marker at (lkX, lkY, lkZ).
        /// </summary>
        Vector3 centerpos = Vector3.Zero;
        /// <summary>
        /// Supplies the back-buffer size and the serial port number. It is loaded once, in the
        /// constructor.
        /// </summary>
        Settings2 basesetting = new Settings2();

        /// <summary>
        /// ardval[2] drives the blend in serial mode, and all three ardval entries appear in the
        /// debug readout.
        /// </summary>
        mySerial serial = new mySerial();

        /// <summary>
        /// The camera sits at (cmX, cmY, 0) and looks at (lkX, lkY, lkZ). rotation turns the model
        /// about Y, not the camera. Load2 overwrites all six values from setting.
        /// </summary>
        float rotation = MathHelper.Pi;
        float cmX = 5.0f;
        float cmY = 0;
        float lkX;
        float lkY;
        float lkZ;

        /// <summary>
        /// Mouse position and wheel value as of the previous Update, used to form per-frame deltas.
        /// </summary>
        int mouseX;
        int mouseY;
        int mouseWH;
        /// <summary>
        /// Mouse position when insert mode began. Only bY is read, as the baseline for depth.
        /// </summary>
        int bX;
        int bY;
        /// <summary>
        /// Insert depth, computed as (bY - mouseY) / 200 and never negative. It drives the blend
        /// when neither motion playback nor serial mode is active.
        /// </summary>
        float depth;

        /// <summary>
        /// texture2 marks each projected triangle in debug mode. texture3, texture4 and mozaik are
        /// drawn around triangles[2] otherwise.
        /// </summary>
        Texture2D texture;
        Texture2D texture2;
        Texture2D texture3;
        Texture2D texture4;
        Texture2D mozaik;

        /// <summary>
        /// After Load2 all three names refer to one array, with one entry per vertex of the first
        /// mesh part. Update fills its positions and Draw uploads it.
        /// </summary>
        VertexPositionNormalTexture[] vbData1;
        VertexPositionNormalTexture[] vbData2;
        VertexPositionNormalTexture[] vbData3;
        /// <summary>
        /// Shape store: Update reads vertex i of slot s from vbs[i + cnt * s], where cnt is the
        /// vertex count of one model.
        /// </summary>
        vbIO vba;
        /// <summary>
        /// Per-directory camera values and clear color.
        /// </summary>
        Settings setting;
        /// <summary>
        /// Number of shapes in one bank. vbr wraps within [0, vbmax).
        /// </summary>
        int vbmax;
        /// <summary>
        /// Blend position: the integer part picks a shape and the fraction sets the mix toward the
        /// next one. For example, vbr = 1.25 gives start 1, end 2 and r 0.25.
        /// </summary>
        float  vbr;
        int start;
        int end;
        float r;

        float[] pitchs = new float[20];
        float[] rolls = new float[20];
        float[] aspeeds = new float[20];
        /// <summary>
        /// The speed passes through speedbuf and its change from the last frame through speeddbuf.
        /// In each case the return value is used in place of the input.
        /// </summary>
        avgbuf speedbuf = new avgbuf();
        avgbuf speeddbuf = new avgbuf();

        /// <summary>
        /// aspeed is the current speed value, aspeed0 is last frame's value, and aspeedd is their
        /// difference.
        /// </summary>
        float aspeed;
        float aspeed0;
        float aspeedd;

        bool debugmode = false;
        /// <summary>
        /// True while R is held. Recording restarts on the press and is saved on the release.
        /// </summary>
        bool isRec = false;
        int currentDir;
        bool isMot = false;
        /// <summary>
        /// isMot as of the previous frame outside serial mode. It lets the first frame after M is
        /// released zero depth.
        /// </summary>
        bool isMot0 = false;

        /// <summary>
        /// mot1 records serial readings. mots[0] is re-created by every Load2 and read while M is
        /// held.
        /// </summary>
        motions mot1 = new motions();
        motions[] mots = new motions[20];

        /// <summary>
        /// Weight of the second and third banks over the body blend. The PageUp and PageDown keys
        /// keep it in [0, 1], but the speed paths set it to 0.3 minus five times the filtered
        /// change.
        /// </summary>
        float tiltState;
        /// <summary>
        /// Tvdif lists the vertex indexes where models[5] differs from models[1], and Hvdif those
        /// where models[9] differs. Only these vertices are mixed with banks 4–7 and 8–11.
        /// </summary>
        vertexdif Tvdif = new vertexdif();
        vertexdif Hvdif = new vertexdif();

        /// <summary>
        /// True while a left-button drag that began on the hotspot is in progress.
        /// </summary>
        bool isInsert = false;
        bool isUpdateOn = true;
        /// <summary>
        /// Cleared in any frame where F1–F8 is down, which freezes the model at shape 0 with no
        /// tilt. Load2 and the start of each Update set it again.
        /// </summary>
        bool isAnimeOn = true;
        bool isAccmode = false;

        /// <summary>
        /// Three lights copied onto BasicEffect DirectionalLight0–2 in every Draw. setcolors edits
        /// them, and Ctrl+F12 saves their diffuse colors and directions.
        /// </summary>
        LightParameter[] lightParameters = new LightParameter[] { new LightParameter(), new LightParameter(), new LightParameter() };
        Vector3 ambientLightColor = Vector3.Zero;

        bool isPreferPerPixelLighting = true;

        /// <summary>
        /// Per-directory saved diffuse colors and directions for the three lights.
        /// </summary>
        LightSettings mylight = new LightSettings();

        /// <summary>
        /// Index 0–2 of the light that setcolors edits, chosen with Z, X or C.
        /// </summary>
        int selectedLightIndex = 0;



        /// <summary>
        /// Count of projected triangles, reset at the start of each Draw.
        /// </summary>
        int tcnt = 0;

        /// <summary>
        /// basesetting is loaded before the preferred back-buffer size is set, so its screen size
        /// is in place when the graphics device is created.
        /// </summary>
        public GameMain()
        {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
            Window.Title = "PAViewerXNA";
            Window.AllowUserResizing = true;

            basesetting.load();
            graphics.PreferredBackBufferWidth = basesetting.screenW;
            graphics.PreferredBackBufferHeight = basesetting.screenH;
            this.IsMouseVisible = true;
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            // Serial mode is turned on only if a device is found and its port opens. After that,
            // the A and S keys switch it on and off in Update.
            if (serial.finddevice())
            {
                // Runs before base.Initialize, which in XNA calls LoadContent, so the port is set
                // up before any model loads.
                serial.Init(basesetting.portnumber);
                isAccmode = serial.serialPort.IsOpen;
            }


            base.Initialize();
            for (int i = 0; i < 3; i++)
            {
                triangles[tcnt] = new Vector2(0, 0);
            }
        }

        /// <summary>
        /// Screen distance in pixels from the last sampled mouse position to triangles[2]. A
        /// distance under 20 counts as being over the hotspot.
        /// </summary>
        double dis;

        /// <summary>
        /// Screen positions of the centres of three-vertex mesh parts, filled in Draw in mesh
        /// order. Index 2 is the hotspot, and there is room for 100 entries.
        /// </summary>
        Vector2[] triangles = new Vector2[100];

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            // テクスチャ描画に使用するSpriteBatchクラスのインスタンスを作成
            spriteBatch = new SpriteBatch(GraphicsDevice);

            font = Content.Load<SpriteFont>("Font");

            // setting must exist before Load2, which calls setting.load.
            setting = new Settings();
            currentDir = 1;
            Load2(currentDir);

            sysmodels[0] = Content.Load<Model>("centerp");
            texture = Content.Load<Texture2D>("tex1");
            texture2 = Content.Load<Texture2D>("tex2");
            texture3 = Content.Load<Texture2D>("target1");
            texture4 = Content.Load<Texture2D>("insert");
            mozaik = Content.Load<Texture2D>("mozaik");


        }

        /// <summary>
        /// Reloads everything tied to a directory number: shapes, motion data, vertex difference
        /// lists, camera and lights. It is called once from LoadContent and again from Update on
        /// F1–F6, with 10 added to the number while Left Shift is held.
        /// </summary>
        protected void Load2(int dir)
        {
            currentDir = dir;
            // mots[0] is re-created for every dir, but its data is loaded only for dir 1.
            mots[0] = new motions();
            mots[0].Init(10000);

            // Model files are loaded only when dir is 1. For any other dir, the rest of the method
            // works on the models already held.
            if (dir == 1) {
            models[0] = Content.Load<Model>("101");
            models[1] = Content.Load<Model>("102");
            models[2] = Content.Load<Model>("103");
            models[3] = Content.Load<Model>("104");
            models[4] = Content.Load<Model>("101t");
            models[5] = Content.Load<Model>("102t");
            models[6] = Content.Load<Model>("103t");
            models[7] = Content.Load<Model>("104t");
            models[8] = Content.Load<Model>("101h");
            models[9] = Content.Load<Model>("102h");
            models[10] = Content.Load<Model>("103h");
            models[11] = Content.Load<Model>("104h");
            models[19] = Content.Load<Model>("101");
            mots[0].load2(dir);
            }

            // enableEffects overwrites lightParameters with the model's default lights, so it must
            // run before the saved diffuse colors and directions are applied at the end of this
            // method.
            this.absoluteBoneTransforms = new Matrix[models[19].Bones.Count];
            models[19].CopyAbsoluteBoneTransformsTo(this.absoluteBoneTransforms);
            enableEffects(models[19]);


            // vbData1 is sized from models[0]. models[19] is loaded from the same asset, so its
            // vertex count matches when Draw uploads this array into it.
            int vcount = models[0].Meshes[0].MeshParts[0].VertexBuffer.VertexCount;
            vbData1 = new VertexPositionNormalTexture[vcount];
            models[0].Meshes[0].MeshParts[0].VertexBuffer.GetData<VertexPositionNormalTexture>(vbData1);


            // vbData1, vbData2 and vbData3 all point to the same array. Writing to vbData3 in
            // Update also changes the other two.
            vbData2 = vbData1;
            vbData3 = vbData1;

            vba = new vbIO();
            // Reserves 20 slots of vcount vertices each. Slots 0–11 are then filled from models
            // 0–11 in order.
            vba.Init(vcount, 20);
            for (int i = 0; i < 12; i++)
            {
                vba.read_VB2(models[i],  i);
            }

            // The two difference lists are initialised again on every call, with a capacity of
            // 100000 indexes each.
            Tvdif.Init(100000);
            Hvdif.Init(100000);
            // Each vertex is compared against models[1] with exact Vector3 equality, so any
            // difference, however small, puts its index in the list. These lists decide which
            // vertices the tilt passes in Update touch.
            vcount = models[19].Meshes[0].MeshParts[0].VertexBuffer.VertexCount;
            VertexPositionNormalTexture[] vbtemp1 = new VertexPositionNormalTexture[vcount];
            models[1].Meshes[0].MeshParts[0].VertexBuffer.GetData<VertexPositionNormalTexture>(vbtemp1);
            VertexPositionNormalTexture[] vbtemp2t = new VertexPositionNormalTexture[vcount];
            models[5].Meshes[0].MeshParts[0].VertexBuffer.GetData<VertexPositionNormalTexture>(vbtemp2t);
            VertexPositionNormalTexture[] vbtemp2h = new VertexPositionNormalTexture[vcount];
            models[9].Meshes[0].MeshParts[0].VertexBuffer.GetData<VertexPositionNormalTexture>(vbtemp2h);

            for (int i = 0; i < vcount; i++)
            {
                if (vbtemp1[i].Position != vbtemp2t[i].Position)
                {
                    Tvdif.add(i);

                }
            }
            for (int i = 0; i < vcount; i++)
            {
                if (vbtemp1[i].Position != vbtemp2h[i].Position)
                {
                    Hvdif.add(i);

                }
            }
            // Only slots 0–3 form the body cycle. Banks 4–7 and 8–11 are reached by adding an
            // offset to the same start and end.
            vbmax = 4;
            // Camera values saved for this dir replace the current ones.
            setting.load(dir);
            cmX = setting.cmX;
            cmY = setting.cmY;
            rotation = setting.rot;
            lkX = setting.lx;
            lkY = setting.ly;
            lkZ = setting.lz;

            speedbuf.Init(20);
            speeddbuf.Init(20);

            // Set again here, but Update clears it again in the same frame if an F key is still
            // held.
            isAnimeOn = true;

            // Only the diffuse colors and directions are restored. Enabled and SpecularColor keep
            // the defaults that enableEffects copied from the model.
            mylight.load(dir);
            for(int i=0; i<3;i++){
                lightParameters[i].DiffuseColor = mylight.diffuse[i];
                lightParameters[i].Direction = mylight.direction[i];
            }




        }

        /// <summary>
        /// Allows you to set current light setting to the model
        /// </summary>
        /// <param name="model"></param>
        protected void enableEffects(Model model)
        {
            // Every effect must be a BasicEffect or the cast throws. Each effect receives default
            // lighting, so lightParameters and ambientLightColor end with the values of the last
            // effect visited, and Draw later pushes these onto every effect.
            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (Effect effect in mesh.Effects)
                {
                    BasicEffect basicEffect = (BasicEffect)effect;

                    // Step 1: use reference settings
                    basicEffect.EnableDefaultLighting();

                    // Setp 2: change setting according to the lightParameters
                    lightParameters[0].Enabled = basicEffect.DirectionalLight0.Enabled;
                    lightParameters[0].DiffuseColor = basicEffect.DirectionalLight0.DiffuseColor;
                    lightParameters[0].SpecularColor = basicEffect.DirectionalLight0.SpecularColor;
                    lightParameters[0].Direction = basicEffect.DirectionalLight0.Direction;

                    lightParameters[1].Enabled = basicEffect.DirectionalLight1.Enabled;
                    lightParameters[1].DiffuseColor = basicEffect.DirectionalLight1.DiffuseColor;
                    lightParameters[1].SpecularColor = basicEffect.DirectionalLight1.SpecularColor;
                    lightParameters[1].Direction = basicEffect.DirectionalLight1.Direction;

                    lightParameters[2].Enabled = basicEffect.DirectionalLight2.Enabled;
                    lightParameters[2].DiffuseColor = basicEffect.DirectionalLight2.DiffuseColor;
                    lightParameters[2].SpecularColor = basicEffect.DirectionalLight2.SpecularColor;
                    lightParameters[2].Direction = basicEffect.DirectionalLight2.Direction;

                    this.ambientLightColor = basicEffect.AmbientLightColor;
                    basicEffect.PreferPerPixelLighting = true;
                }
            }
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            if (isUpdateOn)
            {
                // Left Shift adds 10 to the directory chosen with F1–F6. For example, Shift+F2
                // calls Load2(12).
                int ofs = 0;
                if (Keyboard.GetState().IsKeyDown(Keys.LeftShift)) {
                    ofs = 10;
                }
                // A load happens only if the previous frame cleared isAnimeOn. Holding F1
                // therefore loads on its second held frame, not its first, and then keeps
                // reloading in later frames while the key stays down.
                if (Keyboard.GetState().IsKeyDown(Keys.F1)&& !isAnimeOn) {
                    Load2(1 + ofs);

                }
                if (Keyboard.GetState().IsKeyDown(Keys.F2)&& !isAnimeOn) {
                    Load2(2 + ofs);
                }
                if (Keyboard.GetState().IsKeyDown(Keys.F3) && !isAnimeOn) {
                    Load2(3 + ofs);
                }
                if (Keyboard.GetState().IsKeyDown(Keys.F4) && !isAnimeOn) {
                    Load2(4 + ofs);
                }
                if (Keyboard.GetState().IsKeyDown(Keys.F5) && !isAnimeOn) {
                    Load2(5 + ofs);
                }
                if (Keyboard.GetState().IsKeyDown(Keys.F6) && !isAnimeOn) {
                    Load2(6 + ofs);
                }
                // Reset before the checks below, which clear it again while any of F1–F8 is held.
                isAnimeOn = true;

                // A and B choose per-pixel or per-vertex lighting for Draw. A also switches serial
                // mode on further down.
                if (Keyboard.GetState().IsKeyDown(Keys.A))
                {
                    isPreferPerPixelLighting = true;
                }
                if (Keyboard.GetState().IsKeyDown(Keys.B))
                {
                    isPreferPerPixelLighting = false;
                }
                if (Keyboard.GetState().IsKeyDown(Keys.F1))
                {
                    isAnimeOn = false;
                }
                if (Keyboard.GetState().IsKeyDown(Keys.F2))
                {
                    isAnimeOn = false;
                }
                if (Keyboard.GetState().IsKeyDown(Keys.F3))
                {
                    isAnimeOn = false;
                }
                if (Keyboard.GetState().IsKeyDown(Keys.F4))
                {
                    isAnimeOn = false;
                }
                if (Keyboard.GetState().IsKeyDown(Keys.F5))
                {
                    isAnimeOn = false;
                }
                if (Keyboard.GetState().IsKeyDown(Keys.F6))
                {
                    isAnimeOn = false;
                }
                if (Keyboard.GetState().IsKeyDown(Keys.F7))
                {
                    isAnimeOn = false;
                }
                if (Keyboard.GetState().IsKeyDown(Keys.F8))
                {
                    isAnimeOn = false;
                }
                if (Keyboard.GetState().IsKeyDown(Keys.PageDown))
                {
                    tiltState += 0.01f;
                }
                if (Keyboard.GetState().IsKeyDown(Keys.PageUp))
                {
                    tiltState -= 0.01f;
                }
                // tiltState is kept in [0, 1] so that the blends in the Tvdif and Hvdif passes
                // remain a mix and do not extrapolate. The speed-driven paths below write tiltState
                // after this clamp, so their values are not clamped.
                if (tiltState > 1)
                    tiltState = 1;
                if (tiltState < 0)
                    tiltState = 0;


                // With Left Shift, the arrow keys move the look-at point by 0.01 (Y with up and
                // down, Z with right and left). Without it, they move the camera height by 0.1 and
                // turn the model by 0.05 radians per frame.
                if (Keyboard.GetState().IsKeyDown(Keys.LeftShift))
                {
                    if (Keyboard.GetState().IsKeyDown(Keys.Up))
                    {
                        lkY += 0.01f;
                    }
                    if (Keyboard.GetState().IsKeyDown(Keys.Down))
                    {
                        lkY -= 0.01f;
                    }
                    if (Keyboard.GetState().IsKeyDown(Keys.Right))
                    {
                        lkZ += 0.01f;
                    }
                    if (Keyboard.GetState().IsKeyDown(Keys.Left))
                    {
                        lkZ -= 0.01f;
                    }
                }
                else
                {
                    if (Keyboard.GetState().IsKeyDown(Keys.Up))
                    {
                        cmY += 0.1f;
                    }
                    if (Keyboard.GetState().IsKeyDown(Keys.Down))
                    {
                        cmY -= 0.1f;
                    }
                    if (Keyboard.GetState().IsKeyDown(Keys.Right))
                    {
                        rotation += 0.05f;
                    }
                    if (Keyboard.GetState().IsKeyDown(Keys.Left))
                    {
                        rotation -= 0.05f;
                    }
                }

                // F10 and F11 step vbr by 0.1 with wraparound. From 3.95, F10 gives 4.05, which
                // wraps to 0; from 0.05, F11 gives -0.05, which wraps to 3.9. The speed paths
                // below replace vbr whenever their value lies strictly between 0 and 2.
                if (Keyboard.GetState().IsKeyDown(Keys.F10))
                {
                    vbr += 0.1f;
                    if (vbr >= vbmax)
                        vbr = 0;
                }
                if (Keyboard.GetState().IsKeyDown(Keys.F11))
                {
                    vbr -= 0.1f;
                    if (vbr < 0)
                        vbr = vbmax - 0.1f;
                }

                // F12 alone turns the debug readout on and Shift+F12 turns it off. Holding Ctrl as
                // well also saves the camera and lights under currentDir.
                if (Keyboard.GetState().IsKeyDown(Keys.F12))
                {
                    if (Keyboard.GetState().IsKeyDown(Keys.LeftShift))
                    {
                        debugmode = false;
                    }
                    if (Keyboard.GetState().IsKeyUp(Keys.LeftShift))
                    {
                        debugmode = true;
                    }

                    if (Keyboard.GetState().IsKeyDown(Keys.LeftControl))
                    {
                        // The current camera values are copied into the settings and then
                        // saved, as the lights are below.
                        setting.cmX = cmX;
                        setting.cmY = cmY;
                        setting.rot = rotation;
                        setting.lx = lkX;
                        setting.ly = lkY;
                        setting.lz = lkZ;
                        setting.save(currentDir);

                        mylight.diffuse[0] = lightParameters[0].DiffuseColor;
                        mylight.direction[0] = lightParameters[0].Direction;
                        mylight.diffuse[1] = lightParameters[1].DiffuseColor;
                        mylight.direction[1] = lightParameters[1].Direction;
                        mylight.diffuse[2] = lightParameters[2].DiffuseColor;
                        mylight.direction[2] = lightParameters[2].Direction;

                    
                        mylight.save(currentDir);
                    }
                }

                // On the first frame R is held, mot1 is reset to 10000 entries. Releasing R saves
                // it. Samples are written only in serial mode.
                if (Keyboard.GetState().IsKeyDown(Keys.R))
                {
                    if (!isRec)
                    {
                        mot1.Init(10000);
                    }
                    isRec = true;
                }
                else
                {
                    if (isRec)
                    {
                        mot1.save();
                    }
                    isRec = false;
                }
                if (Keyboard.GetState().IsKeyDown(Keys.M))
                {
                    isMot = true;
                }
                else
                {
                    isMot = false;
                }


                // 終了
                if (
                    GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed ||
                    Keyboard.GetState().IsKeyDown(Keys.Escape))
                {
                    this.Exit();
                    return;
                }

                // When A and S are both held, S wins because it is checked last.
                if (Keyboard.GetState().IsKeyDown(Keys.A))
                {
                    isAccmode = true;
                }
                if (Keyboard.GetState().IsKeyDown(Keys.S))
                {
                    isAccmode = false;
                }


                // Deltas are measured against the values stored last frame, so the first frame
                // measures from (0, 0) and a wheel value of 0.
                MouseState ms = Mouse.GetState();

                int dx = ms.X - mouseX;
                int dy = ms.Y - mouseY;
                int dwh = ms.ScrollWheelValue - mouseWH;
                // Outside insert mode, a left drag turns the model and moves the camera height,
                // and a right drag moves the look-at point. The wheel changes cmX by 0.001 per
                // unit, so one detent of 120 changes it by 0.12.
                if (!isInsert)
                {
                    if (ms.LeftButton == ButtonState.Pressed)
                    {
                        rotation += 0.01f * dx;
                        cmY += 0.01f * dy;
                    }
                    if (ms.RightButton == ButtonState.Pressed)
                    {
                        lkZ += 0.002f * dx;
                        lkY += 0.002f * dy;
                    }
                    if (dwh != 0)
                    {
                        cmX = cmX - 0.001f * dwh;
                    }

                    // Insert mode starts when the left button is down within 20 pixels of the
                    // hotspot, outside serial mode. dis was measured last frame, so it reflects
                    // where the cursor was then.
                    if (ms.LeftButton == ButtonState.Pressed && dis < 20 && !isAccmode)
                    {
                        isInsert = true;
                        this.IsMouseVisible = false;
                        bX = mouseX;
                        bY = mouseY;
                    }
                }
                if (isInsert)
                {
                    // Depth grows by 1 for every 200 pixels the mouse rises above where insert
                    // began; 100 pixels up gives 0.5, and any point below gives 0. mouseY still
                    // holds last frame's value at this point.
                    depth = (bY - mouseY) / 200.0f;
                    if (depth < 0)
                        depth = 0;

                    if (ms.LeftButton == ButtonState.Released)
                    {
                        isInsert = false;
                        this.IsMouseVisible = true;
                        depth = 0;
                    }
                }

                mouseX = ms.X;
                mouseY = ms.Y;
                mouseWH = ms.ScrollWheelValue;
                // Uses triangles[2] as projected by the most recent Draw.
                dis = Math.Sqrt(Math.Pow(triangles[2].X - mouseX, 2) + Math.Pow(triangles[2].Y - mouseY, 2));

                // Light editing receives this frame's mouse deltas, so moving the mouse with Ctrl
                // held also steers the selected light.
                setcolors(Keyboard.GetState(), dx, dy, dwh);

                // moser motion
                if (!isAccmode)
                {
                    if (isMot)
                    {
                        aspeed0 = aspeed;
                        // The motion value is scaled before speedbuf: a reading of 50 gives 50 /
                        // 100 + 0.5 = 1.0.
                        aspeed = mots[0].read() / 100.0f + 0.5f;
                        aspeed = speedbuf.add(aspeed,5);
                        // Only values strictly between 0 and 2 become vbr; anything else leaves
                        // vbr unchanged. A vbr below 2 blends only shapes 0, 1 and 2.
                        if (aspeed > 0 && aspeed < 2.0f)
                        {
                            vbr = aspeed;
                        }
                        aspeedd = aspeed - aspeed0;
                        // tiltState falls as the speed rises. If speeddbuf.add returns 0.02,
                        // tiltState is 0.3 - 0.02 × 5 = 0.2; a return of -0.04 gives 0.5. No clamp
                        // is applied here.
                        tiltState = 0.3f - speeddbuf.add(aspeedd,5) * 5.0f;

                    }
                    else
                    {
                        // On the first frame after M is released, depth is zeroed before it feeds
                        // speedbuf.
                        if (isMot0)
                        {
                            depth = 0f;
                        }
                        aspeed0 = aspeed;
                        // Unlike the other two paths, depth goes into speedbuf with no scaling or
                        // offset.
                        aspeed = speedbuf.add(depth,5);
                        if (aspeed > 0 && aspeed < 2.0f)
                        {
                            vbr = aspeed;
                        }
                        aspeedd = aspeed - aspeed0;
                        tiltState = 0.3f - speeddbuf.add(aspeedd,5) * 5.0f;

                    }
                    isMot0 = isMot;

                }


                // In serial mode, ardval[2] passes through speedbuf before it is scaled, the
                // reverse of the M path. If speedbuf returns a reading of 50 unchanged, aspeed is
                // 1.0.
                if (isAccmode)
                {




                    if (isRec)
                    {
                        mot1.write(serial.ardval[2]);
                    }
                    aspeed0 = aspeed;
                    aspeed = speedbuf.add(serial.ardval[2],5);
                    aspeed = aspeed / 100.0f + 0.5f ;
                    if (aspeed > 0 && aspeed < 2.0f)
                    {
                        vbr = aspeed;
                    }
                    aspeedd = aspeed - aspeed0;
                    tiltState = 0.3f - speeddbuf.add(aspeedd,5) * 5.0f;


                }

                // With animation off, the model is held at shape 0. vbr 0 gives start 0, end 1 and
                // r 0, and a tilt of 0 leaves the listed vertices at the body blend.
                if (!isAnimeOn)
                {
                    aspeed = 0;
                    vbr = 0;
                    tiltState = 0;
                }


                // vbr = 3.3 gives start 3 and end 4, which wraps to 0, with r 0.3, so the result
                // is 70% shape 3 and 30% shape 0.
                start = (int)Math.Floor(vbr);
                end = start + 1;


                // cnt is the stride between slots in vba.vbs and must equal the count each slot
                // was read with.
                int cnt = this.models[19].Meshes[0].MeshParts[0].VertexBuffer.VertexCount;

                if (end >= vbmax)
                {
                    end = 0;
                }
                r = vbr - start;

                // Writes the body blend into every vertex position of vbData3. Normals and texture
                // coordinates keep what the array already holds.
                for (int i = 0; i < cnt; i++)
                {
                    Vector3 v1 = vba.vbs[i + cnt * start] * (1.0f - r) + vba.vbs[i + cnt * end] * r;

                    vbData3[i].Position = v1;
                }


                for (int i = 0; i < Tvdif.count; i++)
                {
                    int j = Tvdif.buf[i];
                    Vector3 v1 = vbData3[j].Position;
                    // The second bank of four shapes starts at index 4, so the same start, end and
                    // r are reused with an offset of 4. Only vertices listed in Tvdif move.
                    // tiltState then mixes this result over the body blend, with 0 giving the body
                    // alone and 1 giving this bank alone.
                    Vector3 v2 = vba.vbs[j + cnt * (start + 4)] * (1.0f - r) + vba.vbs[j + cnt * (end + 4)] * r;
                    vbData3[j].Position = v1 * (1.0f - tiltState) + v2 * tiltState;
                }
                // Works like the pass above but uses bank 8–11 and the Hvdif list. It runs after
                // that pass, so a vertex in both lists is mixed twice.
                for (int i = 0; i < Hvdif.count; i++)
                {
                    int j = Hvdif.buf[i];
                    Vector3 v1 = vbData3[j].Position;
                    Vector3 v2 = vba.vbs[j + cnt * (start + 8)] * (1.0f - r) + vba.vbs[j + cnt * (end + 8)] * r;
                    vbData3[j].Position = v1 * (1.0f - tiltState) + v2 * tiltState;
                }


                base.Update(gameTime);
            }
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            // 画面をクリアする
            GraphicsDevice.Clear(new Color(setting.BR, setting.BG, setting.BB));
            // Set every frame because SpriteBatch.Begin in the previous Draw changes the depth
            // state.
            GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            {
                // Uses a 30-degree vertical field of view with the viewport's current aspect
                // ratio, so resizing the window keeps proportions. The near plane is at 1 and the
                // far plane at 10000.
                Matrix projection =
                    Matrix.CreatePerspectiveFieldOfView(
                        MathHelper.ToRadians(30.0f), GraphicsDevice.Viewport.AspectRatio,
                        1.0f, 10000.0f);
                // A Y rotation of 0 makes mr the identity, so the camera stays at (cmX, cmY, 0).
                Matrix mr = Matrix.CreateRotationY(0.0f);
                Vector3 camera = Vector3.Transform(new Vector3(cmX, cmY, 0.0f), mr);
                Matrix view =
                    Matrix.CreateLookAt(camera,
                        new Vector3(lkX, lkY, lkZ), Vector3.Up);






                Viewport VP = GraphicsDevice.Viewport;


                // triangles is refilled from index 0 in each frame.
                tcnt = 0;
                foreach (ModelMesh mesh in this.models[19].Meshes)
                {
                    foreach (var e in mesh.Effects)
                    {
                        {
                            // World ends up as a Y rotation by rotation + 1.6 radians followed by
                            // a translation to modelpos.
                            IEffectMatrices effect = e as IEffectMatrices;

                            effect.World = this.absoluteBoneTransforms[mesh.ParentBone.Index];
                            effect.View = view;
                            effect.Projection = projection;
                            Matrix rot = Matrix.Identity;
                            rot = rot * Matrix.CreateRotationY(rotation + 1.6f);
                            rot = rot * Matrix.CreateTranslation(modelpos);
                            effect.World = rot;
                        }
                    }

                    // Each effect must be a BasicEffect for this loop. The three lightParameters
                    // are copied onto the effect's lights every frame, so edits from setcolors
                    // show at once.
                    foreach (BasicEffect effect in mesh.Effects)
                    {
                        // Turn on different light for each sub model
                        {
                            for (var i = 0; i < lightParameters.Length; i++)
                            {
                                DirectionalLight l = null;

                                switch (i)
                                {
                                    case 0:
                                        l = effect.DirectionalLight0;
                                        break;

                                    case 1:
                                        l = effect.DirectionalLight1;
                                        break;

                                    case 2:
                                        l = effect.DirectionalLight2;
                                        break;
                                }

                                l.Enabled = lightParameters[i].Enabled;
                                l.DiffuseColor = lightParameters[i].DiffuseColor;
                                l.SpecularColor = lightParameters[i].SpecularColor;
                                l.Direction = lightParameters[i].Direction;
                            }

                            effect.AmbientLightColor = ambientLightColor;
                            effect.PreferPerPixelLighting = isPreferPerPixelLighting;
                        }
                    }
                    // A mesh part with exactly three vertices is treated as a marker. Its vertices
                    // are read back from the GPU buffer, and their centre is projected with the
                    // model's rotation, but no translation, into screen pixels. The X and Y go
                    // into the next triangles slot.
                    foreach (var part in mesh.MeshParts)
                    {
                        if (part.NumVertices == 3)
                        {
                            VertexPositionNormalTexture[] vbData = new VertexPositionNormalTexture[part.VertexBuffer.VertexCount];
                            part.VertexBuffer.GetData<VertexPositionNormalTexture>(vbData);
                            Vector3 tv1 = vbData[part.VertexOffset + 0].Position;
                            Vector3 tv2 = vbData[part.VertexOffset + 1].Position;
                            Vector3 tv3 = vbData[part.VertexOffset + 2].Position;
                            Vector3 tv = (tv1 + tv2 + tv3) / 3.0f;
                            Matrix rot = Matrix.Identity;
                            rot = rot * Matrix.CreateRotationY(rotation + 1.6f);
                            Vector3 startT3D2 = VP.Project(tv, projection, view, rot);
                            triangles[tcnt] = new Vector2(startT3D2.X, startT3D2.Y);
                            tcnt++;

                        }


                    }

                    // Uploads the positions blended in Update into the first part's buffer of each
                    // mesh before that mesh is drawn.
                    mesh.MeshParts[0].VertexBuffer.SetData<VertexPositionNormalTexture>(vbData3);


                    mesh.Draw();
                }
                // In debug mode, draws the marker model at the look-at point.
                if (debugmode)
                    foreach (ModelMesh mesh in this.sysmodels[0].Meshes)
                    {
                        foreach (var e in mesh.Effects)
                        {
                            {
                                IEffectMatrices effect = e as IEffectMatrices;

                                effect.World = this.absoluteBoneTransforms[mesh.ParentBone.Index];
                                effect.View = view;
                                effect.Projection = projection;
                                Matrix rot = Matrix.Identity;
                                centerpos.X = lkX;
                                centerpos.Y = lkY;
                                centerpos.Z = lkZ;
                                rot = rot * Matrix.CreateTranslation(centerpos);
                                effect.World = rot;
                            }
                        }
                        mesh.Draw();
                    }
            }
            //==================================================
            // Sprite描画un
            // 描画設定を作成
            spriteBatch.Begin();

            {
                if (debugmode)
                {
                    // Reciprocal of the frame time; 0.0167 seconds shows about 60.
                    float frame = 1 / (float)(gameTime.ElapsedGameTime.TotalSeconds);
                    spriteBatch.DrawString(font, "fps:" + frame.ToString(), new Vector2(10, 0), Color.White);
                    spriteBatch.DrawString(font, "read:" + serial.ardval[0].ToString() + "/" + serial.ardval[1].ToString() + "/" + serial.ardval[2].ToString(),
                        new Vector2(10, 20), Color.White);
                    spriteBatch.DrawString(font, "vbr" + vbr.ToString(), new Vector2(10, 40), Color.White);
                    spriteBatch.DrawString(font, " start" + start.ToString() + " end" + end.ToString() + " r" + r.ToString(),
                       new Vector2(10, 60), Color.White);
                    showstring(10, 80, "aspeed:", aspeed);

                    showstring(600, 0, "cmX:", cmX);
                    showstring(600, 20, "cmY:", cmY);
                    showstring(600, 40, "rotation:", rotation);
                    showstring(600, 60, "lkX:", lkX);
                    showstring(600, 80, "lxY:", lkY);
                    showstring(600, 100, "lxZ:", lkZ);
                    if (isRec)
                    {
                        showstring(600, 120, "REC:", 0);
                    }
                    if (isMot)
                    {
                        showstring(600, 120, "MOT:", mots[0].count);
                    }


                    showstring(600, 140, "mouseX:", mouseX);
                    showstring(600, 160, "mouseY:", mouseY);
                    showstring(600, 180, "Tit:", tiltState);
                    showstring(600, 200, "speedD:", aspeedd);
                    showstring(600, 220, "TdifCnt:", Tvdif.count);
                    showstring(600, 240, "HdifCnt:", Hvdif.count);
                    showstring(600, 260, "dis:", (float)dis);
                    showstring(600, 280, "depth:", depth);
                    showcolors(10, 100);

                    // Marks the first three projected points, placing each sprite's top-left 50
                    // pixels up and left of its point.
                    for (int i = 0; i < 3; i++)
                    {
                        Vector2 kk;
                        kk.X = triangles[i].X - 50;
                        kk.Y = triangles[i].Y - 50;
                        spriteBatch.Draw(texture2, kk, Color.White);
                    }

                }
                else
                {
                    // jj is the hotspot point moved 50 pixels up and left, and mozaik goes a
                    // further 25 pixels up and left. texture3 appears while hovering within 20
                    // pixels. While inserting, texture4 appears with the depth value drawn 70
                    // pixels lower.
                    Vector2 jj;
                    jj.X = triangles[2].X - 50;
                    jj.Y = triangles[2].Y - 50;
                    Vector2 kk2;
                    kk2.X = jj.X - 25;
                    kk2.Y = jj.Y - 25;
                    spriteBatch.Draw(mozaik, kk2, Color.White);
                    if (dis < 20 && !isInsert)
                    {
                        spriteBatch.Draw(texture3, jj, Color.White);
                    }
                    if(isInsert)
                    {
                        spriteBatch.Draw(texture4, jj, Color.White);
                        jj.Y = jj.Y + 70;
                        spriteBatch.DrawString(font, depth.ToString(), jj, Color.HotPink);
                    }
                }
            }


            spriteBatch.End();


            base.Draw(gameTime);
        }


        /// <summary>
        /// Draws the caption followed by the value's default text form, in white.
        /// </summary>
        protected void showstring(float x, float y, string caption, float val)
        {
            spriteBatch.DrawString(font, caption + val.ToString(), new Vector2(x, y), Color.White);
        }

        /// <summary>
        /// Lays out three 80-pixel blocks, one per light, holding the title, diffuse, specular and
        /// direction 20 pixels apart. Ambient goes below them at y + 240. Components use
        /// fixed-point format.
        /// </summary>
        protected void showcolors(float x, float y)
        {
            for (int i = 0; i < 3; i++)
            {

                showstring(x, y + i * 80, "light:", i);
                spriteBatch.DrawString(font, "diffuse  :" +
                    lightParameters[i].DiffuseColor.X.ToString("F") + "/" +
                    lightParameters[i].DiffuseColor.Y.ToString("F") + "/" +
                   lightParameters[i].DiffuseColor.Z.ToString("F") + "/",
                   new Vector2(x, y + i * 80 + 20), Color.White);

                spriteBatch.DrawString(font, "Specular :" +
                   lightParameters[i].SpecularColor.X.ToString("F") + "/" +
                   lightParameters[i].SpecularColor.Y.ToString("F") + "/" +
                   lightParameters[i].SpecularColor.Z.ToString("F") + "/",
                   new Vector2(x, y + i * 80 + 40), Color.White);

                spriteBatch.DrawString(font, "Direction:" +
                   lightParameters[i].Direction.X.ToString("F") + "/" +
                   lightParameters[i].Direction.Y.ToString("F") + "/" +
                   lightParameters[i].Direction.Z.ToString("F") + "/",
                   new Vector2(x, y + i * 80 + 60), Color.White);
            }
                spriteBatch.DrawString(font, "ambient:" +
                    ambientLightColor.X.ToString("F") + "/" +
                    ambientLightColor.Y.ToString("F") + "/" +
                    ambientLightColor.Z.ToString("F"),
                    new Vector2(x, y + 240 ), Color.White);

        }

        /// <summary>
        /// Z, X and C pick light 0, 1 or 2. With neither Shift nor Ctrl, Q, W and E raise the red,
        /// green and blue of its diffuse color by 0.005 per frame, up to 1. With Shift alone they
        /// lower it, down to 0. With Ctrl held they do nothing.
        /// </summary>
        protected void setcolors(KeyboardState kstate, int mdx, int mdy, int mwh)
        {
            float param = 0.005f;

            if (kstate.IsKeyDown(Keys.Z))
            {
                selectedLightIndex = 0;
            }
            if (kstate.IsKeyDown(Keys.X))
            {
                selectedLightIndex = 1;
            }
            if (kstate.IsKeyDown(Keys.C))
            {
                selectedLightIndex = 2;
            }
            if (!kstate.IsKeyDown(Keys.LeftShift) && !kstate.IsKeyDown(Keys.LeftControl))
            {
                if (kstate.IsKeyDown(Keys.Q))
                {
                    float t = lightParameters[selectedLightIndex].DiffuseColor.X;
                    t += param;
                    if (t > 1)
                        t = 1;
                    lightParameters[selectedLightIndex].DiffuseColor.X = t;
                }
                if (kstate.IsKeyDown(Keys.W))
                {
                    float t = lightParameters[selectedLightIndex].DiffuseColor.Y;
                    t += param;
                    if (t > 1)
                        t = 1;
                    lightParameters[selectedLightIndex].DiffuseColor.Y = t;
                }
                if (kstate.IsKeyDown(Keys.E))
                {
                    float t = lightParameters[selectedLightIndex].DiffuseColor.Z;
                    t += param;
                    if (t > 1)
                        t = 1;
                    lightParameters[selectedLightIndex].DiffuseColor.Z = t;
                }
            }
            if (kstate.IsKeyDown(Keys.LeftShift) && !kstate.IsKeyDown(Keys.LeftControl))
            {
                if (kstate.IsKeyDown(Keys.Q))
                {
                    float t = lightParameters[selectedLightIndex].DiffuseColor.X;
                    t -= param;
                    if (t < 0)
                        t = 0;
                    lightParameters[selectedLightIndex].DiffuseColor.X = t;
                }
                if (kstate.IsKeyDown(Keys.W))
                {
                    float t = lightParameters[selectedLightIndex].DiffuseColor.Y;
                    t -= param;
                    if (t < 0)
                        t = 0;
                    lightParameters[selectedLightIndex].DiffuseColor.Y = t;
                }
                if (kstate.IsKeyDown(Keys.E))
                {
                    float t = lightParameters[selectedLightIndex].DiffuseColor.Z;
                    t -= param;
                    if (t < 0)
                        t = 0;
                    lightParameters[selectedLightIndex].DiffuseColor.Z = t;
                }
            }
            // With Ctrl held, any mouse movement nudges the direction by 0.01 per frame, whatever
            // the size of the movement. Horizontal movement shifts X and Z in opposite directions:
            // moving right adds 0.01 to X and subtracts 0.01 from Z.
            if (kstate.IsKeyDown(Keys.LeftControl))
            {
                if (mdy > 0)
                {
                    lightParameters[selectedLightIndex].Direction.Y += 0.01f;
                }
                if (mdy < 0)
                {
                    lightParameters[selectedLightIndex].Direction.Y -= 0.01f;
                }
                if (mdx > 0)
                {
                    lightParameters[selectedLightIndex].Direction.X += 0.01f;
                    lightParameters[selectedLightIndex].Direction.Z -= 0.01f;
                }
                if (mdx < 0)
                {
                    lightParameters[selectedLightIndex].Direction.X -= 0.01f;
                    lightParameters[selectedLightIndex].Direction.Z += 0.01f;
                }

            }


        }
    }
}
