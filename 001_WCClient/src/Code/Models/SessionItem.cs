/*
 * Holds one session record as a flat set of settable properties (numbers, strings, DateTime
 * values) plus one method that builds a display name from two of them. GetVisitorName also reads
 * the shared Config.Permission value through PermissionHelper.CheckPermission. Its result
 * therefore depends on that global state at call time, not only on this instance's data.
 */
using System;
using WCClient.Code;

namespace WCClient.Code.Models
{
    public partial class SessionItem
    {
        public long sessionid { get; set; }

        public int accessway { get; set; }

        public long sessionticks { get; set; }

        /// <summary>
        /// Like every DateTime property here, this is a non-nullable value type, so an instance
        /// that never had it set reads DateTime.MinValue rather than null.
        /// </summary>
        public DateTime sessionstarttime { get; set; }

        /// <summary>
        /// String properties such as this one start as null until assigned, and GetVisitorName
        /// reads visitorname without a null check.
        /// </summary>
        public string visitorid { get; set; }

        public long ticks { get; set; }

        public int status { get; set; }

        public DateTime lastaccesstime { get; set; }

        public string visitorname { get; set; }

        public DateTime firstvisittime { get; set; }

        public DateTime lastvisittime { get; set; }

        public int visitpages { get; set; }

        public int visittimes { get; set; }

        /// <summary>
        /// Declared as a public field rather than an auto-property, so reflection that enumerates
        /// properties (Type.GetProperties) will not list it alongside its neighbours.
        /// </summary>
        public int currentvisitpages;

        public long lastoperatorid { get; set; }

        public string lastoperator { get; set; }

        public string customid { get; set; }

        public long levelid { get; set; }

        public int evaluateid { get; set; }

        public string evaluateremark { get; set; }

        public string tags { get; set; }

        public int groupid { get; set; }

        public DateTime chatbegin { get; set; }

        public DateTime waitbegin { get; set; }

        public DateTime lastreceivemsgtime { get; set; }

        public DateTime lastsendmsgtime { get; set; }

        public DateTime lasttracktime { get; set; }

        public DateTime lastrequesttime { get; set; }

        public DateTime lasttransfertime { get; set; }

        public long lasttransferoperatorid { get; set; }

        public int invitetimes { get; set; }

        public DateTime lastinvitetime { get; set; }

        public int refusetimes { get; set; }

        public DateTime lastrefusetime { get; set; }

        public DateTime chatstarttime { get; set; }

        public string currentoperator { get; set; }

        public long currentoperatorid { get; set; }

        public long initiator { get; set; }

        public long receiver { get; set; }

        public string chatoperators { get; set; }

        public string chatoperatorids { get; set; }

        public string inviteoperatorids { get; set; }

        public string inviteoperators { get; set; }

        public int chatbegintype { get; set; }

        public int chatendtype { get; set; }

        public int robotchat { get; set; }

        public int robotchated { get; set; }

        public string memberinfo { get; set; }

        public string membername { get; set; }

        public string memberid { get; set; }

        public int vcount { get; set; }

        public int ocount { get; set; }

        public string ip { get; set; }

        public string iplocation { get; set; }

        public string ipexplain { get; set; }

        public string pageurl { get; set; }

        public string pagetitle { get; set; }

        public string sitename { get; set; }

        public string pagerefer { get; set; }

        public string searchkey { get; set; }

        public string chatpage { get; set; }

        public string chatpagetitle { get; set; }

        public string timezone { get; set; }

        public string useragent { get; set; }

        public string os { get; set; }

        public string browser { get; set; }

        public string screenbitdepth { get; set; }

        public string resolution { get; set; }

        public string lng { get; set; }

        public string other { get; set; }

        public string geographic { get; set; }

        public long lastgroupid { get; set; }

        public string avatar { get; set; }

        public string nickname { get; set; }

        public string appid { get; set; }

        public string openid { get; set; }

        public int apptype { get; set; }

        public int appkind { get; set; }

        public string appname { get; set; }

        public string appavatar { get; set; }

        public int sex { get; set; }

        public string country { get; set; }

        public string province { get; set; }

        public string city { get; set; }

        public int block { get; set; }

        public DateTime blockexpiretime { get; set; }

        public DateTime lastmsgtime { get; set; }

        public DateTime lastscoretime { get; set; }

        public int scoretimes { get; set; }

        public int unsubscribe { get; set; }

        public string ctag { get; set; }

        public string unionid { get; set; }

        public string tagid_list { get; set; }

        public string lastmsg { get; set; }

        public int num { get; set; }

        public DateTime lastcloudtasktime { get; set; }

        public int unread { get; set; }

        /// <summary>
        /// Returns visitorname unchanged unless both prefix conditions below hold, in which case
        /// the result is iplocation, then the ResourceLookup string for key 826, then the name.
        /// </summary>
        public string GetVisitorName()
        {
            // With no prefix applied, a null visitorname is returned as null.
            string text = visitorname;
            // The prefix needs CheckPermission to return false for Bit43 and iplocation to have
            // text. For example, with the permission absent, iplocation "A" and visitorname "B",
            // the result is "A" followed by the looked-up string and "B". If the permission is
            // present, or iplocation is null or empty, the name comes back as stored.
            if (!PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.Bit43)
                && !string.IsNullOrEmpty(iplocation))
            {
                // C# string concatenation treats a null operand as empty, so a null visitorname
                // still produces a string that ends with the looked-up text.
                text = iplocation + StringTable.ResourceLookup.GDW0hjWIw4Y(826) + text;
            }
            return text;
        }
    }
}
