using System;
using System.Collections.Generic;
using System.Xml;
using System.Runtime.CompilerServices;

namespace dorvoVel.Core
{
    /// <summary>
    /// Mono pass-through unit: one input mixer feeds one output mixer, both decode-only float
    /// streams at the given sample rate.
    /// </summary>
    internal class Scope : AudioUnitBase
    {
        // Begin of variable declarations.
        private int _input;
        private int _output;
        private int _samplerate;
        // End of variable declarations.
        // Begin of constructors.
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal Scope(string name, int samplerate)
            : base(name)
        {
            // Overwritten on the next line by the constructor argument.
            _samplerate = 48000;
            // Begin of method body.
            _samplerate = samplerate;
            CountOfInputs = 1;
            CountOfOutputs = 1;
            Type = "Scope";
            // BASS_STREAM_DECODE means the stream is only read by whatever pulls it;
            // BASS_MIXER_RESUME makes the mixer carry on once a source that ran dry gets data
            // again.
            _output = Un4seen.Bass.AddOn.Mix.BassMix.BASS_Mixer_StreamCreate(_samplerate, 1, Un4seen.Bass.BASSFlag.BASS_STREAM_DECODE | Un4seen.Bass.BASSFlag.BASS_SAMPLE_FLOAT | Un4seen.Bass.BASSFlag.BASS_MIXER_RESUME);
            // Output pin goes into Streams first and the input pin second, so Streams[0] is the
            // output; DestroyUnit relies on this index order.
            Streams.Add(new PinHandle(Name, 1, PinTyp.Out, _output));
            // The output mixer stays locked while the input is created and plugged in, so it is
            // not processed half-built.
            Un4seen.Bass.Bass.BASS_ChannelLock(_output, true);
            _input = Un4seen.Bass.AddOn.Mix.BassMix.BASS_Mixer_StreamCreate(_samplerate, 1, Un4seen.Bass.BASSFlag.BASS_STREAM_DECODE | Un4seen.Bass.BASSFlag.BASS_SAMPLE_FLOAT | Un4seen.Bass.BASSFlag.BASS_MIXER_RESUME);
            // The input mixer becomes a source of the output mixer; with BASS_DEFAULT it is
            // neither downmixed nor removed when it ends.
            Un4seen.Bass.AddOn.Mix.BassMix.BASS_Mixer_StreamAddChannel(_output, _input, Un4seen.Bass.BASSFlag.BASS_DEFAULT);
            Streams.Add(new PinHandle(Name, 1, PinTyp.In, _input));
            Un4seen.Bass.Bass.BASS_ChannelLock(_output, false);
            Commands.Add(new ASCommand(null, "Destroy", "", "Zerstört den EQ", false, new MLCommandHandler(Scope_Destroy)));
            // End of method body.
        }
        // End of constructors.
        // Begin of methods to gather all class functions.
        #region Methods
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal override void Save(XmlElement Config)
        {
            // Begin of method body.
            base.Save(Config);
            // End of method body.
        }
        #endregion
        #region Methods
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal override bool Load(XmlElement Config, List<string> LoadProtocol)
        {
            // Begin of method body.
            base.Load(Config, LoadProtocol);
            return true;
            // End of method body.
        }
        #endregion
        // End of methods to gather all class functions.
        // Begin of private methods to gather all class functions.
        #region Methods
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool Scope_Destroy(List<string> strlst, bool bFromMaster)
        {
            // Begin of method body.
            Dispose();
            return true;
            // End of method body.
        }
        #endregion
        // End of private methods to gather all class functions.
        // Begin of protected methods to gather all class functions.
        #region Methods
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override bool DestroyUnit()
        {
            // Begin of method body.
            for (int i = CountOfOutputs; i < CountOfOutputs + CountOfInputs; i++)
            {
                // The input pin follows the output pin in Streams; _output is freed after the
                // loop.
                if (Streams[i] != null)
                {
                    Un4seen.Bass.AddOn.Mix.BassMix.BASS_Mixer_ChannelRemove(Streams[i].StreamID);
                    Un4seen.Bass.Bass.BASS_StreamFree(Streams[i].StreamID);
                    Streams[i].Dispose();
                }
            }
            Streams.Clear();
            Un4seen.Bass.Bass.BASS_StreamFree(_output);
            _output = 0;
            return true;
            // End of method body.
        }
        #endregion
        #region Methods
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override bool Stop()
        {
            // Begin of method body.
            return true;
            // End of method body.
        }
        #endregion
        #region Methods
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void ClearParameter()
        {
        }
        #endregion
        #region Methods
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void StartUpdate()
        {
        }
        #endregion
        #region Methods
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void StopUpdate()
        {
        }
        #endregion
        // End of protected methods to gather all class functions.
    }
}
