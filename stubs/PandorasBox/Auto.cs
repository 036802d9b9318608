// Stand-in for the media server's automation API (class Auto and its types), which is a native Windows SDK
// talking to a media server that is not part of this suite. It commands no server: it keeps what it is told
// (connection, sequences, parameters, project) so that the bridge runs; calls before Initialize fail with
// AutoError.NotConnected, malformed values with AutoError.WrongParameter. Only the members the bridge calls.
using System;
using System.Collections.Generic;

public enum AutoError
{
    NoError,
    NotConnected,
    WrongParameter,
}

public enum CuePlayMode
{
    Play,
    Pause,
    Stop,
    Jump,
    Wait,
}

public struct TimeType
{
    public int Hours;
    public int Minutes;
    public int Seconds;
    public int Frames;
}

public struct MediaType1
{
}

public static class Auto
{
    private static readonly object sync = new object();
    private static bool connected;
    private static string host;
    private static int domain;
    private static AutoError lastError = AutoError.NoError;
    private static string projectPath;
    private static readonly Dictionary<string, double> paramValues = new Dictionary<string, double>();
    private static readonly HashSet<string> activeParams = new HashSet<string>();
    private static readonly Dictionary<int, bool> fullscreenById = new Dictionary<int, bool>();
    private static readonly Dictionary<string, bool> fullscreenByIp = new Dictionary<string, bool>();
    private static readonly Dictionary<int, string> transportModes = new Dictionary<int, string>();
    private static readonly Dictionary<int, int> transparencies = new Dictionary<int, int>();
    private static readonly Dictionary<int, int> sequenceCues = new Dictionary<int, int>();
    private static readonly Dictionary<int, TimeType> sequenceTimes = new Dictionary<int, TimeType>();
    private static readonly Dictionary<string, CuePlayMode> cuePlayModes = new Dictionary<string, CuePlayMode>();
    private static readonly Dictionary<string, TimeType> cueJumpTargets = new Dictionary<string, TimeType>();
    private static readonly Dictionary<string, int> cueJumpCounts = new Dictionary<string, int>();
    private static readonly Dictionary<string, int[]> media = new Dictionary<string, int[]>();

    public static bool Initialize(string host, int domain)
    {
        lock (sync)
        {
            if (string.IsNullOrEmpty(host))
                return Fail(AutoError.WrongParameter);
            Auto.host = host;
            Auto.domain = domain;
            connected = true;
            return Ok();
        }
    }

    public static bool InitializeTCP(string host, int domain, bool waitForConnection)
    {
        return Initialize(host, domain);
    }

    public static bool UnInitialize()
    {
        lock (sync)
        {
            connected = false;
            return Ok();
        }
    }

    public static bool GetIsConnected()
    {
        lock (sync)
            return connected;
    }

    public static AutoError GetLastError()
    {
        lock (sync)
            return lastError;
    }

    public static bool MoveSequenceToCue(int seq, int cue)
    {
        return Do(() => sequenceCues[seq] = cue);
    }

    public static bool MoveSequenceToTime(int seq, int hours, int minutes, int seconds, int frames)
    {
        return Do(() => sequenceTimes[seq] = new TimeType { Hours = hours, Minutes = minutes, Seconds = seconds, Frames = frames });
    }

    public static bool ActivateAll()
    {
        return Do(() => { });
    }

    public static bool ActivateParam(int site, int device, string param)
    {
        return Do(() => activeParams.Add(Key(site, device, param)));
    }

    public static bool ClearActiveParam(int site, int device, string param)
    {
        return Do(() => activeParams.Remove(Key(site, device, param)));
    }

    public static bool ChangeFullscreenStateById(int id, bool fullscreen)
    {
        return Do(() => fullscreenById[id] = fullscreen);
    }

    public static bool ChangeFullscreenStateByIp(string ip, bool fullscreen)
    {
        return Do(() => fullscreenByIp[ip] = fullscreen);
    }

