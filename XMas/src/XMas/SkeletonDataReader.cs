/*
 * Content pipeline readers that rebuild skeleton animation data from compiled XNA content.
 * CSkeletonDataReader reads the animation dictionary, the bind skeleton matrices, and the tangent,
 * binormal and normal lists. The other three readers handle the nested animation, frame and
 * skeleton node types. Each reader creates a new object, ignores existingInstance, and must read
 * its fields in exactly the order they were written.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

using Microsoft.Xna.Framework.Content;

using System.Linq;

using System.Xml.Serialization;

namespace XMas
{
    /// <summary>
    /// Reads a skeleton animation model object from the ContentPipeline.
    /// </summary>
    public class CSkeletonDataReader : ContentTypeReader<CSkeletonData>
    {
        protected override CSkeletonData Read(ContentReader input, CSkeletonData existingInstance)
        {
            CSkeletonData model = new CSkeletonData();

            model.list_animations = input.ReadObject<Dictionary<string, CSkeletonData.CAnimationData>>();
            model.bind_skeleton = input.ReadObject<List<Matrix>>();
            model.tangents = input.ReadObject<List<Vector3>>();
            model.binormals = input.ReadObject<List<Vector3>>();
            model.normals = input.ReadObject<List<Vector3>>();
            
            return model;
        }
    }

    /// <summary>
    /// Reads an animation model object from the ContentPipeline.
    /// </summary>
    public class CAnimationDataReader : ContentTypeReader<CSkeletonData.CAnimationData>
    {
        protected override CSkeletonData.CAnimationData Read(ContentReader input, CSkeletonData.CAnimationData existingInstance)
        {
            CSkeletonData.CAnimationData model = new CSkeletonData.CAnimationData();

            // frame_rate is read before the frame list; AnimNode_Animation divides seconds by this
            // value to get a frame index.
            model.frame_rate = input.ReadObject<float>();
            model.list_frames = input.ReadObject<List<CSkeletonData.CFramesData>>();

            return model;
        }
    }

    /// <summary>
    /// Reads a frame model object from the ContentPipeline.
    /// </summary>
    public class CFramesDataReader : ContentTypeReader<CSkeletonData.CFramesData>
    {
        protected override CSkeletonData.CFramesData Read(ContentReader input, CSkeletonData.CFramesData existingInstance)
        {
            CSkeletonData.CFramesData model = new CSkeletonData.CFramesData();

            model.list_skeleton = input.ReadObject<List<CSkeletonData.CSkeletonNode>>();

            return model;
        }
    }

    /// <summary>
    /// Reads a skeleton node object from the ContentPipeline.
    /// </summary>
    public class CSkeletonNodeReader : ContentTypeReader<CSkeletonData.CSkeletonNode>
    {
        protected override CSkeletonData.CSkeletonNode Read(ContentReader input, CSkeletonData.CSkeletonNode existingInstance)
        {
            CSkeletonData.CSkeletonNode model = new CSkeletonData.CSkeletonNode();

            model.pos = input.ReadObject<Vector3>();
            model.oriented = input.ReadObject<Quaternion>();
            // parent is stored as an int index, not an object reference.
            model.parent = input.ReadObject<int>();

            return model;
        }
    }
}
