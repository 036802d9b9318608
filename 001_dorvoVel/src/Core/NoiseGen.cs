using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Xml;
using Un4seen.Bass;
using iSObjects.Net;
using dorvoVel.ASEventArgs;

namespace dorvoVel.Core
{
    /// <summary>
    /// White-noise generator: numChans mono outputs, each a decode stream filled with random
    /// samples at the set level (linear, 0 to 1). Output starts muted (level 0).
    /// </summary>
    class NoiseGen : AudioUnitBase
    {
        int _samplerate = 48000;
        float _level;
        readonly Random _random = new Random();
        STREAMPROC _noiseProc;

        internal NoiseGen(string name, int samplerate, int numChans)
            : base(name)
        {
            _samplerate = samplerate;
            CountOfInputs = 0;
            CountOfOutputs = Math.Max(1, numChans);
            Type = "NoiseGen";

            // Kept in a field so the callback is not collected while BASS calls it.
            _noiseProc = NoiseProc;
            for (int o = 0; o < CountOfOutputs; o++)
            {
                int stream = Bass.BASS_StreamCreate(_samplerate, 1, BASSFlag.BASS_STREAM_DECODE | BASSFlag.BASS_SAMPLE_FLOAT, _noiseProc, IntPtr.Zero);
                Streams.Add(new PinHandle(Name, o + 1, PinTyp.Out, stream));
            }

            Commands.Add(new ASCommand(null, "Destroy", "", "Zerstört den Rauschgenerator", false, NoiseGen_Destroy));
            Commands.Add(new ASCommand(null, "SetLevel", "/[FLOAT]", "Setzt den Pegel, 0.0 bis 1.0", true, SetLevel));
            Commands.Add(new ASCommand(null, "GetLevel", "", "Abfrage des Pegels", true, GetLevel));

            Events.Add(new ASEvent(null, "GetLevel", "/[FLOAT]", "/Level"));
            Events.Add(new ASEvent(null, "Nack", "/[STRING]", "/Error"));
        }

        int NoiseProc(int handle, IntPtr buffer, int length, IntPtr user)
        {
            float[] samples = new float[length / 4];
            lock (_random)
            {
                for (int i = 0; i < samples.Length; i++)
                {
                    samples[i] = (float)(_random.NextDouble() * 2.0 - 1.0) * _level;
                }
            }
            Marshal.Copy(samples, 0, buffer, samples.Length);
            return samples.Length * 4;
        }

        internal override void Save(XmlElement Config)
        {
            base.Save(Config);
            XmlAttribute attr;
            Config.Attributes.Append(attr = Config.OwnerDocument.CreateAttribute("Level"));
            attr.Value = XmlConvert.ToString(_level);
        }

        internal override bool Load(XmlElement Config, List<string> LoadProtocol)
        {
            base.Load(Config, LoadProtocol);
            if (Config.Attributes["Level"] != null)
            {
                SetLevel(new List<string>() { Name, "SetLevel", Config.Attributes["Level"].Value }, false);
            }
            return true;
        }

        bool NoiseGen_Destroy(List<String> param, bool bFromMaster)
        {
            Dispose();
            return true;
        }

        protected override bool DestroyUnit()
        {
            foreach (var pin in Streams)
            {
                if (pin == null) continue;
                Bass.BASS_StreamFree(pin.StreamID);
                pin.Dispose();
            }
            Streams.Clear();
            return true;
        }

        protected override bool Stop()
        {
            _level = 0f;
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

        bool SetLevel(List<String> param, bool bFromMaster)
        {
            float level = XmlConvert.ToSingle(param[2]);
            if (level < 0f || level > 1f)
            {
                OnEvent("Nack/" + Slash.QSlash("Unzulässiger Wert für den Pegel, Wertebereich 0.0 bis 1.0"));
                return false;
            }
            _level = level;
            OnGUIEvent(new List<string>() { Name, "RespSetLevel", XmlConvert.ToString(level) });
            return true;
        }

        bool GetLevel(List<String> param, bool bFromMaster)
        {
            OnEvent("GetLevel/" + _level.ToString("0.0000", CultureInfo.InvariantCulture));
            return true;
        }
    }
}
