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
        /// Returns at once; the merge runs on a thread-pool thread, and Completed and
        /// ProgressChanged are raised from that thread.
        /// </summary>
        public void  Merge(List<string> SrcFiles, string DstFileName)
        {
   	        ThreadPool.QueueUserWorkItem(_ => InternalMerge(SrcFiles, DstFileName));
        }

        /// <summary>
        /// Returns at once; the split runs on a thread-pool thread, and its events are raised from
        /// that thread.
        /// </summary>
        public void Split(string SrcFileName, string DstFolder)
        {
   	        ThreadPool.QueueUserWorkItem(_ => InternalSplit(SrcFileName, DstFolder));
        }

        private void InternalMerge(List<string> SrcFiles, string DstFileName)
        {
            long TotalBytes = SrcFiles.Select(f => new FileInfo(f).Length).Sum();
            
            List<WaveFileReader> WFRs = SrcFiles.Select(f => new WaveFileReader(f)).ToList();
            int OutputChannels = WFRs.Select(wfr => wfr.WaveFormat.Channels).Sum();
            int MaxBlockAlign = WFRs.Select(wfr => wfr.WaveFormat.BlockAlign).Max();
            // Holds one block from each source, source i at offset i * MaxBlockAlign. For example,
            // sources with BlockAlign 4 and 2 give an 8-byte buffer.
            byte[] Buffer = new byte[MaxBlockAlign * WFRs.Count];
            long MaxTotalBytes = WFRs.Select(wfr => wfr.Length).Max() * OutputChannels;
            WaveFormat WF = WFRs[0].WaveFormat;
            // The output takes its sample rate and bit depth from the first source only.
            WaveFileWriter WFW = new WaveFileWriter(DstFileName, new WaveFormatExtensible(WF.SampleRate, WF.BitsPerSample, OutputChannels));

            int ProgressPercent = 0;
            int p;
            int Read, InnerRead, InnerLen;

            long BytesCount = 0;

            do
            {
                // Cleared on each pass so that a source that reads short or has ended contributes
                // zeros.
                Array.Clear(Buffer, 0, Buffer.Length);

                InnerLen = 0;

                for (int WFRI = 0; WFRI < WFRs.Count; WFRI++)
                {
                    if (WFRs[WFRI].Position == WFRs[WFRI].Length)
                        InnerRead = 0;
                    else
                    {
                        InnerRead = WFRs[WFRI].Read(Buffer, WFRI * MaxBlockAlign, MaxBlockAlign);
                        if (InnerRead > InnerLen) InnerLen = InnerRead;
                    }
                }

                // The loop ends only when no source returned any bytes.
                Read = InnerLen;

                if (Read > 0)
                {
                    BytesCount += Read * OutputChannels;
                    p = (int)(100 * BytesCount / MaxTotalBytes);
                    // An event is raised only after the percentage has risen by at least 2.
                    if ((p - ProgressPercent) > 1)
                    {
                        ProgressPercent = p;
                        OnProgressChanged(ProgressPercent);
                    }

                    // The whole buffer is written, including the zero padding.
                    WFW.WriteData(Buffer, 0, Buffer.Length);
                }
            }
            while (Read > 0);

            WFW.Close();

            WFRs.ForEach(wfr => wfr.Close());

            OnCompleted();
        }

        private void InternalSplit(string SrcFileName, string DstFolder)
        {
            WaveFileReader WFR = new WaveFileReader(SrcFileName);
            
            int WFRN = WFR.WaveFormat.Channels;

            byte[] Buffer = new byte[WFR.WaveFormat.BlockAlign];
            long TotalBytes = WFR.Length;
            WaveFormat OutFormat = new WaveFormat(WFR.WaveFormat.SampleRate, WFR.WaveFormat.BitsPerSample, 1);
            string CommonSourceFileName = Path.Combine(DstFolder, Path.GetFileNameWithoutExtension(SrcFileName));
            // The channel count sets the digit width. For example, 12 channels give "00", so the
            // files are named "name01" through "name12".
            string NumFmt = "0".PadRight(WFRN.ToString().Length, '0');
            List<WaveFileWriter> WFWs = Enumerable.Range(1, WFRN).Select(i => new WaveFileWriter(CommonSourceFileName + i.ToString(NumFmt) + ".wav", OutFormat)).ToList();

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

                    // Each read is one interleaved block, so each channel gets an equal slice. For
                    // example, a 16-bit stereo block of 4 bytes sends bytes 0–1 to file 1 and
                    // bytes 2–3 to file 2.
                    Read = Read / WFRN;

                    for (int WFWI = 0; WFWI < WFWs.Count; WFWI++)
                        WFWs[WFWI].WriteData(Buffer, WFWI * Read, Read);

                }
            }
            while (Read > 0);

            WFWs.ForEach(wfw => wfw.Close());

            WFR.Close();
            OnCompleted();
        }
    }

    public class WaveMergeSplitErrorEventArgs : EventArgs
    {
    }
    public class WaveMergeSplitProgressChangedEventArgs : EventArgs
    {
        public int Percent { get; set; }

        public WaveMergeSplitProgressChangedEventArgs(int Percent)
        {
            this.Percent = Percent;
        }
    }
}
