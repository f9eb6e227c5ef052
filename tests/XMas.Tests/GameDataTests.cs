/*
 * Loads the trooper model through the content pipeline and the AnimGraph.xmas graph from the test
 * output's Content folder. It then drives the graph through a TestReflexion at about 60 steps a
 * second. The test checks that the model's Tag holds skeleton data with four clips. It also checks
 * that changing the reflection state ends the death clip, then the reviving clip, each reported
 * once through OnAnimEndEvent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Xunit;
using XMasTest;

namespace XMas.Tests
{
    public class GameDataTests
    {
        [Fact]
        public void TrooperAndAnimGraphPlayDeathThenReviving()
        {
            string contentDir = Path.Combine(AppContext.BaseDirectory, "Content");
            CSkeletonData data;
            using (Game game = new Game())
            {
                GraphicsDeviceManager graphics = new GraphicsDeviceManager(game);
                ((IGraphicsDeviceManager)graphics).CreateDevice();
                data = new ContentManager(game.Services, contentDir).Load<Model>("Models/trooper/trooper").Tag as CSkeletonData;
            }
            Assert.NotNull(data);
            Assert.Equal(new[] { "death", "idle", "reviving", "run" }, data.list_animations.Keys.OrderBy(name => name));

            XMAnimationSystem system = XMAnimationSystem.LoadFromFile(Path.Combine(contentDir, "AnimGraph.xmas"), data, new List<Assembly>());
            TestReflexion reflexion = new TestReflexion();
            system.ReflexionObject = reflexion;
            List<string> ends = new List<string>();
            // Only the node name of each end event is kept, so the asserts compare the order in
            // which nodes finished.
            system.OnAnimEndEvent += (node, clip, loop) => ends.Add(node);

            reflexion.Speed = 0.5f;
            Play(system, 1.0);
            Assert.Empty(ends);
            reflexion.State = TestReflexion.TestState.State_Dead;
            Play(system, 2.0);
            Assert.Equal(new[] { "death" }, ends);
            reflexion.State = TestReflexion.TestState.State_Reviving;
            Play(system, 2.0);
            Assert.Equal(new[] { "death", "reviving" }, ends);
        }

        /// <summary>
        /// Steps in 1/60 s increments until the summed time reaches the given seconds;
        /// floating-point rounding in the sum can add one extra step.
        /// </summary>
        static void Play(XMAnimationSystem system, double seconds)
        {
            for (double time = 0; time < seconds; time += 1.0 / 60)
                Rig.Step(system, 1.0 / 60);
        }
    }
}
