/*
 * Holds only string constants, each equal to its identifier without the Cmd_ prefix. They cover
 * device setup, polling, one-off queries, power, input selection, shutter, audio and AV control,
 * plus raw sending.
 */
namespace alroNo.Model.Masterlink
{
public static class MLCommands
{
    public const string Cmd_AddDevice = "AddDevice";
    public const string Cmd_KeepConnection = "KeepConnection";
    public const string Cmd_SetPollingInterval = "SetPollingInterval";
    /// <summary>
    /// The Poll names pair with the Get names below for the same five states: power, input, error,
    /// lamp and mute.
    /// </summary>
    public const string Cmd_PollPowerState = "PollPowerState";
    public const string Cmd_PollInputState = "PollInputState";
    public const string Cmd_PollErrorState = "PollErrorState";
    public const string Cmd_PollLampState = "PollLampState";
    public const string Cmd_PollMuteState = "PollMuteState";
    public const string Cmd_GetPowerState = "GetPowerState";
    public const string Cmd_GetInputState = "GetInputState";
    public const string Cmd_GetErrorState = "GetErrorState";
    public const string Cmd_GetLampState = "GetLampState";
    public const string Cmd_GetMuteState = "GetMuteState";
    public const string Cmd_SetPowerOn = "SetPowerOn";
    public const string Cmd_SetPowerOff = "SetPowerOff";
    /// <summary>
    /// Each input source gets its own command name rather than one command with an argument.
    /// </summary>
    public const string Cmd_SetInputRGB = "SetInputRGB";
    public const string Cmd_SetInputVideo = "SetInputVideo";
    public const string Cmd_SetInputDigital = "SetInputDigital";
    public const string Cmd_SetInputStorage = "SetInputStorage";
    public const string Cmd_SetInputNetwork = "SetInputNetwork";
    public const string Cmd_CloseShutter = "CloseShutter";
    public const string Cmd_OpenShutter = "OpenShutter";
    public const string Cmd_AudioMute = "AudioMute";
    public const string Cmd_AudioUnmute = "AudioUnmute";
    public const string Cmd_AVDisable = "AVDisable";
    public const string Cmd_AVEnable = "AVEnable";
    /// <summary>
    /// Stands apart from the named operations, which each map to one fixed action.
    /// </summary>
    public const string Cmd_SendRaw = "SendRaw";
}
}
