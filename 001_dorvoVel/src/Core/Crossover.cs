using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Un4seen.Bass;
using Un4seen.Bass.AddOn.Fx;
using Un4seen.Bass.AddOn.Mix;
using iSObjects.Net;
using dorvoVel.ASEventArgs;

namespace dorvoVel.Core
{
    /// <summary>
    /// Two-way crossover: one input mixer is split into two output mixers, output 1 carries the
    /// band below the crossover frequency (BQF low-pass), output 2 the band above (BQF high-pass).
    /// numChans is not used, like in the filter units.
    /// </summary>
    class Crossover : AudioUnitBase
    {
        int _input;
        int[] _output;
        int[] _split;
        int[] _fx;
        BASS_BFX_BQF[] _bqf;
        int _samplerate = 48000;
        float _frequency = 1000f;

        internal Crossover(string name, int samplerate, int numChans)
            : base(name)
        {
            _samplerate = samplerate;
            CountOfInputs = 1;
            CountOfOutputs = 2;
            Type = "Crossover";

            _output = new int[2];
            _split = new int[2];
            _fx = new int[2];
            _bqf = new BASS_BFX_BQF[2];

            _input = BassMix.BASS_Mixer_StreamCreate(_samplerate, 1, BASSFlag.BASS_STREAM_DECODE | BASSFlag.BASS_MIXER_RESUME);
            BassFx.BASS_FX_GetVersion();
            for (int o = 0; o < 2; o++)
            {
                _output[o] = BassMix.BASS_Mixer_StreamCreate(_samplerate, 1, BASSFlag.BASS_STREAM_DECODE | BASSFlag.BASS_MIXER_RESUME);
                Streams.Add(new PinHandle(Name, o + 1, PinTyp.Out, _output[o]));

                _bqf[o] = new BASS_BFX_BQF();
                _bqf[o].lChannel = BASSFXChan.BASS_BFX_CHANALL;
                _bqf[o].lFilter = o == 0 ? BASSBFXBQF.BASS_BFX_BQF_LOWPASS : BASSBFXBQF.BASS_BFX_BQF_HIGHPASS;
                _bqf[o].fCenter = _frequency;
                _fx[o] = Bass.BASS_ChannelSetFX(_output[o], BASSFXType.BASS_FX_BFX_BQF, 0);
                Bass.BASS_FXSetParameters(_fx[o], _bqf[o]);

                Bass.BASS_ChannelLock(_output[o], true);
                _split[o] = BassMix.BASS_Split_StreamCreate(_input, BASSFlag.BASS_STREAM_DECODE | BASSFlag.BASS_SAMPLE_FLOAT, null);
                BassMix.BASS_Mixer_StreamAddChannel(_output[o], _split[o], BASSFlag.BASS_DEFAULT);
                Bass.BASS_ChannelLock(_output[o], false);
            }
            Streams.Add(new PinHandle(Name, 1, PinTyp.In, _input));

            Commands.Add(new ASCommand(null, "Destroy", "", "Zerstört die Frequenzweiche", false, Crossover_Destroy));
            Commands.Add(new ASCommand(null, "SetFrequency", "/[FLOAT]", "Setzt die Trennfrequenz, 1Hz bis 20000Hz", true, SetFrequency));
            Commands.Add(new ASCommand(null, "GetFrequency", "", "Abfrage der Trennfrequenz", true, GetFrequency));

            Events.Add(new ASEvent(null, "GetFrequency", "/[FLOAT]", "/Frequency"));
            Events.Add(new ASEvent(null, "Nack", "/[STRING]", "/Error"));
        }

        internal override void Save(XmlElement Config)
        {
            base.Save(Config);
            XmlAttribute attr;
            Config.Attributes.Append(attr = Config.OwnerDocument.CreateAttribute("Frequency"));
            attr.Value = XmlConvert.ToString(_frequency);
        }

        internal override bool Load(XmlElement Config, List<string> LoadProtocol)
        {
            base.Load(Config, LoadProtocol);
            if (Config.Attributes["Frequency"] != null)
            {
                SetFrequency(new List<string>() { Name, "SetFrequency", Config.Attributes["Frequency"].Value }, false);
            }
            return true;
        }

        bool Crossover_Destroy(List<String> param, bool bFromMaster)
        {
            Dispose();
            return true;
        }

        protected override bool DestroyUnit()
        {
            for (int o = 0; o < 2; o++)
            {
                BassMix.BASS_Mixer_ChannelRemove(_split[o]);
                Bass.BASS_StreamFree(_split[o]);
                Bass.BASS_StreamFree(_output[o]);
            }
            Bass.BASS_StreamFree(_input);
            foreach (var pin in Streams)
            {
                if (pin != null) pin.Dispose();
            }
            Streams.Clear();
            return true;
        }

        protected override bool Stop()
        {
            return true;
        }

        protected override void ClearParameter()
        {
        }

        protected override void StartUpdate()
        {
        }

        protected override void StopUpdate()
        {
        }

        bool SetFrequency(List<String> param, bool bFromMaster)
        {
            float frequency = XmlConvert.ToSingle(param[2]);
            if (frequency < 1f || frequency > 20000f)
            {
                OnEvent("Nack/" + Slash.QSlash("Unzulässiger Wert für die Trennfrequenz, Wertebereich 1.0 bis 20000.0"));
                return false;
            }
            _frequency = frequency;
            for (int o = 0; o < 2; o++)
            {
                Bass.BASS_FXGetParameters(_fx[o], _bqf[o]);
                _bqf[o].fCenter = frequency;
                Bass.BASS_FXSetParameters(_fx[o], _bqf[o]);
            }
            OnGUIEvent(new List<string>() { Name, "RespSetFrequency", XmlConvert.ToString(frequency) });
            return true;
        }

        bool GetFrequency(List<String> param, bool bFromMaster)
        {
            OnEvent("GetFrequency/" + _frequency.ToString("0.0000", CultureInfo.InvariantCulture));
            return true;
        }
    }
}
