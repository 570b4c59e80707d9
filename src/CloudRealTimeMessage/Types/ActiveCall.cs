/*
 * Holds one call's data and has no behavior of its own. Raw values sit in internal fields with an
 * underscore prefix, and other values sit in public properties and fields. Newtonsoft.Json, which
 * this library's Publish uses, writes public fields and properties but skips internal fields by
 * default. So when an ActiveCall is serialized, only the public members appear.
 */
using System;

namespace CloudRealTimeMessage.Types
{
    public class ActiveCall
    {

            /// <summary>
            /// These are internal, so only code in the same assembly can set them, and JSON
            /// serializers skip them by default.
            /// </summary>
            internal string _uuid;
            internal string _direction;
            internal DateTime _create;
            internal string _name;
            internal string _state;
            internal string _cid_name;
            internal string _cid_num;
            internal string _ccid_num;
            internal string _dest;
            internal string _context;
            internal string _callstate;
            internal string _channel_call_uuid;
            internal string _core_uuid;
            internal string _variable_originating_leg_uuid;
            internal string _Caller_Username;
            internal string _variable_bridge_channel;
            internal string _Other_Leg_Destination_Number;
            internal string _Caller_Profile_Index;
            internal string _Channel_Presence_ID;
            internal string _Caller_ANI;
            internal int _Channel_Presence_UserID;
            internal string _CallerUniqueId;
            internal string _EventSequence;
            internal string _other_type;
        public string _UserWithDomain { get; set; }
        public string _MobileWithDomain { get; set; }

        /// <summary>
        /// These are public fields, not properties, but Newtonsoft.Json still writes them, as it
        /// also writes EventSequence.
        /// </summary>
        public string ChannelName;
        public string OtherLegChannelName;
        public string Domain { get; set; }
        /// <summary>
        /// This is a Guid while _uuid is a string, so moving a value between them needs a
        /// conversion. In the same way, EventSequence is a long and _EventSequence is a string.
        /// </summary>
        public Guid uuid { get; set; }
        public String direction { get; set; }
        public DateTime created { get; set; }
        public String presence_id { get; set; }
        public String Other_type { get; set; }
        public String cid_name { get; set; }
        public String cid_num { get; set; }
        public String dest { get; set; }
        public String sent_callee_name { get; set; }
        public String sent_callee_num { get; set; }
        public String context { get; set; }
        public String callstate { get; set; }
        public String callee_direction { get; set; }
        public String call_uuid { get; set; }
        public String b_uuid { get; set; }
        public String b_direction { get; set; }
        public String b_cid_name { get; set; }
        public String b_cid_num { get; set; }
        public String b_dest { get; set; }
        public String b_sent_callee_name { get; set; }
        public String b_sent_callee_num { get; set; }
        public String b_callstate { get; set; }
        public String b_presence_id { get; set; }
        public String b_call_uuid { get; set; }

        public Boolean IsAleg { get; set; }
        public int Channel_Presence_UserID { get; set; }

        public bool CC_Call { get; set; }
        public Boolean EventCall {get;set ;}

        public long EventSequence;
     

        /// <summary>
        /// These are virtual, so a derived type can override any of them. Without an override they
        /// are plain stored properties.
        /// </summary>
        public virtual string show_callee_name { get; set; }
        public virtual string show_callee_num { get; set; }
        public virtual string show_callstate { get; set; }
        public virtual string StateIcon { get; set; }
        public virtual string other_leg_uuid { get; set; }
        public virtual string Direction { get; set; }
        public virtual bool HasActiveCall { get; set; }
        public virtual bool InCall { get; set; }
        public virtual bool CanTransferCall { get; set; }
        public virtual string State { get; set; }
        public virtual string StateText { get; set; }
        public virtual string ShowNumber { get; set; }
        public virtual string ShowNumberDetail { get; set; }
        public virtual string Text { get; set; }
        public virtual string ShowCallInfo { get; set; }


        

   





    }
}