    public static bool GetMediaInfo1(int id, ref MediaType1 mediaInfo)
    {
        return Do(() => { });
    }

    public static bool SetParamDouble(int site, int device, string param, double value)
    {
        return Do(() => paramValues[Key(site, device, param)] = value);
    }

    public static bool SetParamDoubleExtended(int site, int device, string param, double value, bool silent, bool direct)
    {
        return SetParamDouble(site, device, param, value);
    }

    public static bool SetSequenceTransportMode(int seq, string mode)
    {
        if (mode != "Play" && mode != "Pause" && mode != "Stop")
            return Invalid();
        return Do(() => transportModes[seq] = mode);
    }

    public static bool SetSequenceTransparency(int seq, int transparency)
    {
        if (transparency < 0 || transparency > 255)
            return Invalid();
        return Do(() => transparencies[seq] = transparency);
    }

    public static bool SetSequenceCuePlayMode(int seq, int cue, CuePlayMode mode)
    {
        return Do(() => cuePlayModes[Key(seq, cue)] = mode);
    }

    public static bool SetSequenceCueJumpTargetTime(int seq, int cue, int hours, int minutes, int seconds, int frames)
    {
        return Do(() => cueJumpTargets[Key(seq, cue)] = new TimeType { Hours = hours, Minutes = minutes, Seconds = seconds, Frames = frames });
    }

    public static bool SetSequenceCueJumpCount(int seq, int cue, int count)
    {
        return Do(() => cueJumpCounts[Key(seq, cue)] = count);
    }

    public static bool ResetSequenceCueTriggerCount(int seq, int cue)
    {
        return Do(() => cueJumpCounts.Remove(Key(seq, cue)));
    }

    public static bool GetSequenceTime(int seq, ref TimeType time)
    {
        TimeType t = new TimeType();
        bool ok = Do(() => sequenceTimes.TryGetValue(seq, out t));
        if (ok)
            time = t;
        return ok;
    }

    public static bool GetRemainingTimeUntilNextCue(int seq, ref TimeType time)
    {
        bool ok = Do(() => { });
        if (ok)
            time = new TimeType();
        return ok;
    }

    public static bool ReloadResource(string name)
    {
        return Do(() => { });
    }

    public static bool ReloadMediaById(int folderId, int itemId)
    {
        return Do(() => { });
    }

    public static bool ReloadAndSpreadResourceByItemIndex(int itemIndex)
    {
        return Do(() => { });
    }

    public static bool AssignMedia(int site, int device, int folderId, int itemId)
    {
        return Do(() => media[Key(site, device)] = new[] { folderId, itemId });
    }

    public static bool SetContentAtTime(int site, int device, int seq, int hours, int minutes, int seconds, int frames, int folderId, int itemId)
    {
        return Do(() => media[Key(site, device, seq, hours, minutes, seconds, frames)] = new[] { folderId, itemId });
    }

    public static bool ResetDevice(int site, int device)
    {
        return Do(() => activeParams.RemoveWhere(k => k.StartsWith(Key(site, device) + "/", StringComparison.Ordinal)));
    }

    public static bool LoadProject(string path, string name, bool save)
    {
        if (string.IsNullOrEmpty(name))
            return Invalid();
        return Do(() => projectPath = System.IO.Path.Combine(path ?? "", name));
    }

    public static bool CloseProject(bool save)
    {
        return Do(() => projectPath = null);
    }

    private static bool Do(Action action)
    {
        lock (sync)
        {
            if (!connected)
                return Fail(AutoError.NotConnected);
            action();
            return Ok();
        }
    }

    private static bool Invalid()
    {
        lock (sync)
            return Fail(AutoError.WrongParameter);
    }

    private static bool Ok()
    {
        lastError = AutoError.NoError;
        return true;
    }

    private static bool Fail(AutoError error)
    {
        lastError = error;
        return false;
    }

    private static string Key(params object[] parts)
    {
        return string.Join("/", parts);
    }
}
