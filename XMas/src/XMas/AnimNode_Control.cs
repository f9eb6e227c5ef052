using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.Drawing.Design;
using System.Globalization;

namespace XMas
{
    #region ========== BlendList ==========

	/// <summary>
	/// Control node to blend
	/// </summary>
	[Serializable]
	public class AnimNode_BlendList : AnimationNode
	{
        #region --- Private vars ---
		protected const float _SerializationVersionChild = 1.0f;			// serialization version
		
		protected List<float> _BlendInTimesList;			// list w BlendInTime for animations
		protected double _BlendTotalTime;
		protected double _BlendCurrentTime;
		protected int _BlendNodeIdx;
		#endregion

		#region --------- Properties ---------
		/// <summary>
		/// List w BlendInTime for animations
		/// </summary>
		[Category("BlendList"), Description("Items blending time in seconds")]
        public List<float> BlendInTimesList 
		{
			get 
			{ 
				return _BlendInTimesList; 
			}
			set 
			{ 
				_BlendInTimesList = value; 
			}
		}
		#endregion

		#region --------- Virtual Methods ---------

		/// <summary>
		/// Initializer of all vars
		/// </summary>
		protected override void Initialize(Guid ID)
		{
			//set
			_BlendInTimesList = new List<float>();
			base.Initialize(ID);
			_strName = "Blend List";
			// create properties
			AddChild("Element 0", 1.0f);
			
			_fCurrentValue = 0.0f;
			_fEditorValue = 0.0f;
			_BlendTotalTime = 0.0f;
			_BlendCurrentTime = 0.0f;
            _BlendNodeIdx = -1;
			_CategoryName = "Control Nodes";
		}

		protected void SetActiveChild(int idxChild)
		{
			if (idxChild >= 0 && idxChild < _animNodeItemList.Count)
			{
                // The current index is kept as a float in _fCurrentValue; the child being left
                // becomes the blend-out source.
                int oldIdxChild = (int)_fCurrentValue;
                if (oldIdxChild != idxChild)
                {
                    _BlendTotalTime = 0.0f;
                    if (idxChild < _BlendInTimesList.Count)
                        _BlendTotalTime = _BlendInTimesList[idxChild];
                    _BlendCurrentTime = 0.0;
                    _BlendNodeIdx = oldIdxChild;
                    _fCurrentValue = idxChild;
                }
			}
		}

		/// <summary>
		/// Called when want to add a new outcome
		/// </summary>
		public override AnimationNodeItem AddChild(string ItemText, float fInitialWeigth)
		{
			AnimationNodeItem pRet = base.AddChild(ItemText, fInitialWeigth);
			// create a default blend value
			if (pRet != null && _BlendInTimesList.Count < _animNodeItemList.Count)
			{
				_BlendInTimesList.Add(0.2f);
			}
			return pRet;
		}

		/// <summary>
		/// Remove node item in the list
		/// </summary>
		public override bool RemoveChild(int iIdxNode)
		{
			bool bRet = base.RemoveChild(iIdxNode);
			if (bRet && iIdxNode < _BlendInTimesList.Count)
			{
				_BlendInTimesList.RemoveAt(iIdxNode);
			}

			return bRet;
		}

		/// <summary>
		/// Called when slider of node move
		/// </summary>
		public override void HandleSliderMove(int iNewValue)
		{
			// -1 is what remains when there are no children; GetValue clamps it.
			_fEditorValue = -1.0f;
            // calculate using editor value to child idx
            if (_animNodeItemList.Count > 0)
			{
				// value to first node
				// work with integer to eliminate float point problems
				float fRangeVal = 101.0f / _animNodeItemList.Count;
				// Example with 3 children: range is 101/3 ≈ 33.67, so slider 0..33 gives 0, 34..67
				// gives 1 and 68..100 gives 2. Using 101 rather than 100 keeps slider 100 from
				// giving index 3.
				int idxChild = (int)(iNewValue / fRangeVal);
				_fEditorValue = idxChild;
			}
		}

