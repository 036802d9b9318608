using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Un4seen.Bass;
using Un4seen.Bass.AddOn.Mix;

namespace dorvoVel.Core.Tools
{
    /// <summary>
    /// Sink of all output pins that are not connected: a mono decode mixer that takes the streams
    /// and throws their data away when pulled. While passive data pull is enabled (no sound card
    /// output runs), DevNull is also the clock: every period it pulls one buffer, so players and
    /// effects keep running. A sound card output pulls through PerformPassivePinDataPull instead.
    /// </summary>
    internal class DevNull
    {
        private const int PeriodMs = 10;

        private readonly int _samplerate;
        private readonly int _mixer;
        private readonly HashSet<int> _streams;
        private System.Threading.Timer _clock;
        private IntPtr _buffer;
        private int _bufferSize;
        private readonly object _pullLock = new object();

        internal DevNull(int sampleRate)
        {
            _samplerate = sampleRate;
            _streams = new HashSet<int>();
            _mixer = BassMix.BASS_Mixer_StreamCreate(sampleRate, 1, BASSFlag.BASS_MIXER_NONSTOP | BASSFlag.BASS_STREAM_DECODE | BASSFlag.BASS_SAMPLE_FLOAT);
            EnablePassiveDataPull();
        }

        internal void Close()
        {
            DisablePassiveDataPull();
            lock (_pullLock)
            {
                foreach (int stream in _streams) BassMix.BASS_Mixer_ChannelRemove(stream);
                _streams.Clear();
                Bass.BASS_StreamFree(_mixer);
                if (_buffer != IntPtr.Zero) Marshal.FreeHGlobal(_buffer);
                _buffer = IntPtr.Zero;
            }
        }

        internal void AddStream(int stream)
        {
            lock (_pullLock)
            {
                if (_streams.Contains(stream)) return;
                if (BassMix.BASS_Mixer_StreamAddChannel(_mixer, stream, BASSFlag.BASS_MIXER_DOWNMIX)) _streams.Add(stream);
            }
        }

        internal bool RemoveStream(int stream)
        {
            lock (_pullLock)
            {
                if (!_streams.Remove(stream)) return false;
                return BassMix.BASS_Mixer_ChannelRemove(stream);
            }
        }

        internal void EnablePassiveDataPull()
        {
            lock (_pullLock)
            {
                if (_clock != null) return;
                int length = _samplerate * PeriodMs / 1000 * 4;
                _clock = new System.Threading.Timer(state => PerformPassivePinDataPull(length), null, PeriodMs, PeriodMs);
            }
        }

        internal void DisablePassiveDataPull()
        {
            System.Threading.Timer clock;
            lock (_pullLock)
            {
                clock = _clock;
                _clock = null;
            }
            if (clock != null) clock.Dispose();
        }

        /// <summary>
        /// Pulls length bytes from all unconnected outputs and discards them; returns the bytes
        /// read (-1 on error).
        /// </summary>
        internal int PerformPassivePinDataPull(int length)
        {
            lock (_pullLock)
            {
                if (length > _bufferSize)
                {
                    if (_buffer != IntPtr.Zero) Marshal.FreeHGlobal(_buffer);
                    _buffer = Marshal.AllocHGlobal(length);
                    _bufferSize = length;
                }
                return Bass.BASS_ChannelGetData(_mixer, _buffer, length);
            }
        }
    }
}
