/*
 * Holds skeleton animation data: a bind pose as matrices, per-vertex normals, tangents and
 * binormals, and named animations, each with a frame rate and a list of frames whose nodes store a
 * position, orientation and parent number.
 */
using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace XMas
{
    public class CSkeletonData
    {
        public class CSkeletonNode
        {
            public Vector3 pos;
            public Quaternion oriented;
            public int parent;
        }

        public class CFramesData
        {
            public List<CSkeletonNode> list_skeleton = new List<CSkeletonNode>();
        }

        public class CAnimationData
        {
            public float frame_rate;
            public List<CFramesData> list_frames = new List<CFramesData>();
        }

        public Dictionary<string, CAnimationData> list_animations = new Dictionary<string, CAnimationData>();
        public List<Microsoft.Xna.Framework.Matrix> bind_skeleton = new List<Matrix>();

        public List<Vector3> binormals = new List<Vector3>();
        public List<Vector3> tangents = new List<Vector3>();
        public List<Vector3> normals = new List<Vector3>();

        public void addAnimation(string name, CAnimationData animation_data)
        {
            // Dictionary.Add throws ArgumentException on a name already present, so each animation
            // name can be registered only once.
            list_animations.Add(name, animation_data);
        }
    };
}
