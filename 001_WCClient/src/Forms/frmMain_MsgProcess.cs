/*
 * Public actions for sending material, accepting a visitor and transferring a visitor. Each fills
 * a state object with the form and its arguments, then runs that object's Run on the thread pool
 * through BeginInvoke and returns at once. Accept and transfer first look up the cached session
 * and tell the UI when it is missing; send takes the session as given.
 */
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.DirectX.DirectSound;
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Management;
using System.Windows.Forms;
using WCClient.Code;
using WCClient.Code.Models;

namespace WCClient.Forms
{
    /// <summary>
    /// 主窗口
    /// </summary>
    public partial class frmMain : Formium
    {
        #region 通知事件

        /// <summary>
        /// 主动发送消息
        /// </summary>
        /// <param name="content"></param>
        /// <param name="contenttype"></param>
        /// <param name="session"></param>
        /// <param name="appdata"></param>
        public void SendMaterialMsg(string content, int contenttype, WCClient.Code.Models.SessionItem session, string appdata)
        {
            // No session lookup or null check happens here; the caller's session is passed on
            // unchanged.
            var state = new SendMaterialMsgState();
            state.form = this;
            state.content = content;
            state.session = session;
            state.contenttype = contenttype;
            state.appdata = appdata;
            new Action(state.Run).BeginInvoke(null, null);
        }

        /// <summary>
        /// 接入指定访客
        /// </summary>
        /// <param name="visitorid"></param>
        public void AcceptChat(string visitorid)
        {
            var state = new AcceptChatState();
            state.form = this;
            state.visitorid = visitorid;
            // Same session cache key as in RePushMsg: session prefix, visitor ID, then suffix.
            state.session = SessionCacheManager.GetCacheModel<SessionItem>(Constants.CachePrefix_SESSION + state.visitorid + Constants.CacheSuffix, "");

            if (state.session == null)
            {
                // A missing session is reported to the page, and no background work starts.
                UI.ExecuteJavascriptScheme(Constants.Script_NoSession_Begin + ToScriptValue(state.visitorid) + Constants.Script_NoSession_End);
                return;
            }

            new Action(state.Run).BeginInvoke(null, null);
        }

        /// <summary>
        /// 转接指定访客到目标客服
        /// </summary>
        /// <param name="visitorid">访客ID</param>
        /// <param name="targetoperatorid">目标客服ID</param>
        /// <param name="remark">备注</param>
        public void TransferChat(string visitorid, long targetoperatorid, string remark)
        {
            var state = new TransferChatState();
            state.form = this;
            state.visitorid = visitorid;
            state.targetoperatorid = targetoperatorid;
            state.remark = remark;
            // The session is resolved here on the calling thread, before the background run.
            state.session = SessionCacheManager.GetCacheModel<SessionItem>(Constants.CachePrefix_SESSION + state.visitorid + Constants.CacheSuffix, "");

            if (state.session == null)
            {
                UI.ExecuteJavascriptScheme(Constants.Script_NoSession_Begin + ToScriptValue(state.visitorid) + Constants.Script_NoSession_End);
                return;
            }

            // The session check comes first, so a missing session is still reported when the
            // target is 0, while target 0 alone returns silently.
            if (state.targetoperatorid == 0)
            {
                return;
            }

            // Queued without a callback, so the caller doesn't wait for the transfer to finish.
            new Action(state.Run).BeginInvoke(null, null);
        }
        #endregion
    }
}
