/*
 * Plays one named clip from a skeleton's animation set as a node in the blend graph, and gives the
 * editor a list of valid clip names. Setting AnimName or SkeletonData calls SetNewClip, which
 * looks the clip up and resets the playhead when the clip changes. PostUpdateWeights then moves
 * the playhead by elapsed time times Rate, but only while the node has a clip and positive
 * incoming weight. When the playhead leaves the clip, the node notifies its parent nodes and, if
 * enabled, raises OnAnimEndEvent, then wraps or clamps the playhead. OnBecomeInactive rewinds, and
 * WriteXml and ReadXml persist the settings in a fixed element order.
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
    /// <summary>
    /// Keeps a time and a keyframe index side by side. The frame index is the time in seconds
    /// divided by the clip's frame_rate, so frame_rate is treated as seconds per frame here, and
    /// the two fields must be changed together.
    /// </summary>
    [Serializable()]
    public class AnimNode_Animation : AnimationNode
    {
        /// <summary>
        /// Written after the base node's data by WriteXml; ReadXml reads it back but does not act
        /// on its value.
        /// </summary>
        protected const float _SerializationVersionChild = 1.0f;

        #region Variables
        
        protected string _AnimName;                 // Name of the animation
        protected bool _bLoop;                      // Loop the animation
        protected float _fRate;                     // Rate of the animation (normal value is 1)
        protected TimeSpan _currentTimeValue;       // Current position of the animation in seconds        
        /// <summary>
        /// Derived from _currentTimeValue by truncation; it can briefly fall outside 0 to frame
        /// count minus 1 before PostUpdateWeights wraps or clamps it.
        /// </summary>
        protected int _iCurrentKeyframe;            // Current frame of the animation   
        
        /// <summary>
        /// Latch that lets the end-of-clip notifications fire once per pass. It is cleared after a
        /// non-looping clip ends, and set again by SetNewClip, by OnBecomeInactive with rewind, or
        /// by any update that finds the playhead inside the clip.
        /// </summary>
        protected bool _bCanSendEndAnimEvent;       // Can the node send the event

        protected bool _bRewindAtZeroWeight;        // Rewind animation when weight is zero
        protected bool _bSendAnimEndEvent;          // Send event when animation ends

        // Animation Data      
        protected CSkeletonData _skeletonData;             // Skeleton data object of an entity        
        protected CSkeletonData.CAnimationData _animationClip;  // Animation clip of the active animation

        #endregion

        #region Getters and Setters

        /// <summary>
        /// AnimationNameConverter fills this property's drop-down with the names in SkeletonData.
        /// </summary>
        [Category("Animation"), TypeConverter(typeof(AnimationNameConverter)), Description("Animation Name")]
        public string AnimName
        {
            get { return _AnimName; }
            set 
            {
                _AnimName = value;
                // A non-empty name also becomes the node's displayed name; an empty one leaves the
                // old name in place.
                if( _AnimName.Length > 0 )
                {
                    _strName = value;
                }
                    // Runs on every assignment, so clearing the name also clears the clip and
                    // rewinds.
                    SetNewClip();                
            }
        }

        [Category("Animation"), Description("Loop Anim")]
        public bool Loop
        {
            get { return _bLoop; }
            set { _bLoop = value;  }
        }

        [Category("Animation"), Description("Rate")]
        public float Rate
        {
            get { return _fRate; }
            set { _fRate = value; }
        }

        [Category("Animation"), Description("Rewind At Zero Weight")]
        public bool RewindAtZeroWeight
        {
            get { return _bRewindAtZeroWeight; }
            set { _bRewindAtZeroWeight = value; }
        }

        [Category("Animation"), Description("Send Anim End Event")]
        public bool SendAnimEndEvent
        {
            get { return _bSendAnimEndEvent; }
            set { _bSendAnimEndEvent = value; }
        }

        [Browsable(false)]
        public override string ReflexionProperty
        {
            get { return base.ReflexionProperty; }
            set { base.ReflexionProperty = value; }
        }

        [Browsable(false)]
        public CSkeletonData SkeletonData
        {
            get { return _skeletonData; }
            // Changing the skeleton looks AnimName up again in the new skeleton's animation list.
            set { _skeletonData = value; SetNewClip(); }
        }

        [Browsable(false)]
        public TimeSpan CurrentTime
        {
            get { return _currentTimeValue; }
        }

        [Browsable(false)]
        public int CurrentKeyframe
        {
            get { return _iCurrentKeyframe; }
        }

        [Browsable(false)]
        public CSkeletonData.CAnimationData AnimationClip
        {
            get { return _animationClip; }
        }

        #endregion

        #region Events

        public delegate void OnAnimEndDelegate(string NodeName, string AnimName, bool bLoop);
        public event OnAnimEndDelegate OnAnimEndEvent;

        #endregion

        protected override void Initialize(Guid ID)
        {
 	        base.Initialize(ID);
            _strName = "Animation";

            _bFixedChildren = true;
            _fEditorValue = 0.0f;
            _AnimName = "";
            _CategoryName = "";
            _currentTimeValue = TimeSpan.Zero;
            _iCurrentKeyframe = 0;

            _animationClip = null;
            _skeletonData = null;

            // Defaults: loop forward at rate 1, rewind when weight drops to zero, and raise no
            // external end event.
            _bLoop = true;
            _bRewindAtZeroWeight = true;
            _bSendAnimEndEvent = false;
            _bCanSendEndAnimEvent = true;
            _fRate = 1.0f;
        }

        /// <summary>
        /// Constant 1, so UpdateWeights always stores 1 as this node's own value.
        /// </summary>
        protected override float GetValue()
        {
            return 1.0f;
        }

        /// <summary>
        /// Looks up _AnimName in the skeleton's list_animations; a missing skeleton or an unknown
        /// name leaves the clip null.
        /// </summary>
        protected void SetNewClip()
        {
            CSkeletonData.CAnimationData Animation = null;

            if (_skeletonData != null && _skeletonData.list_animations.ContainsKey(_AnimName))
            {
                Animation = _skeletonData.list_animations[_AnimName];
            }
       
            // Resets the playhead when the clip differs from the current one or none was found;
            // assigning the same clip again keeps the position.
            if (Animation != _animationClip || Animation == null)
            {
                _currentTimeValue = TimeSpan.Zero;
                _iCurrentKeyframe = 0;

                // With a negative rate, playback starts from the last frame. For example, 10
                // frames at frame_rate 0.1 puts the playhead at keyframe 9, time 0.9 s.
                if (_fRate < 0 && Animation != null)
                {
                    _iCurrentKeyframe = Animation.list_frames.Count - 1;
                    _currentTimeValue = TimeSpan.FromSeconds(Animation.frame_rate * _iCurrentKeyframe);
                }
            }
            _animationClip = Animation;   

            // Re-arms the end notification whichever clip was chosen, including none.
            _bCanSendEndAnimEvent = true;         
        }

        /// <summary>
        /// With rewinding enabled, moves the playhead to the start for a zero or positive rate, or
        /// to the last frame for a negative rate. With a null clip and a negative rate, only the
        /// latch is re-armed.
        /// </summary>
        public override void OnBecomeInactive()
        {
            if (_bRewindAtZeroWeight)
            {
                if (_fRate >= 0)
                {
                    _currentTimeValue = TimeSpan.Zero;
                    _iCurrentKeyframe = 0;
                }
                else if (_animationClip != null)
                {
                    _iCurrentKeyframe = _animationClip.list_frames.Count - 1;
                    _currentTimeValue = TimeSpan.FromSeconds(_animationClip.frame_rate * _iCurrentKeyframe);
                }

                _bCanSendEndAnimEvent = true;
            }
        }

        /// <summary>
        /// Resets to frame 0 regardless of Rate and leaves the end-event latch untouched.
        /// </summary>
        public void ResetTime()
        {
            _iCurrentKeyframe = 0;
            _currentTimeValue = TimeSpan.Zero;
        }
        
        /// <summary>
        /// Only refreshes the node's own value; all time advance happens in PostUpdateWeights.
        /// </summary>
        public override void UpdateWeights(double DeltaSeconds)
        {                      
            _fCurrentValue = GetValue();
        }

        /// <summary>
        /// Advances playback only while a clip is set and IncomeWeigth is above zero, so a node
        /// with no weight keeps its position. Afterwards the editor value is the keyframe divided
        /// by the frame count; for example, keyframe 5 of 10 gives 0.5.
        /// </summary>
        public override void PostUpdateWeights( TimeSpan elapsedTime )
        {            
            // Animation
            if ((_animationClip != null) && (IncomeWeigth > 0))
            {                
                {
                    // Rate scales elapsed time, and a negative rate moves the playhead backwards.
                    _currentTimeValue += TimeSpan.FromSeconds((float)elapsedTime.TotalSeconds * _fRate);
                       
                    float fFrame = (float)_currentTimeValue.TotalSeconds / _animationClip.frame_rate;                    
                    // The cast truncates toward zero, so a time of -0.05 s gives keyframe 0; the
                    // negative-time test below catches that case.
                    _iCurrentKeyframe = (int)( fFrame );
                    
                    // Out of range means a frame index at or past the frame count when going
                    // forward, or a negative time when going backward.
                    if (_iCurrentKeyframe >= _animationClip.list_frames.Count ||
                        _currentTimeValue.TotalSeconds < 0)
                    {
                        // Parents are told through OnChildAnimEnd first, then external listeners
                        // if SendAnimEndEvent is on and a handler is attached.
                        if (_bCanSendEndAnimEvent == true)
                        {

                            foreach (AnimationNode aNode in _parentNodes)
                            {
                                aNode.OnChildAnimEnd(this);
                            }

                            if (_bSendAnimEndEvent == true && OnAnimEndEvent != null)
                            {
                                OnAnimEndEvent(Name, AnimName, Loop);
                            }
                        }   
                        
                        
                        if (_bLoop)
                        {
                            // Backward wrap example with frame_rate 0.1 and 10 frames: a time of
                            // -0.05 s becomes 0.9 - 0.05 = 0.85 s, and the keyframe becomes 9 + 0
                            // = 9.
                            if (_currentTimeValue.TotalSeconds < 0.0f)
                            {
                                float fNewFrameNumber = (float)_currentTimeValue.TotalSeconds;
                                fNewFrameNumber = _animationClip.frame_rate * (_animationClip.list_frames.Count - 1) + fNewFrameNumber;
                                _currentTimeValue = TimeSpan.FromSeconds(fNewFrameNumber);

                                _iCurrentKeyframe = _animationClip.list_frames.Count - 1 + _iCurrentKeyframe;
                            }
                            else
                            {
                                // Takes one clip length off the time, as off the keyframe below,
                                // so playback goes on at the same point of the next pass.
                                float fNewFrameNumber = (float)_currentTimeValue.TotalSeconds - (_animationClip.frame_rate * _animationClip.list_frames.Count);
                                _currentTimeValue = TimeSpan.FromSeconds(fNewFrameNumber);

                                // Example with 10 frames at 0.1: a time of 1.05 s gives keyframe
                                // 10, which wraps to 0.05 s and keyframe 0.
                                _iCurrentKeyframe -= _animationClip.list_frames.Count;
                            }
                        }
                        else
                        {
                            // Non-looping clips clamp instead: going backward stops at time zero,
                            // going forward stops at the last keyframe.
                            if (_currentTimeValue.TotalSeconds < 0)
                            {
                                _iCurrentKeyframe = 0;
                                _currentTimeValue = TimeSpan.Zero;
                            }
                            else
                            {
                                _iCurrentKeyframe = _animationClip.list_frames.Count - 1;
                                // The time is set one frame past the last keyframe (1.0 s for 10
                                // frames at 0.1). Later forward updates therefore still find the
                                // clip ended, and the playhead stays clamped.
                                _currentTimeValue = TimeSpan.FromSeconds(_animationClip.frame_rate * (_iCurrentKeyframe + 1));
                            }

                            // Disarms the end notifications so they fire only once while the clip
                            // is clamped.
                            _bCanSendEndAnimEvent = false;
                        }
                    }
                    else
                    {
                        // Back inside the clip, so the next time it runs off an end the
                        // notifications can fire.
                        _bCanSendEndAnimEvent = true;
                    }
                } 
            
                // Update value used by the editor
                _fEditorValue = _iCurrentKeyframe / (float)_animationClip.list_frames.Count;   
            }
       }

        /// <summary>
        /// Empty: slider input does not move this node's playhead.
        /// </summary>
        public override void HandleSliderMove(int iNewValue)
        {
        }

        #region IXmlSerializable Members

        /// <summary>
        /// The element order here must match ReadXml exactly, because the reader consumes elements
        /// in sequence. Numbers use en-US formatting so the decimal separator is a dot.
        /// </summary>
        public override void WriteXml(XmlWriter writer)
        {
            base.WriteXml(writer);
            writer.WriteElementString("SerializationVersionChild", _SerializationVersionChild.ToString(new CultureInfo("en-US")));
            writer.WriteElementString( "AnimName", _AnimName );   

            // Booleans are written as 1 or 0, which ReadElementContentAsBoolean accepts.
            writer.WriteElementString("Loop", ( _bLoop ) ? "1" : "0" );
            writer.WriteElementString("RewindAtZeroWeight", (_bRewindAtZeroWeight) ? "1" : "0" );
            writer.WriteElementString("SendAnimEndEvent", (_bSendAnimEndEvent) ? "1" : "0" );
            
            writer.WriteElementString("Rate", _fRate.ToString( new CultureInfo("en-US")) );
        }

        /// <summary>
        /// Assigns the fields directly instead of going through the AnimName setter, so no clip
        /// lookup or playhead reset happens here.
        /// </summary>
        public override void ReadXml(XmlReader reader)
        {
            base.ReadXml(reader);

            // Node Version
            reader.ReadElementContentAsFloat("SerializationVersionChild", reader.NamespaceURI);

            _AnimName = reader.ReadElementContentAsString("AnimName", reader.NamespaceURI);
            _bLoop = reader.ReadElementContentAsBoolean("Loop", reader.NamespaceURI);
            _bRewindAtZeroWeight = reader.ReadElementContentAsBoolean("RewindAtZeroWeight", reader.NamespaceURI );
            _bSendAnimEndEvent = reader.ReadElementContentAsBoolean("SendAnimEndEvent", reader.NamespaceURI );
            _fRate = reader.ReadElementContentAsFloat("Rate", reader.NamespaceURI );
        }

        #endregion
    }

    /// <summary>
    /// Turns the AnimName field in the property grid into a closed drop-down of the animation names
    /// in the edited node's SkeletonData.
    /// </summary>
    public class AnimationNameConverter : StringConverter
    {
        public override bool GetStandardValuesSupported(
                         ITypeDescriptorContext context)
        {
            return true;
        }

        public override StandardValuesCollection GetStandardValues(
                         ITypeDescriptorContext context)
        {
            AnimNode_Animation Node = context.Instance as AnimNode_Animation;

            if (Node != null && Node.SkeletonData != null)
            {
                return new StandardValuesCollection(Node.SkeletonData.list_animations.Keys);
            }
            else
            {
                // Without a node or skeleton, the only choice is an empty name.
                return new StandardValuesCollection( new string[]{ "" } );
            }
        }

        public override bool GetStandardValuesExclusive(
       ITypeDescriptorContext context)
        {
            // Exclusive: values that are not in the list cannot be typed in.
            return true;
        }
    }    
}
