/*
 * Graph node that feeds a constant full weight into its single output link. Initialize names the
 * node, adds one child link called Start with weight 1.0, and places it in the Start Nodes
 * category. Each UpdateWeights call then writes 1.0 as the node's value, its editor value, and the
 * local weight of that first link. It has no playback of its own, so PostUpdateWeights and
 * HandleSliderMove do nothing, and its XML adds only a version element after the base data.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Permissions;
using System.Xml;
using System.Xml.Serialization;
using System.Globalization;

namespace XMas
{
    [Serializable()]
    public class AnimNode_Start : AnimationNode 
    {
        protected const float _SerializationVersionChild = 1.0f;

        /// <summary>
        /// Sets nothing itself; the node's defaults are assigned in Initialize.
        /// </summary>
        public AnimNode_Start()
        {
        }

        [Browsable(false)]
        public override string ReflexionProperty
        {
            get { return base.ReflexionProperty; }
            set { base.ReflexionProperty = value; }
        }

        [Browsable(false)]
        public override string Name
        {
            get { return base.Name; }
            set { base.Name = value; }
        }

        #region Virtual Functions
      
        protected override void Initialize( System.Guid ID )
        {
            base.Initialize(ID);
            _strName = "Start Node";
            AddChild( "Start", 1.0f );
            _bFixedChildren = true;

            _fEditorValue = 1.0f;

            _CategoryName = "Start Nodes";
        }

        protected override float GetValue()
        {            
            return 1.0f;
        }
        /// <summary>
        /// Indexes the item list at 0, so it relies on the Start link added in Initialize. The
        /// weight is set to 1.0 again on every update, not just once.
        /// </summary>
        public override void UpdateWeights(double DeltaSeconds)
        {
            _fCurrentValue = GetValue();

            _fEditorValue = _fCurrentValue;
            _animNodeItemList[ 0 ]._fLocalWeigth = _fCurrentValue;

        }

        public override void PostUpdateWeights(TimeSpan elapsedTime)
        {
        }

        public override void HandleSliderMove(int iNewValue)
        { 
        }

        #endregion

        #region IXmlSerializable Members

        public override void WriteXml(XmlWriter writer)
        {            
            base.WriteXml(writer);
            writer.WriteElementString("SerializationVersionChild", _SerializationVersionChild.ToString(new CultureInfo("en-US")));
        }

        public override void ReadXml(XmlReader reader)
        {
            base.ReadXml(reader);

            // Node Version
            // The version is read only to move past the element and is not used yet.
            reader.ReadElementContentAsFloat("SerializationVersionChild", reader.NamespaceURI);
        }

        #endregion
    }
}