		/// <summary>
		/// Return the active child index, limited to the children range
		/// </summary>
        protected override float GetValue()
        {
            // The reflected value is truncated to an int before clamping. With no children, the
            // second clamp yields -1.
            int iRetValue = (int)base.GetValue();
            // limit value
            if (iRetValue < 0)
                iRetValue = 0;
            if (iRetValue >= _animNodeItemList.Count)
                iRetValue = _animNodeItemList.Count - 1;

            return iRetValue;
        }
		
		/// <summary>
		/// Update the controlled outcome nodes weights
		/// Make sure that the sum of all outcome nodes is equal to 1.
		/// </summary>
		public override void UpdateWeights(double DeltaSeconds)
		{
			// get new value
            int idxEditorVal = (int)GetValue();     // value from editor or from reflection
            int idxActiveChild = (int)_fCurrentValue;         // currently active child
            // check if need start blending
            if (idxEditorVal != idxActiveChild)
            {
                // config node to start blending
                SetActiveChild(idxEditorVal);
            }
            else
            {
                if (_BlendNodeIdx != -1)
                {
                    // blend node
                    _BlendCurrentTime += DeltaSeconds;
                    // end blend?
                    if (_BlendCurrentTime > _BlendTotalTime)
                    {
                        _BlendNodeIdx = -1;
                    }
                }
            }

            float fCurrentWeigth = 1.0f;
            float fOldWeigth = 0.0f;
            // Guards the division. A zero blend time gives the new child full weight right away.
            if (_BlendNodeIdx != -1 && _BlendTotalTime > 0.0f)
            {
                // new animation weigth
                fCurrentWeigth = (float)(_BlendCurrentTime / _BlendTotalTime);
                // current weight
                fOldWeigth = 1.0f - fCurrentWeigth;
            }

			// set weights
            int iCurChild = (int)_fCurrentValue;
            for (int i = 0; i < _animNodeItemList.Count; i++)
            {
                // set weigths
                if (i == iCurChild)
                {
                    _animNodeItemList[i]._fLocalWeigth = fCurrentWeigth;
                }
                else if (i == _BlendNodeIdx)
                {
                    _animNodeItemList[i]._fLocalWeigth = fOldWeigth;
                }
                else    // set zero
                {
                    _animNodeItemList[i]._fLocalWeigth = 0.0f;
                }
            }
		}

		/// <summary>
		/// Put Here the code to execute after UpdateWeigths calls, like calculate the matrix animation palette
		/// </summary>
		public override void PostUpdateWeights(TimeSpan elapsedTime)
		{
			
		}

		/// <summary>
		/// Return the value for XMas editor
		/// </summary>
		public override int GetEditorValue() 
		{
			int iRetValue = (int)_fEditorValue;
			if (_animNodeItemList.Count > 1)
			{
				// Inverse of the slider split, so the knob lands inside its band. With 3 children,
				// index 1 becomes 1 * (50 + 1) = 51 and index 2 becomes 102, capped at 100.
				iRetValue = iRetValue * (100 / (_animNodeItemList.Count - 1) + 1);
				if (iRetValue > 100)
					iRetValue = 100;
			}


			return iRetValue;
		}

		#endregion

		#region ------ Serialization -----

		/// <summary>
		/// Write XML
		/// </summary>
		public override void WriteXml(XmlWriter writer)
		{
			// write base
			base.WriteXml(writer);
			// serialization version
			writer.WriteElementString("SerializationVersionChild", _SerializationVersionChild.ToString(new CultureInfo("en-US")));
			// write variables
			writer.WriteStartElement("BlendList");
			foreach (float fTime in _BlendInTimesList)
			{
				writer.WriteStartElement("Blend");
				writer.WriteElementString("Time", fTime.ToString(new CultureInfo("en-US")));
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
		}

		/// <summary>
		/// Read XML
		/// </summary>
		public override void ReadXml(XmlReader reader)
		{
			// base members
			base.ReadXml(reader);
			// read serialization version
			reader.ReadElementContentAsFloat("SerializationVersionChild", reader.NamespaceURI);
			_BlendInTimesList = new List<float>();
			// read variables
			reader.ReadStartElement("BlendList");
			bool bNotEmpty = false;
			while(reader.IsStartElement("Blend", reader.NamespaceURI))
			{
				// read var
				reader.ReadStartElement();
				// read time
				float fTime = reader.ReadElementContentAsFloat("Time", reader.NamespaceURI);
				// close node
				reader.ReadEndElement();
				// add list
				_BlendInTimesList.Add(fTime);
				bNotEmpty = true;
			}
			if (bNotEmpty)
			{
				reader.ReadEndElement();
			}
		}
		#endregion
	}

