/*
 * Sends an operator's satisfaction rating, or a request to block a visitor, to the chat server and
 * reflects a successful reply in the local client and the embedded browser page. Both methods
 * follow the same path: build form fields, call RequestCommon.HttpGetData on a background task,
 * parse the JSON reply, update cached session state, and then marshal back to the UI thread to run
 * JavaScript in the visitor frame. The only state they touch is SessionCacheManager, the history
 * and temporary session stores, and the Chromium browser. A reply equal to a fixed error text
 * skips every update.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Windows.Forms;
using WCClient.Forms.ToolBoxWindow;
using WCClient.Forms.UCs;
using ChromeUI;
using Chromium.Remote;
using Chromium.Remote.Event;
using Chromium;
using Net.HtmlUI;
using WCClient.Code;
using WCClient.Code.Common;
using System.Media;
using System.Web.Script.Serialization;
using Newtonsoft.Json.Linq;
using WCClient.Code.R;
using System.Net.Sockets;
using WCClient.Code.Models;
using Newtonsoft.Json;
using WCClient.Code.Data;
using WCClient.Code.Data.History;
using WCClient.Code.ConfigModels;
using System.Data.SQLite;
using System.Net.NetworkInformation;
using System.Security.Policy;
using System.Xml;
using Microsoft.Win32;
using System.Management;
using System.Threading.Tasks;
using Newtonsoft.Json.Serialization;
using System.IO.Compression;
using System.Drawing.Imaging;
using ThoughtWorks.QRCode.Codec;
using WCClient.Code.AppCommon;
using WCClient.Code.WebSoket;
using WCClient.Code.PlugIn;
using Microsoft.DirectX.DirectSound;
using NPOI.HSSF.Record;
using WCClient.Code.ConfigGroun;
using Sym.WorkPlatForm.Extension;
namespace WCClient.Forms
{
    #region 聊天窗体的初始化处理

    public partial class frmMain : Formium
    {
        /// <summary>
        /// 评价满意
        /// </summary>
        /// <param name="session"></param>
        /// <param name="evaluateid"></param>
        public void task_Common_SetEvaluate(SessionItem session, int evaluateid, string evaluate, string remark)
        {
            // The work runs on a thread-pool task, so the method returns at once and reports
            // nothing to its caller; its results appear only through the cache, the stores and the
            // page script.
            Task.Factory.StartNew(new Action(() =>
            {
                var success = false;
                bool flag = false;
                string address = null;
                Dictionary<string, string> dictionary = null;
                JObject jObj = null;

                dictionary = new Dictionary<string, string>();
                dictionary.Add("sessionid", session.sessionid.ToString());
                dictionary.Add("visitorid", session.visitorid);
                dictionary.Add("evaluateid", evaluateid.ToString());
                // Only evaluate and remark are URL-encoded for sending; the cache and stores below
                // receive the raw remark.
                dictionary.Add("evaluate", HttpUtility.UrlEncode(evaluate));
                dictionary.Add("remark", HttpUtility.UrlEncode(remark));

                // The r parameter carries the current tick count, so each request URL differs from
                // the last.
                address = WCClient.Code.Config.ServerURL + "Mobile/CheckSession?" + "resourceid=" + WCClient.Code.Config.AccountID + "&r=" + DateTime.Now.Ticks;//创建URL
                var res = WCClient.Code.RequestCommon.HttpGetData(address, "/OmniChat/UpdateEvaluate", dictionary);//POST网址请求
                success = false;
                jObj = null;
                // A reply equal to this fixed error text is treated as a failed request, leaving
                // success false and skipping parsing.
                if (string.Compare("对不起，信息传送错误", res) != 0)
                {
                    jObj = JsonConvert.DeserializeObject(res) as JObject;//将数据转换为JObject类型
                    // The update branch is gated on CheckData.Check_Bool applied to the reply's
                    // success field.
                    flag = (!CheckData.Check_Bool(jObj["success"]));
                    if (flag)
                    {
                        success = true;
                        SessionCacheManager.UpdateCacheModel<SessionItem>(new Dictionary<string, object>() { { "evaluateid", evaluateid }, { "remark", remark } },
                           "session_" + session.sessionid ?? "");
                        // The same evaluateid and remark are written to the history store, matched
                        // by sessionid, so they match the cache entry.
                        new WCClient.Code.Data.History.HSessionData().UpdateColumns(
                            new Dictionary<string, object>() { { "sessionid", session.sessionid } },
                            new Dictionary<string, object>() { { "evaluateid", evaluateid }, { "remark", remark } }
                            );
                        // The temporary store is updated by sessionid too, keeping all three
                        // copies of the rating in step.
                        new WCClient.Code.Data.TmpData().UpdateColumns(
                                    session.sessionid,
                                    new Dictionary<string, object>() {
                                            { "evaluateid",evaluateid},{"remark",remark }
                                        });
                    }
                }

                // BeginInvoke needs a window handle, so the UI step is skipped if the form has
                // none yet or has been disposed.
                if (this.IsHandleCreated && !this.IsDisposed)
                {
                    // Browser calls are marshalled to the UI thread; success was set by the
                    // background task before this delegate is queued.
                    this.BeginInvoke(new Action(() =>
                    {
                        if (success)
                        {
                            // The captured session variable is replaced with the cached copy, so
                            // the script receives the updated evaluateid and remark rather than
                            // the values passed in.
                            session = SessionCacheManager.GetCacheModel<SessionItem>("session_" + session.sessionid ?? "", "");
                            this.Chromium.Browser.GetFrame(MainModel.visitorFrameName).ExecuteJavaScript("var chatwindow = VisitorManager_VisitorWindowClientObject.getCurVisitorWinObj();chatwindow.onRatingOnlineUser(" + JsonConvert.SerializeObject(session, Newtonsoft.Json.Formatting.None) + ");");
                        }
                    }));
                }
            }));
        }
        /// <summary>
        /// 拉黑
        /// </summary>
        /// <param name="session"></param>
        public void task_Common_SetBlock(SessionItem session)
        {
            Task.Factory.StartNew(new Action(() =>
            {
                var success = false;
                bool flag = false;
                string address = null;
                Dictionary<string, string> dictionary = null;
                JObject jObj = null;

                dictionary = new Dictionary<string, string>();
                dictionary.Add("sessionid", session.sessionid.ToString());
                dictionary.Add("visitorid", session.visitorid);
                dictionary.Add("visitorname", session.visitorname);
                dictionary.Add("action", "blackclient");

                address = WCClient.Code.Config.ServerURL + "Mobile/CheckSession?" + "resourceid=" + WCClient.Code.Config.AccountID + "&r=" + DateTime.Now.Ticks;//创建URL
                var res = WCClient.Code.RequestCommon.HttpGetData(address, "/OmniChat/BlockUser", dictionary);//POST网址请求
                success = false;
                jObj = null;
                if (string.Compare("对不起，信息传送错误", res) != 0)
                {
                    jObj = JsonConvert.DeserializeObject(res) as JObject;//将数据转换为JObject类型
                    flag = (!CheckData.Check_Bool(jObj["success"]));
                    if (flag)
                    {
                        success = true;
                        // A successful reply without a data field still counts as success, so the
                        // page is notified even though the cache is left unchanged.
                        if (jObj["data"] != null)
                        {
                            var blockStatus = JsonConvert.DeserializeObject<BlockStatusMsg>(jObj["data"].ToString());
                            if (blockStatus != null)
                            {
                                // Block state is cached under a key built from the visitor id,
                                // unlike the per-session key used for ratings, so it applies to
                                // that visitor rather than to one session.
                                SessionCacheManager.UpdateCacheModel<SessionItem>(new Dictionary<string, object>() { { "block", blockStatus.block }, { "expiretime", blockStatus.expiretime } },
                                   "visitor_" + session.visitorid + "_session");
                            }
                        }
                    }
                }

                if (this.IsHandleCreated && !this.IsDisposed)
                {
                    this.BeginInvoke(new Action(() =>
                    {
                        if (success)
                        {
                            // The visitor id goes through JsonConvert so it becomes a quoted,
                            // escaped script string, while sessionid is inserted as is.
                            this.Chromium.Browser.GetFrame(MainModel.visitorFrameName).ExecuteJavaScript(string.Format(@"var chatwindow = VisitorManager_VisitorWindowClientObject.getCurVisitorWinObj();chatwindow.addBlackListUser({0},{1});", session.sessionid, JsonConvert.SerializeObject(session.visitorid)));
                        }
                    }));
                }
            }));
        }
        #endregion
    }
}
