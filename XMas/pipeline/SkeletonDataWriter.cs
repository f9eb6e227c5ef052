using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Serialization.Compiler;

namespace XMas
{
    /// <summary>
    /// Writes a skeleton animation model object to the ContentPipeline, in the order that
    /// CSkeletonDataReader reads it.
    /// </summary>
    [ContentTypeWriter]
    public class CSkeletonDataWriter : ContentTypeWriter<CSkeletonData>
    {
        protected override void Write(ContentWriter output, CSkeletonData value)
        {
            output.WriteObject(value.list_animations);
            output.WriteObject(value.bind_skeleton);
            output.WriteObject(value.tangents);
            output.WriteObject(value.binormals);
            output.WriteObject(value.normals);
        }

        public override string GetRuntimeReader(TargetPlatform targetPlatform)
        {
            return typeof(CSkeletonDataReader).AssemblyQualifiedName;
        }
    }

    /// <summary>
    /// Writes an animation model object to the ContentPipeline, in the order that
    /// CAnimationDataReader reads it.
    /// </summary>
    [ContentTypeWriter]
    public class CAnimationDataWriter : ContentTypeWriter<CSkeletonData.CAnimationData>
    {
        protected override void Write(ContentWriter output, CSkeletonData.CAnimationData value)
        {
            output.WriteObject(value.frame_rate);
            output.WriteObject(value.list_frames);
        }

        public override string GetRuntimeReader(TargetPlatform targetPlatform)
        {
            return typeof(CAnimationDataReader).AssemblyQualifiedName;
        }
    }

    /// <summary>
    /// Writes a frame model object to the ContentPipeline for CFramesDataReader.
    /// </summary>
    [ContentTypeWriter]
    public class CFramesDataWriter : ContentTypeWriter<CSkeletonData.CFramesData>
    {
        protected override void Write(ContentWriter output, CSkeletonData.CFramesData value)
        {
            output.WriteObject(value.list_skeleton);
        }

        public override string GetRuntimeReader(TargetPlatform targetPlatform)
        {
            return typeof(CFramesDataReader).AssemblyQualifiedName;
        }
    }

    /// <summary>
    /// Writes a skeleton node object to the ContentPipeline, in the order that
    /// CSkeletonNodeReader reads it.
    /// </summary>
    [ContentTypeWriter]
    public class CSkeletonNodeWriter : ContentTypeWriter<CSkeletonData.CSkeletonNode>
    {
        protected override void Write(ContentWriter output, CSkeletonData.CSkeletonNode value)
        {
            output.WriteObject(value.pos);
            output.WriteObject(value.oriented);
            output.WriteObject(value.parent);
        }

        public override string GetRuntimeReader(TargetPlatform targetPlatform)
        {
            return typeof(CSkeletonNodeReader).AssemblyQualifiedName;
        }
    }
}