	#endregion
	
    #region ========== Random ==========

    /// <summary>
    /// Control node to blend
    /// </summary>
    [Serializable]
    public class AnimNode_Random : AnimNode_BlendList
    {
        #region --- Child Classes ---

		public class Random_Data
		{
			private float _fRandomWeigth;
			private bool _bCanRepeat;

			public float RandomWeigth
			{
				get { return _fRandomWeigth; }
				set { _fRandomWeigth = value; }
			}

			public bool CanRepeat
			{
				get { return _bCanRepeat; }
				set { _bCanRepeat = value; }
			}

			public Random_Data()
			{
				// default
				_fRandomWeigth = 1.0f;
				_bCanRepeat = false;
			}
		}
		#endregion

		#region --- Private vars ---

		protected const float _SerializationVersionRandom = 1.0f;				// serialization version
		protected List<Random_Data> _RandomDataList;									// random list
		#endregion

		#region --------- Properties ---------

		/// <summary>
		/// List with all item random data
		/// </summary>
		[Category("Random"), Description("List with all item random data")]
        public List<Random_Data> RandomDataList 
		{
			get 
			{ 
				return _RandomDataList; 
			}
			set 
			{ 
				_RandomDataList = value; 
			}
		}
		#endregion

		#region --------- Virtual Methods ---------
		/// <summary>
		/// Initializer of all vars
		/// </summary>
		protected override void Initialize(Guid ID)
		{
			// set
			_RandomDataList = new List<Random_Data>();
			base.Initialize(ID);
			_strName = "Random";
			// create properties
			AddChild("Element 1", 0.0f);
		}

		/// <summary>
		/// Return mix weigth for blend
		/// </summary>
        protected override float GetValue()
        {
            // Reads the editor value directly and never uses reflection, because OnChildAnimEnd
            // drives the choice by writing _fEditorValue.
            int iRetValue = (int)_fEditorValue;
            // limit value
            if (iRetValue < 0)
                iRetValue = 0;
            if (iRetValue >= _animNodeItemList.Count)
                iRetValue = _animNodeItemList.Count - 1;

            return iRetValue;
        }

        /// <summary>
        /// Called when want to add a new outcome
        /// </summary>
        public override AnimationNodeItem AddChild(string ItemText, float fInitialWeigth)
        {
            AnimationNodeItem pRet = base.AddChild(ItemText, fInitialWeigth);
            // create a default random item value
            if (pRet != null && _RandomDataList.Count < _animNodeItemList.Count)
            {
                _RandomDataList.Add(new Random_Data());
            }
            return pRet;
        }

        /// <summary>
        /// Remove node item in the list
        /// </summary>
        public override bool RemoveChild(int iIdxNode)
        {
            bool bRet = base.RemoveChild(iIdxNode);
            if (bRet && iIdxNode < _RandomDataList.Count)
            {
                _RandomDataList.RemoveAt(iIdxNode);
            }

            return bRet;
        }

