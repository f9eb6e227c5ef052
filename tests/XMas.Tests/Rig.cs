using System;
using Microsoft.Xna.Framework;
using Xunit;

namespace XMas.Tests
{
    /// <summary>
    /// Builds skeleton data and graphs the way a game does: nodes added to an XMAnimationSystem,
    /// linked from the start node, then the skeleton data set.
    /// </summary>
    public static class Rig
    {
        public enum Mode { First, Second }

        /// <summary>
        /// Reflection object that drives the nodes, as the game's TestReflexion does.
        /// </summary>
        public class Driver
        {
            public float Speed { get; set; }
            public Mode State { get; set; }
        }

        /// <summary>
        /// A clip of chained bones (each bone's parent is the one before it); bone 0 sits at
        /// x = frame index, so the pose tells which keyframe played.
        /// </summary>
        public static CSkeletonData.CAnimationData Clip(int frames, float frameRate, int bones)
        {
            CSkeletonData.CAnimationData clip = new CSkeletonData.CAnimationData();
            clip.frame_rate = frameRate;
            for (int f = 0; f < frames; f++)
            {
                CSkeletonData.CFramesData frame = new CSkeletonData.CFramesData();
                for (int b = 0; b < bones; b++)
                {
                    CSkeletonData.CSkeletonNode node = new CSkeletonData.CSkeletonNode();
                    node.pos = new Vector3(f, b + 1, 0);
                    node.oriented = Quaternion.CreateFromAxisAngle(Vector3.UnitZ, 0.3f * (b + 1));
                    node.parent = b - 1;
                    frame.list_skeleton.Add(node);
                }
                clip.list_frames.Add(frame);
            }
            return clip;
        }

        /// <summary>
        /// Skeleton data with one clip a name, each of the given frames at 0.1 s a frame.
        /// </summary>
        public static CSkeletonData Skeleton(int frames, int bones, params string[] clips)
        {
            CSkeletonData data = new CSkeletonData();
            foreach (string name in clips)
                data.addAnimation(name, Clip(frames, 0.1f, bones));
            for (int b = 0; b < bones; b++)
                data.bind_skeleton.Add(Matrix.CreateTranslation(-b, 0, 2) * Matrix.CreateScale(b + 2));
            return data;
        }

        public static AnimNode_Animation Anim(string clip)
        {
            AnimNode_Animation node = new AnimNode_Animation();
            node.AnimName = clip;
            return node;
        }

        /// <summary>
        /// Start → control → clips (child i of control to clips[i]); control may be a clip itself.
        /// </summary>
        public static XMAnimationSystem Graph(CSkeletonData data, AnimationNode control, params AnimationNode[] clips)
        {
            XMAnimationSystem system = new XMAnimationSystem();
            AnimNode_Start start = new AnimNode_Start();
            Assert.True(system.AddNode(start));
            Assert.True(system.AddNode(control));
            Assert.True(system.LinkTwoNodes(start, 0, control));
            for (int i = 0; i < clips.Length; i++)
            {
                Assert.True(system.AddNode(clips[i]));
                Assert.True(system.LinkTwoNodes(control, i, clips[i]));
            }
            system.SkiningData = data;
            return system;
        }

        public static void Step(XMAnimationSystem system, double seconds)
        {
            system.Update(TimeSpan.FromSeconds(seconds));
        }
    }
}
