/*
 * Three handlers tell the server's visitor_session page about changes to a visitor's session, then
 * hand follow-up work back to the UI thread. Each builds the same URL from Config.ServerURL and
 * Config.AccountID and puts its form fields in a dictionary. It sends them through
 * RequestCommon.HttpGetData with its own action string. A non-empty reply is parsed as a JSON
 * object and its issuccess field is read. Follow-up work is posted with BeginInvoke only while the
 * form has a live handle, and any exception is caught and logged rather than rethrown, including
 * one from a reply that is not a JSON object.
 */
using Chromium.Event;
using System;
using System.Collections.Generic;
using System.Resources;
using System.Windows.Forms;
using WCClient.Code;
using WCClient.Code.WebSocket;
using Newtonsoft.Json;
using WCClient.Code.Models;
using WCClient.Code.WebBrowser;
using WCClient.Code.Forms;
using WCClient.Code.Common;
using Newtonsoft.Json.Linq;
using Net.HtmlUI;

namespace WCClient.Forms
{
    /// <summary>
    /// 主窗口
    /// </summary>
    public partial class frmMain : Formium
    {

        #region 客户端TEST

        #region 通知访问者接听
        /// <summary>
        /// 通知访问者接受会话
        /// </summary>
        /// <param name="session">会话</param>
        /// <param name="remark">备注</param>
        /// <param name="targetoperatorid">目标客服编号</param>
        /// <param name="visitorid">访问者编号</param>
        private void Tell_VisitorAccept(SessionItem session, string remark, int targetoperatorid, string visitorid)
        {
            // OnVisitorAccepted is queued whether the reply was empty or issuccess was false; only
            // an exception thrown earlier in this block skips it.
            try
            {
                // The temp parameter takes the current tick count, so each call produces a
                // different URL.
                string url = Config.ServerURL + "/service/visitor_session.aspx?v=51p78&accountid=" + Config.AccountID + "&temp=" + DateTime.Now.Ticks;
                Dictionary<string, string> send = new Dictionary<string, string>();
                send.Add("sessionid", session.sessionid.ToString());
                send.Add("visitorid", visitorid);
                send.Add("targetoperatorid", targetoperatorid.ToString());
                send.Add("remark", remark);

                string result = RequestCommon.HttpGetData(url, "t_c_c_a_a_2_v", send);

                if (!string.IsNullOrEmpty(result))
                {
                    var jtoken = JsonConvert.DeserializeObject(result) as JObject;
                    // The value from Check_Bool is not kept, so the reply's content does not
                    // change what happens next.
                    CheckData.Check_Bool(jtoken["issuccess"]);
                }
                // BeginInvoke needs a created window handle, so this check skips the callback once
                // the form is closed or not yet shown.
                if (this.IsHandleCreated && !this.IsDisposed)
                {
                    this.BeginInvoke(new Action(OnVisitorAccepted));
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("通知访问者接受会话发生异常:" + ex);
            }
        }
        #endregion

        #region 通知访问者跳转接听
        /// <summary>
        /// 通知访问者跳转接听
        /// </summary>
        /// <param name="remark">备注</param>
        /// <param name="targetoperatorid">目的客服编号</param>
        /// <param name="targetaccountid">目的账户编号</param>
        /// <param name="targeturl">跳转地址</param>
        /// <param name="visitorid">访问者编号</param>
        private void Tell_VisitorBalanceAccept(string remark, int targetoperatorid, int targetaccountid, string targeturl, string visitorid)
        {
            try
            {
                // This uses the same URL as the acceptance call, but the body has no sessionid and
                // adds targeturl and targetaccountid, which point the visitor at another account.
                string url = Config.ServerURL + "/service/visitor_session.aspx?v=51p78&accountid=" + Config.AccountID + "&temp=" + DateTime.Now.Ticks;
                Dictionary<string, string> send = new Dictionary<string, string>();
                send.Add("visitorid", visitorid);
                send.Add("targetoperatorid", targetoperatorid.ToString());
                send.Add("remark", remark);
                send.Add("targeturl", targeturl);
                send.Add("targetaccountid", targetaccountid.ToString());
                string result = RequestCommon.HttpGetData(url, "t_c_c_v_b_a_s", send);

                if (!string.IsNullOrEmpty(result))
                {
                    var jtoken = JsonConvert.DeserializeObject(result) as JObject;
                    CheckData.Check_Bool(jtoken["issuccess"]);
                }
                if (this.IsHandleCreated && !this.IsDisposed)
                {
                    // As with acceptance, OnVisitorBalanceAccepted is queued regardless of
                    // issuccess.
                    this.BeginInvoke(new Action(OnVisitorBalanceAccepted));
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("通知访问者跳转接听发生异常:" + ex);
            }
        }
        #endregion

        #region 通知访问者被释放
        /// <summary>
        /// 通知访问者被释放
        /// </summary>
        /// <param name="session">会话</param>
        private void Tell_VisitorRelease(SessionItem session)
        {
            try
            {
                // The visitor id is read before the request because the UI callback later replaces
                // session and still needs this id to build the cache key.
                string visitorid = CheckData.Check_String(session.visitorid);
                string url = Config.ServerURL + "/service/visitor_session.aspx?v=51p78&accountid=" + Config.AccountID + "&temp=" + DateTime.Now.Ticks;
                Dictionary<string, string> send = new Dictionary<string, string>();
                send.Add("sessionid", session.sessionid + "");
                send.Add("visitorid", session.visitorid);

                string result = RequestCommon.HttpGetData(url, "t_c_c_v_r", send);
                // Stays false for an empty reply, so the UI callback then returns without
                // refreshing anything.
                bool success = false;

                if (!string.IsNullOrEmpty(result))
                {
                    var jtoken = JsonConvert.DeserializeObject(result) as JObject;
                    bool state = !CheckData.Check_Bool(jtoken["issuccess"]);
                    if (state)
                    {
                        success = true;
                    }
                    else
                    {
                        // On the other branch, a non-empty msg from the reply is shown against
                        // this session.
                        string msg = CheckData.Check_String(jtoken["msg"]);
                        if (!string.IsNullOrEmpty(msg))
                        {
                            ShowSessionMessage(session.sessionid, msg);
                        }
                    }
                }
                if (this.IsHandleCreated && !this.IsDisposed)
                {
                    this.BeginInvoke(new Action(() =>
                    {
                        if (!success)
                            return;

                        // Reloads the session from SessionCacheManager under "SessionCurrent/"
                        // plus the visitor id, replacing the captured parameter. The reloaded
                        // session is then serialized to compact JSON and passed to
                        // updateCurrentSession in the browser's "main" frame.
                        session = SessionCacheManager.GetCacheModel<SessionItem>(SessionCacheManager.SessionKey.SessionCurrent.ToString() + "/" + visitorid + "", "");
                        this.Chromium.Browser.GetFrame("main").ExecuteJavaScript("updateCurrentSession(" + JsonConvert.SerializeObject(session, Formatting.None) + ")");
                    }));
                }
            }
            catch (Exception ex)
            {

                LogHelper.Log("通知访问者被释放发生异常:" + ex);
            }
        }
        #endregion

        #endregion
    }
}
