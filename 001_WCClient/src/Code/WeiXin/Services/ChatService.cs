/*
 * Sends signed JSON POST requests to a chat service to send a friend verification request, remove,
 * add or invite room members, rename a room and create a room. Each public method first reads two
 * cookies from gaHmz6A1q3 and returns false or null without any request if either is missing. It
 * then builds a URL from an endpoint getter, looked-up fragments, the URL-encoded XMKh0EgiLS and a
 * timestamp, and writes a body whose BaseRequest block carries the cookie values, cELhOyO0ek as
 * Skey and the device id. Caller text is passed through EscapeJsonText before it is embedded, and
 * most methods report success only when BaseResponse.Ret reads "0".
 */
using System;
using System.Collections.Generic;
using System.Net;
using WCClient.Code.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Web;

namespace WCClient.Code.WeiXin.Services
{
    /// <summary>
    /// 聊天服务
    /// </summary>
    public partial class ChatService
    {
        #region 添加用户
        /// <summary>
        /// 添加用户
        /// </summary>
        /// <returns></returns>
        public bool WxAddUser(string username, string verifycontent, ref string error)
        {
            string param = string.Empty; 
            // Both cookies are required; if either is missing the method returns false before
            // building a request and leaves error unchanged.
            Cookie sidCookie = gaHmz6A1q3.GetCookie((string)LookupString(101138));
            Cookie uinCookie = gaHmz6A1q3.GetCookie((string)LookupString(101152));
            if (uinCookie == null || sidCookie == null) return false;
            string url = GetVerifyUserUrl() + LookupString(101910) + HttpUtility.UrlEncode(XMKh0EgiLS) + LookupString(101938) + GetTimestamp();
            // Doubled braces emit literal JSON braces, and placeholder {2} appears twice, so the
            // same Skey value fills both BaseRequest.Skey and the top-level skey. Uin is written
            // unquoted, so the cookie value lands in the JSON as a raw token. The opcode, list
            // sizes and scene list are fixed values.
            param = string.Format("{{\"BaseRequest\":{{\"Uin\":{0},\"Sid\":\"{1}\",\"Skey\":\"{2}\",\"DeviceID\":\"{3}\"}},\"Opcode\":2,\"VerifyUserListSize\":1,\"VerifyUserList\":[{{\"Value\":\"{4}\",\"VerifyUserTicket\":\"\"}}],\"VerifyContent\":\"{5}\",\"SceneListCount\":1,\"SceneList\":[33],\"skey\":\"{2}\"}}",
new object[]{
uinCookie.Value,
sidCookie.Value,
cELhOyO0ek,
GetDeviceId(),
EscapeJsonText(username),
EscapeJsonText(verifycontent)});
            // The post is sent outside the try block, so anything SendPostRequest throws reaches
            // the caller instead of becoming a false result.
            string post = gaHmz6A1q3.SendPostRequest(url, param);
            try
            {
                JObject dataJson = JsonHelper.GetDataJson(post) as JObject;
                if (dataJson == null)
                {
                    // The as-cast yields null whenever the parsed result is not a JObject, and
                    // that case sets error.
                    error = (string)LookupString(103592);
                    return false;
                }
                // BaseResponse is null-checked here, but if it is present without Ret, ToString
                // throws and the catch below returns false without setting error.
                if (dataJson["BaseResponse"] != null && dataJson["BaseResponse"]["Ret"].ToString() == "0")
                {
                    return true;
                }
                else
                {
                    error = (string)LookupString(103608);
                    return false;
                }
            }
            catch
            {
                // Any parsing or lookup exception is swallowed; error keeps whatever value the
                // caller passed in.
                return false;
            }
        }

