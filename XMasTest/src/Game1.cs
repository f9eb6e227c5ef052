/*
 * An XNA test game that loads a skinned model and an animation graph file, then lets the player
 * move the camera and switch a small life-state machine with the gamepad. LoadContent builds the
 * XMAnimationSystem, gives it a TestReflexion object as its ReflexionObject and subscribes to its
 * animation-end event. Each Update reads input into that object's Speed and State, moves the
 * camera and advances the animation system. Draw then feeds the system's skin transforms to every
 * mesh effect and overlays status text. A button press starts a death or revive animation, and
 * further presses are blocked until OnAnimEndEvent reports that the matching graph node has
 * finished.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using XMas;

namespace XMasTest
{
    /// <summary>
    /// Holds the speed and life state that the game writes every frame; an instance is handed to
    /// the animation system as its ReflexionObject.
    /// </summary>
    public class TestReflexion
    {
        public enum TestState
        {
            State_Alive = 0,
            State_Dead = 1,
            State_Reviving = 2,
        };

        /// <summary>
        /// Backs Speed; HandleInput writes the left thumbstick's Y into it, so it stays within -1
        /// to 1 while alive and is 0 otherwise.
        /// </summary>
        private float _fRunPercent;
        private TestState _iState;

        public float Speed
        {
            get { return _fRunPercent; }
            set { _fRunPercent = value; }
        }

        public TestState State
        {
            get { return _iState; }
            set { _iState = value; }
        }

        public TestReflexion()
        {
            _fRunPercent = 0;
            _iState = TestState.State_Alive;
        }
    };

    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;
        SpriteFont spriteFont;

        Model initialModel;

        /// <summary>
        /// Created in LoadContent; Update and Draw use it without a null check, so they depend on
        /// LoadContent having run first.
        /// </summary>
        XMAnimationSystem _animationSystem;

        /// <summary>
        /// Arc and rotation are in degrees and are converted to radians only when the view matrix
        /// is built.
        /// </summary>
        float cameraArc = DefaultcameraArc;
        float cameraRotation = DefaultcameraRotation;
        float cameraDistance = DefaultcameraDistance;
        Vector3 cameraPan = new Vector3(DefaultcameraPan.X, DefaultcameraPan.Y, DefaultcameraPan.Z);

        KeyboardState currentKeyboardState = new KeyboardState();
        GamePadState currentGamePadState = new GamePadState();
        /// <summary>
        /// Holds the previous frame's gamepad state so that HandleInput can detect the A button
        /// being released.
        /// </summary>
        GamePadState oldGamePadState = new GamePadState();

        TestReflexion testReflexion;
        /// <summary>
        /// True while a death or revive animation is playing; it blocks the A button and is cleared
        /// only in OnAnimEndEvent.
        /// </summary>
        bool bWaitingToAnimEnd;

        // FPS counter
        TimeSpan _fElapsedTime = TimeSpan.Zero;
        /// <summary>
        /// Counts drawn frames; Update copies the count into _fFPS once per second and then resets
        /// it.
        /// </summary>
        float _fFrameCounter;
        float _fFPS;

        public Game1()
        {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";

            bWaitingToAnimEnd = false;

            // FPS neat
            IsFixedTimeStep = false;
        }

        protected override void Initialize()
        {
            base.Initialize();
        }

        protected override void LoadContent()
        {
            testReflexion = new TestReflexion();

            spriteBatch = new SpriteBatch(GraphicsDevice);
            spriteFont = Content.Load<SpriteFont>("ArialSpriteFont");

            initialModel = Content.Load<Model>("Models/trooper/trooper");
            // The model's Tag must hold the CSkeletonData that the animation system needs; the
            // 'as' cast yields null for any other tag, which ends loading with an exception.
            CSkeletonData skinningData = initialModel.Tag as CSkeletonData;
            if (skinningData == null)
            {
                throw new InvalidOperationException
                    ("This model does not contain a SkinningData tag.");
            }

            // The list is left empty, so no extra assemblies are passed in.
            List<Assembly> ExtraReflexionAssembly = new List<Assembly>();

            // The graph is read from a path relative to the working directory, not through the
            // Content manager.
            _animationSystem = XMAnimationSystem.LoadFromFile(@"./Content/AnimGraph.xmas", skinningData, ExtraReflexionAssembly);

            _animationSystem.ReflexionObject = testReflexion;
            // The handler is the only code that clears bWaitingToAnimEnd, so if the graph never
            // raises this event for its death or reviving nodes, the A button stays locked.
            _animationSystem.OnAnimEndEvent += new XMAnimationSystem.OnAnimEndDelegate(OnAnimEndEvent);
        }

        protected override void UnloadContent()
        {
        }

        protected override void Update(GameTime gameTime)
        {
            /******************************* FPS - Code That counts and displays FPS ******************************/
            _fElapsedTime += gameTime.ElapsedGameTime;
            // The remainder is carried over rather than discarded: at 1.016 s elapsed, 0.016 s
            // starts the next second, so the seconds do not drift.
            if (_fElapsedTime > TimeSpan.FromSeconds(1))
            {
                _fElapsedTime -= TimeSpan.FromSeconds(1);
                _fFPS = _fFrameCounter;
                _fFrameCounter = 0;
            }
            /******************************************************************************************************/

            if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed)
                Exit();

            // HandleInput must run before UpdateCamera, which reads the keyboard and gamepad
            // states it stores, and before the animation update, so that the new Speed and State
            // apply this frame.
            HandleInput();

            UpdateCamera(gameTime);

            _animationSystem.Update(gameTime.ElapsedGameTime);

            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice device = graphics.GraphicsDevice;

            device.Clear(Color.CornflowerBlue);

            // The skin transforms are taken after this frame's Update, so the drawn pose matches
            // the latest animation time.
            Matrix[] bones = _animationSystem.GetSkinTransforms();

            // Compute camera matrices.
            float aspect = (float)device.Viewport.Width / device.Viewport.Height;
            // XNA multiplies row vectors from left to right, so the model is shifted by the pan,
            // turned by the yaw and then the pitch, and viewed from cameraDistance along negative
            // Z, looking at the origin.
            Matrix view = Matrix.CreateTranslation(cameraPan)*
                            Matrix.CreateRotationY(MathHelper.ToRadians(cameraRotation)) *
                            Matrix.CreateRotationX(MathHelper.ToRadians(cameraArc)) *
                            Matrix.CreateLookAt(new Vector3(0, 0, -cameraDistance), new Vector3(0, 0, 0), Vector3.Up);


            // A 45-degree field of view with near and far planes at 1 and 10000; the far plane is
            // well beyond the largest allowed camera distance of 1000.
            Matrix projection = Matrix.CreatePerspectiveFieldOfView(
                                    MathHelper.PiOver4, aspect, 1f, 10000f);

            foreach (ModelMesh mesh in initialModel.Meshes)
            {
                foreach (Effect effect in mesh.Effects)
                {
                    // Every effect on the model must define Bones, View and Projection; the
                    // parameter indexer returns null for a missing name, so an effect without them
                    // fails here.
                    effect.Parameters["Bones"].SetValue(bones);
                    effect.Parameters["View"].SetValue(view);
                    effect.Parameters["Projection"].SetValue(projection);
                }
                mesh.Draw();
            }

            DrawText();
            base.Draw(gameTime);
        }

        private void DrawText()
        {
            // Incremented here rather than in Update, so the counter measures drawn frames.
            _fFrameCounter++;

            // FPS counter
            string fps = string.Format("FPS: {0}", _fFPS);
            string kState = "You are ";
            
            // Dead with the flag still set means the death animation is playing; Reviving has no
            // idle text because it lasts only until the revive animation ends.
            switch (testReflexion.State)
            {
                case TestReflexion.TestState.State_Alive :
                    kState += "alive, press A to dead";
                    break;
                case TestReflexion.TestState.State_Dead:
                    if (bWaitingToAnimEnd)
                        kState += "falling to ground";
                    else
                        kState += "dead, press A to revive";
                    break;
                case TestReflexion.TestState.State_Reviving:
                    kState += "reviving";
                    break;
            }
            

            // The device state is set back after the text is drawn, so the skinned model's
            // render state is not left changed.
            spriteBatch.Begin( SpriteSortMode.Immediate, BlendState.AlphaBlend );

            // Each string is drawn in black, then in white one pixel up and to the left, which
            // gives a drop shadow; the FPS line sits 23 pixels below.
            const float delta = 1f;
            const float leftMargin = 20f;
            const float topMargin = 10f;

            spriteBatch.DrawString(spriteFont, kState, new Vector2(leftMargin, topMargin), Color.Black);
            spriteBatch.DrawString(spriteFont, kState, new Vector2(leftMargin-delta, topMargin-delta), Color.White);
            spriteBatch.DrawString(spriteFont, fps, new Vector2(leftMargin, topMargin+23f), Color.Black);
            spriteBatch.DrawString(spriteFont, fps, new Vector2(leftMargin-delta, topMargin-delta+23f), Color.White);
           
            spriteBatch.End();
            GraphicsDevice.BlendState = BlendState.Opaque;
            GraphicsDevice.DepthStencilState = DepthStencilState.Default;
        }

        private void HandleInput()
        {
            currentKeyboardState = Keyboard.GetState();
            currentGamePadState = GamePad.GetState(PlayerIndex.One);

            // Check for exit.
            if (currentKeyboardState.IsKeyDown(Keys.Escape) ||
                currentGamePadState.Buttons.Back == ButtonState.Pressed)
                Exit();

            // Speed is forced to 0 outside Alive, so a tilted stick cannot move the model while it
            // is dead or reviving.
            if (testReflexion.State == TestReflexion.TestState.State_Alive)
                testReflexion.Speed = currentGamePadState.ThumbSticks.Left.Y;
            else
                testReflexion.Speed = 0;

            // A acts on release: pressed in the last frame and released in this one. Reviving has
            // no branch, so only the revive end event returns the state to Alive.
            if (!bWaitingToAnimEnd && oldGamePadState.Buttons.A == ButtonState.Pressed)
            {
                if (currentGamePadState.Buttons.A == ButtonState.Released)
                {
                    if (testReflexion.State == TestReflexion.TestState.State_Alive) //Alive => dead
                    {
                        testReflexion.State = TestReflexion.TestState.State_Dead;
                        bWaitingToAnimEnd = true;
                    }
                    else if (testReflexion.State == TestReflexion.TestState.State_Dead) // Dead => Reviving
                    {
                        testReflexion.State = TestReflexion.TestState.State_Reviving;
                        bWaitingToAnimEnd = true;                        
                    }
                } 
            }
            
            // Stored after the A check so that the next frame compares against this one; moving it
            // earlier would hide every release.
            oldGamePadState = currentGamePadState;
        }

        void UpdateCamera(GameTime gameTime)
        {
            // Speeds scale with the milliseconds since the last frame, so they do not depend on
            // frame rate: 16 ms times 0.25 turns the camera 4 degrees, which is 250 degrees per
            // second.
            float lAdjustSpeed = (float)gameTime.ElapsedGameTime.TotalMilliseconds;

            // Check for input to rotate the camera up and down around the model.
            if (currentKeyboardState.IsKeyDown(Keys.Up))
                cameraArc += lAdjustSpeed * 0.25f;

            if (currentKeyboardState.IsKeyDown(Keys.Down))
                cameraArc -= lAdjustSpeed * 0.25f;

            cameraArc += currentGamePadState.ThumbSticks.Right.Y * lAdjustSpeed * 0.25f;

            // Pitch is clamped to plus or minus 90 degrees so the camera cannot go over the top of
            // the model.
            if (cameraArc > 90.0f)
                cameraArc = 90.0f;
            else if (cameraArc < -90.0f)
                cameraArc = -90.0f;

            // Check for input to pan the camera.
            
            if (currentKeyboardState.IsKeyDown(Keys.W))
                cameraPan.Y += lAdjustSpeed * 0.1f;

            if (currentKeyboardState.IsKeyDown(Keys.S))
                cameraPan.Y -= lAdjustSpeed * 0.1f;

            if (currentKeyboardState.IsKeyDown(Keys.D))
                cameraPan.X += lAdjustSpeed * 0.1f;

            if (currentKeyboardState.IsKeyDown(Keys.A))
                cameraPan.X -= lAdjustSpeed* 0.1f;

            if (currentGamePadState.DPad.Left == ButtonState.Pressed)
                cameraPan.X -= lAdjustSpeed * 0.1f;

            if (currentGamePadState.DPad.Right == ButtonState.Pressed)
                cameraPan.X += lAdjustSpeed * 0.1f;

            if (currentGamePadState.DPad.Up == ButtonState.Pressed)
                cameraPan.Y += lAdjustSpeed * 0.1f;

            if (currentGamePadState.DPad.Down == ButtonState.Pressed)
                cameraPan.Y -= lAdjustSpeed * 0.1f;

            // Check for input to rotate the camera left and right around the model.
            if (currentKeyboardState.IsKeyDown(Keys.Right))
                cameraRotation += lAdjustSpeed * 0.25f;

            if (currentKeyboardState.IsKeyDown(Keys.Left))
                cameraRotation -= lAdjustSpeed * 0.25f;

            cameraRotation += currentGamePadState.ThumbSticks.Right.X * lAdjustSpeed * 0.25f;

            // Check for input to zoom camera in and out.
            if (currentKeyboardState.IsKeyDown(Keys.Z))
                cameraDistance += lAdjustSpeed * 0.2f;

            if (currentKeyboardState.IsKeyDown(Keys.X))
                cameraDistance -= lAdjustSpeed * 0.2f;

            // The left trigger moves the camera away and the right trigger moves it closer, in
            // proportion to how far each is pressed.
            cameraDistance += currentGamePadState.Triggers.Left * lAdjustSpeed * 0.2f;
            cameraDistance -= currentGamePadState.Triggers.Right * lAdjustSpeed * 0.2f;

            // Distance is clamped from 40 to 1000, which keeps the camera outside the near plane
            // and the model.
            if (cameraDistance > 1000.0f)
                cameraDistance = 1000.0f;
            else if (cameraDistance < 40.0f)
                cameraDistance = 40.0f;

            // Clicking either stick or pressing R restores all four camera values from the static
            // defaults.
            if (currentGamePadState.Buttons.RightStick == ButtonState.Pressed ||
                currentGamePadState.Buttons.LeftStick == ButtonState.Pressed ||
                currentKeyboardState.IsKeyDown(Keys.R))
            {
                cameraArc = DefaultcameraArc;
                cameraRotation = DefaultcameraRotation;
                cameraDistance = DefaultcameraDistance;
                cameraPan = new Vector3(DefaultcameraPan.X, DefaultcameraPan.Y, DefaultcameraPan.Z);
            }
        }

        public void OnAnimEndEvent(string NodeName, string AnimName, bool bLoop)
        {
            // Node names are compared as exact, case-sensitive strings against the graph's node
            // names; end events from any other node are ignored.
            if (NodeName == "reviving")
            {
                testReflexion.State = TestReflexion.TestState.State_Alive;
                bWaitingToAnimEnd=false;
            }

            if (NodeName == "death")
            {
                bWaitingToAnimEnd = false;
            }
        }

        /// <summary>
        /// Static defaults shared by the field initializers and the camera reset; the pan of -75 on
        /// Y lowers the model so the camera frames it.
        /// </summary>
        static float DefaultcameraArc = -4;
        static float DefaultcameraRotation = 180f;
        static float DefaultcameraDistance = 210f;
        static Vector3 DefaultcameraPan = new Vector3(0, -75f, 0);
                
    }
}
