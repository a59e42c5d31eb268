/*
 * Two methods the page's script calls on the turntable bridge object each post a form to the
 * "interTurntable" endpoint on a new thread, so the browser's call returns at once. One sends a
 * draw code's task details and the other records a clicked IP with a blacklist flag. Both read the
 * reply's "error" field and report the outcome back to the page by calling addprizeRecordData on
 * the window's UI thread. Any exception in the request, parsing or callback is only logged, and
 * the page then hears nothing.
 */
using System;
using System.Collections.Generic;
using System.Net.HtmlUI;
using Chromium;
using Chromium.WebBrowser;
using Chromium.Event;
using WCClient.Code.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Windows.Forms;
using WCClient.Code.ComponentSqlite;
using Config;
using System.Threading;

namespace WCClient.Code.JSObjects
{
    /// <summary>
    /// 大转盘查询抽奖
    /// </summary>
    public partial class JsInterTurntableObject : Chromium.WebBrowser.JSObject
    {
        /// <summary>
        /// 获取抽奖码
        /// </summary>
        /// <param name="tid">帖子ID</param>
        /// <param name="id">用户ID</param>
        /// <param name="codestate">任务编码</param>
        /// <param name="prizecode">任务类型</param>
        /// <param name="ttpid">项目分类ID</param>
        public void SetRandomCode(string tid, string id, string codestate, string prizecode, string ttpid)
        {
            // The request runs on its own thread; the results it sets are read only inside the
            // BeginInvoke delegate below.
            new Thread(new ThreadStart(delegate()
            {
                try
                {
                    Dictionary<string, string> dicPostDatas = new Dictionary<string, string>();
                    dicPostDatas.Add("tid", tid);
                    dicPostDatas.Add("id", id);
                    dicPostDatas.Add("codestate", codestate);
                    dicPostDatas.Add("prizecode", prizecode);
                    dicPostDatas.Add("ttpid", ttpid);
                    // The empty third argument is passed as is; the reply comes back as a raw
                    // string that may be one of the two failure markers checked next.
                    string json = this.PostRequest("interTurntable", dicPostDatas, "");

                    Boolean isSuccess = false;
                    JObject returnJson = null;
                    string msg = string.Empty;

                    // Either marker skips parsing and leaves isSuccess false, so the page is told
                    // the send failed.
                    if (string.Compare("[no response]", json) != 0 && string.Compare("[request failed]", json) != 0)
                    {
                        // A reply that does not parse to a JSON object makes returnJson null, so
                        // the index below throws, ending in the catch with no page callback.
                        returnJson = JsonConvert.DeserializeObject(json) as JObject;
                        Boolean isError = CheckData.Check_Bool(returnJson["error"]);

                        if (isError)
                        {
                            // The server's message is read here but not passed on; the page gets
                            // the fixed CodeMessage text instead.
                            msg = CheckData.Check_String(returnJson["msg"]);
                        }
                        else
                        {
                            isSuccess = true;
                        }
                    }

                    // If the window is closed or has no handle yet, the result is dropped and the
                    // page gets no callback.
                    if (this.Window.IsHandleCreated && !this.Window.IsDisposed)
                    {
                        // BeginInvoke queues the script call on the window's UI thread without
                        // blocking this worker.
                        this.Window.BeginInvoke(new Action(delegate()
                        {
                            if (isSuccess)
                            {
                                // The first argument is '1' on success and '0' otherwise, with a
                                // fixed message as the second.
                                this.Window.Chromium.ExecuteJavascript("addprizeRecordData('1','" + CodeMessage.SendSucceed + "')");
                            }
                            else
                            {
                                this.Window.Chromium.ExecuteJavascript("addprizeRecordData('0','" + CodeMessage.SendMessageError + "')");
                            }
                        }));
                    }
                }
                catch (Exception ex)
                {
                    // Logging here is the only trace of a failed request, since the page is not
                    // called back on this path.
                    LogHelper.Log("Error:" + (string.Format("{0}", ex.ToString())));
                }
            })).Start();
        }

        /// <summary>
        /// 记录是否黑名单IP
        /// </summary>
        /// <param name="tid">帖子ID</param>
        /// <param name="isblackip">是否黑名单IP0:否1:是</param>
        /// <param name="ip">IP地址</param>
        public void addClickIp(string tid, string isblackip, string ip)
        {
            // Runs off the calling thread like SetRandomCode, using the same reply handling and
            // page callback.
            new Thread(new ThreadStart(delegate()
            {
                try
                {
                    Dictionary<string, string> dicPostDatas = new Dictionary<string, string>();
                    dicPostDatas.Add("tid", tid);
                    dicPostDatas.Add("isblackip", isblackip);
                    dicPostDatas.Add("ip", ip);
                    // The operator ID comes from the Config class rather than from the page, so
                    // every IP record carries this client's operator.
                    dicPostDatas.Add("operid", Config.OperatorID.ToString());//运营者公司ID
                    string json = this.PostRequest("interTurntable", dicPostDatas, "");

                    Boolean isSuccess = false;
                    JObject returnJson = null;
                    string msg = string.Empty;

                    // A failure marker from PostRequest leaves isSuccess false, so the page is
                    // told the send failed.
                    if (string.Compare("[no response]", json) != 0 && string.Compare("[request failed]", json) != 0)
                    {
                        returnJson = JsonConvert.DeserializeObject(json) as JObject;
                        Boolean isError = CheckData.Check_Bool(returnJson["error"]);

                        if (isError)
                        {
                            msg = CheckData.Check_String(returnJson["msg"]);
                        }
                        else
                        {
                            isSuccess = true;
                        }
                    }

                    // If the window is disposed by the time the reply arrives, the outcome is
                    // dropped silently.
                    if (this.Window.IsHandleCreated && !this.Window.IsDisposed)
                    {
                        this.Window.BeginInvoke(new Action(delegate()
                        {
                            if (isSuccess)
                            {
                                // The same addprizeRecordData callback as the draw-code request is
                                // used, so the page cannot tell which request it answers.
                                this.Window.Chromium.ExecuteJavascript("addprizeRecordData('1','" + CodeMessage.SendSucceed + "')");
                            }
                            else
                            {
                                this.Window.Chromium.ExecuteJavascript("addprizeRecordData('0','" + CodeMessage.SendMessageError + "')");
                            }
                        }));
                    }
                }
                catch (Exception ex)
                {
                    // Any exception is logged, and the page gets no callback.
                    LogHelper.Log("Error:" + (string.Format("{0}", ex.ToString())));
                }
            })).Start();
        }
    }
}
