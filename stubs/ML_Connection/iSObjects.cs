// Replacement of the outside helpers iSObjects.Net and synoFen.Net (not served), shipped with the
// ML_Connection.Net replacement: quoting of command fields, timecodes, folders, value formats.
using System;
using System.Globalization;
using System.Linq;

namespace iSObjects.Net
{
    public static class Slash
    {
        /// <summary>One double-quoted field that may hold '/' and '"'.</summary>
        public static string QSlash(this string s)
        {
            return "\"" + (s ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }

        /// <summary>Undoes QSlash; an unquoted token comes back as it is.</summary>
        public static string QDeSlash(this string s)
        {
            if (s == null || s.Length < 2 || s[0] != '"' || s[s.Length - 1] != '"')
                return s;
            return s.Substring(1, s.Length - 2).Replace("\\\"", "\"").Replace("\\\\", "\\");
        }
    }

    public static class TC_Functions
    {
        /// <summary>Milliseconds as HH:MM:SS:FF.</summary>
        public static string Time2Timecode(int fps, double ms)
        {
            TimeSpan t = TimeSpan.FromMilliseconds(ms);
            return string.Format("{0:00}:{1:00}:{2:00}:{3:00}", (int)t.TotalHours, t.Minutes, t.Seconds, t.Milliseconds * fps / 1000);
        }

        /// <summary>'HH:MM:SS:FF' as whole seconds (frames dropped); -1 for bad input.</summary>
        public static int Timecode2Time(int fps, string tc)
        {
            int[] parts = ParseTimecode(tc);
            if (parts == null || parts[3] >= fps)
                return -1;
            return parts[0] * 3600 + parts[1] * 60 + parts[2];
        }

        /// <summary>A quoted timecode at 25 fps; throws FormatException for bad input.</summary>
        public static TimeSpan iSyTC2TimeSpan(string tc)
        {
            int[] parts = ParseTimecode(tc);
            if (parts == null || parts[3] >= 25)
                throw new FormatException("Invalid timecode " + tc);
            return new TimeSpan(0, parts[0], parts[1], parts[2], parts[3] * 40);
        }

        private static int[] ParseTimecode(string tc)
        {
            string[] fields = (tc ?? "").Trim().Trim('\'', '"').Split(':');
            int[] parts = new int[4];
            if (fields.Length != 4)
                return null;
            for (int i = 0; i < 4; i++)
                if (!int.TryParse(fields[i], NumberStyles.None, CultureInfo.InvariantCulture, out parts[i]))
                    return null;
            return parts[1] < 60 && parts[2] < 60 ? parts : null;
        }
    }

    public static class Win32
    {
        public enum CSIDL
        {
            APPDATA = 0x1a
        }

        public static string GetFolderPath(CSIDL folder)
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        }

        /// <summary>Resets the FPU control word after native calls; managed code leaves nothing to reset.</summary>
        public static void FixFPU()
        {
        }
    }

    public static class Validate
    {
        /// <summary>0 when the name holds only letters, digits, '_', '-' and '.'; else 1.</summary>
        public static int Has_Invalid_Char(string name)
        {
            return !string.IsNullOrEmpty(name) && name.All(c => char.IsLetterOrDigit(c) || c == '_' || c == '-' || c == '.') ? 0 : 1;
        }
    }

    public static class ValueFormat
    {
        public static string Bool2String(this bool value)
        {
            return value ? "TRUE" : "FALSE";
        }

        public static string Float2String(this double value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        public static bool String2Bool(this string value)
        {
            return string.Equals(value.QDeSlash(), "TRUE", StringComparison.OrdinalIgnoreCase);
        }

        public static double String2Double(this string value)
        {
            return double.Parse(value.QDeSlash(), CultureInfo.InvariantCulture);
        }
    }
}

namespace iSObjects
{
    internal static class NamespaceMarker
    {
    }
}

namespace synoFen.Net
{
    public static class Slash
    {
        public static string QSlash(string s)
        {
            return iSObjects.Net.Slash.QSlash(s);
        }

        public static string QDeSlash(string s)
        {
            return iSObjects.Net.Slash.QDeSlash(s);
        }
    }
}
