/*
 * Represents one named input or output pin of a unit around a BASS stream handle. An output pin
 * links to an input pin by adding its own stream as a channel of the input pin's mixer, and the
 * link is recorded in both pins' SourcePins. Unlinking removes the output stream from its mixer
 * and drops the link on both sides. An output pin's volume is kept locally as well, so unmuting
 * restores the last value set; input pins ignore the volume and mute calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Un4seen.Bass;
using Un4seen.Bass.AddOn.Mix;
using System.Timers;
using System.Xml;
using System.Windows.Forms;


namespace dorvoVel.Core
{
    enum PinTyp { In, Out }

   class PinHandle :IDisposable
    {
        private string _ownerUnit;
        private string _pinName;  
        private string _fullName;
        private PinTyp _pinType;
        private int _streamID;
        /// <summary>
        /// Last volume set; SetUnMute restores it, and it starts at full volume.
        /// </summary>
        private float _streamVol=1;
        private bool _streamMute;
        /// <summary>
        /// For an output pin, the input pins it feeds; for an input pin, the output pins feeding
        /// it.
        /// </summary>
        private List<PinHandle> _sourcePins = new List<PinHandle>();

        internal PinHandle(string OwnerUnit, int PinIndex, PinTyp pinType, int streamID)
        {
            this.OwnerUnit = OwnerUnit;
            // Example: owner "EQ1", index 1, PinTyp.In gives pin name "In1" and full name
            // "EQ1.In1".
            this._pinName = (pinType == PinTyp.In ? "In" : "Out") + XmlConvert.ToString(PinIndex);
            this._fullName = OwnerUnit + "." + _pinName;
            this._pinType = pinType;
            this._streamID = streamID;
        }



        internal string OwnerUnit
        {
            get { return _ownerUnit; }
            set { _ownerUnit = value; }
        }

        internal string PinName
        {
            get { return _pinName; }

        }


        internal string FullName
        {
            get { return _fullName; }
            // Set on its own, so a later change of OwnerUnit does not change FullName.
            set { _fullName = value; }
        }

        internal PinTyp PinType
        {
            get { return _pinType; }
        }

        internal int StreamID
        {
            get { return _streamID; }
            set { _streamID = value; }
        }

        internal float StreamVol
        {
            get { return _streamVol; }
        }

        internal bool StreamMute
        {
            get { return _streamMute; }
        }

        internal List<PinHandle> SourcePins
        {
            get { return _sourcePins; }
        }

        ////////////////////////////////////////////////
        
        internal bool AddSourcePin(PinHandle inputPin)
        {
            bool bOk = false;
            if (this.PinType != PinTyp.Out)
                return bOk;

            // A duplicate link or a failed mixer add returns false and changes neither list;
            // DOWNMIX has the mixer match the source to its own channel count.
            if ((this._sourcePins.Contains(inputPin)==false) && (BassMix.BASS_Mixer_StreamAddChannel(inputPin.StreamID, this.StreamID, BASSFlag.BASS_MIXER_DOWNMIX))==true)
            {
                this._sourcePins.Add(inputPin);
                inputPin.SourcePins.Add(this);
                bOk = true;

            }

            return bOk;
        }

        internal PinHandle GetSourcePinHandle(string pinNameLocal)
        {
            PinHandle Handle = null;
            foreach (PinHandle pin in _sourcePins)
            {
                // Exact, case-sensitive match; the first match wins, and null means no linked pin
                // has that name.
                if (pin.FullName.Equals(pinNameLocal))
                {
                    Handle = pin;

                    break;
                }
            }
            return Handle;

        }

        internal bool ContainsSourcePinHandle(PinHandle inputPin)
        {
            return _sourcePins.Contains(inputPin);
        }


        /// <summary>
        /// nur OutputPins.
        /// wenn alle SourceStreams entfernt werden sollen muss RemoveAllSourcePins() verwendet werden.
        /// </summary>
        /// <param name="inputPin"></param>
        internal void RemoveSourcePin(PinHandle inputPin)
        {
            if (this.PinType == PinTyp.In)
                return;

            if (_sourcePins.Contains(inputPin))
            {
                // Removes this pin's stream from the mixer that holds it, then drops the link from
                // both lists.
                BassMix.BASS_Mixer_ChannelRemove(this.StreamID);
                _sourcePins.Remove(inputPin);
                inputPin.SourcePins.Remove(this);

            }
        }

        internal void RemoveAllSourcePins()
        {
            if (this.PinType == PinTyp.In)
                return;
          
            // This pin's stream is pulled from the linked mixers, and this pin is dropped from each
            // linked pin's list, before the local list is cleared.
            foreach (PinHandle pin in _sourcePins)
            {
                BassMix.BASS_Mixer_ChannelRemove(this.StreamID);
                pin.SourcePins.Remove(this);
            }
            _sourcePins.Clear();
           
        }

        internal void SetVolume(float vol)
        {
            if (this.PinType == PinTyp.In)
                return;
            
            // While muted, only the stored value changes, so muting, then SetVolume(0.5), then
            // SetUnMute plays at 0.5.
            if (this._streamMute==false)
            {
                Bass.BASS_ChannelSetAttribute(this.StreamID, BASSAttribute.BASS_ATTRIB_VOL, vol);
            }
            this._streamVol = vol;
        }


        internal void SetMute()
        {
            if (this.PinType == PinTyp.In)
                return;
            Bass.BASS_ChannelSetAttribute(this.StreamID, BASSAttribute.BASS_ATTRIB_VOL, 0);
            this._streamMute = true;
        }

        internal void SetUnMute()
        {
            if (this.PinType == PinTyp.In)
                return;
            Bass.BASS_ChannelSetAttribute(this.StreamID, BASSAttribute.BASS_ATTRIB_VOL, this._streamVol);
            this._streamMute = false;
        }

        internal bool GetMute()
        {
            return this._streamMute;
        }

        internal float GetVolume()
        {
            // Input pins give -1; an output pin gives the stream's live attribute, which reads 0
            // while muted, not the stored volume.
            float vol= -1;
            if (this.PinType == PinTyp.In)
                return vol;

            Bass.BASS_ChannelGetAttribute(this.StreamID, BASSAttribute.BASS_ATTRIB_VOL, ref vol);

           return vol;
        }

        internal void Lock()
        {
            // Lock and Unlock go in pairs around changes to the stream's mixing.
            Bass.BASS_ChannelLock(this.StreamID, true);
        }
        internal void Unlock()
        {
            Bass.BASS_ChannelLock(this.StreamID, false);
        }
            
        #region IDisposable Members

        public void Dispose()
        {
            // Only unlinks the pin; the stream handle is not freed here, so DestroyUnit frees the
            // streams itself.
            RemoveAllSourcePins();
        }

        #endregion
    }

   


}