        /// <summary>
        /// 转义JSON字符串内容（不含两端引号）
        /// </summary>
        private static string EscapeJsonText(string value)
        {
            // Null and empty input both become an empty string, so the field is embedded as "".
            if (string.IsNullOrEmpty(value)) return string.Empty;
            // JsonConvert.ToString returns a quoted, escaped JSON literal, and Substring strips
            // the first and last characters. For example, a"b becomes "a\"b", which is returned as
            // a\"b.
            string quoted = JsonConvert.ToString(value);
            return quoted.Substring(1, quoted.Length - 2);
        }

        
        #endregion

        
        #region 删除群成员
        /// <summary>
        /// 删除群成员
        /// </summary>
        /// <param name="username"></param>
        /// <param name="room"></param>
        /// <returns></returns>
        public bool DelRoomMember(string username, string room)
        {
            string param = string.Empty;
           
            Cookie sidCookie = gaHmz6A1q3.GetCookie((string)LookupString(101138));
            Cookie uinCookie = gaHmz6A1q3.GetCookie((string)LookupString(101152));
            if (uinCookie == null || sidCookie == null) return false;
            string url = GetUpdateChatRoomUrl() + LookupString(101910) + HttpUtility.UrlEncode(XMKh0EgiLS) + LookupString(103708) + GetTimestamp();
            // DelMemberList is sent as a single escaped string rather than a JSON array, and Uin
            // again goes in unquoted.
            param = "{\"BaseRequest\":{\"Uin\":" + uinCookie.Value + ",\"Sid\":\"" + sidCookie.Value + "\",\"Skey\":\"" + cELhOyO0ek + "\",\"DeviceID\":\"" +
                GetDeviceId() + "\"},\"DelMemberList\":\"" + EscapeJsonText(username) + "\",\"ChatRoomName\":\"" + EscapeJsonText(room) + "\"}";
            string post = gaHmz6A1q3.SendPostRequest(url, param);

            try
            {
                JObject dataJson = JsonHelper.GetDataJson(post) as JObject;
                if (dataJson == null) return false;
                // Unlike WxAddUser, BaseResponse is not null-checked. A missing key throws, and
                // the catch turns that into false.
                if (dataJson["BaseResponse"]["Ret"].ToString() == "0")
                {

                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 将好友加入群
        /// </summary>
        /// <param name="memberlist"></param>
        /// <param name="room"></param>
        /// <returns></returns>
        public JObject AddRoomMember(string memberlist, string room)
        {
            string param = string.Empty;
            Cookie sidCookie = gaHmz6A1q3.GetCookie((string)LookupString(101138));
            Cookie uinCookie = gaHmz6A1q3.GetCookie((string)LookupString(101152));
            // Missing cookies give null here, which callers cannot tell apart from an unparseable
            // response.
            if (uinCookie == null || sidCookie == null) return null;
            string url = GetUpdateChatRoomUrl() + LookupString(101910) + HttpUtility.UrlEncode(XMKh0EgiLS) + LookupString(103790) + GetTimestamp();
            param = "{\"BaseRequest\":{\"Uin\":" + uinCookie.Value + ",\"Sid\":\"" + sidCookie.Value + "\",\"Skey\":\"" + cELhOyO0ek + "\",\"DeviceID\":\"" +
                GetDeviceId() + "\"},\"AddMemberList\":\"" + EscapeJsonText(memberlist) + "\",\"ChatRoomName\":\"" + EscapeJsonText(room) + "\"}";
            string post = gaHmz6A1q3.SendPostRequest(url, param);
            try
            {
                 // The parsed object is returned without checking Ret, so the caller must inspect
                 // BaseResponse itself. The dynamic value is converted back to JObject on return.
                 dynamic dataJson = JsonHelper.GetDataJson(post) as JObject;
                return dataJson;
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// 邀请好友加入群
        /// </summary>
        /// <param name="memberlist"></param>
        /// <param name="room"></param>
        /// <returns></returns>
        public bool InviteRoomMember(string memberlist, string room)
        {
            // An empty or null member list counts as success, and no request is sent.
            if (string.IsNullOrEmpty(memberlist)) return true;
            string param = string.Empty;
           

            Cookie sidCookie = gaHmz6A1q3.GetCookie((string)LookupString(101138));
            Cookie uinCookie = gaHmz6A1q3.GetCookie((string)LookupString(101152));
            if (uinCookie == null || sidCookie == null) return false;
            string url = GetUpdateChatRoomUrl() + LookupString(101910) + HttpUtility.UrlEncode(XMKh0EgiLS) + LookupString(103878) + GetTimestamp();
            param = "{\"BaseRequest\":{\"Uin\":" + uinCookie.Value + ",\"Sid\":\"" + sidCookie.Value + "\",\"Skey\":\"" + cELhOyO0ek + "\",\"DeviceID\":\"" +
                GetDeviceId() + "\"},\"InviteMemberList\":\"" + EscapeJsonText(memberlist) + "\",\"ChatRoomName\":\"" + EscapeJsonText(room) + "\"}";
            string post = gaHmz6A1q3.SendPostRequest(url, param);

            try
            {
                dynamic dataJson = JsonHelper.GetDataJson(post) as JObject;

                if (dataJson == null) return false;
                // Indexing through dynamic resolves at runtime, so a missing BaseResponse throws
                // inside the try and yields false.
                if (dataJson["BaseResponse"]["Ret"].ToString() == "0")
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
        }

        #endregion

        #region 新版修改群名称
        /// <summary>
        /// 新版修改群名称
        /// </summary>
        /// <param name="newname"></param>
        /// <param name="room"></param>
        /// <returns></returns>
        public bool ModifyRoomName(string newname, string room)
        {
            string param = string.Empty;
            Cookie sidCookie = gaHmz6A1q3.GetCookie((string)LookupString(101138));
            Cookie uinCookie = gaHmz6A1q3.GetCookie((string)LookupString(101152));
            if (uinCookie == null || sidCookie == null) return false;
            // This uses the same update endpoint as the member methods; only the looked-up
            // fragment before the timestamp differs.
            string url = GetUpdateChatRoomUrl() + LookupString(101910) + HttpUtility.UrlEncode(XMKh0EgiLS) + LookupString(103956) + GetTimestamp();
            param = "{\"BaseRequest\":{\"Uin\":" + uinCookie.Value + ",\"Sid\":\"" + sidCookie.Value + "\",\"Skey\":\"" + cELhOyO0ek + "\",\"DeviceID\":\"" +
                GetDeviceId() + "\"},\"NewTopic\":\"" + EscapeJsonText(newname) + "\",\"ChatRoomName\":\"" + EscapeJsonText(room) + "\"}";
            string post =gaHmz6A1q3.SendPostRequest(url, param);

            try
            {
                JObject dataJson = JsonHelper.GetDataJson(post) as JObject;
                if (dataJson == null) return false;
                if (dataJson["BaseResponse"]["Ret"].ToString() == "0")
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
        }
        #endregion

        #region 创建房间
        /// <summary>
        /// 创建房间
        /// </summary>
        /// <param name="users"></param>
        /// <returns></returns>
        public JObject CreateRoom(string rname, List<string> users)
        {
            string param = string.Empty;
            Cookie sidCookie = gaHmz6A1q3.GetCookie((string)LookupString(101138));
            Cookie uinCookie = gaHmz6A1q3.GetCookie((string)LookupString(101152));
            if (uinCookie == null || sidCookie == null) return null;
            // For users ["a","b"] the loop builds {"UserName":"a"}, {"UserName":"b"}, and TrimEnd
            // removes the trailing ", ". Trimming stops at the last closing brace. An empty list
            // produces MemberList [] with MemberCount 0. A null list throws at the foreach.
            string userlist = ""; ;
            foreach (string user in users)
            {
                userlist += "{\"UserName\":\"" + EscapeJsonText(user) + "\"}, ";
            }
            userlist = userlist.TrimEnd(',', ' ');
            // MemberCount is taken from users.Count, so it matches the number of entries written
            // into MemberList.
            param = "{\"BaseRequest\":{\"Uin\":" + uinCookie.Value + ",\"Sid\":\"" + sidCookie.Value + "\",\"Skey\":\"" + cELhOyO0ek + "\",\"DeviceID\":\"" +
                GetDeviceId() + "\"},\"MemberCount\":" + users.Count + ",\"MemberList\":[" + userlist + "],\"Topic\":\"" + EscapeJsonText(rname) + "\"}";
            string url = GetCreateChatRoomUrl() + LookupString(101910) + HttpUtility.UrlEncode(XMKh0EgiLS) + LookupString(101938) + GetTimestamp();
            // This call goes through SendPostRequest1 and is parsed directly with JsonConvert
            // rather than JsonHelper.GetDataJson, with no try block. Malformed JSON therefore
            // throws to the caller, while valid JSON that is not an object returns null.
            string post = gaHmz6A1q3.SendPostRequest1(url, param);
            return JsonConvert.DeserializeObject(post) as JObject;
        }
        #endregion
    }
}
