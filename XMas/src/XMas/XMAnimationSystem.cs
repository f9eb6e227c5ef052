/*
 * Keeps a graph of animation nodes for a skinned model and turns it into per-bone skinning
 * matrices. Nodes are added, linked and deleted through this class, and after every change it
 * rebuilds a sorted order in which the start node comes first and each node follows its parents.
 * Each Update first pushes weights from the start node down the links in that order. It then
 * blends the current keyframe of every weighted animation node into bone matrices and writes the
 * skin transforms. The graph is saved to and loaded from XML: node types are found by name in the
 * loaded assemblies or in a static plugin list, and links, caches and skeleton data are rebuilt
 * after loading. Nothing is updated until skeleton data is set, because setting it also sizes the
 * matrix arrays.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using Microsoft.Xna.Framework;
using System.Reflection;
using System.Globalization;
using System.Linq;

namespace XMas
{
    [Serializable]
    public class XMAnimationSystem : IXmlSerializable
    {
        #region Attributes
        /// <summary>
        /// ReadXml reads the ModelPath element only when the stored version is at least this value,
        /// so a file written with 1.0 has no ModelPath to read.
        /// </summary>
        protected const float _SerializationVersion = 1.1f;
        /// <summary>
        /// Every node in the graph, in the order added; WriteXml saves nodes in this order.
        /// </summary>
        protected List<AnimationNode> _animNodeList;
        /// <summary>
        /// Nodes ordered so each node comes after its parents, with the start node first.
        /// UpdateWeights depends on this, because a node's income weight is summed from parents
        /// already processed in the same pass.
        /// </summary>
        protected List<AnimationNode> _sortedNodeList;                                 
        /// <summary>
        /// The AnimNode_Animation subset of the graph, each subscribed to OnAnimEnd; only these
        /// nodes contribute to the bone matrices.
        /// </summary>
        protected List<AnimNode_Animation> _animationNodesList;
        protected AnimationNode _startNode;
        protected CSkeletonData _skinningDataValue;
        protected object _reflexionObject;
        /// <summary>
        /// Local bone matrices blended across animation nodes, indexed by bone; null until
        /// SkiningData is set with at least one animation.
        /// </summary>
        protected Matrix[] _boneTransforms;
        /// <summary>
        /// Bone matrices composed with their parent's world matrix, indexed like _boneTransforms.
        /// </summary>
        protected Matrix[] _worldTransforms;
        /// <summary>
        /// Final output, bind pose times world transform for each bone.
        /// </summary>
        protected Matrix[] _skinTransforms;
        private int _iScaleFactor;
        private string _sModelPath;
        #endregion Attributes

        #region Public

        public XMAnimationSystem()
        {
            _animNodeList = new List<AnimationNode>();
            _sortedNodeList = new List<AnimationNode>();
            _animationNodesList = new List<AnimNode_Animation>();
            _startNode = null;
            _iScaleFactor = 0;
        }

        public delegate void OnAnimEndDelegate(string NodeName, string AnimName, bool bLoop);

        /// <summary>
        /// Raised when any registered animation node reports that its animation ended, with that
        /// node's arguments passed through.
        /// </summary>
        public event OnAnimEndDelegate OnAnimEndEvent;

        public List<AnimationNode> AnimNodeList
        {
            get
            {
                return _animNodeList;
            }
        }

        public CSkeletonData SkiningData
        {
            get
            {
                return _skinningDataValue;
            }
            set
            {            
                _skinningDataValue = value;
                // Animation nodes receive the new data before the arrays are resized, including
                // when the value is null.
                UpdateSkiningDataInAnimationNodes();

                if (_skinningDataValue != null)
                {
                    // The bone count comes from frame 0 of whichever animation the dictionary
                    // enumerates first. If there are no animations, the arrays keep their previous
                    // size, or stay null.
                    Dictionary<string, CSkeletonData.CAnimationData>.Enumerator j = _skinningDataValue.list_animations.GetEnumerator();	
                    if ( j.MoveNext() )
                    {
                        CSkeletonData.CAnimationData anim_data = j.Current.Value;
                        // UpdateBoneTransforms indexes these arrays by bone for every animation,
                        // so every clip needs no more bones than this count.
                        int bones_count = anim_data.list_frames[0].list_skeleton.Count;
                        _boneTransforms = new Matrix[bones_count];
				        _worldTransforms = new Matrix[bones_count];
				        _skinTransforms  = new Matrix[bones_count];
                    }
                }
            }
        }

        public AnimationNode StartNode
        {
            get
            {
                return _startNode;
            }
        }

        public object ReflexionObject
        {
            get
            {                
                return _reflexionObject;
            }
            // The value is copied to the nodes present now; AddNode does not pass it to nodes
            // added later.
            set
            {
                _reflexionObject = value;
           
                foreach (AnimationNode node in _animNodeList)
                    node.ReflexionObject = _reflexionObject;
            }
        }

        public int ScaleFactor
        {
            get
            {
                return _iScaleFactor;
            }
            set
            {
                _iScaleFactor = value;
            }
        }

        public string ModelPath
        {
            get
            {                
                return _sModelPath;
            }
            set
            {
                _sModelPath = value;
            }
        }

        /// <summary>
        /// Returns false without linking when the check fails. When it passes, the link is made by
        /// the destination node with the source item index, and the sorted list is rebuilt whatever
        /// that call returns.
        /// </summary>
        public bool LinkTwoNodes(AnimationNode srcNode, int iItemSrc, AnimationNode destNode)
        {
            bool bRes = CanLinkTwoNodes(srcNode, destNode);
            if( bRes )
            {
                bRes = destNode.CreateNodeConnection(srcNode, iItemSrc);
                CreateSortedAnimList();
            }

            return bRes;
        }

        /// <summary>
        /// Walks the item destinations of destNode recursively and fails if srcNode is reachable,
        /// so the new link cannot close a loop. Example: with A's item pointing to B,
        /// CanLinkTwoNodes(B, A) finds B among A's destinations and returns false. Null nodes also
        /// give false.
        /// </summary>
        public bool CanLinkTwoNodes(AnimationNode srcNode, AnimationNode destNode)
        {
            bool bRes=false;
            if( srcNode != null && destNode != null )
            {
                bRes = true;
                for(int i=0; i < destNode.ItemList.Count && bRes != false; i++)
                {
                    AnimationNodeItem item = destNode.ItemList[i];
                    if( item.AnimNodeDestination != srcNode )
                    {
                        if( item.AnimNodeDestination != null)
                            bRes = CanLinkTwoNodes( srcNode, item.AnimNodeDestination );
                    }
                    else
                        bRes = false;
                }
            }
            return bRes;
        }

        public bool AddNode(AnimationNode Node)
        {
            bool bIsStart = Node as AnimNode_Start != null;
            // Only one start node is allowed: a second AnimNode_Start is rejected with false and
            // is not added.
            bool bRes = !bIsStart || _startNode == null;
            if( bRes )
            {
                _animNodeList.Add(Node);
                if( bIsStart == true)
                    _startNode = Node;    

                AnimNode_Animation anode = Node as AnimNode_Animation;
                if (anode != null)
                {
                    // The subscription lets the animation node's end notifications come out of
                    // this class's OnAnimEndEvent.
                    anode.OnAnimEndEvent += new AnimNode_Animation.OnAnimEndDelegate(OnAnimEnd);
                    _animationNodesList.Add(anode);
                }

                CreateSortedAnimList();
            }

            return bRes;
        }

        public bool DeleteNode(AnimationNode Node)
        {
            bool bRes = _animNodeList.Contains(Node);
            if( bRes )
            {
                // Connections are removed in both directions before the node leaves the lists, so
                // other nodes' items and parent lists no longer point at it.
                Node.DestroyIncomeNodeConnections();
                for (int i = 0; i < Node.ItemList.Count; i++)
                    Node.DestroyOutcomeNodeConnection(i);                

                if (Node as AnimNode_Animation != null)
                {
                    if (_animationNodesList.Contains(Node as AnimNode_Animation))
                    {
                        _animationNodesList.Remove(Node as AnimNode_Animation);
                    }
                }

                if (_startNode == Node)
                {
                    // Without a start node, every node's income weight becomes 0 on the next
                    // UpdateWeights.
                    _startNode = null;
                }

                _animNodeList.Remove(Node);
                CreateSortedAnimList();
            }
            return bRes;
        }
     
        /// <summary>
        /// Does nothing until skeleton data is set. Weights are updated first so the bone blend
        /// uses this frame's income weights.
        /// </summary>
        public void Update(TimeSpan elapsedTime)
        {
            if (_skinningDataValue == null)
                return; 

            UpdateWeights(elapsedTime);
            UpdateBoneTransforms(elapsedTime);
        }

        /// <summary>
        /// Returns the internal array itself, which each Update overwrites in place.
        /// </summary>
        public Matrix[] GetSkinTransforms()
        {
            return _skinTransforms;
        }

        #endregion Public
        
        #region Protected

        private void OnAnimEnd(string NodeName, string AnimName, bool bLoop)
        {
            if (OnAnimEndEvent != null)
                OnAnimEndEvent(NodeName, AnimName, bLoop);
        }

        /// <summary>
        /// The start node goes first, then each remaining node is added after its parents. Example:
        /// with the list [C, Start, B] and links Start→B→C, Start is added, C pulls in B first, and
        /// the result is [Start, B, C].
        /// </summary>
        private void CreateSortedAnimList()
        {
            _sortedNodeList.Clear();
            if (_startNode != null)
            {
                _sortedNodeList.Add(_startNode);
            }

            foreach ( AnimationNode node in _animNodeList)
                if ( false == _sortedNodeList.Contains(node) )
                    AddToSortedRecursive(node);
        }

        private void AddToSortedRecursive(AnimationNode Node)
        {            
            // Parents are placed before the node itself, recursively, so that any chain of parents
            // is already ordered.
            foreach (AnimationNode parent in Node.ParentNodes)
                if ( false == _sortedNodeList.Contains(parent) )
                    AddToSortedRecursive(parent);

            if (!_sortedNodeList.Contains(Node))
                _sortedNodeList.Add(Node); 
        }

        /// <summary>
        /// For each node in sorted order, the node first updates its local weights. Its income
        /// weight is then 1 for the start node, or the sum of the accumulated weights of parent
        /// items that point to it. Each outgoing item gets income times its local weight.
        /// </summary>
        private void UpdateWeights(TimeSpan elapsedTime)
		{           
            double fTimeSeconds = elapsedTime.TotalSeconds;
            float fOldIncomming;            
            //update global weights
            foreach(AnimationNode node in _sortedNodeList)
            {
                node.UpdateWeights(fTimeSeconds);

                fOldIncomming = node.IncomeWeigth;
                if (node == _startNode)
                    node.IncomeWeigth = 1f;
                else
                    node.IncomeWeigth = 0;
                // ParentNodes gets one entry per link, so one parent can appear twice. The inner
                // loop already sums every item of that parent that targets this node, so Distinct
                // stops the weight from being counted twice. Example: a start node with items 0.25
                // and 0.75, both pointing to N, gives N exactly 1.0.
                foreach (AnimationNode parent in node.ParentNodes.Distinct() )
                {
                    foreach (AnimationNodeItem item in parent.ItemList)
                    {
                        if( item.AnimNodeDestination == node )
                            node.IncomeWeigth += item._fAcumWeigth;
                    }
                }
                
                foreach (AnimationNodeItem item in node.ItemList)
                    item._fAcumWeigth = node.IncomeWeigth * item._fLocalWeigth;                

                node.PostUpdateWeights(elapsedTime);
                // Activation callbacks fire only when the income weight crosses exactly to or from
                // zero between frames.
                if (fOldIncomming == 0 && node.IncomeWeigth != 0)
                    node.OnBecomeActive();
                else if (fOldIncomming != 0 && node.IncomeWeigth == 0)
                    node.OnBecomeInactive();
            }
		}

        private void UpdateSkiningDataInAnimationNodes()
        {
            foreach (AnimNode_Animation node in _animationNodesList)            
                node.SkeletonData = _skinningDataValue;
            
        }

        /// <summary>
        /// If several start nodes were loaded, only the first in list order becomes the start node.
        /// </summary>
        private void CachedStartNode()
        {
            _startNode = null;
            foreach (AnimationNode node in _animNodeList)
            {
                if (node is AnimNode_Start)
                {
                    _startNode = node;
                    break;
                }
            }
        }
        
        /// <summary>
        /// Called only on freshly deserialized nodes, which at that point have not yet been
        /// subscribed to OnAnimEnd by this instance.
        /// </summary>
        private void CachedAnimationNodeList()
        {
            _animationNodesList.Clear();
            AnimNode_Animation animNode;
            foreach (AnimationNode node in _animNodeList)
            {                
                animNode = node as AnimNode_Animation;
                if(animNode != null)
                {
                    animNode.OnAnimEndEvent += new AnimNode_Animation.OnAnimEndDelegate(OnAnimEnd);
                    _animationNodesList.Add(animNode);
                }
            }
        }

        /// <summary>
        /// Rebuilds the object links from the stored destination GUIDs. Parent lists are cleared
        /// first, then the destination gets one entry per item that links to it. An item whose GUID
        /// matches no node stays unconnected.
        /// </summary>
        private void RecreateAnimItemsLinks()
        {
            foreach (AnimationNode node in _animNodeList)
            {
                node.ParentNodes.Clear();
            }
            AnimationNode destNode;
            foreach (AnimationNode node in _animNodeList)
            {
                foreach (AnimationNodeItem item in node.ItemList)
                {
                    if (item.DestinationGuid != Guid.Empty)
                    {
                        destNode = null;
                        foreach (AnimationNode nodeLink in _animNodeList)
                        {
                            if (nodeLink.ID == item.DestinationGuid)
                            {
                                destNode = nodeLink;
                                break;
                            }
                        }
                        if (destNode != null)
                        {
                            item.SetConnection(destNode);
                            destNode.ParentNodes.Add(node);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resets every bone to identity. For each animation node with weight and a clip, it takes
        /// the current keyframe and builds each bone as its rotation followed by its translation.
        /// The bone is blended into what earlier nodes left and then composed with its parent's
        /// world matrix.
        /// </summary>
        private void UpdateBoneTransforms(TimeSpan time)
        {                        
            bool bFinalHaveValue=false;            

            //create identity matrix, multiply with all item animation and make a lineal blend
            for (int i = 0; i < _boneTransforms.Length; i++)
                _boneTransforms[i] = Matrix.Identity;

			foreach( AnimNode_Animation node in _animationNodesList )
			{
                if (node.IncomeWeigth > 0 && node.AnimationClip!=null)
                {
                    bFinalHaveValue = true;
                    CSkeletonData.CFramesData curFrame = node.AnimationClip.list_frames[node.CurrentKeyframe];

                    for (int curBone = 0; curBone < curFrame.list_skeleton.Count; curBone++)
                    {
                        CSkeletonData.CSkeletonNode curBoneData = curFrame.list_skeleton[curBone];
                        Matrix m = Matrix.CreateFromQuaternion(curBoneData.oriented) * Matrix.CreateTranslation(curBoneData.pos);
                        // An identity slot marks a bone that no node has written yet, so the first
                        // contributing node's matrix is stored unblended whatever its weight.
                        // Example: node A at 0.3 and then B at 0.7 give the bone A's matrix, then
                        // a blend of 30% A and 70% B. A bone whose pose is exactly identity is
                        // also treated as unwritten.
                        if (_boneTransforms[curBone] != Matrix.Identity)
                        {
                            m = BlendTransforms(ref _boneTransforms[curBone], ref m, node.IncomeWeigth);
                        }

                        _boneTransforms[curBone] = m;
                        int curParent = curBoneData.parent;

                        // Uses the parent's world matrix as already written, so a parent needs a
                        // lower index than its children in list_skeleton. A negative parent marks
                        // a root.
                        if (curParent >= 0)
                        {
                            _worldTransforms[curBone] = m * _worldTransforms[curParent];
                        }
                        else
                        {
                            _worldTransforms[curBone] = m;
                        }
                    }
                }
 			}

            // When no node contributed, every bone gets the same fixed rotation instead of the
            // bind-pose product.
            for (int i = 0; i < _skinTransforms.Length; i++)            
                if (bFinalHaveValue)
                    _skinTransforms[i] = _skinningDataValue.bind_skeleton[i] * _worldTransforms[i];
                else
                    _skinTransforms[i] = Matrix.CreateFromYawPitchRoll(0f, -MathHelper.PiOver2, 0);//this rotation is to adapt the back face that is not well normalized in all models. This operation is lost with the multiplication wit identity
        }

        /// <summary>
        /// Decomposes both matrices into scale, rotation and translation and blends each part
        /// linearly by fWeight, where 0 keeps the origin and 1 gives the destination. The rotation
        /// uses Quaternion.Lerp, a linear blend rather than a spherical one.
        /// </summary>
        private Matrix BlendTransforms(ref Matrix BoneOrigin, ref Matrix BoneDestination, float fWeight)
        {
            Quaternion oriOrigin, oriDest;
            Vector3 scaleOrigin, scaleDest;
            Vector3 posOrigin, posDest;
            BoneOrigin.Decompose(out scaleOrigin, out oriOrigin, out posOrigin);
            BoneDestination.Decompose(out scaleDest, out oriDest, out posDest);

            //arrange vales
            Vector3.Lerp(ref posOrigin, ref posDest, fWeight, out posDest);
            Vector3.Lerp(ref scaleOrigin, ref scaleDest, fWeight, out scaleDest);
            Quaternion.Lerp(ref oriOrigin, ref oriDest, fWeight, out oriDest);

            Matrix matRes = Matrix.CreateFromQuaternion(oriDest);
            matRes.Translation = posDest;
            //also scale
            matRes.M11 *= scaleDest.X;matRes.M21 *= scaleDest.X;matRes.M31 *= scaleDest.X;
            matRes.M12 *= scaleDest.Y;matRes.M22 *= scaleDest.Y;matRes.M32 *= scaleDest.Y;
            matRes.M13 *= scaleDest.Z;matRes.M23 *= scaleDest.Z;matRes.M33 *= scaleDest.Z;

            return matRes;
        }
        #endregion Protected

        #region Plugins
        /// <summary>
        /// Static and shared by every instance; it is searched only when no assembly in the current
        /// AppDomain defines the type.
        /// </summary>
        private static List<Assembly> m_AssemblyList;

        /// <summary>
        /// Creates the list on first use. Assemblies are appended with no duplicate check.
        /// </summary>
        public static void AddAssembly( Assembly asm )
        {
            if( m_AssemblyList == null )
                m_AssemblyList = new List<Assembly>();

            m_AssemblyList.Add(asm);

        }

        /// <summary>
        /// Copies the given list, so later changes to the caller's list have no effect here; null
        /// leaves an empty list.
        /// </summary>
        public static void SetAssemblyList( List<Assembly> asemblyList )
        {
            if( asemblyList != null )
                m_AssemblyList = new List<Assembly>( asemblyList );
            else
                m_AssemblyList = new List<Assembly>();
        }

        /// <summary>
        /// Searches the AppDomain's assemblies first, so a matching type there is used before one
        /// with the same name in a plugin. Returns null if no assembly defines the type.
        /// </summary>
        private static Assembly GetAssemblyFromType( string typeName )
        {    
            Assembly ret = null;           

            if( m_AssemblyList == null )
                m_AssemblyList = new List<Assembly>();

            Assembly[] currDomainAssembly = System.AppDomain.CurrentDomain.GetAssemblies();
            foreach( Assembly currAsm in currDomainAssembly)
            {
                if( IsTypeDefinedInAssembly(currAsm, typeName) )
                {
                    ret = currAsm;
                    break;
                }
            }

            if( ret == null )
            {
                foreach( Assembly currAsm in m_AssemblyList)
                {
                    if( IsTypeDefinedInAssembly(currAsm, typeName) )
                    {
                        ret = currAsm;
                        break;
                    }
                }
            }
            return ret;
        }

        private static bool IsTypeDefinedInAssembly( Assembly asm, string typeName )
        {
            bool ret = false;

            foreach (Type type in asm.GetTypes())
            {
                // The type must also derive from AnimationNode, so an unrelated type with the same
                // full name is not chosen.
                if( type.FullName == typeName && typeof(AnimationNode).IsAssignableFrom(type) )
                {
                    ret = true;
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// The plugin list replaces the static assembly list, and a null list clears it. Skinning
        /// data is applied after ReadXml has rebuilt the graph.
        /// </summary>
        public static XMAnimationSystem LoadFromFile(string FileName, CSkeletonData skinningData, List<Assembly> PluginList)
        {
            XMAnimationSystem manRes = null;
            Stream stream = File.OpenRead(FileName);
            if( stream != null )
            {
                // The list has to be in place before deserializing, because ReadXml resolves each
                // node's type through it.
                SetAssemblyList(PluginList);

                XmlSerializer serializer = new XmlSerializer(typeof(XMAnimationSystem));
                try
                {
                    manRes = (XMAnimationSystem)serializer.Deserialize(stream);
                }
                finally
                {
                    stream.Close();
                }
                // Applied after the stream is closed; this sizes the bone arrays and passes the
                // data to the rebuilt animation nodes.
                manRes.SkiningData = skinningData;                
            }
            return manRes;
        }        
        #endregion Plugins

        #region IXmlSerializable Members

        /// <summary>
        /// Order matters here. Links come first so ParentNodes is filled before sorting, and the
        /// start node is cached before the sort that puts it first. The animation cache is built
        /// before the skeleton data is pushed through it.
        /// </summary>
        public void OnDeserialization(object sender)
        {
            RecreateAnimItemsLinks();
            CachedStartNode();
            CachedAnimationNodeList();
            CreateSortedAnimList();
            UpdateSkiningDataInAnimationNodes();
        }

        public void WriteXml(XmlWriter writer)
        {
            // The en-US culture gives a '.' decimal separator, which ReadElementContentAsFloat
            // expects when reading the value back.
            writer.WriteElementString("SerializationVersion", "", _SerializationVersion.ToString(new CultureInfo("en-US")));
            writer.WriteElementString("ScaleFactor", "", _iScaleFactor.ToString());
            writer.WriteElementString("ModelPath", "", _sModelPath);
            
            writer.WriteStartElement("NodeList", "");
            foreach (AnimationNode node in _animNodeList)
            {
                writer.WriteStartElement("Node", "");
                writer.WriteStartAttribute("Type", "");
                // The node's runtime type name goes in the Type attribute; ReadXml uses it to find
                // the assembly and create the node.
                writer.WriteString(node.GetType().ToString());
                writer.WriteEndAttribute();
                node.WriteXml(writer);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Elements must come in WriteXml's order: version, scale factor, ModelPath only for
        /// versions of 1.1 or later, then NodeList. All node lists are replaced by new ones.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            reader.MoveToContent();                       
            reader.ReadStartElement();
           
            float iVersion = reader.ReadElementContentAsFloat("SerializationVersion", reader.NamespaceURI);            
            _iScaleFactor = reader.ReadElementContentAsInt("ScaleFactor", reader.NamespaceURI);
            if (iVersion >= _SerializationVersion)
            {
                _sModelPath = reader.ReadElementContentAsString("ModelPath", reader.NamespaceURI);
            }

            _animNodeList = new List<AnimationNode>();
            _sortedNodeList = new List<AnimationNode>();
            _animationNodesList = new List<AnimNode_Animation>();
            reader.ReadStartElement("NodeList");
            bool IsNodeListConteinAnyNode = false;
            while (reader.IsStartElement("Node", reader.NamespaceURI))
            {
                string nodeType = reader.GetAttribute("Type");
                Assembly nodeAsm = GetAssemblyFromType(nodeType);
                if (nodeAsm == null)
                {
                    // One unresolvable type aborts the whole load.
                    throw new System.Exception("Can't find " + nodeType + " type, check your plugins");
                }
                // Creates the node with its parameterless constructor; the node then reads its own
                // content between its start and end tags.
                AnimationNode curNode = (AnimationNode)nodeAsm.CreateInstance(nodeType);
                reader.ReadStartElement();
                curNode.ReadXml(reader);
                reader.ReadEndElement();

                _animNodeList.Add(curNode);
                IsNodeListConteinAnyNode = true;
            }
            
            // An empty NodeList is written as a self-closing element, which ReadStartElement
            // consumes whole, so there is no end tag to read unless a node was found.
            if (IsNodeListConteinAnyNode)
                reader.ReadEndElement();

            // Rebuilds links and caches from the loaded nodes. The skeleton data pushed here is
            // whatever this instance already holds, which is why LoadFromFile sets it afterwards.
            OnDeserialization(this);
        }

        /// <summary>
        /// Returning null is what the IXmlSerializable interface allows; no schema is provided.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }

        #endregion
    }
}