		/// <summary>
		/// Call when child finish own animation
		/// </summary>
		public override void OnChildAnimEnd(AnimNode_Animation sender)
		{
			base.OnChildAnimEnd(sender);
			// find child idx
			int iChildIdx = -1;
			int i;
			for (i = 0; i < _animNodeItemList.Count; i++)
			{
				if (_animNodeItemList[i].AnimNodeDestination == sender)
				{
					iChildIdx = i;
					break;
				}
			}
			// no child found? leave ...
			if (iChildIdx == -1)
				return;
			// calc total weigth
			float fTotalWeigth = 0.0f;
			for (i = 0; i < _RandomDataList.Count;  i++)
			{
				// skip equal node if can't repeat
				if (i == iChildIdx && !_RandomDataList[i].CanRepeat)
					continue;
				// add weigth
				fTotalWeigth += _RandomDataList[i].RandomWeigth;
			}
			// generate a random value between total weigth
			Random randNum = new Random();
			// A single draw over the combined weight of eligible children. Unless CanRepeat is
			// set, the child that just ended is left out.
			float fRandomVal = (float)randNum.NextDouble() * fTotalWeigth;

			// get next animation index
			int iNextAnimIdx = -1;
			for (i = 0; i < _RandomDataList.Count;  i++)
			{
				// sub range, skipping equal node if can't repeat
				if (i != iChildIdx || _RandomDataList[i].CanRepeat)
					fRandomVal -= _RandomDataList[i].RandomWeigth;
				// ended?
				if (fRandomVal <= 0.0f)
				{
					iNextAnimIdx = i;
					break;
				}
			}
			// we find an idx?
			if (iNextAnimIdx != -1)
			{
				// reset previous animation time
				AnimNode_Animation nodeChildAnim = _animNodeItemList[iNextAnimIdx].AnimNodeDestination as AnimNode_Animation;
				if( nodeChildAnim!= null && nodeChildAnim.Loop == false)
					nodeChildAnim.ResetTime();
				// set value in editor
				_fEditorValue = iNextAnimIdx;
			}
		}
		#endregion

		#region ------ Serialization -----

		/// <summary>
		/// Write XML
		/// </summary>
		public override void WriteXml(XmlWriter writer)
		{
			// base
			base.WriteXml(writer);
			// version
			writer.WriteElementString("SerializationVersionRandom", _SerializationVersionRandom.ToString(new CultureInfo("en-US")));

			// write random list
            writer.WriteStartElement("RandomList");
			foreach (Random_Data rd  in _RandomDataList)
            {
                writer.WriteStartElement("RandomItem");
				// write weigth
				writer.WriteElementString("RandomWeigth", rd.RandomWeigth.ToString(new CultureInfo("en-US")));
				// write can repeat
				if (rd.CanRepeat)
					writer.WriteElementString("CanRepeat", "1");
				else
					writer.WriteElementString("CanRepeat", "0");
               
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
		}

		/// <summary>
		/// Read XML
		/// </summary>
		public override void ReadXml(XmlReader reader)
		{
			// base members
			base.ReadXml(reader);
			// read serialization version
			reader.ReadElementContentAsFloat("SerializationVersionRandom", reader.NamespaceURI);

			_RandomDataList = new List<Random_Data>();
			reader.ReadStartElement("RandomList");
			bool bNotEmpty = false;
			while (reader.IsStartElement("RandomItem", reader.NamespaceURI))
			{
				Random_Data rd = new Random_Data();
				reader.ReadStartElement();
				// read weigth
				rd.RandomWeigth = reader.ReadElementContentAsFloat("RandomWeigth", reader.NamespaceURI);
				// read can repeat
				rd.CanRepeat = reader.ReadElementContentAsBoolean("CanRepeat", reader.NamespaceURI);
				// close node
				reader.ReadEndElement();
				// add list
				_RandomDataList.Add(rd);
				bNotEmpty = true;
			}
			if (bNotEmpty)
			{
				reader.ReadEndElement();
			}
		}
		#endregion
	}

	#endregion
	
    #region ========== CrossFade ==========
    /// <summary>
	/// Control node to cross fade animation
	/// </summary>
	[Serializable]
	public class AnimNode_CrossFade : AnimationNode
	{
        #region --- Private vars ---
		protected const float _SerializationVersionChild = 1.0f;			// serialization version
		
        protected float _UpSpeed;                                            // Speed in percent per second when going up value (1)
        protected float _DownSpeed;                                          // Speed in percent per second when going down value (0)
		#endregion


		#region ------------ private methods ---------------

		public AnimNode_CrossFade() { }
		#endregion

		#region -------------- Properties -----------------

		/// <summary>
		/// Speed in percent per second when going up value (1), if set 0 it set to automatic, don't use speed
		/// </summary>
		[Category("CrossFade"), Description("Speed in percent per second when going up value (1), if set 0 it set to automatic, don't use speed")]
			public float UpSpeed 
		{
			get 
			{ 
				return _UpSpeed; 
			}
			set { 
				_UpSpeed = value; 
			}
		}

