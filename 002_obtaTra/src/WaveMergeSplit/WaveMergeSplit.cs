/*
 * Interleaves several WAV files into one multichannel file, or splits a multichannel WAV file into
 * one mono file per channel, using NAudio readers and writers. Merge and Split return at once
 * after queuing the work on the thread pool, so results arrive only through events raised on that
 * worker thread: ProgressChanged with a percent, then either Completed or Error. Each worker opens
 * its own readers and writers and closes them whether it succeeds or fails. Any exception becomes
 * one Error event that carries no details.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using System.Linq;

using NAudio.Wave;

namespace WaveMergeSplit
{
    public class WaveMergeSplit
    {
        #region State enum EventArgs and Events

        #region WaveMergeSplitErrorEventArgs

        public event EventHandler<WaveMergeSplitErrorEventArgs> Error;
        private void OnError()
        {
            if (null != Error) Error(this, new WaveMergeSplitErrorEventArgs());
        }

        #endregion

        #region WaveMergeSplitProgressChangedEventArgs

        public event EventHandler<WaveMergeSplitProgressChangedEventArgs> ProgressChanged;
        private void OnProgressChanged(int Percent)
        {
            if (null != ProgressChanged) ProgressChanged(this, new WaveMergeSplitProgressChangedEventArgs(Percent));
        }

        #endregion

        #region WaveMergeSplitCompleteEventArgs
        public event EventHandler Completed;
        private void OnCompleted()
        {
            if (null != Completed) Completed(this, new EventArgs());
        }
        #endregion

        #endregion

        /// <summary>
        /// The merge runs on a thread-pool thread, so event handlers run there too. The order of
        /// SrcFiles sets the channel order in the output.
        /// </summary>
        public void  Merge(List<string> SrcFiles, string DstFileName)
        {
   	        ThreadPool.QueueUserWorkItem(_ => InternalMerge(SrcFiles, DstFileName));
        }

        public void Split(string SrcFileName, string DstFolder)
        {
   	        ThreadPool.QueueUserWorkItem(_ => InternalSplit(SrcFileName, DstFolder));
        }

        private void InternalMerge(List<string> SrcFiles, string DstFileName)
        {
            List<WaveFileReader> WFRs = new List<WaveFileReader>();
            WaveFileWriter WFW = null;
            try
            {
            long TotalBytes = SrcFiles.Select(f => new FileInfo(f).Length).Sum();
            
            foreach (string f in SrcFiles) WFRs.Add(new WaveFileReader(f));
            // The output has as many channels as all sources together, e.g. stereo plus mono gives
            // 3.
            int OutputChannels = WFRs.Select(wfr => wfr.WaveFormat.Channels).Sum();
            // Holds one block from each source, placed one after another. For example,
            // sources with BlockAlign 4 and 2 give a 6-byte buffer.
            byte[] Buffer = new byte[WFRs.Select(wfr => wfr.WaveFormat.BlockAlign).Sum()];
            // This is the progress denominator: the longest source's data bytes times the output
            // channel count, e.g. 1000 bytes and 3 channels give 3000.
            long MaxTotalBytes = WFRs.Select(wfr => wfr.Length).Max() * OutputChannels;
            WaveFormat WF = WFRs[0].WaveFormat;
            // Sample rate and bit depth come from the first source only; the other sources' bytes
            // are copied without conversion.
            WFW = new WaveFileWriter(DstFileName, new WaveFormatExtensible(WF.SampleRate, WF.BitsPerSample, OutputChannels));

            int ProgressPercent = 0;
            int p;
            int Read, InnerRead, InnerLen;

            long BytesCount = 0;

            do
            {
                // Clearing each pass means a source that has already ended leaves zeros in its
                // slot for this frame.
                Array.Clear(Buffer, 0, Buffer.Length);

                InnerLen = 0;
                int Offset = 0;

                for (int WFRI = 0; WFRI < WFRs.Count; WFRI++)
                {
                    if (WFRs[WFRI].Position == WFRs[WFRI].Length)
                        InnerRead = 0;
                    else
                    {
                        InnerRead = WFRs[WFRI].Read(Buffer, Offset, WFRs[WFRI].WaveFormat.BlockAlign);
                        if (InnerRead > InnerLen) InnerLen = InnerRead;
                    }
                    Offset += WFRs[WFRI].WaveFormat.BlockAlign;
                }

                // The loop stops only on a pass where no source gave any bytes, so the output is
                // as long as the longest source.
                Read = InnerLen;

                if (Read > 0)
                {
                    // Read is the largest block taken this pass, so a pass that read 4 bytes adds
                    // 12 toward a 3-channel total.
                    BytesCount += Read * OutputChannels;
                    p = (int)(100 * BytesCount / MaxTotalBytes);
                    // Only a rise of two or more points raises an event: from 0, a value of 1 is
                    // skipped and 2 is reported.
                    if ((p - ProgressPercent) > 1)
                    {
                        ProgressPercent = p;
                        OnProgressChanged(ProgressPercent);
                    }

                    // The full buffer is written even after some sources have ended, which pads
                    // their channels with zeros.
                    WFW.WriteData(Buffer, 0, Buffer.Length);
                }
            }
            while (Read > 0);

            WFW.Close();

            WFRs.ForEach(wfr => wfr.Close());
            }
            catch (Exception)
            {
                // Closes whatever was opened, raises Error and returns, so Completed is not raised
                // after a failure.
                WFRs.ForEach(wfr => wfr.Close());
                if (null != WFW) WFW.Close();
                OnError();
                return;
            }

            OnCompleted();
        }

        private void InternalSplit(string SrcFileName, string DstFolder)
        {
            WaveFileReader WFR = null;
            List<WaveFileWriter> WFWs = new List<WaveFileWriter>();
            try
            {
            WFR = new WaveFileReader(SrcFileName);
            
            int WFRN = WFR.WaveFormat.Channels;

            // One block holds one sample of every channel, e.g. 4 bytes for 16-bit stereo.
            byte[] Buffer = new byte[WFR.WaveFormat.BlockAlign];
            long TotalBytes = WFR.Length;
            WaveFormat OutFormat = new WaveFormat(WFR.WaveFormat.SampleRate, WFR.WaveFormat.BitsPerSample, 1);
            string CommonSourceFileName = Path.Combine(DstFolder, Path.GetFileNameWithoutExtension(SrcFileName));
            // Channel numbers are zero-padded to the digit count of the channel total: with 12
            // channels the format is "00", giving suffixes 01 to 12.
            string NumFmt = "0".PadRight(WFRN.ToString().Length, '0');
            foreach (int i in Enumerable.Range(1, WFRN)) WFWs.Add(new WaveFileWriter(CommonSourceFileName + i.ToString(NumFmt) + ".wav", OutFormat));

            int ProgressPercent = 0;
            int p;

            long BytesRead = 0;
            int Read;

            do
            {
                Read = WFR.Read(Buffer, 0, Buffer.Length);
                if (Read > 0)
                {
                    BytesRead += Read;
                    p = (int)(100 * BytesRead / TotalBytes);
                    if ((p - ProgressPercent) > 1)
                    {
                        ProgressPercent = p;
                        OnProgressChanged(p);
                    }

                    // Read now holds the bytes per channel sample, and channel i's bytes start at
                    // i times this value, e.g. 4 bytes over 2 channels gives bytes 0–1 and 2–3.
                    Read = Read / WFRN;

                    for (int WFWI = 0; WFWI < WFWs.Count; WFWI++)
                        WFWs[WFWI].WriteData(Buffer, WFWI * Read, Read);

                }
            }
            while (Read > 0);

            WFWs.ForEach(wfw => wfw.Close());

            WFR.Close();
            }
            catch (Exception)
            {
                WFWs.ForEach(wfw => wfw.Close());
                if (null != WFR) WFR.Close();
                OnError();
                return;
            }
            // Raised only after all writers and the reader are closed without error.
            OnCompleted();
        }
    }

    public class WaveMergeSplitErrorEventArgs : EventArgs
    {
    }
    public class WaveMergeSplitProgressChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The whole-number percent of the source data processed so far.
        /// </summary>
        public int Percent { get; set; }

        public WaveMergeSplitProgressChangedEventArgs(int Percent)
        {
            this.Percent = Percent;
        }
    }
}
