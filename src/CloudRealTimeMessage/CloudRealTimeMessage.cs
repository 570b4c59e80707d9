namespace CloudRealTimeMessage;

public static class ABCCallAction
{
    /// <summary>
    /// Accept the call
    /// </summary>
    public const string Accept = "ACCEPT";
    /// <summary>
    /// Deny the call
    /// </summary>
    public const string Deny = "DENY";
    /// <summary>
    /// Forward the call to queue
    /// </summary>
    public const string Forward = "FORWARD";

    public const string Unknown = "UNKNOWN";
    
    /// <summary>
    /// The call was put in a queue
    /// </summary>
    public const string Queue = "QUEUE";
    /// <summary>
    /// The user is busy or not, same state as Variable.Extension.PresenceState
    /// </summary>
    public const string Presence = "PRESENCE";
    /// <summary>
    /// The call was connected
    /// </summary>
    public const string Confirmation = "CONFIRMATION";

}

public static class AccessName
{
    public const string Diversion = "Diversion";
    public const string Mobile = "Mobile";
    public const string Mex = "MEX";
    public const string CalandarSync = "CalandarSync";
    public const string CallCenterAgent = "CallCenterAgent";
    public const string VoipInApp = "voipinapp";
    public const string AvayaIPO = "avayaipo";
    public const string PhoneDebug = "phonedebug";
    public const string ClientAdmin = "clientadmin";
}

public static class ChannelName
{
    /// <summary>
    /// Queue.?.name -> "MissedQueued","ABCCall"
    /// Queue.?.Agent?.name "misscall","abccall","inqueue"
    /// Queue.?.?.caller
    ///  Queue.?.?.wait
    /// </summary>
    public const string Queue = "Queue";
    /// <summary>
    ///  Agent.?.?.name,PresenceStateNow,PresenceState,PresenceName,Status,Delaycall,AgentName
    /// </summary>
    public const string Agent = "Agent";
    public const string ActiveCall = "ActiveCalls";
    public const string Diversion = "Diversion";
    public const string Calls = "Calls";
    public const string CalendarSync = "CalendarSync";
    public const string ABCCall = "ABCCall";
    /// <summary>
    /// Variable.PushMessage.status
    /// </summary>
    public const string TransferDirect = "TransferDirect";
    public const string TransferAttendent = "TransferAttendent";
    public const string TransferComplite = "TransferComplite";
    public const string VoiceMail = "VoiceMail";
    public const string MwiUpdate = "MWIUpdate";
}

public interface IRealTimeMessage
{
    public int UserId { get; set; }
    public string UserDomain { get; set; }
}

public static class PushAction
{
    public const string VM = "VM";
    public const string MissedQueue = "MissedQueue";
    public const string Call = "Call";
    public const string ABCCall = "ABCCall";
}
public static class PushState
{
    public const string Incoming = "Incoming";
    public const string Update ="Update";
    public const string End = "End";
}