		/// <summary>
		/// Speed in percent per second when going down value (0), if set 0 it set to automatic, don't use speed
		/// </summary>
		[Category("CrossFade"), Description("Speed in percent per second when going down value (0), if set 0 it set to automatic, don't use speed")]
			public float DownSpeed 
		{
			get 
			{ 
				return _DownSpeed; 
			}
			set { 
				_DownSpeed = value; 
			}
		}
		#endregion

		#region ----------- AnimNode Methods -------------

		/// <summary>
		/// Initializer of all vars
		/// </summary>
		protected override void Initialize(Guid ID)
		{
			base.Initialize(ID);
			_strName = "Cross Fade";
			// set childrens
			AddChild("Element 0", 1.0f);
			AddChild("Element 1", 0.0f);
			// fixed childrens
			_bFixedChildren = true;
			// variables
			_UpSpeed = 0.0f;
			_DownSpeed = 0.0f;
			_CategoryName = "Control Nodes";
		}

		/// <summary>
		/// Calc Current Value
		/// </summary>
		public override void HandleSliderMove(int iNewValue)
		{
			_fEditorValue = iNewValue / 100.0f;
		}

		/// <summary>
		/// Update the child weigths
		/// </summary>
		public override void UpdateWeights(double DeltaSeconds)
		{
			// calc current value
			CalcCurrentValueWithSpeed(GetValue(), (float)DeltaSeconds);
            // set weigths
            _animNodeItemList[0]._fLocalWeigth = 1.0f - _fCurrentValue;
            _animNodeItemList[1]._fLocalWeigth = _fCurrentValue;
		}

		/// <summary>
		/// Calc current value using speed parameters
		/// </summary>
		protected void CalcCurrentValueWithSpeed(float fDesiredValue, float DeltaSeconds)
		{
			// calc distance value
			float fVal = fDesiredValue - _fCurrentValue;
			// select speed
			float fSpeed = _UpSpeed;
			// Rising and falling use separate speeds; a speed of 0 or less jumps straight to the
			// target.
			if (fVal < 0.0f)
				fSpeed = _DownSpeed;
			// advance current value
			if (fSpeed > 0.0f && fVal != 0.0f)
			{
				// calc delta speed
				float fDeltaSpeed = DeltaSeconds * fSpeed;
				// finish?
				if (Math.Abs(fVal) > fDeltaSpeed)
				{
					// select signal
					if(fVal < 0.0f)
						fDeltaSpeed = -fDeltaSpeed;
					// set
					_fCurrentValue += fDeltaSpeed;
				}
				else
				{
					_fCurrentValue = fDesiredValue;
				}
			}
			else
			{
				_fCurrentValue = fDesiredValue;
			}
		}

		/// <summary>
		/// Return mix weigth for blend
		/// </summary>
        protected override float GetValue()
        {
            float fRet = base.GetValue();
            // limit value
            if (fRet < 0.0f) fRet = 0.0f;
            if (fRet > 1.0f) fRet = 1.0f;

            return fRet;
        }

		/// <summary>
		/// Return the value before the 0..1 limit, for nodes with their own range
		/// </summary>
        protected float GetUnlimitedValue()
        {
            return base.GetValue();
        }

		/// <summary>
		/// Put Here the code to execute after UpdateWeigths calls, like calculate the matrix animation palette
		/// </summary>
		public override void PostUpdateWeights(TimeSpan elapsedTime)
		{
			
		}
		#endregion

		#region ------ Serialization -----

		/// <summary>
		/// Write XML
		/// </summary>
		public override void WriteXml(XmlWriter writer)
		{
			// write base
			base.WriteXml(writer);
			// serialization version
			writer.WriteElementString("SerializationVersionChild", _SerializationVersionChild.ToString(new CultureInfo("en-US")));
			// write variables
			writer.WriteElementString("UpSpeed", _UpSpeed.ToString(new CultureInfo("en-US")));
			writer.WriteElementString("DownSpeed", _DownSpeed.ToString(new CultureInfo("en-US")));
		}

