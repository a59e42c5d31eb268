/*
 * Keeps a visitor's session record in step with the server and with the chat pages in the embedded
 * browser. CheckMessageSeriNumber asks the server for the last message SN, writes it into the
 * cached session, then switches to the UI thread to run CheckNewMessageOnVisitor. That method
 * reloads the session from the cache and pushes it as JSON into the browser frames. UpdateSessions
 * posts session ids the same way, but its UI callback acts on neither outcome. Both request
 * methods skip UI work once the form is disposed or has no window handle.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Net.HtmlUI;
using Newtonsoft.Json.Linq;
using System.Web;
using WCClient.Code;
using WCClient.Controls;
using Microsoft.VisualBasic;
using WCClient.Code.Common;
using WCClient.Code.Cache;
using WindowsMedia.MCI;
using Newtonsoft.Json;
using ChatManagementSystem;
using Microsoft.Win32;
using System.Timers;
using WCClient.Code.DBCache;
using WCClient.Code.Pattern;
using WCClient.Code.Models;
using WCClient.Code.Core;

namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {
        #region 检查访客新增信息

        /// <summary>
        /// 检查访客新增信息（通过VisitorId）
        /// </summary>
        private void CheckNewMessageOnVisitor(SessionItem session, string visitorid, bool success)
        {
            // The passed-in session is replaced by the cached copy keyed by MAP_SESSION plus the
            // visitor id, so an SN just written by CheckMessageSeriNumber is what the pages
            // receive.
            session = SessionCacheManager.GetCacheModel<SessionItem>(DBCacheManager.MAP_SESSION + visitorid + "", "");

            //刷新访客信息列表
            this.Chromium.Browser.GetFrame("cta").ExecuteJavaScript("Chat.UI.RefreshVisitartInfoList(" + JsonConvert.ToString(JsonConvert.SerializeObject(session, Formatting.None), '\'') + ");");

            // Only the visitor currently selected in the UI also gets its open chat view
            // refreshed; the comparison is case-sensitive.
            if (string.Compare(session.visitorid, CheckData.Check_String(AppGlobal.CurrentSelected)) == 0)
            {
                // JsonConvert.ToString with a single quote turns the serialized session into an
                // escaped, single-quoted JavaScript string literal, so the page function receives
                // text rather than an object literal.
                this.Chromium.Browser.GetFrame("chat").ExecuteJavaScript("Chat.UI.RefreshCurrentSession(" + JsonConvert.ToString(JsonConvert.SerializeObject(session, Formatting.None), '\'') + ");");
            }

            // The lists are refreshed from the cache even when the request failed; the tip is
            // shown in addition.
            if (!success)
            {
                this.ExecuteJavascript("Chat.UI.ShowTips('" + TipMessages.GetRequestFailed() + "')");
            }
        }

        private void SetRecentChatEnd(SessionItem session)
        {
            SynchCommonData.SetRecentChatEnd(session.visitorid.ToString());
        }
        #endregion

        #region 提交会话信息

        private void UpdateSessions(string sessionids)
        {
            Dictionary<string, string> param = new Dictionary<string, string>();

            param.Add("sessionids", sessionids);

            // The tick count makes every request URL different.
            string url = Config.ServerURL + "/Chat/Service?accountId=" + Config.AccountID + "&r=" + DateTime.Now.Ticks;

            string cData = RequestCommon.HttpGetData(url, "UpdateSessions", param);

            bool success = false;
            Newtonsoft.Json.Linq.JObject jObj = null;
            bool err = true;

            // The do/while(false) lets each check break to the shared code after the loop; success
            // stays false unless every check passes.
            do
            {
                //发生异常，继续执行
                if (string.Compare("error", cData) == 0)
                {
                    break;
                }

                jObj = JsonConvert.DeserializeObject(cData) as JObject;

                err = CheckData.Check_Bool(jObj["IsError"]);

                if (err)
                {
                    break;
                }

                success = true;
            } while (false);

            // BeginInvoke needs a created window handle, so a closed or not yet shown form gets no
            // UI callback.
            if (this.IsDisposed || this.IsHandleCreated == false)
            {
                return;
            }

            this.BeginInvoke(new Action(delegate()
            {
                if (!success)
                {
                }
            }));
        }
        #endregion

        #region 检查消息序号

        private void CheckMessageSeriNumber(SessionItem session, string visitorid)
        {
            Dictionary<string, string> param = new Dictionary<string, string>();

            param.Add("sessionid", session.sessionid.ToString());
            param.Add("visitorid", session.visitorid.ToString());

            string url = Config.ServerURL + "/Chat/Service?accountId=" + Config.AccountID + "&r=" + DateTime.Now.Ticks;

            string cData = RequestCommon.HttpGetData(url, "GetLastMessageSN", param);

            bool success = false;
            Newtonsoft.Json.Linq.JObject jObj = null;
            string cMessage = string.Empty;
            bool err = true;

            do
            {
                //发生异常，继续执行
                if (string.Compare("error", cData) == 0)
                {
                    break;
                }

                jObj = JsonConvert.DeserializeObject(cData) as JObject;

                err = CheckData.Check_Bool(jObj["IsError"]);

                if (err)
                {
                    cMessage = CheckData.Check_String(jObj["Message"]);

                    // Only a non-empty server message is shown to the user; the request is still
                    // treated as failed either way.
                    if (string.Compare("", cMessage) != 0)
                    {
                        ShowSessionError(session.sessionid, cMessage);
                    }
                    break;
                }

                // Success is set before the SN check, so a reply without an SN still counts as
                // success but leaves the cache unchanged.
                success = true;

                if (jObj["SN"] == null)
                {
                    break;
                }

                // Only the sN field of the cached session is overwritten; its other fields keep
                // their values.
                SessionCacheManager.UpdateCacheModel<SessionItem>(new Dictionary<string, object>() { { "sN", CheckData.Check_Int(jObj["SN"]) } },
                                                    DBCacheManager.MAP_SESSION + visitorid + "");
            } while (false);

            if (this.IsDisposed || this.IsHandleCreated == false)
            {
                return;
            }

            //更新页面的缓存
            this.BeginInvoke(new Action(delegate()
            {
                // This runs on the UI thread because it drives the browser frames.
                CheckNewMessageOnVisitor(session, visitorid, success);
            }));
        }
        #endregion
    }
}
