/*
 * Round-trips graphs through XmlSerializer and LoadFromFile, checking that node types, IDs, names,
 * links, per-node settings and graph settings survive. It also checks that unknown node types fail
 * to load and that a version 1.0 file without ModelPath still loads. The remaining tests cover the
 * editor slider hooks of the blend list and cross fade, and the property-grid metadata of the clip
 * name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using Xunit;

namespace XMas.Tests
{
    public class SerializationTests
    {
        /// <summary>
        /// Writes the graph to a temporary .xmas file, applies the text edit to the XML, and loads
        /// it back against a fresh skeleton with idle and run clips. The file is deleted in
        /// finally, so also when loading throws.
        /// </summary>
        static XMAnimationSystem SaveAndLoad(XMAnimationSystem system, Func<string, string> edit)
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xmas");
            using (FileStream stream = File.Create(file))
                new XmlSerializer(typeof(XMAnimationSystem)).Serialize(stream, system);
            File.WriteAllText(file, edit(File.ReadAllText(file)));
            try
            {
                return XMAnimationSystem.LoadFromFile(file, Rig.Skeleton(4, 1, "idle", "run"), new List<Assembly>());
            }
            finally
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// Start links to the blend list, whose children 0 to 2 are the random node, the cross fade
        /// and the range cross fade. The run clip hangs under both random child 1 and range child
        /// 0. The node list order is start, blend, random, cross, range, run, which the load test
        /// indexes by.
        /// </summary>
        static XMAnimationSystem EveryNodeType()
        {
            AnimNode_BlendList blend = new AnimNode_BlendList();
            blend.AddChild("Element 1", 0.0f);
            blend.AddChild("Element 2", 0.0f);
            blend.BlendInTimesList = new List<float> { 0.1f, 0.2f, 0.3f };
            blend.ReflexionProperty = "State";
            AnimNode_Random random = new AnimNode_Random();
            // Random child 1 gets settings that differ from child 0's, so the load test can tell
            // them apart.
            random.RandomDataList[1].CanRepeat = true;
            random.RandomDataList[1].RandomWeigth = 3.5f;
            AnimNode_CrossFade cross = new AnimNode_CrossFade();
            cross.UpSpeed = 2.0f;
            cross.DownSpeed = 0.5f;
            AnimNode_RangeCrossFade range = new AnimNode_RangeCrossFade();
            range.RangeValueList = new List<float> { 0.0f, 0.8f };
            AnimNode_Animation run = Rig.Anim("run");
            run.Name = "runner";
            run.Loop = false;
            run.Rate = 1.5f;
            run.SendAnimEndEvent = true;
            run.RewindAtZeroWeight = false;
            XMAnimationSystem system = Rig.Graph(Rig.Skeleton(4, 1, "idle", "run"), blend, random, cross, range);
            system.AddNode(run);
            system.LinkTwoNodes(random, 1, run);
            system.LinkTwoNodes(range, 0, run);
            system.ScaleFactor = 3;
            system.ModelPath = "Models/trooper/trooper";
            return system;
        }

        [Fact]
        public void SavedGraphLoadsWithItsNodesLinksSettingsAndStart()
        {
            XMAnimationSystem saved = EveryNodeType();
            XMAnimationSystem loaded = SaveAndLoad(saved, xml => xml);

            Assert.Equal(3, loaded.ScaleFactor);
            Assert.Equal("Models/trooper/trooper", loaded.ModelPath);
            // Type, ID and name of each node must match in order, so loading keeps both the list
            // order and the IDs.
            Assert.Equal(saved.AnimNodeList.ConvertAll(n => n.GetType().Name + n.ID + n.Name),
                         loaded.AnimNodeList.ConvertAll(n => n.GetType().Name + n.ID + n.Name));
            Assert.Same(loaded.AnimNodeList[0], loaded.StartNode);
            AnimNode_BlendList blend = (AnimNode_BlendList)loaded.AnimNodeList[1];
            AnimNode_Random random = (AnimNode_Random)loaded.AnimNodeList[2];
            AnimNode_CrossFade cross = (AnimNode_CrossFade)loaded.AnimNodeList[3];
            AnimNode_RangeCrossFade range = (AnimNode_RangeCrossFade)loaded.AnimNodeList[4];
            AnimNode_Animation run = (AnimNode_Animation)loaded.AnimNodeList[5];
            // Links are restored as references to the loaded nodes themselves.
            Assert.Same(blend, loaded.StartNode.ItemList[0].AnimNodeDestination);
            Assert.Equal(new AnimationNode[] { random, cross, range }, blend.ItemList.ConvertAll(i => i.AnimNodeDestination));
            // The run clip lists its parents in the order it was linked.
            Assert.Equal(new AnimationNode[] { random, range }, run.ParentNodes);

            Assert.Equal(new List<float> { 0.1f, 0.2f, 0.3f }, blend.BlendInTimesList);
            Assert.Equal("State", blend.ReflexionProperty);
            Assert.True(random.RandomDataList[1].CanRepeat);
            Assert.Equal(3.5f, random.RandomDataList[1].RandomWeigth);
            Assert.False(random.RandomDataList[0].CanRepeat);
            Assert.Equal(2.0f, cross.UpSpeed);
            Assert.Equal(0.5f, cross.DownSpeed);
            Assert.Equal(new List<float> { 0.0f, 0.8f }, range.RangeValueList);
            Assert.Equal("run", run.AnimName);
            Assert.False(run.Loop);
            Assert.Equal(1.5f, run.Rate);
            Assert.True(run.SendAnimEndEvent);
            Assert.False(run.RewindAtZeroWeight);
            // Loading binds the clip name to the new skeleton's clip.
            Assert.NotNull(run.AnimationClip);

            AnimNode_CrossFade twice = new AnimNode_CrossFade();
            XMAnimationSystem both = Rig.Graph(Rig.Skeleton(4, 1, "idle"), twice, Rig.Anim("idle"));
            // Child 1 is linked to the same clip already on child 0; the link must be accepted and
            // survive reloading, so that the shared clip still gets full weight after a step.
            Assert.True(both.LinkTwoNodes(twice, 1, both.AnimNodeList[2]));
            both = SaveAndLoad(both, xml => xml);
            Rig.Step(both, 0.1);
            Assert.Equal(1.0f, both.AnimNodeList[2].IncomeWeigth);
        }

        [Fact]
        public void UnknownNodeTypeFailsAndVersionOneFileLoads()
        {
            XMAnimationSystem saved = EveryNodeType();
            // Renaming one node's type in the XML must make loading throw.
            Exception error = Assert.ThrowsAny<Exception>(() =>
                SaveAndLoad(saved, xml => xml.Replace("Type=\"XMas.AnimNode_Random\"", "Type=\"XMas.AnimNode_Gone\"")));
            // The message checked is the innermost exception's, since loading may wrap it.
            while (error.InnerException != null)
                error = error.InnerException;
            Assert.Equal("Can't find XMas.AnimNode_Gone type, check your plugins", error.Message);

            // The edits mark the file as version 1.0 and drop its ModelPath element; such a file
            // still loads all six nodes, leaves ModelPath null and finds the start node.
            XMAnimationSystem old = SaveAndLoad(saved, xml => xml
                .Replace("<SerializationVersion>1.1</SerializationVersion>", "<SerializationVersion>1.0</SerializationVersion>")
                .Replace("<ModelPath>Models/trooper/trooper</ModelPath>", ""));
            Assert.Equal(6, old.AnimNodeList.Count);
            Assert.Null(old.ModelPath);
            Assert.IsType<AnimNode_Start>(old.StartNode);
        }

        [Fact]
        public void EditorSlidersDriveBlendListAndCrossFade()
        {
            AnimNode_BlendList blend = new AnimNode_BlendList();
            blend.AddChild("Element 1", 0.0f);
            blend.AddChild("Element 2", 0.0f);
            // Zero blend-in times make a selection take full effect within one step.
            blend.BlendInTimesList = new List<float> { 0.0f, 0.0f, 0.0f };
            AnimNode_CrossFade cross = new AnimNode_CrossFade();
            XMAnimationSystem system = Rig.Graph(Rig.Skeleton(4, 1, "idle"), blend, Rig.Anim("idle"), cross);

            // The blend list has three children here, with the cross fade as child 1; slider 50
            // selects it, though the editor value read back is 51.
            blend.HandleSliderMove(50);
            // The cross fade's slider position is a percentage for child 1's weight, 30 giving
            // 0.3.
            cross.HandleSliderMove(30);
            Assert.Equal(51, blend.GetEditorValue());
            Assert.Equal(30, cross.GetEditorValue());
            Rig.Step(system, 0.1);
            Assert.Equal(1.0f, cross.IncomeWeigth);
            Assert.Equal(0.3f, cross.ItemList[1].LocalWeigth, 4);

            blend.HandleSliderMove(100);
            Assert.Equal(100, blend.GetEditorValue());
            // Slider 33 reads back as 0 and selects child 0, so the cross fade loses all weight at
            // the next step.
            blend.HandleSliderMove(33);
            Assert.Equal(0, blend.GetEditorValue());
            Rig.Step(system, 0.1);
            Assert.Equal(0.0f, cross.IncomeWeigth);
        }

        [Fact]
        public void AnimNameListsTheClipsOfTheNodesSkeleton()
        {
            AnimNode_Animation anim = Rig.Anim("idle");
            // The graph is built only to give the node a skeleton, whose clip names the converter
            // offers.
            Rig.Graph(Rig.Skeleton(4, 1, "idle", "run"), anim);

            PropertyDescriptor property = TypeDescriptor.GetProperties(anim)["AnimName"];
            Assert.Equal("Animation", property.Category);
            Assert.IsType<AnimationNameConverter>(property.Converter);
            // The list is closed: the grid accepts only the standard values.
            Assert.True(property.Converter.GetStandardValuesExclusive(null));
            Assert.Equal(new object[] { "idle", "run" }, new List<object>(property.Converter.GetStandardValues(new Context(anim)).Cast<object>()));
            // The node ID is hidden from the property grid.
            Assert.False(TypeDescriptor.GetProperties(anim)["ID"].IsBrowsable);
        }

        /// <summary>
        /// The property grid's context: only the edited node.
        /// </summary>
        class Context : ITypeDescriptorContext
        {
            /// <summary>
            /// The converter reaches the edited node through Instance; every other member gives
            /// null or nothing.
            /// </summary>
            public Context(object instance) { Instance = instance; }
            public object Instance { get; }
            public IContainer Container { get { return null; } }
            public PropertyDescriptor PropertyDescriptor { get { return null; } }
            public object GetService(Type serviceType) { return null; }
            public void OnComponentChanged() { }
            public bool OnComponentChanging() { return true; }
        }
    }
}
