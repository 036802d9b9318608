/*
 * Converts between TimeSpan and an hh:mm:ss:ff timecode string at 25 frames per second and rejects
 * any other frame rate.
 */
using System;

namespace obtaTra.Dialogs.DynamicPanningUI
{
    /// <summary>
    /// Extentions for the TimeSpan class
    /// </summary>
    public static class TimeSpanExtensions
    {
        /// <summary>
        /// wandelt eine TimeSpan in hh:mm:ss:ww um
        /// </summary>
        public static string ToTimeCode(this TimeSpan ts, int fps)
        {
            if (fps != 25) throw new NotImplementedException("only 25 fps allowed");
            while (ts >= TimeSpan.FromHours(24)) ts -= TimeSpan.FromHours(24);
            // The loop above has stripped whole days; frames come from integer division, so 40 ms
            // gives frame 1 and 999 ms gives 24.
            return string.Format("{0:D2}:{1:D2}:{2:D2}:{3:D2}", ts.Hours, ts.Minutes, ts.Seconds, ts.Milliseconds * fps / 1000);
        }

        /// <summary>
        /// wandelt ein TimecodeStr in eine TimeSpan um
        /// </summary>
        public static TimeSpan FromTimeCode(this string tc, int fps)
        {
            if (fps != 25) throw new NotImplementedException("only 25 fps allowed");
            string[] sp = tc.Split(':');
            if (sp.Length != 4) throw new ArgumentException("Invalid timecode");
            int h, m, s, f;
            try
            {
                h = int.Parse(sp[0]);
                m = int.Parse(sp[1]);
                s = int.Parse(sp[2]);
                f = int.Parse(sp[3]);
                // Any parse failure, or a frame number of 25 or more, is rethrown below as an
                // ArgumentException with the cause as its inner exception.
                if (f >= fps) throw new Exception("frames too large for fps");
            }
            catch (Exception e)
            {
                throw new ArgumentException("Invalid timecode", e);
            }
            // Each frame is 40 ms, so 01:02:03:12 becomes 1 h 2 min 3 s 480 ms.
            return new TimeSpan(0, h, m, s, f * 1000 / fps);
        }
    }
}
