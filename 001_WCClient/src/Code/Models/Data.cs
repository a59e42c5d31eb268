/*
 * Plain data models for chat message records, page-visit tracking records, a bundle that groups
 * one session with its message and track lists, and tokens. Only TokenItem has logic: its
 * constructor fills default values.
 */
using System;
using System.Collections.Generic;

namespace WCClient.Code.Models
{
    public class TmpMessageItem
    {
        public String msgid { get; set; }
        public Int64 sessionid { get; set; }
        public String content { get; set; }
        public Int32 msgtype { get; set; }
        public Int32 contenttype { get; set; }
        public DateTime createtime { get; set; }
        public String other { get; set; }
        public String sender { get; set; }
        public String sendername { get; set; }
        public String receiver { get; set; }
        public String receivername { get; set; }
        public Int32 isdel { get; set; }
        public Int64 ticks { get; set; }
        public Int32 logtype {get;set;}          //消息记录类型
        public String appdata {get;set;}        //应用数据
        public String visitorid { get; set; }    //访客ID
        public Int32 interrupt { get; set; }     //中断
    }

    public class TmpTrackItem
    {
        public Int64 sessionid { get; set; }
        public string trackid { get; set; }
        public DateTime createtime { get; set; }
        public string pagerefer { get; set; }
        public string pagetitle { get; set; }
        public string pageurl { get; set; }
        public Int32 isdel { get; set; }
        public Int64 ticks { get; set; }
    }

    public class TmpSessionData
    {
        public TmpSessionItem session { get; set; }
        /// <summary>
        /// Lists are not created here, so msgs and tracks stay null until a caller assigns them.
        /// </summary>
        public List<TmpMessageItem> msgs { get; set; }
        public List<TmpTrackItem> tracks { get; set; }
    }

    public partial class TokenItem
    {
        public Int32 kind { get; set; }
        public String token { get; set; }        
        public DateTime createtime { get; set; }
        public long expires_in { get; set; }

        /// <summary>
        /// Every new token gets the current time, a fresh GUID string and a fixed expires_in value,
        /// and callers can overwrite each of them through the public setters.
        /// </summary>
        public TokenItem()
        {
            // DateTime.Now is local time, not UTC, so comparing it with UTC values is off by the
            // zone offset.
            createtime = DateTime.Now;
            token = Guid.NewGuid().ToString("");
            expires_in = 7200000;
        }
    }
}
