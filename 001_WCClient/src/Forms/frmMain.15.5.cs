/*
 * Runs three server calls on background threads: a one-to-many group send and two group-member
 * checks, one by session and one by link. Each method fills a string dictionary with its
 * parameters, builds an API URL from the configured server and account, and passes both to
 * RequestCommon.HttpGetData with an action name. A non-empty reply is parsed as JSON, and its
 * "error" field is read through CheckData.Check_Bool. The worker then hands control back to the
 * form's UI thread with BeginInvoke, unless the form has no window handle or has been disposed.
 */
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Threading;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Models;

namespace WCClient.Forms
{
   
    public partial class frmMain : Formium
    {
        #region  群发
        /// <summary>
        /// 一对多群发
        /// </summary>
        /// <param name="sessionids"></param>
        /// <param name="username"></param>
        private void GroupSend(string sessionids, string username)
        {
            // The HTTP request runs on its own thread so the form stays responsive, and
            // IsBackground stops the thread from keeping the process alive once the app exits.
            new Thread(() =>
            {
                // An exception anywhere in the worker, including JSON parsing, is only logged, and
                // no UI callback runs for that call.
                try
                {
                Dictionary<string, string> dicMsg = new Dictionary<string, string>();
                dicMsg.Add("sessionids", sessionids);
                // The key parameter is the current DateTime tick count, so every request URL
                // carries a different value.
                string url = Config.ServerURL + "/wchats/api?account=" + Config.AccountID + "&key=" + DateTime.Now.Ticks;
                string retStr = Code.RequestCommon.HttpGetData(url, "sendmsg", dicMsg);
                bool success = false;
                JObject jData = null;
                // An empty reply skips parsing, which leaves success false and jData null.
                if (string.Compare("", retStr) != 0)
                {
                    jData = JsonConvert.DeserializeObject(retStr) as JObject;
                    // The send counts as successful only when Check_Bool reads the "error" field
                    // as false.
                    if (!CheckData.Check_Bool(jData["error"]))
                        success = true;
                }
                // BeginInvoke needs a live window handle, so the worker returns quietly if the
                // form was never shown or has since closed.
                if (!this.IsHandleCreated || this.IsDisposed)
                    return;
                // BeginInvoke queues the delegate on the UI thread and returns at once, so the
                // worker thread ends without waiting for it.
                this.BeginInvoke(new Action(() =>
                {
                    // Because success is tested first, jData is only dereferenced when a reply was
                    // actually parsed.
                    if (success && (jData["data"] as JObject).Count > 0)
                    {
                    }
                }));
                }
                catch (Exception ex) { LogHelper.Log("GroupSend error:" + ex.ToString()); }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// 检测群成员
        /// </summary>
        /// <param name="session"></param>
        /// <param name="visitorid"></param>
        /// <param name="targetoperatorid"></param>
        /// <param name="remark"></param>
        private void GetQunMember(SessionItem session, string visitorid, long targetoperatorid, string remark)
        {
            new Thread(() =>
            {
                try
                {
                    System.Collections.Generic.Dictionary<string, string> dic = new System.Collections.Generic.Dictionary<string, string>();
                    // A null session throws here, inside the try, so the error is logged and no
                    // request is sent.
                    dic.Add("sessionid", session.sessionid.ToString());
                    dic.Add("visitorid", visitorid);
                    dic.Add("targetOperatorId", targetoperatorid.ToString());
                    dic.Add("remark", remark);
                    string url = Config.ServerURL + "/wchats/api?account=" + Config.AccountID + "&key=" + DateTime.Now.Ticks;
                    // The same API URL is used with the "getqunmember" action, and the session id,
                    // visitor, target operator and remark are sent as parameters.
                    var retStr = Code.RequestCommon.HttpGetData(url, "getqunmember", dic);
                    var writeText = false;
                    JObject ret = null;
                    if (string.Compare("", retStr) != 0)
                    {
                        ret = JsonConvert.DeserializeObject(retStr) as JObject;
                        if (CheckData.Check_Bool(ret["error"]) == false)
                            writeText = true;
                    }
                    if (!this.IsHandleCreated || this.IsDisposed)
                        return;
                    // OnQunMemberChecked runs whether or not the reply reported an error, and it
                    // receives no data from the reply.
                    this.BeginInvoke(new Action(() => { OnQunMemberChecked(); }));
                }
                catch (Exception ex) { LogHelper.Log("GetQunMember error:" + ex.ToString()); }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// 按链接检测群成员
        /// </summary>
        /// <param name="visitorid"></param>
        /// <param name="targetoperatorid"></param>
        /// <param name="targetaccountid"></param>
        /// <param name="targeturl"></param>
        /// <param name="remark"></param>
        private void GetQunMemberByUrl(string visitorid, long targetoperatorid, long targetaccountid, string targeturl, string remark)
        {
            new Thread(() =>
            {
                try
                {
                    // Unlike GetQunMember, no session id is sent; the target URL and target
                    // account id are added instead.
                    System.Collections.Generic.Dictionary<string, string> dic = new System.Collections.Generic.Dictionary<string, string>();
                    dic.Add("visitorid", visitorid);
                    dic.Add("targetOperatorId", targetoperatorid.ToString());
                    dic.Add("remark", remark);
                    dic.Add("targetUrl", targeturl);
                    dic.Add("targetAccountId", targetaccountid.ToString());
                    string url = Config.ServerURL + "/wchats/api?account=" + Config.AccountID + "&key=" + DateTime.Now.Ticks;
                    // The action name "getqunmemberbyurl" selects the by-link check on the same
                    // endpoint.
                    var retStr = Code.RequestCommon.HttpGetData(url, "getqunmemberbyurl", dic);
                    var writeText = false;
                    JObject ret = null;
                    if (string.Compare("", retStr) != 0)
                    {
                        ret = JsonConvert.DeserializeObject(retStr) as JObject;
                        if (CheckData.Check_Bool(ret["error"]) == false)
                            writeText = true;
                    }
                    if (!this.IsHandleCreated || this.IsDisposed)
                        return;
                    // As with the session-based check, OnQunMemberByUrlChecked runs with no
                    // arguments once any reply has been handled.
                    this.BeginInvoke(new Action(() => { OnQunMemberByUrlChecked(); }));
                }
                catch (Exception ex) { LogHelper.Log("GetQunMemberByUrl error:" + ex.ToString()); }
            }) { IsBackground = true }.Start();
        }
        #endregion
    }
}
