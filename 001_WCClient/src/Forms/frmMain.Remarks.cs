/*
 * Sends remark updates and a session-info lookup to the server on background Tasks, so the HTTP
 * call never runs on the UI thread. Each method fills a string dictionary of parameters, builds
 * the same visitorRemark URL from Config.ServerURL, Config.AccountID and a tick-based suffix, and
 * calls RequestCommon.HttpGetData with its own second argument. A non-empty reply is parsed as a
 * JSON object and its "success" value goes to CheckData.Check_Bool. Each then posts a callback to
 * the UI thread with BeginInvoke, but only while the form has a window handle and is not disposed.
 */
using ICSharpCode.SharpZipLib.Zip;
using MSScriptControl;
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NPOI.HPSF;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using System;
using System.Collections.Generic;
using System.Management;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using ThoughtWorks.QRCode.Codec;
using NPOI.XSSF.UserModel;
using System.Collections.Concurrent;
using System.Runtime;
using System.Web;
using WCClient.Code;
using WCClient.Code.Models;
using WCClient.Code.Common;
namespace WCClient.Forms
{
    /*主窗体*/
    public partial class frmMain : Formium
    {
        #region 修改会话备注
        /// <summary>
        /// The method returns at once and hands back no Task, so callers cannot wait for the
        /// request or see its outcome. A null session throws inside the try block and is only
        /// logged.
        /// </summary>
        public void SetSessionRemark(SessionItem session, string visitorid, int targetoperatorid, string remark)
        {
            var tt = new Task(delegate() {
                try
                {
                    Dictionary<string, string> prm = new Dictionary<string, string>();
                    prm.Add("sessionId", session.sessionid.ToString());
                    prm.Add("visitorId", visitorid);
                    prm.Add("targetOperatorId", targetoperatorid.ToString());
                    prm.Add("remark", remark);
                    // DateTime.Now.Ticks counts 100-nanosecond units, so two calls made even a
                    // millisecond apart produce different URLs.
                    string url = WCClient.Code.Config.ServerURL + "/operator-admin/visitorRemark?accountId=" + WCClient.Code.Config.AccountID + "&_=" + DateTime.Now.Ticks;
                    string response = RequestCommon.HttpGetData(url, "sessionRemark", prm);
                    // An empty reply skips parsing but still reaches the UI callback below.
                    if (response != "")
                    {
                        // If the reply is JSON but not an object, the cast yields null and the
                        // indexer throws; the catch below logs it.
                        JObject jObject = JsonConvert.DeserializeObject(response) as JObject;
                        CheckData.Check_Bool(jObject["success"]);
                    }
                    var cs2 = new Action(() =>
                    {
                    });
                    // Control.BeginInvoke throws when no handle exists yet, so the handle and
                    // disposal checks must both pass before posting.
                    bool isHandleCreated = base.IsHandleCreated;
                    if (isHandleCreated)
                    {
                        bool isDisposed = base.IsDisposed;
                        if (!isDisposed)
                        {
                            base.BeginInvoke(cs2);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Network, parse and invoke failures all end here. The task itself completes
                    // normally, so nothing is raised to the caller.
                    LogHelper.Log("修改会话备注异常：" + ex.ToString());
                }
            });
            tt.Start();
        }
        #endregion

        #region 修改访客备注
        /// <summary>
        /// It calls the same endpoint as SetSessionRemark, but sends no session id and adds the
        /// target URL and target account id.
        /// </summary>
        public void SetVisitorRemark(string visitorid, int targetoperatorid, string remark, string targeturl, int targetaccountid)
        {
            var tt = new Task(delegate() {
                try
                {
                    Dictionary<string, string> prm = new Dictionary<string, string>();
                    prm.Add("visitorId", visitorid);
                    prm.Add("targetOperatorId", targetoperatorid.ToString());
                    prm.Add("remark", remark);
                    prm.Add("targetUrl", targeturl);
                    prm.Add("targetAccountId", targetaccountid.ToString());
                    string url = WCClient.Code.Config.ServerURL + "/operator-admin/visitorRemark?accountId=" + WCClient.Code.Config.AccountID + "&_=" + DateTime.Now.Ticks;
                    string response = RequestCommon.HttpGetData(url, "visitorRemark", prm);
                    if (response != "")
                    {
                        JObject jObject = JsonConvert.DeserializeObject(response) as JObject;
                        CheckData.Check_Bool(jObject["success"]);
                    }
                    var cs2 = new Action(() =>
                    {
                    });
                    bool isHandleCreated = base.IsHandleCreated;
                    if (isHandleCreated)
                    {
                        bool isDisposed = base.IsDisposed;
                        if (!isDisposed)
                        {
                            base.BeginInvoke(cs2);
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.Log("修改访客备注异常：" + ex.ToString());
                }
            });
            tt.Start();
        }
        #endregion

        #region 获取会话信息
        /// <summary>
        /// The sessionids string is sent unchanged as a single "sessionIds" parameter.
        /// </summary>
        public void GetSessionsInfo(string sessionids)
        {
            var tt = new Task(delegate() {
                // success and jData are captured by the cs2 closure. They are set before
                // BeginInvoke posts it, so the UI-thread callback reads their final values.
                bool success = false;
                JObject jData = null;
                Dictionary<string, string> prm = new Dictionary<string, string>();
                prm.Add("sessionIds", sessionids);
                string url = WCClient.Code.Config.ServerURL + "/operator-admin/visitorRemark?accountId=" + WCClient.Code.Config.AccountID + "&_=" + DateTime.Now.Ticks;
                string response = RequestCommon.HttpGetData(url, "sessionsInfo", prm);
                if (response != "")
                {
                    jData = JsonConvert.DeserializeObject(response) as JObject;
                    if (!CheckData.Check_Bool(jData["success"]))
                    {
                        success = true;
                    }
                }
                var cs2 = new Action(() =>
                {
                    // The callback runs on the UI thread and reads jData["data"] only when success
                    // was set. An empty reply leaves success false.
                    if (success)
                    {
                        JObject data = jData["data"] as JObject;
                        if (data.Count > 0)
                        {
                        }
                    }
                });
                if (base.IsHandleCreated)
                {
                    if (!base.IsDisposed)
                    {
                        base.BeginInvoke(cs2);
                    }
                }
            });
            // Start queues the task on the default scheduler. Unlike the remark methods, this task
            // has no try/catch around its request.
            tt.Start();
        }
        #endregion

    }

}
