/*
 * Each value equals its identifier without the Evt_ prefix. LampHours has no matching Get or Poll
 * name in MLCommands.
 */
namespace alroNo.Model.Masterlink
{
/// <summary>
/// Lists all events raised by Masterlink instances
/// </summary>
public static class MLEvents
{
    public const string Evt_PowerState = "PowerState";
    public const string Evt_ErrorState = "ErrorState";
    public const string Evt_LampHours = "LampHours";
    public const string Evt_LampState = "LampState";
    public const string Evt_InputState = "InputState";
    public const string Evt_MuteState = "MuteState";
    public const string Evt_NoConnection = "NoConnection";
    public const string Evt_ReplyError = "ReplyError";
    public const string Evt_Nack = "Nack";
}
}