		/// <summary>
		/// Read XML
		/// </summary>
		public override void ReadXml(XmlReader reader)
		{
			// base
			base.ReadXml(reader);
			// read serialization version
			reader.ReadElementContentAsFloat("SerializationVersionChild", reader.NamespaceURI);
			// read vars
			_UpSpeed = reader.ReadElementContentAsFloat("UpSpeed", reader.NamespaceURI);
			_DownSpeed = reader.ReadElementContentAsFloat("DownSpeed", reader.NamespaceURI);
		}
		#endregion
	}
	#endregion

    #region ========== RangeCrossFade ==========

    /// <summary>
	/// Control node to cross fade animation using ranges
	/// </summary>
	[Serializable]
	public class AnimNode_RangeCrossFade : AnimNode_CrossFade
	{
        #region --- Private vars ---
		protected const float _SerializationVersionRangeCrossFade = 1.0f;			// serialization version
		
		protected List<float> _RangeValueList;												// list with all ranges
		protected bool _bIsInEditor;														// for knowed if the value came from editor or previous node
		#endregion

		#region ------------ private methods ---------------

		public AnimNode_RangeCrossFade() { }
		#endregion

		#region -------------- Properties -----------------

		/// <summary>
		/// Range value list
		/// </summary>
        [Category("Ranged CrossFade"), Description("Range value list")]
        public List<float> RangeValueList
		{
			get
			{
				return _RangeValueList;
			}
			set
			{
				_RangeValueList = value;
				// Setting the list re-sorts it and resizes it to match the child count.
				UpdateRangeList();
			}
		}
		#endregion

		#region ----------- AnimNode Methods -------------

		/// <summary>
		/// Initializer of all vars
		/// </summary>
		protected override void Initialize(Guid ID)
		{
			// Must exist before base.Initialize, because the CrossFade initializer calls AddChild,
			// which here calls UpdateRangeList.
			_RangeValueList = new List<float>();
			base.Initialize(ID);
			_strName = "Ranged Cross Fade";
			// allow add more childrens
			_bFixedChildren = false;
			_bIsInEditor = false;
		}

		/// <summary>
		/// Adjust range list when adding outcome
		/// </summary>
		protected void UpdateRangeList()
		{
			// sort range list
			_RangeValueList.Sort();
			// calc difference
			int iDiff = _animNodeItemList.Count - _RangeValueList.Count;
			// remove lastest items
			if (iDiff < 0)
			{
				_RangeValueList.RemoveRange(_RangeValueList.Count + iDiff, -iDiff);
			}
			// add new range items
			if (iDiff > 0)
			{
				float vLastVal = 0.0f;
				if (_RangeValueList.Count > 0)
				{
					vLastVal = _RangeValueList[_RangeValueList.Count - 1];
				}
				for (int i = 0; i < iDiff; i++)
				{
					// add always max lastest value
					_RangeValueList.Add(vLastVal);
				}
			}
		}

		/// <summary>
		/// Called when want to add a new outcome
		/// </summary>
		public override AnimationNodeItem AddChild(string ItemText, float fInitialWeigth)
		{
			AnimationNodeItem pRet = base.AddChild(ItemText, fInitialWeigth);
			UpdateRangeList();
			return pRet;
		}

		/// <summary>
		/// Remove node item in the list
		/// </summary>
		public override bool RemoveChild(int iIdxNode)
		{
			bool bRet = base.RemoveChild(iIdxNode);
			if (bRet && iIdxNode < _RangeValueList.Count)
			{
				// Removes the range at the same index as the child. UpdateRangeList then covers
				// cases where the lists were already out of step.
				_RangeValueList.RemoveAt(iIdxNode);
			}
			UpdateRangeList();
			return bRet;
		}

		/// <summary>
		/// Calc Current Value
		/// </summary>
		public override void HandleSliderMove(int iNewValue)
		{
			_fEditorValue = iNewValue / 100.0f;
			// Once the slider has been used, later values are treated as 0..1 and rescaled,
			// including values that come from reflection.
			_bIsInEditor = true;
		}

