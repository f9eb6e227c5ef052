/*
 * Represents one output link of an animation node: a label, the destination node, and the local
 * and accumulated weights used during blending. SetConnection keeps the destination GUID and the
 * object reference in step, storing Guid.Empty when there is no destination. Only the version, the
 * text and the destination GUID are written to XML. Weights and the object reference are not
 * saved, so after ReadXml the item holds just the GUID.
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
    public class AnimationNodeItem
    {
        // Text
        protected const float _SerializationVersion = 1.0f;
        private string _strText;        
        // Destination Node   
        private Guid _IDdestination;       // ID of the destination AnimationNode
        /// <summary>
        /// Can be null while _IDdestination still holds an ID, for example right after ReadXml.
        /// </summary>
        private AnimationNode _AnimNodeDestination;    // Destination AnimationNode

        // Weights
        public float _fLocalWeigth;
        /// <summary>
        /// Both weight fields are public so other code can write them directly; the properties
        /// below only read them.
        /// </summary>
        public float _fAcumWeigth;

        [Category("AnimNodeItem"), Description( "Text" ) ]
        public string Text
        {
            get { return _strText; }
            set { _strText = value; }
        }

        [Browsable(false)] 
        public Guid DestinationGuid
        {
            get { return _IDdestination; }
        }

        [Browsable(false)] 
        public float LocalWeigth 
        { 
            get { return _fLocalWeigth; }
        }

        [Browsable(false)]
        public float AcumWeigth 
        { 
            get { return _fAcumWeigth; }
        }

        [Browsable(false)]
        public AnimationNode AnimNodeDestination
        {
            get { return _AnimNodeDestination; }
        }

        public void SetConnection( AnimationNode AnimNode )
        {
            if( AnimNode == null )
            {
                _IDdestination = Guid.Empty;
            }
            else
            {
                _IDdestination = AnimNode.ID;
            }
            _AnimNodeDestination = AnimNode;
        }

        /// <summary>
        /// A new item has no destination, the text Element, and zero weights.
        /// </summary>
        public AnimationNodeItem()
        {
            _IDdestination = Guid.Empty;
            _strText = "Element";


            _fLocalWeigth = 0.0f;
            _fAcumWeigth = 0.0f;

            _AnimNodeDestination = null;
        }

        #region IXmlSerializable Members
  
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteElementString( "SerializationVersion", _SerializationVersion.ToString( new CultureInfo( "en-US" ) ) );

            // Text
            writer.WriteElementString( "Text", _strText );       

            // Destination Node              
            writer.WriteElementString( "IDDestination", _IDdestination.ToString() );

        }
  
        /// <summary>
        /// Reads the three elements in the same order WriteXml writes them; the Guid constructor
        /// throws on a malformed IDDestination string.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            // Node Version
            // The version is read to move past the element but is not otherwise used yet.
            reader.ReadElementContentAsFloat("SerializationVersion", reader.NamespaceURI);            
  
            // Text
            _strText = reader.ReadElementContentAsString("Text", reader.NamespaceURI);

            // Destination Node                        
            _IDdestination = new Guid( reader.ReadElementContentAsString("IDDestination", reader.NamespaceURI) );            
        }  
        #endregion

    }
}
