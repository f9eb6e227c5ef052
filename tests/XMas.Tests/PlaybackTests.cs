/*
 * Checks clip playback inside a graph: a looping clip wrapping around, and a non-looping clip
 * holding its last keyframe and firing its end event once. It also covers negative rates starting
 * from the end, and the skin transform built from bind matrices and chained bone transforms. Rig
 * clips run at 0.1 s a frame, with bone 0 at x equal to the frame index.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Xunit;

namespace XMas.Tests
{
    public class PlaybackTests
    {
        [Fact]
        public void LoopingClipWraps()
        {
            AnimNode_Animation anim = Rig.Anim("walk");
            // Ten frames at 0.1 s make a 1 s clip.
            XMAnimationSystem system = Rig.Graph(Rig.Skeleton(10, 1, "walk"), anim);

            Rig.Step(system, 0.05);
            Assert.Equal(0, anim.CurrentKeyframe);
            // 1.25 s is two and a half frames past the end of the 1 s clip
            Rig.Step(system, 1.2);
            // 0.05 + 1.2 = 1.25 s wraps to 0.25 s, which lies in keyframe 2.
            Assert.Equal(2, anim.CurrentKeyframe);
            Assert.Equal(0.25, anim.CurrentTime.TotalSeconds, 4);
            Rig.Step(system, 0.1);
            // 0.25 + 0.1 = 0.35 s, keyframe 3.
            Assert.Equal(3, anim.CurrentKeyframe);
        }

        [Fact]
        public void NonLoopingClipStopsOnItsLastKeyframeAndSendsItsEndOnce()
        {
            AnimNode_Animation anim = Rig.Anim("fall");
            anim.Name = "death";
            anim.Loop = false;
            anim.SendAnimEndEvent = true;
            XMAnimationSystem system = Rig.Graph(Rig.Skeleton(4, 1, "fall"), anim);
            List<string> ends = new List<string>();
            // Each end event is recorded as node name, clip name and loop flag.
            system.OnAnimEndEvent += (node, clip, loop) => ends.Add(node + "/" + clip + "/" + loop);

            Rig.Step(system, 0.25);
            Assert.Empty(ends);
            Rig.Step(system, 0.3);
            Rig.Step(system, 0.3);
            // The clip passes its end within the 0.55 s total, and the later step sends nothing
            // more.
            Assert.Equal(new[] { "death/fall/False" }, ends);
            Assert.Equal(3, anim.CurrentKeyframe);
            // Bone 0's bind matrix moves it to (0, 0, 4) after scaling; the frame's Z rotation
            // keeps that point, and keyframe 3's position adds (3, 1, 0), so X is 3.
            Assert.Equal(3.0f, system.GetSkinTransforms()[0].Translation.X, 4);
        }

        [Fact]
        public void NegativeRateStartsFromTheLastKeyframe()
        {
            AnimNode_Animation anim = new AnimNode_Animation();
            anim.Rate = -1.0f;
            anim.AnimName = "walk";
            XMAnimationSystem system = Rig.Graph(Rig.Skeleton(4, 1, "walk"), anim);

            // Assigning the skeleton already places a reversed clip on its last keyframe, 0.3 s
            // for four frames.
            Assert.Equal(3, anim.CurrentKeyframe);
            Assert.Equal(0.3, anim.CurrentTime.TotalSeconds, 4);
            Rig.Step(system, 0.05);
            // 0.3 - 0.05 = 0.25 s, keyframe 2.
            Assert.Equal(2, anim.CurrentKeyframe);

            AnimNode_BlendList blend = new AnimNode_BlendList();
            blend.AddChild("Element 1", 0.0f);
            blend.BlendInTimesList[1] = 0.0f;
            blend.ReflexionProperty = "State";
            // "gone" is not a clip of this skeleton; with a zero blend-in time, the switch to
            // child 1 drops this node's weight to 0 within one step.
            AnimNode_Animation unknown = Rig.Anim("gone");
            unknown.Rate = -1.0f;
            system = Rig.Graph(Rig.Skeleton(4, 1, "walk"), blend, unknown, Rig.Anim("walk"));
            Rig.Driver driver = new Rig.Driver();
            system.ReflexionObject = driver;
            Rig.Step(system, 0.1);
            driver.State = Rig.Mode.Second;
            Rig.Step(system, 0.1);
            Assert.Equal(0.0f, unknown.IncomeWeigth);
        }

        [Fact]
        public void SkinTransformIsBindTimesTheBonesWorld()
        {
            CSkeletonData data = Rig.Skeleton(1, 2, "pose");
            XMAnimationSystem system = Rig.Graph(data, Rig.Anim("pose"));

            Rig.Step(system, 0.01);

            CSkeletonData.CFramesData frame = data.list_animations["pose"].list_frames[0];
            Matrix[] local = new Matrix[2];
            // A local transform is rotation then translation; bone 1's world transform is its
            // local times its parent's, and each skin matrix is bind times world.
            for (int i = 0; i < 2; i++)
                local[i] = Matrix.CreateFromQuaternion(frame.list_skeleton[i].oriented) * Matrix.CreateTranslation(frame.list_skeleton[i].pos);
            Matrix[] skin = system.GetSkinTransforms();
            AssertNear(data.bind_skeleton[0] * local[0], skin[0]);
            AssertNear(data.bind_skeleton[1] * (local[1] * local[0]), skin[1]);
        }

        static void AssertNear(Matrix expected, Matrix actual)
        {
            float[] e = Matrix.ToFloatArray(expected), a = Matrix.ToFloatArray(actual);
            for (int i = 0; i < 16; i++)
                Assert.Equal(e[i], a[i], 4);
        }
    }
}
