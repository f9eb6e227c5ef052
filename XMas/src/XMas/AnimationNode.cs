using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.Drawing.Design;
using System.Globalization;

namespace XMas
{
	/// <summary>
	/// Base class to make animation graphs
	/// </summary>
	[Serializable]
	public abstract class AnimationNode 
	{
		#region ----- Private vars -----

		protected const float _SerializationVersion = 1.0f;			// serialization version

		protected Guid _ID;														///< unique ID		
		protected string _strName;												///< Display Name
		protected string _ReflexionProperty;									///< If exist the name of the property that will be used for reflexion 
		protected bool _bFixedChildren;											///< If the outcome list is fixed
		protected float _fEditorValue;											///< Editor value in seconds [0-1]
		protected float _fCurrentValue;											///< Current value in seconds [0-1]
		protected float _fIncomeWeigth;											///< Acumulation Weigth from outcomes
		protected int _iEditorX;												///< Editor X position
		protected int _iEditorY;												///< Editor Y position
		protected List<AnimationNodeItem> _animNodeItemList;					///< List with all outcomes
		protected List<AnimationNode> _parentNodes;								///< List with all incomes
		protected object _reflexionObject;										///< Object used in reflexion
		protected string _CategoryName;											///< Category name for new adding menu

		#endregion

		#region ----- Editor Delegates ------

		/// <summary>
		/// Delegate called when you change the node properties
		/// </summary>
		public delegate void PropertiesChangesDelegate(AnimationNode AnimNode);

		/// <summary>
		/// Delegate called when you change the node properties
		/// </summary>
		public event PropertiesChangesDelegate onPropertiesChanges;

		#endregion

		#region ------ Public Methods ------

		/// <summary>
		/// Create a connection between this node and a parent node outcome
		/// </summary>
		public bool CreateNodeConnection(AnimationNode srcNode, int iIdxNode)
		{
			bool bRet = false;
			// get if can create connection
			if (srcNode != null && (iIdxNode >= 0) && (iIdxNode < srcNode._animNodeItemList.Count))
			{
				AnimationNodeItem outItem = srcNode._animNodeItemList[iIdxNode];
				if (outItem != null)
				{
					// destroy last connection if exist
					if (outItem.AnimNodeDestination != null)
						srcNode.DestroyOutcomeNodeConnection(iIdxNode);
					// create the connection
					outItem.SetConnection(this);
					// add as income
					_parentNodes.Add(srcNode);
					// ok!
					bRet = true;
				}
			}

			return bRet;
		}

		/// <summary>
		/// Destroy the connection of parent node
		/// </summary>
		public bool DestroyOutcomeNodeConnection(int iIdxNode)
		{
			bool bRet = false;
			// get range
			if (iIdxNode >= 0 && iIdxNode < _animNodeItemList.Count)
			{
				// get item
				AnimationNodeItem outItem = _animNodeItemList[iIdxNode];
				// have child connection
				if (outItem != null && outItem.AnimNodeDestination != null)
				{
					// remove this as income of child
					outItem.AnimNodeDestination._parentNodes.Remove(this);
					// remove the connection
					outItem.SetConnection(null);
					// ok!
					bRet = true;
				}
			}

			return bRet;
		}

		/// <summary>
		/// Destroy all childrens connections
		/// </summary>
		public void DestroyIncomeNodeConnections()
		{
			// remove incomes connections
			foreach (AnimationNode srcNode in _parentNodes)
			{
				// remove income connection that are me
				foreach (AnimationNodeItem item in srcNode._animNodeItemList)
				{
					// it's from me, remove connection
					if (item.AnimNodeDestination == this)
						item.SetConnection(null);
				}
			}
			// clear my incomes list
			_parentNodes.Clear();
		}

		/// <summary>
		/// Add node item in the list
		/// </summary>
		public virtual AnimationNodeItem AddChild(string ItemText, float fInitialWeigth)
		{
			AnimationNodeItem pRet = null;
			// force to add
			if (!_bFixedChildren)
			{
				// create child
				pRet = new AnimationNodeItem();
				pRet._fLocalWeigth = fInitialWeigth;
				pRet.Text = ItemText;
				// add to list
				_animNodeItemList.Add(pRet);
			}
			return pRet;
		}

