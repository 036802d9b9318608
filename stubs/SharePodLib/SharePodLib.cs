// Stand-in for SharePodLib (outside library for an iPod, a device): this machine has no iPod, so
// GetConnectedIPod throws as the library does without a device and no connect event is raised -
// unless the setting IPOD_ROOT (environment) names a folder that stands for the mounted device:
// its files are the tracks (ids 1..n in name order) and each sub-folder is a playlist.
// Only the members the audio server calls.
using System;
using System.Collections.Generic;
using System.Linq;
using SharePodLib.Parsers.iTunesDB;

namespace SharePodLib
{
    public enum IPodFamily { Unknown }

    public class IPodDeviceInfo
    {
        public IPodFamily Family { get; internal set; }
    }

    public class IPod
    {
        public static IPod GetConnectedIPod()
        {
            string root = Environment.GetEnvironmentVariable("IPOD_ROOT");
            if (string.IsNullOrEmpty(root) || !System.IO.Directory.Exists(root)) throw new Exceptions.BaseSharePodLibException("No iPod is connected");
            var ipod = new IPod { DriveLetter = root };
            foreach (string file in System.IO.Directory.GetFiles(root, "*", System.IO.SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
            {
                string folder = System.IO.Path.GetDirectoryName(file);
                var track = new Track { Id = ipod.Tracks.Count + 1, FilePath = file.Substring(root.Length).TrimStart(System.IO.Path.DirectorySeparatorChar), Title = System.IO.Path.GetFileNameWithoutExtension(file), Artist = System.IO.Path.GetFileName(folder) };
                ipod.Tracks.Add(track);
                if (folder.TrimEnd(System.IO.Path.DirectorySeparatorChar) == root.TrimEnd(System.IO.Path.DirectorySeparatorChar)) continue;
                var list = ipod.Playlists.FirstOrDefault(p => p.Name == track.Artist);
                if (list == null) ipod.Playlists.Add(list = new Playlist { Name = track.Artist });
                list.BindingTrackList.Add(track);
            }
            return ipod;
        }
        public IPodDeviceInfo DeviceInfo { get; } = new IPodDeviceInfo();
        public string DriveLetter { get; internal set; }
        public List<Track> Tracks { get; } = new List<Track>();
        public List<Playlist> Playlists { get; } = new List<Playlist>();
        public void AcquireLock() { }
        public void ReleaseLock() { }
        public void SaveChanges() { }
        public void AssertIsWritable() { }
    }

    public static class Device
    {
        public delegate void IPodConnectedHandler(IPod iPod);
        public delegate void IPodDisconnectedHandler(string driveLetter);
        public static event IPodConnectedHandler IPodConnected;
        public static event IPodDisconnectedHandler IPodDisconnected;
        public static bool IsListening { get; private set; }
        public static void ListenForDeviceChanges(IntPtr windowHandle) { IsListening = true; }
        public static void StopListeningForDeviceChanges() { IsListening = false; }
    }
}

namespace SharePodLib.Exceptions
{
    public class BaseSharePodLibException : Exception
    {
        public BaseSharePodLibException(string message) : base(message) { }
    }

    public class UnsupportedITunesVersionException : BaseSharePodLibException
    {
        public UnsupportedITunesVersionException(string message) : base(message) { }
    }
}

namespace SharePodLib.Parsers.iTunesDB
{
    public class Track
    {
        public long Id { get; set; }
        public string FilePath { get; set; }
        public string Title { get; set; }
        public string Artist { get; set; }
    }

    public class Playlist
    {
        public string Name { get; set; }
        public List<Track> BindingTrackList { get; } = new List<Track>();
    }
}
