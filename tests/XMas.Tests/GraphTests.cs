/*
 * Exercises the graph editing rules of XMAnimationSystem and the runtime weighting of the
 * BlendList, CrossFade, RangeCrossFade and Random nodes. Graphs are built through Rig, driven by a
 * Rig.Driver reflection object and advanced in fixed steps, so each weight and keyframe can be
 * checked against hand-worked numbers.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace XMas.Tests
{
    public class GraphTests
    {
        [Fact]
        public void EditingRefusesSecondStartLoopsAndFixedChildrenAndDeleteUnlinks()
        {
            XMAnimationSystem system = new XMAnimationSystem();
            AnimNode_Start start = new AnimNode_Start();
            AnimNode_BlendList blend = new AnimNode_BlendList();
            AnimNode_CrossFade cross = new AnimNode_CrossFade();
            AnimNode_Animation anim = new AnimNode_Animation();
            Assert.True(system.AddNode(start));
            // A graph holds one start node; a second start is refused and is not counted below.
            Assert.False(system.AddNode(new AnimNode_Start()));
            system.AddNode(blend);
            system.AddNode(cross);
            system.AddNode(anim);
            Assert.Equal(4, system.AnimNodeList.Count);
            Assert.Same(start, system.StartNode);

            // Gives the blend list a child 1 to link to the cross fade.
            blend.AddChild("Element 1", 0.0f);
            Assert.True(system.LinkTwoNodes(start, 0, blend));
            Assert.True(system.LinkTwoNodes(blend, 0, anim));
            Assert.True(system.LinkTwoNodes(blend, 1, cross));
            // cross → start would close start → blend → cross → start
            Assert.False(system.LinkTwoNodes(cross, 0, start));
            // A refused link leaves the cross fade's child 0 unset rather than half-linked.
            Assert.Null(cross.ItemList[0].AnimNodeDestination);

            // A cross fade keeps exactly two children: adding returns null and removing fails,
            // leaving the count at 2.
            Assert.Null(cross.AddChild("Element 2", 0.0f));
            Assert.False(cross.RemoveChild(0));
            Assert.Equal(2, cross.ItemList.Count);

            // Deleting a node clears both directions of its links: the start's slot, the parent
            // lists of its former children, and the deleted node's own parents and child slots. A
            // second delete of the same node returns false.
            Assert.True(system.DeleteNode(blend));
            Assert.False(system.DeleteNode(blend));
            Assert.Null(start.ItemList[0].AnimNodeDestination);
            Assert.Empty(anim.ParentNodes);
            Assert.Empty(cross.ParentNodes);
            Assert.Empty(blend.ParentNodes);
            Assert.All(blend.ItemList, item => Assert.Null(item.AnimNodeDestination));
        }

        [Fact]
        public void RemovingAnUnconnectedChildKeepsTheBlendTimesInStep()
        {
            AnimNode_BlendList blend = new AnimNode_BlendList();
            blend.AddChild("Element 1", 0.0f);
            blend.AddChild("Element 2", 0.0f);
            blend.BlendInTimesList = new List<float> { 0.2f, 0.5f, 0.9f };

            // The times list is index-aligned with the children, so removing child 1 must drop 0.5
            // and keep 0.2 and 0.9.
            Assert.True(blend.RemoveChild(1));
            Assert.Equal(new List<float> { 0.2f, 0.9f }, blend.BlendInTimesList);
        }

        [Fact]
        public void BlendListBlendsOverTheChildsTimeAndRewindsTheClipThatLosesWeight()
        {
            AnimNode_BlendList blend = new AnimNode_BlendList();
            blend.AddChild("Element 1", 0.0f);
            // Child 1 takes 0.4 s to blend in; the blend list picks its active child from the
            // driver's State, where Mode.First is 0 and Mode.Second is 1.
            blend.BlendInTimesList[1] = 0.4f;
            blend.ReflexionProperty = "State";
            AnimNode_Animation first = Rig.Anim("idle");
            AnimNode_Animation second = Rig.Anim("run");
            XMAnimationSystem system = Rig.Graph(Rig.Skeleton(4, 1, "idle", "run"), blend, first, second);
            Rig.Driver driver = new Rig.Driver();
            system.ReflexionObject = driver;

            // At 0.1 s a frame, 0.15 s into the clip is keyframe 1.
            Rig.Step(system, 0.15);
            Assert.Equal(1.0f, first.IncomeWeigth);
            Assert.Equal(0.0f, second.IncomeWeigth);
            Assert.Equal(1, first.CurrentKeyframe);

            driver.State = Rig.Mode.Second;
            // The asserts expect both weights at 0.5 after these 0.1 s and 0.2 s steps, that is,
            // halfway through the 0.4 s blend.
            Rig.Step(system, 0.1);
            Rig.Step(system, 0.2);
            Assert.Equal(0.5f, second.IncomeWeigth, 3);
            Assert.Equal(0.5f, first.IncomeWeigth, 3);

            // With the blend over, the clip that fell to zero weight is rewound to its start.
            Rig.Step(system, 0.3);
            Assert.Equal(1.0f, second.IncomeWeigth);
            Assert.Equal(0.0f, first.IncomeWeigth);
            Assert.Equal(TimeSpan.Zero, first.CurrentTime);
            Assert.Equal(0, first.CurrentKeyframe);
        }

        [Fact]
        public void CrossFadesFollowAFloatPropertyAtTheirSpeedsAndRanges()
        {
            // The weight of child 1 moves toward the driver's Speed, rising at UpSpeed and falling
            // at DownSpeed per second, and stops at 1.
            AnimNode_CrossFade cross = new AnimNode_CrossFade();
            cross.UpSpeed = 2.0f;
            cross.DownSpeed = 1.0f;
            cross.ReflexionProperty = "Speed";
            AnimNode_RangeCrossFade range = new AnimNode_RangeCrossFade();
            range.AddChild("Element 2", 0.0f);
            // The range cross fade has three children here, each given a value in RangeValueList;
            // its child weights depend on where Speed falls among these values.
            range.RangeValueList = new List<float> { 1.0f, 0.0f, 0.5f };
            range.ReflexionProperty = "Speed";
            XMAnimationSystem system = Rig.Graph(Rig.Skeleton(4, 1, "idle"), cross, Rig.Anim("idle"), range);
            Rig.Driver driver = new Rig.Driver();
            system.ReflexionObject = driver;

            driver.Speed = 2.0f;
            Rig.Step(system, 0.25);
            // 0.25 s at UpSpeed 2 lifts child 1 from 0 to 0.5, and the range node, being that
            // child, receives the same 0.5 as its incoming weight.
            Assert.Equal(0.5f, cross.ItemList[1].LocalWeigth, 4);
            Assert.Equal(0.5f, range.IncomeWeigth, 4);
            Assert.Equal(new[] { 0.0f, 0.0f, 1.0f }, Weights(range));
            Rig.Step(system, 0.25);
            // Another 0.25 s would reach 1.5, but the weight stops at 1 although Speed is 2.
            Assert.Equal(1.0f, cross.ItemList[1].LocalWeigth, 4);

            driver.Speed = 0.75f;
            Rig.Step(system, 0.25);
            // Falling at DownSpeed 1 for 0.25 s gives 1 - 0.25 = 0.75, which also equals the new
            // Speed.
            Assert.Equal(0.75f, cross.ItemList[1].LocalWeigth, 4);
            Assert.Equal(new[] { 0.0f, 0.5f, 0.5f }, Weights(range));

            driver.Speed = -3.0f;
            Rig.Step(system, 0.25);
            // Speed -3 lies far below, but 0.25 s at DownSpeed 1 only takes the weight from 0.75
            // to 0.5.
            Assert.Equal(0.5f, cross.ItemList[1].LocalWeigth, 4);
            Assert.Equal(new[] { 1.0f, 0.0f, 0.0f }, Weights(range));

            range.RangeValueList = new List<float> { 0.0f, 2.0f, 4.0f };
            driver.Speed = 3.0f;
            Rig.Step(system, 0.25);
            // With values 0, 2 and 4, Speed 3 lies halfway between children 1 and 2, so they split
            // the weight evenly.
            Assert.Equal(new[] { 0.0f, 0.5f, 0.5f }, Weights(range));
        }

        [Fact]
        public void RandomPlaysItsOtherChildWhenTheClipEnds()
        {
            AnimNode_Random random = new AnimNode_Random();
            AnimNode_Animation first = Rig.Anim("idle");
            AnimNode_Animation second = Rig.Anim("run");
            // Two frames at 0.1 s make each clip end after 0.2 s; the random node starts on child
            // 0 here.
            XMAnimationSystem system = Rig.Graph(Rig.Skeleton(2, 1, "idle", "run"), random, first, second);

            Rig.Step(system, 0.15);
            Assert.Equal(1.0f, first.IncomeWeigth);
            Rig.Step(system, 0.1);
            Rig.Step(system, 0.01);
            // These steps carry the first clip past its end, and the random node moves all weight
            // to its other child.
            Rig.Step(system, 0.3);
            Assert.Equal(1.0f, second.IncomeWeigth);
            Assert.Equal(0.0f, first.IncomeWeigth);

            random = new AnimNode_Random();
            AnimNode_BlendList blend = new AnimNode_BlendList();
            // Here the other child is a blend list whose child 0 is the run clip, so the switch
            // must also work when the chosen child is not a clip itself.
            system = Rig.Graph(Rig.Skeleton(2, 1, "idle", "run"), random, Rig.Anim("idle"), blend);
            system.AddNode(second);
            system.LinkTwoNodes(blend, 0, second);
            Rig.Step(system, 0.15);
            Rig.Step(system, 0.1);
            Rig.Step(system, 0.01);
            Rig.Step(system, 0.3);
            Assert.Equal(1.0f, blend.IncomeWeigth);
        }

        /// <summary>
        /// Local weights of a node's children in ItemList order.
        /// </summary>
        static float[] Weights(AnimationNode node)
        {
            return node.ItemList.ConvertAll(item => item.LocalWeigth).ToArray();
        }
    }
}
