/*
 * Defines the payload classes that callers pass to Ably.Publish, which serializes them with
 * Newtonsoft.Json. The JsonProperty attributes therefore set the key names and decide which values
 * are left out. The serialized text is also what the resend check compares, so renaming a key,
 * reordering properties or changing an attribute changes the payload. After such a change, the
 * first message for each channel and name is sent even if its content is the same as before. Most
 * of these classes implement IRealTimeMessage, but EntityUpdateRealTimeMessage and Notification do
 * not.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace CloudRealTimeMessage
{
    /// <summary>
    /// Key names are lower-case or camel-case. NullValueHandling.Ignore only affects the strings,
    /// because an int such as UserId is never null and is always written, including 0.
    /// </summary>
    public class AgentRealTimeMessage : IRealTimeMessage
    {

        [JsonProperty("userid", NullValueHandling = NullValueHandling.Ignore)]
        public int UserId { get; set; }
        [JsonProperty("userdomain", NullValueHandling = NullValueHandling.Ignore)]
        public string UserDomain { get; set; }
        [JsonProperty("action", NullValueHandling = NullValueHandling.Ignore)]
        public string Action { get; set; }
        [JsonProperty("agent", NullValueHandling = NullValueHandling.Ignore)]
        public string Agent { get; set; }
        /// <summary>
        /// Written under the key "agentState", not under the C# name.
        /// </summary>
        [JsonProperty("agentState", NullValueHandling = NullValueHandling.Ignore)]
        public string Agent_State { get; set; }
        [JsonProperty("agentStatus", NullValueHandling = NullValueHandling.Ignore)]
        public string Agent_Status { get; set; }



    }

    /// <summary>
    /// Has no attributes, so keys use the C# names. The strings default to "" and are written as
    /// empty strings, while unset nullable times are written as null.
    /// </summary>
    public class AuthenticatedUserMessage: IRealTimeMessage 
    {
        public int UserId { get; set; }
        public Guid Uuid { get; set; }
        public int CustomerId { get; set; }
        public string UserName { get; set; } = "";
        public string UserDomain { get; set; } = "";
        public string Access { get; set; } = "";
        public DateTime? EnterTime { get; set; }
        public DateTime? UpdateTime { get; set; }
        public DateTime? LeaveTime { get; set; }




    }

    /// <summary>
    /// The attributes set no names, so keys are the C# names, such as "TotalNewUrgent". The four
    /// counters are ints and always appear, even when they are 0.
    /// </summary>
    public class MWIUpdateRealTimeMessage : IRealTimeMessage
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int UserId { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Username { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string UserDomain { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int TotalNew { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int TotalSaved { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int TotalNewUrgent { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int TotalSavedUrgent { get; set; }

    }

    /// <summary>
    /// Every property except UserId is a string, so unset text values are left out of the JSON.
    /// Timestamp and Uuid are strings and are passed through exactly as given.
    /// </summary>
    public class VoiceMailRealTimeMessage : IRealTimeMessage 
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int UserId { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Username { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string UserDomain { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string CallerIdName { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string CallerIdNumber { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Timestamp { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Action { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Uuid { get; set; }
    }
   

    /// <summary>
    /// HasActiveCall is a bool and is always written, including false. Text, Direction and State
    /// are dropped when they are null.
    /// </summary>
    public class CallRealTimeMessage: IRealTimeMessage
    {
         
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int UserId { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string UserDomain { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public bool HasActiveCall { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Text { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Direction { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string State { get; set; }
    }


    /// <summary>
    /// Has no NullValueHandling, so null strings and a null Data are written as null. Data is
    /// serialized by its runtime type.
    /// </summary>
    public class EntityUpdateRealTimeMessage
    {

        [JsonProperty("id")]
        public int Id { get; set; }
        [JsonProperty("fieldid")]
        public string FieldId { get; set; }
        [JsonProperty("action")]
        public string Action { get; set; }
        [JsonProperty("changedby")]
        public string ChangedBy { get; set; }
        [JsonProperty("data")]
        public Object Data { get; set; }
    }


    /// <summary>
    /// Data is typed as object, so whatever value the caller sets is serialized in full by its
    /// runtime type.
    /// </summary>
    public class GeneralRealTimeMessage : IRealTimeMessage
    {

        [JsonProperty("userid")]
        public int UserId { get; set; }
        [JsonProperty("userdomain")]
        public string UserDomain { get; set; }

        [JsonProperty("source")]
        public string Source { get; set; }

        [JsonProperty("data")]
        public Object Data { get; set; }



    }

    /// <summary>
    /// Key names match the C# names. The DateTime properties are not nullable, so an unset one is
    /// written as DateTime.MinValue and is not left out.
    /// </summary>
    public class DiversionRealTimeMessage : IRealTimeMessage
    {
        [JsonProperty("UserId")]
        public int UserId { get; set; }
        [JsonProperty("UserDomain")]
        public string UserDomain { get; set; }

        [JsonProperty("Action")]
        public string Action { get; set; }
        [JsonProperty("DiversionId")]
        public int DiversionId { get; set; }
        [JsonProperty("ReasonId")]
        public int ReasonId { get; set; }
        [JsonProperty("Caption")]
        public string Caption { get; set; }
        [JsonProperty("DateTimeFrom")]
        public DateTime DateTimeFrom { get; set; }
        [JsonProperty("DateTimeTo")]
        public DateTime DateTimeTo { get; set; }
        [JsonProperty("Recurrence")]
        public bool Recurrence { get; set; }
        [JsonProperty("RecurrenceExDate")]
        public string RecurrenceExDate { get; set; }
        [JsonProperty("RecurrenceId")]
        public string RecurrenceId { get; set; }    
        [JsonProperty("RecurrenceRule")]
        public string RecurrenceRule { get; set; }
        [JsonProperty("AllDay")]
        public bool AllDay { get; set; }
        [JsonProperty("Sensitiv")]
        public bool Sensitiv { get; set; }
        [JsonProperty("KeepExtensionOpen")]
        public bool KeepExtensionOpen { get; set; }
        [JsonProperty("AddedBy")]
        public string AddedBy { get; set; }
        [JsonProperty("AddedDate")]
        public DateTime AddedDate { get; set; }
        [JsonProperty("ChangeBy")]
        public string ChangeBy { get; set; }
        [JsonProperty("ChangeDate")]
        public DateTime ChangeDate { get; set; }
        [JsonProperty("CalandarSyncChangeKey")]
        public string CalandarSyncChangeKey { get; set; }     
          [JsonProperty("CalandarSyncUniqueId")]
        public string CalandarSyncUniqueId { get; set; }




    }

    /// <summary>
    /// Every key is always written, with null strings written as null.
    /// </summary>
    public class ABCCallRealTimeMessage : IRealTimeMessage
    {

        [JsonProperty("userid")]
        public int UserId { get; set; }
        [JsonProperty("userdomain")]
        public string UserDomain { get; set; }

        [JsonProperty("action")]
        public string Action { get; set; }
        [JsonProperty("actionparameter")]
        public string ActionParameter { get; set; }
        [JsonProperty("callid")]
        public string CallId { get; set; }
    }




    /// <summary>
    /// Has no attributes, so keys use the C# names. Badge is an int and defaults to 0.
    /// </summary>
    public class Notification
    {


        public string Title { get; set; }
        public string Subtitle { get; set; }
        public string Body { get; set; }
        public int Badge { get; set; }
        public string CallId { get; set; }
        public string Queue { get; set; }
        public string Number { get; set; }
        public string State { get; set; }
        public string Action { get; set; }
        public string ActionParameter { get; set; }




    }
    /// <summary>
    /// Available and Count are ints, so zero values are written as 0 and not left out.
    /// </summary>
    public class QueueRealTimeMessage : IRealTimeMessage
    {
        
      
        [JsonProperty("userid")]
        public int UserId { get; set; }
        [JsonProperty("userdomain")]
        public string UserDomain { get; set; }
        [JsonProperty("action")]
        public string Action { get; set; }

        [JsonProperty("available")]
        public int Available { get; set; }
        [JsonProperty("count")]
        public int Count { get; set; }
        [JsonProperty("queue")]
        public string Queue { get; set; }
        [JsonProperty("selection")]
        public string Selection { get; set; }

    }





}
