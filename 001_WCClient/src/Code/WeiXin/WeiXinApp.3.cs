/*
 * Sends account-level and friend-level changes for a WeChat session to the server gateway and
 * reports each outcome as a bool. Every server call builds an HttpHelper with Action, SiteID,
 * OperatorID and SessionID handles, posts to ServerURL + "/gateway.do", parses the JSON reply and
 * treats Body.Head.Code equal to "000000" as success. Failures are logged and turned into false
 * rather than thrown. Friend verification and remark changes first look up the chat context and
 * chat service held for the account in WeChat.Instance.tmpChatContext, so those must already exist
 * for the uin.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using WCClient;
using WCClient.Code.WeiXin.Models;
using WCClientNew.Code.WeiXin;
using WCClient.FrmUI;
using WCClient.Code.Global;
using WCClient.Code.Database.DAO;
using WCClient.Code.WeiXin.Services;
using WCClient.Code.Database;
using WCClient.Code.Common;
using WCClient.Code.WeiXin.PageFrame;
namespace WCClient.Code.WeiXin
{
    public partial class WeiXinApp
    {
        /// <summary>
        /// Returns true only when the reply parses to a JSON object whose Body.Head.Code is
        /// "000000". A reply without the Body, Head or Code keys throws while being indexed and is
        /// logged by the catch below.
        /// </summary>
        public bool WXLogout(string uin)
        {
            bool logout = false;
            try
            {
                HttpHelper http = new HttpHelper();
                http.SetHandle("Action", "Cross.WXLoginState");
                http.SetHandle("SiteID", SiteID);
                http.SetHandle("OperatorID", OperatorID);
                http.SetHandle("SessionID", SessionID);
                http.SetHandle("Uin", uin);
                string sRet = http.Post(ServerURL + "/gateway.do");
                // Transport errors recorded by HttpHelper are logged here, and the reply is then
                // never parsed.
                if (http.HasError)
                {
                    Log.Instance.Error("Logout - Exception: {0}", http.ErrorMessage);
                }
                else
                {
                    JObject o = JsonManager.Instance.DeserializeObject(sRet) as JObject;
                    bool bSuccess = o != null;
                    if (bSuccess)
                    {
                        if (o["Body"]["Head"]["Code"].ToString() == "000000")
                        {
                            logout = true;
                        }
                        else
                        {
                            Log.Instance.Error("Logout - Result from Server: {0}", sRet);
                        }
                    }
                    else
                    {
                        Log.Instance.Error("Logout - Failed to get response from Server");
                    }
                }
            }
            catch (Exception err)
            {
                Log.Instance.Error("Logout - Exception: {0}", err.ToString());
            }
            return logout;
        }
        /// <summary>
        /// Posts the uin and new name as compact JSON in the Content handle, shaped like
        /// {"Uin":"...","SignName":"..."}.
        /// </summary>
        public bool ModifyWXName(string uin, string cname)
        {
            bool modify = false;
            try
            {
                HttpHelper http = null;
                string sRet = "";
                JObject o = null;
                bool bSuccess = false;
                http = new HttpHelper();
                http.Mode = HttpHelper.RetMode.String;
                http.UseBase64 = false;
                http.KeepAlive = true;
                http.SetHandle("Action", "Cross.ModifyWXName");
                http.SetHandle("SiteID", SiteID);
                http.SetHandle("OperatorID", OperatorID);
                http.SetHandle("SessionID", SessionID);
                JObject obj = new JObject();
                obj["Uin"] = uin;
                obj["SignName"] = cname;
                http.SetHandle("Content", obj.ToString(Formatting.None));
                sRet = http.Post(ServerURL + "/gateway.do");
                // A null or empty reply returns false without a log entry, unlike the parse or
                // code failure below.
                if (string.IsNullOrEmpty(sRet))
                {
                    return modify;
                }
                o = JsonManager.Instance.DeserializeObject(sRet) as JObject;
                bSuccess = o != null;
                // The && short-circuits, so a null parse result is never indexed; a null result
                // and a non-success code both reach the same log line.
                if (bSuccess && o["Body"]["Head"]["Code"].ToString() == "000000")
                {
                    modify = true;
                }
                else
                {
                    Log.Instance.Error("ModifyName - Failed: {0}", sRet);
                }
            }
            catch (Exception err)
            {
                Log.Instance.Error("ModifyName - Exception: {0}", err.ToString());
            }
            return modify;
        }

        #region 校验朋友(关键步骤)
        /// <summary>
        /// 校验朋友(关键步骤)
        /// </summary>
        /// <param name="uin">微信UIN</param>
        /// <param name="friend">选择好友</param>
        /// <param name="rusername"></param>
        /// <param name="msgid"></param>
        /// <param name="rticket"></param>
        /// <returns></returns>
        public bool VerifyUser(string uin, WCClient.Code.WeiXin.Models.WXUser friend, string rusername, string msgid, string rticket)
        {
            // The checks run in order, and any failure returns false before the chat service is
            // asked to verify anything.
            var chatContext = WeChat.Instance.tmpChatContext.GetChatContext(uin);
            if (chatContext == null)
            {
                return false;
            }
            var chatService = WeChat.Instance.tmpChatContext.GetChatService(uin);
            if (chatService == null)
            {
                return false;
            }
            // A user already known to the context under rusername is rejected, so an existing
            // contact is not verified again.
            if (chatContext.GetUser(rusername) != null)
            {
                return false;
            }
            // The message is only touched after the chat service accepts the ticket.
            bool bVerify = chatService.Verify(rusername, rticket);
            if (!bVerify)
            {
                return false;
            }
            WXMsg msg = WeChat.Instance.msgContext.GetMsg(friend, msgid);
            // Only a message of type 37 has its content replaced. A missing message or any other
            // type is left as it is, and the method still returns true.
            if (msg != null && msg.MsgType == 37)
            {
                msg.Content = "Verified";
            }
            return true;
        }
        #endregion

        #region 修改微信备注姓名
        /// <summary>
        /// 修改微信备注姓名
        /// </summary>
        /// <param name="selUser">选择好友</param>
        /// <param name="remarkname">备注姓名</param>
        /// <param name="remark">备注信息</param>
        /// <returns></returns>
        public bool ModifyWXFriendRemarkName(WCClient.Code.WeiXin.Models.WXUser selUser,string remarkname,string remark)
        {
            bool modify = false;
            try
            {
                // HasModify, NewRemarkName and Remark are always sent. When HasModify is 0, the
                // whole stored profile is added as well, with Mark sent empty. Any other value
                // sends only these three fields.
                JObject modifyFriends = new JObject();
                modifyFriends["HasModify"] = selUser.HasModify;
                modifyFriends["NewRemarkName"] = remarkname;
                modifyFriends["Remark"] = remark;
                if (selUser.HasModify == 0)
                {
                    modifyFriends["Owner"] = selUser.Owner;
                    modifyFriends["NickName"] = selUser.NickName;
                    modifyFriends["PyQuanPin"] = selUser.PyQuanPin;
                    modifyFriends["RemarkName"] = selUser.RemarkName;
                    modifyFriends["RemarkPYQuanPin"] = selUser.RemarkPYQuanPin;
                    modifyFriends["HeadImgUrl"] = selUser.HeadImgUrl;
                    modifyFriends["Signature"] = selUser.Signature;
                    modifyFriends["WeiXinHao"] = selUser.WeiXinHao;
                    modifyFriends["Country"] = selUser.Country;
                    modifyFriends["Alias"] = selUser.Alias;
                    modifyFriends["Mark"] = "";
                    modifyFriends["City"] = selUser.City;
                    modifyFriends["VerifyFlag"] = selUser.VerifyFlag;
                    modifyFriends["Province"] = selUser.Province;
                    modifyFriends["DsiplayName"] = selUser.DsiplayName;
                    modifyFriends["ContactFlag"] = selUser.ContactFlag;
                }

                // The service is looked up by the friend's Owner. If it is null, the call below
                // throws, the catch logs it, and the method returns false.
                ChatService service = WeChat.Instance.tmpChatContext.GetChatService(selUser.Owner);
                // The local remark update runs before the server call. If SetModifyFriends returns
                // false, the method returns false without posting. This method does not undo the
                // local change if the post below fails.
                bool hassave = !service.SetModifyFriends(selUser.UserName, remarkname);
                if (hassave)
                {
                    return modify;
                }

                #region 调用接口修改微信好友备注姓名
                HttpHelper http = null;
                http = new HttpHelper();
                http.Mode = HttpHelper.RetMode.String;
                http.UseBase64 = false;
                http.KeepAlive = true;
                http.SetHandle("Action", "Cross.ModifyRemarkName");
                http.SetHandle("SiteID", SiteID);
                http.SetHandle("OperatorID", OperatorID);
                http.SetHandle("SessionID", SessionID);
                http.SetHandle("Content", modifyFriends.ToString(Formatting.None));
                // This reply is not checked for emptiness or HasError. Only a parsed object with
                // code "000000" yields true. A null parse result or any other code returns false
                // without its own log entry.
                string sRet = http.Post(ServerURL + "/gateway.do");
                JObject jres = JsonManager.Instance.DeserializeObject(sRet) as JObject;
                bool bSuccess = jres != null;
                if (bSuccess)
                {
                    if (jres["Body"]["Head"]["Code"].ToString() == "000000")
                    {
                        modify = true;
                    }

                }
                #endregion
            }
            catch (Exception err)
            {
                // Exceptions from the lookup, the local update, the post or the reply indexing all
                // end here, leaving modify false.
                Log.Instance.Error("ModifyFriendRemarkName() Exception:{0}", err.ToString());
            }
            return modify;
        }

        #endregion
    }
}