		/// <summary>
		/// Remove node item in the list
		/// </summary>
		public virtual bool RemoveChild(int iIdxNode)
		{
			bool bRet = false;
			if (!_bFixedChildren && iIdxNode >= 0 && iIdxNode < _animNodeItemList.Count)
			{
				// remove connection
				DestroyOutcomeNodeConnection(iIdxNode);
				// remove child
				_animNodeItemList.RemoveAt(iIdxNode);
				bRet = true;
			}
			return bRet;
		}

		/// <summary>
		/// Return the value for XMas editor
		/// </summary>
		public virtual int GetEditorValue() 
		{
			// Maps the stored 0..1 value onto the 0..100 slider.
			return (int)(_fEditorValue * 100.0f);
		}

		#endregion

		#region ----- Properties -----

		/// <summary>
		/// Unique ID
		/// </summary>
		[Category("AnimNode"),Description("ID"),Browsable(false)]
		public Guid ID
		{
			get { return _ID; }
		}

		/// <summary>
		/// Node name
		/// </summary>
		[Category("AnimNode"), Description("Node name")]
		public virtual string Name
		{
			get { return _strName; }
			set 
			{
				_strName = value;
				if (onPropertiesChanges != null)
				{
					onPropertiesChanges(this);
				}
			}
		}

		/// <summary>
		/// Name of the Property of the object for reflexion
		/// </summary>
		[Category("AnimNode"), Description("Name of the Property of class used for reflexion")]
		public virtual string ReflexionProperty
		{
			get { return _ReflexionProperty; }
			set
			{
				_ReflexionProperty = value;
			}
		}

		/// <summary>
		/// List of outcomes
		/// </summary>
		[Category("AnimNode"), Description("List of childrens"),Browsable(false)]
		public List<AnimationNodeItem> ItemList
		{
			get { return _animNodeItemList; }
		}

		/// <summary>
		/// List of incomes
		/// </summary>
		[Category("AnimNode"), Description("Parent Nodes"), Browsable(false)]
		public List<AnimationNode> ParentNodes
		{
			get { return _parentNodes; }
		}

		/// <summary>
		/// If it have a fixed size in the number of childrens
		/// </summary>
		[Category("AnimNode"), Description("If you can't add more childrens"), Browsable(false)]
		public bool FixedChildren
		{
			get { return _bFixedChildren; }
		}

		/// <summary>
		/// Income acumulation Weigth from all childrens
		/// </summary>
		[Category("AnimNode"), Description("Income acumulation Weigth from all childrens"), Browsable(false)]
		public float IncomeWeigth
		{
			get { return _fIncomeWeigth; }
			set { _fIncomeWeigth = value; }
		}

		/// <summary>
		/// Node X position on editor
		/// </summary>
		[Browsable(false)]
		public int EditorX
		{
			get {return _iEditorX;}
			set {_iEditorX = value;}
		}

		/// <summary>
		/// Node Y position on editor
		/// </summary>
		[Browsable(false)]
		public int EditorY
		{
			get {return _iEditorY;}
			set {_iEditorY = value;}
		}

		/// <summary>
		/// Reflection object
		/// </summary>
		[Browsable(false)]
		public object ReflexionObject
		{
			get {return _reflexionObject;}
			set {_reflexionObject = value;}
		}

		/// <summary>
		/// Category name for the new add menu
		/// </summary>
		[Category("AnimNode"), Description("Category to group nodes in adding menu"), Browsable(false)]
		public string CategoryName
		{
			get { return _CategoryName; }
		}

		#endregion

		#region ------ Serialization -----