		/// <summary>
		/// Update the child weigths
		/// </summary>
		public override void UpdateWeights(double DeltaSeconds)
		{
			// calc cur val
			CalcCurrentValueWithSpeed(GetValue(), (float)DeltaSeconds);
			// calc child weigths
			int iChild = 0;
			// Walks adjacent pairs of the sorted range list. Only the first pair holding
			// _fCurrentValue gets weights, and every child before it is zeroed.
			for (; iChild < _RangeValueList.Count - 1; iChild++)
			{
				// check values
				if (_fCurrentValue >= _RangeValueList[iChild] && _fCurrentValue <= _RangeValueList[iChild+1])
				{
					// calc range
					float fRecRange = _RangeValueList[iChild+1] - _RangeValueList[iChild];
					float fLeftWeigth = 0.0f;
					if (fRecRange != 0.0f)
					{
						// calc weigth of left
						fLeftWeigth = (_fCurrentValue - _RangeValueList[iChild]) / fRecRange;
					}
					// set nodes
					_animNodeItemList[iChild]._fLocalWeigth = 1.0f - fLeftWeigth;
					_animNodeItemList[iChild+1]._fLocalWeigth = fLeftWeigth;
					// Skips both children that were just weighted, so the zeroing loop below
					// starts after iChild+1. The break stops the for-increment from running.
					iChild += 2;
					break;
				}
				else
				{
					// zero
					_animNodeItemList[iChild]._fLocalWeigth = 0.0f;
				}
			}
			// the other children is zero
			for (int i = iChild; i < _animNodeItemList.Count; i++)
			{
				_animNodeItemList[i]._fLocalWeigth = 0.0f;
			}
		}

		/// <summary>
		/// Return mix weigth for blend
		/// </summary>
        protected override float GetValue()
        {
			float fRet = base.GetValue();
			// calc value from range
			if (_RangeValueList.Count > 0)
			{
                // convert float to real range
				if (_bIsInEditor)
				{
					// from editor, get value
					fRet = _RangeValueList[0] + (fRet * (_RangeValueList[_RangeValueList.Count-1] - _RangeValueList[0]));
				}
				else
				{
					// from reflexion, already in range
					fRet = GetUnlimitedValue();
					// limit value
					if (fRet < _RangeValueList[0]) fRet = _RangeValueList[0];
					if (fRet > _RangeValueList[_RangeValueList.Count-1]) fRet = _RangeValueList[_RangeValueList.Count-1];
				}
			}
			return fRet;
		}

		/// <summary>
		/// Put Here the code to execute after UpdateWeigths calls, like calculate the matrix animation palette
		/// </summary>
		public override void PostUpdateWeights(TimeSpan elapsedTime)
		{
			
		}
		#endregion

		#region ------ Serialization -----

		/// <summary>
		/// Write XML
		/// </summary>
		public override void WriteXml(XmlWriter writer)
		{
			// write base
			base.WriteXml(writer);
			// version
			writer.WriteElementString("SerializationVersionRangeCrossFade", _SerializationVersionRangeCrossFade.ToString(new CultureInfo("en-US")));
			// variables
			// write range list
            writer.WriteStartElement("RangeList");
			foreach (float fRangeVal  in _RangeValueList)
            {
                writer.WriteStartElement("Range");
				// write value
				writer.WriteElementString("Value", fRangeVal.ToString(new CultureInfo("en-US")));

                writer.WriteEndElement();
            }
            writer.WriteEndElement();
		}

		/// <summary>
		/// Read XML
		/// </summary>
		public override void ReadXml(XmlReader reader)
		{
			// base
			base.ReadXml(reader);
			// read serialization version
			reader.ReadElementContentAsFloat("SerializationVersionRangeCrossFade", reader.NamespaceURI);
			// read vars
			// read child array
			_RangeValueList = new List<float>();
			reader.ReadStartElement("RangeList");
			bool bNotEmpty = false;
			while (reader.IsStartElement("Range", reader.NamespaceURI))
			{
				reader.ReadStartElement();
				// read value
				float fRangeVal = reader.ReadElementContentAsFloat("Value", reader.NamespaceURI);
				// close node
				reader.ReadEndElement();
				// add list
				_RangeValueList.Add(fRangeVal);
				bNotEmpty = true;
			}
			// adjust range list
			UpdateRangeList();
			// close
			if (bNotEmpty)
			{
				reader.ReadEndElement();
			}
		}
		#endregion
	}
	#endregion
}
