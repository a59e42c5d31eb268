/*
 * Handles actions sent from the embedded web page for chat sessions, such as resending a message,
 * accepting, transferring, closing or refusing. Most handlers rebuild a session cache key from a
 * prefix, the visitor id and an extension, load the cached session, and show a notice in the
 * page's "check_notic" element when it is missing. They then hand the work to the form's UI thread
 * through Invoke and call the matching Interop method. The transfer accept and reject handlers
 * take a JSON array instead, and several handlers log exceptions rather than letting them escape
 * to the page.
 */
using ChromeUI;
using ICSharpCode.SharpZipLib.Zip;
using Net.HtmlUI;
using Net.HtmlUI.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Security.Cryptography;
using System.Web;
using System.Windows.Forms;
using WCClient.Code;
using WCClient.Code.Helper;
using WCClient.Code.Models;
using WCClient.Code.WebAPI;
using WCClient.Control;
using WCClient.Properties;
using ThoughtWorks.QRCode.Codec;

namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {
        /// <summary>
        /// Builds the page address as "GroupNum-VisitorId" (group "12" and visitor "abc" give
        /// "12-abc"). It shows that session's page before asking GetApi to send the message, and
        /// both steps run on the UI thread.
        /// </summary>
        private void SendChatMsg(SessionItem session, MessageItem msg, bool issync = false)
        {
            Invoke(new System.Action(() =>
            {
                var url = session.GroupNum + "-" + session.VisitorId;
                InteropShow(session, url, session.GroupNum);
                GetApi.SendChatMsg(session, msg);
            }));
        }

        #region 给web页面调用的方法

        /// <summary>
        /// Re-pushes a message the page reports, using the message cached under its client message
        /// id. If no message is cached under that id, the method does nothing.
        /// </summary>
        public void RePushMsg(JObject data)
        {
            if (data == null)
            {
                return;
            }
            var clientmsgid = (string)data["clientmsg"]["clientmsgid"];
            // The message cache uses its own prefix, so a message id and a visitor id that are
            // equal still map to different keys.
            var cachekey = string.Format("{0}{1}{2}", CommonConst.MessageCachePrefix, clientmsgid, CommonConst.Extension);
            var msg = MessageCacheManager.GetCacheModel<MessageItem>(cachekey, "");
            if (msg != null)
            {
                var visitorid = (string)data["visitorid"];
                // The session is looked up by the top-level "visitorid", not by any field of the
                // cached message.
                var cachekey1 = string.Format("{0}{1}{2}", CommonConst.SessionCachePrefix, visitorid, CommonConst.Extension);
                var session = SessionCacheManager.GetCacheModel<SessionItem>(cachekey1, "");

                if (session == null)
                {
                    ServerManager.ShowMessage(WebBrowser.Document.GetElementById("check_notic"), "check_result", "当前会话不存在！");
                    return;
                }
                // Type 2 is not resent. Only the page element tied to the file path gets the
                // visitor id attached.
                if (msg.ClientMsg.MsgType == 2)
                {
                    Invoke(new System.Action(() =>
                    {
                        // If the payload has no "data" object, there is no file path to build the
                        // element id from, so nothing is changed.
                        if (data["clientmsg"]["data"] == null)
                        {
                            return;
                        }
                        var filePath = (string)data["clientmsg"]["data"]["filepath"];
                        // The element id is "photoRecall_" followed by the raw file path, so the
                        // page must have created an element with exactly that id.
                        WebBrowser.Document.GetElementById("photoRecall_" + filePath).SetAttribute("visitorid", visitorid);
                    }));
                    return;
                }
                // Type 3 goes back through SendChatMsg, which reopens the session page and sends
                // the message again. Any other type is ignored.
                if (msg.ClientMsg.MsgType == 3)
                {
                    SendChatMsg(session, msg, true);
                }
            }
        }
        /// <summary>
        /// Does no cache lookup of its own. The caller supplies the session, and the content is
        /// passed unchanged to InteropSendMaterialMsg on the UI thread.
        /// </summary>
        public void SendMaterialMsg(string content, int contenttype, SessionItem session, string appdata)
        {
            Invoke(new System.Action(() =>
            {
                InteropSendMaterialMsg(content, contenttype, session, appdata);
            }));
        }
        /// <summary>
        /// Accepts a waiting session for the given visitor once it is found in the session cache.
        /// </summary>
        public void AcceptChat(string visitorid)
        {
            var cachekey = string.Format("{0}{1}{2}", CommonConst.SessionCachePrefix, visitorid, CommonConst.Extension);
            var session = SessionCacheManager.GetCacheModel<SessionItem>(cachekey, "");

            if (session == null)
            {
                ServerManager.ShowMessage(WebBrowser.Document.GetElementById("check_notic"), "check_result", "当前会话不存在！");
                return;
            }
            Invoke(new System.Action(() =>
            {
                InteropAcceptSession(session);
            }));
        }

        /// <summary>
        /// 转接会话 
        /// </summary>
        /// <param name="visitorid">访客id</param>
        /// <param name="targetoperatorid">转接到</param>
        public void TransferChat(string visitorid, long targetoperatorid, string remark)
        {
            var cachekey = string.Format("{0}{1}{2}", CommonConst.SessionCachePrefix, visitorid, CommonConst.Extension);
            var session = SessionCacheManager.GetCacheModel<SessionItem>(cachekey, "");
            if (session == null)
            {
                ServerManager.ShowMessage(WebBrowser.Document.GetElementById("check_notic"), "check_result", "当前会话不存在！");
                return;
            }
            // An operator id of 0 means no target was chosen, so the call returns without any
            // notice. This check comes after the session lookup, so a missing session is still
            // reported.
            if (targetoperatorid == 0)
            {
                return;
            }
            Invoke(new System.Action(() =>
            {
                // The session page is shown first, with the nickname as its address, and only then
                // is the transfer started in the same UI-thread call.
                InteropShow(session, session.NickName, session.GroupNum);
                InteropTransferSession(session, targetoperatorid, remark);

            }));
        }
        /// <summary>
        /// 外部转接
        /// </summary>
        /// <param name="visitorid"></param>
        /// <param name="targetoperatorid"></param>
        /// <param name="remark"></param>
        /// <param name="targeturl"></param>
        public void TransferOut(string visitorid, long targetoperatorid, string remark, string targeturl, long targetaccountid)
        {
            var cachekey = string.Format("{0}{1}{2}", CommonConst.SessionCachePrefix, visitorid, CommonConst.Extension);
            var session = SessionCacheManager.GetCacheModel<SessionItem>(cachekey, "");
            if (session == null)
            {
                ServerManager.ShowMessage(WebBrowser.Document.GetElementById("check_notic"), "check_result", "当前会话不存在！");
                return;
            }
            Invoke(new System.Action(() =>
            {
                InteropTransferOut(session, targeturl, remark, targetoperatorid, targetaccountid);
            }));
        }
        /// <summary>
        /// 接收转接消息
        /// </summary>
        /// <param name="sessionids"></param>
        public void AcceptTransferChat(string sessionids)
        {
            try
            {
                // An empty or null id list returns before any parsing.
                if (string.IsNullOrEmpty(sessionids))
                {
                    return;
                }
                // Parsing happens inside the Invoke delegate. Control.Invoke rethrows exceptions
                // from the delegate on the calling thread, so malformed JSON reaches the catch
                // block and is logged.
                Invoke(new System.Action(() =>
                {
                    // The text must be a JSON array of objects, for example "[{...},{...}]", to
                    // parse into the list.
                    var items = JsonHelper.ParseJSON<List<JObject>>(sessionids);
                    InteropAcceptTransferSession(items);
                }));

            }
            catch (Exception ex)
            {

                NLogHelper.GetWriteLog().Error(string.Format("{0}转接操作失败", sessionids), ex);
            }
        }
        /// <summary>
        /// 拒绝转接消息
        /// </summary>
        /// <param name="sessionids"></param>
        public void RejectTransferChat(string sessionids)
        {
            try
            {
                // Mirrors AcceptTransferChat: skips empty input, parses the same JSON array shape
                // on the UI thread, and logs failures.
                if (string.IsNullOrEmpty(sessionids))
                {
                    return;
                }
                Invoke(new System.Action(() =>
                {
                    var items = JsonHelper.ParseJSON<List<JObject>>(sessionids);
                    InteropRejectTransferSession(items);
                }));
            }
            catch (Exception ex)
            {

                NLogHelper.GetWriteLog().Error(string.Format("{0}转接操作失败", sessionids), ex);
            }
        }
        /// <summary>
        /// 关闭会话
        /// </summary>
        /// <param name="visitorid"></param>
        public void CloseChat(string visitorid)
        {
            try
            {
                var cachekey = string.Format("{0}{1}{2}", CommonConst.SessionCachePrefix, visitorid, CommonConst.Extension);
                var session = SessionCacheManager.GetCacheModel<SessionItem>(cachekey, "");
                if (session == null)
                {
                    ServerManager.ShowMessage(WebBrowser.Document.GetElementById("check_notic"), "check_result", "当前会话不存在！");
                    return;
                }
                // Status 4 is the suspended or offline state. The page is pointed to the offline
                // list and the session is not closed.
                if (session.SessionStatus == 4)
                {
                    Invoke(new System.Action(() =>
                    {
                        ServerManager.ShowMessage(WebBrowser.Document.GetElementById("check_notic"), "check_result", "查看离线聊天列表！");
                    }));
                    return;
                }
                // Status 1 marks an invitation, which has to expire on its own, so closing it from
                // here is refused.
                if (session.SessionStatus == 1)
                {
                    Invoke(new System.Action(() =>
                    {
                        ServerManager.ShowMessage(WebBrowser.Document.GetElementById("check_notic"), "check_result", "邀请会话需自动失效，不允许用户直接关闭！");
                    }));
                    return;
                }
                // The full session is written to the log before closing, which records its state
                // as it was before InteropCloseSession ran.
                LogHelper.WriteLogString(Newtonsoft.Json.JsonConvert.SerializeObject(session));
                InteropCloseSession(session);
                // Resets the session's unread tip count to 0 in the cache, so a closed session
                // stops showing pending messages.
                SessionCacheManager.UpdateCacheModel<SessionItem>(new Dictionary<string, Object> {
                    {"TipMsgCount",0}
                }, string.Format("{0}{1}{2}", CommonConst.SessionCachePrefix, session.VisitorId, CommonConst.Extension));

                // CurrentSelected is compared as a string with the visitor id. If this session is
                // the one open, the notice appears in the page; otherwise it goes out as a system
                // notice.
                if (session.VisitorId == AppGlobal.CurrentSelected.ToString())
                {
                    Invoke(new System.Action(() =>
                    {
                        // The wording uses "suspended" when SessionStatus is 4 at this point and
                        // "closed" otherwise.
                        ServerManager.ShowMessage(WebBrowser.Document.GetElementById("check_notic"), "check_result", $"访客{session.NickName}已{(session.SessionStatus == 4 ? "挂起" : "关闭")}当前会话！");
                    }));
                }
                else
                {
                    GetApi.PushSystemNotice($"访客{session.NickName}已{(session.SessionStatus == 4 ? "挂起" : "关闭")}当前会话！");
                }
            }
            catch (Exception ex)
            {
                NLogHelper.GetWriteLog().Error(string.Format("{0}操作关闭会话出错", visitorid), ex);
            }
        }
        /// <summary>
        /// 拒绝会话
        /// </summary>
        /// <param name="visitorid"></param>
        public void RefuseChat(string visitorid)
        {
            try
            {
                var cachekey = string.Format("{0}{1}{2}", CommonConst.SessionCachePrefix, visitorid, CommonConst.Extension);
                var session = SessionCacheManager.GetCacheModel<SessionItem>(cachekey, "");
                if (session == null)
                {
                    ServerManager.ShowMessage(WebBrowser.Document.GetElementById("check_notic"), "check_result", "当前会话不存在！");
                    return;
                }
                // Status 2 means the session is already refused, so the page is told and the
                // method returns.
                if (session.SessionStatus == 2)
                {
                    Invoke(new System.Action(() =>
                    {
                        ServerManager.ShowMessage(WebBrowser.Document.GetElementById("check_notic"), "check_result", "当前会话已被拒绝！");
                    }));
                    return;
                }
            }
            catch (Exception ex)
            {
                NLogHelper.GetWriteLog().Error(string.Format("{0}操作拒绝会话出错", visitorid), ex);
            }
        }

        #endregion
    }
}