		/// <summary>
		/// Write XML
		/// </summary>
		public virtual void WriteXml(XmlWriter writer)
		{
			// serialization version
			writer.WriteElementString("SerializationVersion", _SerializationVersion.ToString(new CultureInfo("en-US")));
			writer.WriteElementString("ID", _ID.ToString());
			writer.WriteElementString("Name", _strName);
			writer.WriteElementString("ReflexionProperty", _ReflexionProperty);
			writer.WriteElementString("EditorValue", _fEditorValue.ToString(new CultureInfo("en-US")));
			writer.WriteElementString("CurrentValue", _fCurrentValue.ToString(new CultureInfo("en-US")));
			writer.WriteElementString("EditorX", _iEditorX.ToString());
			writer.WriteElementString("EditorY", _iEditorY.ToString());
			// write children
			writer.WriteStartElement("ItemList");
			foreach (AnimationNodeItem item in _animNodeItemList)
			{
				writer.WriteStartElement("Item");
				item.WriteXml(writer);
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
		}

		/// <summary>
		/// Read XML
		/// </summary>
		public virtual void ReadXml(XmlReader reader)
		{
			// serialization version
			reader.ReadElementContentAsFloat("SerializationVersion", reader.NamespaceURI);
			// Elements must come in exactly the order written; each read checks the element name.
			_ID = new Guid(reader.ReadElementContentAsString("ID", reader.NamespaceURI));
			_strName = reader.ReadElementContentAsString("Name", reader.NamespaceURI);
			_ReflexionProperty = reader.ReadElementContentAsString("ReflexionProperty", reader.NamespaceURI);
			_fEditorValue = reader.ReadElementContentAsFloat("EditorValue", reader.NamespaceURI);
			_fCurrentValue = reader.ReadElementContentAsFloat("CurrentValue", reader.NamespaceURI);
			_iEditorX = reader.ReadElementContentAsInt("EditorX", reader.NamespaceURI);
			_iEditorY = reader.ReadElementContentAsInt("EditorY", reader.NamespaceURI);
			// children
			_animNodeItemList = new List<AnimationNodeItem>();
			reader.ReadStartElement("ItemList");
			bool bNotEmpty = false;
			while (reader.IsStartElement("Item", reader.NamespaceURI))
			{
				reader.ReadStartElement();
				AnimationNodeItem item = new AnimationNodeItem();
				item.ReadXml(reader);
				reader.ReadEndElement();
				_animNodeItemList.Add(item);
				bNotEmpty = true;
			}
			// The closing tag is consumed only when items were read. An empty ItemList written as
			// a self-closing element is fully consumed by ReadStartElement.
			if (bNotEmpty)
			{
				reader.ReadEndElement();
			}
		}
		#endregion

		#region ------ Private Methods ------

		/// <summary>
		/// Constructor for NodeID with GUID
		/// </summary>
		public AnimationNode() 
		{
			Initialize(Guid.NewGuid());
		}

		/// <summary>
		/// Constructor for NodeID with GUID
		/// </summary>
		public AnimationNode(Guid ID) 
		{ 
			Initialize(ID); 
		}

		/// <summary>
		/// Initializer of all vars
		/// </summary>
		protected virtual void Initialize(Guid ID)
		{
			_ID = ID;
			_animNodeItemList = new List<AnimationNodeItem>();
			_strName = "AnimNode";
			_parentNodes = new List<AnimationNode>();
			_bFixedChildren = false;
			_fEditorValue = 0.0f;
			_fCurrentValue = 0.0f;
			_fIncomeWeigth = 0.0f;
			_reflexionObject = null;
			_CategoryName = "Nodes";
		}

		/// <summary>
		/// Return mix weigth for BlendList
		/// </summary>
		protected virtual float GetValue()
		{
			float fRet = _fEditorValue;
			// check if have reflection object and valid property
			if (_reflexionObject != null && _ReflexionProperty != null && _ReflexionProperty.Length > 0)
			{
				// get class type
				Type srcType = _reflexionObject.GetType();
				// get property
				PropertyInfo propInfo = srcType.GetProperty(_ReflexionProperty);
				// get value if can read
				if (propInfo != null && propInfo.CanRead)
				{
					// get value
					Object val = propInfo.GetValue(_reflexionObject, null);
					// get real float value
					Type propType = propInfo.PropertyType;
					// convert to float
					if (propType == typeof(float))
						fRet = (float)val;
					else if (propType == typeof(double))
						fRet = (float)((double)val);
					else if (propType == typeof(int) || propType.IsEnum)
						fRet = (int)val;
				}
			}
			return fRet;
		}

		#endregion

		#region ------ Virtual Methods ------

		/// <summary>
		/// Calc Current Value
		/// </summary>
		public abstract void HandleSliderMove(int iNewValue);

		/// <summary>
		/// Update the node weights
		/// </summary>
		public abstract void UpdateWeights(double DeltaSeconds);

		/// <summary>
		/// Post update weights
		/// </summary>
		public abstract void PostUpdateWeights(TimeSpan elapsedTime);

		/// <summary>
		/// Call when this node become active
		/// </summary>
		public virtual void OnBecomeActive()
		{

		}

		/// <summary>
		/// Call when this node become inactive
		/// </summary>
		public virtual void OnBecomeInactive()
		{

		}

		/// <summary>
		/// Call when child finish own animation
		/// </summary>
		public virtual void OnChildAnimEnd(AnimNode_Animation sender)
		{
		
		}

		#endregion
	}
}
